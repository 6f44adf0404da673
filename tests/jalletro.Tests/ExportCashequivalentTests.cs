/*
 * Checks Sebienreport.ExportCashequivalent. The report reads a trade XML file and a summary XML
 * file from a new temp folder, writes pipe-separated text files into that folder and lists them in
 * tblFilename. The seed gives firm EC1 the prefix ECTOP and file formats for MCX and NSE. The
 * first test checks file names, line counts and chosen fields for a default run and then for a
 * commodity-only gross run; the second checks the message for a missing trade file.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace jalletro.Tests
{
    public class ExportCashequivalentTests
    {
        static readonly DateTime mdDate = new DateTime(2024, 3, 15);

        static ExportCashequivalentTests()
        {
            Db.Exec(@"DELETE FROM setupparameters WHERE firmnumber='EC1'; DELETE FROM integration.datafileformat WHERE ctmid='EC1';
                DELETE FROM tradereportingheader WHERE intl_fileidentification LIKE 'EC%';
                INSERT INTO setupparameters VALUES ('EC1',1,5,'ECTOP');
                INSERT INTO tradereportingheader VALUES ('SEBI CASH EQUIVALENT','EC01');
                INSERT INTO integration.datafileformat (ctmid, financialyear, exchangecode, interfacetype, bfformatcashequity, ffformatcashequity, tmffcashequityfilename) VALUES
                  ('EC1','2024','MCX',1,'TMDMTMCPSTTFSTMATCH',NULL,NULL), ('EC1','2024','NSE',2,NULL,'TMFFSTTCLIENTDEB',NULL), ('EC1','2024','NSE',2,NULL,'TMFFSTTFFPOSITIONDEB',NULL),
                  ('EC1','2024','NSE',2,NULL,'TMTMSTAFFTCLIENT',NULL), ('EC1','2024','NSE',2,NULL,'TMTMSTAFFTPROCESSDEB','ECPROC'), ('EC1','2024','NSE',2,NULL,'TMTMTMCPMATCHTRADE',NULL);");
        }

        static string Folder()
        {
            // A GUID-named folder per call gives each run an empty folder of its own.
            string lcDir = Path.Combine(Path.GetTempPath(), "ec-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lcDir);
            var loTrade = new DataTable("TRADE");
            loTrade.Columns.Add("ORDER_NUMBER"); loTrade.Columns.Add("TRANSACTION_DATE", typeof(DateTime)); loTrade.Columns.Add("CONTRACT_VALUE", typeof(decimal)); loTrade.Columns.Add("CLIENT_CODE");
            loTrade.Rows.Add("O1", mdDate, 1500.5m, "ECC1");
            loTrade.Rows.Add("O2", mdDate, 200m, "ECC2");
            // WriteSchema stores the column types with the data, so the DateTime and decimal
            // columns read back with those types.
            loTrade.WriteXml(Path.Combine(lcDir, "trade.xml"), XmlWriteMode.WriteSchema);
            var loSummary = new DataTable("SUMMARY");
            loSummary.Columns.Add("CLIENT_CODE"); loSummary.Columns.Add("CONTRACT_VALUE", typeof(decimal)); loSummary.Columns.Add("PORTFOLIO");
            // The summary's single client row supplies the values that the gross run writes into
            // its DSF file.
            loSummary.Rows.Add("ECC1", 1700.5m, "ECP");
            loSummary.WriteXml(Path.Combine(lcDir, "summary.xml"), XmlWriteMode.WriteSchema);
            return lcDir;
        }

        static string Run(Ldcommon.ldclasslibrary loLdcommon, string tcDir, out DataTable tblFilename, string tcTradefile = "trade.xml", int tnOnlycommodity = 0, int tnGross = 0)
        {
            using var loReport = new Sebienreport();
            // The summary path, "MCX" and both flags are passed through; only the trade file name
            // changes, so the missing-file test can point at a file that does not exist.
            return loReport.ExportCashequivalent(loLdcommon, tcDir, Path.Combine(tcDir, tcTradefile), mdDate, out tblFilename, Path.Combine(tcDir, "summary.xml"), tnOnlycommodity, "MCX", tnGross);
        }

        [Fact]
        public void Every_format_gives_its_file_with_header_and_one_line_a_record()
        {
            string lcDir = Folder();
            var loLdcommon = Db.Login("EC1");
            Assert.Equal("OK", Run(loLdcommon, lcDir, out DataTable tblFilename));
            Assert.Equal("EC01", tblFilename.Rows[0]["INTL_FILEIDENTIFICATION"]);
            // Rows with a DBNull FILE_NAME are skipped, and the names are sorted so that the order
            // of creation does not matter.
            string[] laFiles = tblFilename.Rows.Cast<DataRow>().Where(r => r["FILE_NAME"] != DBNull.Value).Select(r => Path.GetFileName((string)r["FILE_NAME"])).OrderBy(f => f).ToArray();
            // Every name ends in 240315, the report date as yyMMdd. The three ECTOP_ names carry
            // the ff formats seeded for NSE, ECPROC is the one tmffcashequityfilename seeded, and
            // no name carries TMTMTMCPMATCHTRADE.
            Assert.Equal(new[] { "BNF_ECTOP_240315.txt", "DSF_240315.txt", "ECPROC_240315.txt", "ECTOP_TMFFSTTCLIENTDEB_240315.txt", "ECTOP_TMFFSTTFFPOSITIONDEB_240315.txt", "ECTOP_TMTMSTAFFTCLIENT_240315.txt" }, laFiles);
            foreach (string lcFile in laFiles)
            {
                string[] laLines = File.ReadAllLines(Path.Combine(lcDir, lcFile));
                Assert.StartsWith("ORDER_NUMBER|EXECUTION_BROKER|", laLines[0]);
                // Each file has a header and then one line per record: the DSF, POSITION and
                // STAFFTCLIENT files hold one record, and the others one per trade, two here.
                Assert.Equal(lcFile.StartsWith("DSF") || lcFile.Contains("POSITION") || lcFile.Contains("STAFFTCLIENT") ? 2 : 3, laLines.Length);
            }
            string[] laFields = File.ReadAllLines(Path.Combine(lcDir, "ECTOP_TMFFSTTCLIENTDEB_240315.txt"))[1].Split('|');
            // A trade line has 31 fields. Index 3 gives the date as dd-MMM-yyyy, and index 15
            // gives the contract value without trailing zeros.
            Assert.Equal(31, laFields.Length);
            Assert.Equal(new[] { "O1", "15-Mar-2024", "1500.5", "ECC1" }, new[] { laFields[0], laFields[3], laFields[15], laFields[20] });
            Assert.Null(loLdcommon.gcConn);

            // Reuses the same folder with tnOnlycommodity 1 and tnGross 1. This time only one
            // named file comes out, DSF, and its 39-field line takes the client, value and
            // portfolio from the summary row.
            Assert.Equal("OK", Run(Db.Login("EC1"), lcDir, out tblFilename, tnOnlycommodity: 1, tnGross: 1));
            Assert.Single(tblFilename.Rows.Cast<DataRow>(), r => r["FILE_NAME"] != DBNull.Value);
            laFields = File.ReadAllLines(Path.Combine(lcDir, "DSF_240315.txt"))[1].Split('|');
            Assert.Equal(39, laFields.Length);
            Assert.Equal(new[] { "ECC1", "1700.5", "ECP" }, new[] { laFields[20], laFields[15], laFields[21] });
        }

        [Fact]
        public void Missing_xml_file_returns_null_with_its_message()
        {
            string lcDir = Folder();
            var loLdcommon = Db.Login("EC1");
            // The expected message embeds the full path of the missing file.
            Assert.Null(Run(loLdcommon, lcDir, out DataTable tblFilename, "none.xml"));
            Assert.Equal("XML record not found " + Path.Combine(lcDir, "none.xml") + " : inovation translation failed", loLdcommon.gcErrormessage);
        }
    }
}

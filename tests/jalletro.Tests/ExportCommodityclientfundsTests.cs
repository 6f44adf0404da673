/*
 * Checks Sebienreport.ExportCommodityclientfunds. The report reads a funds XML file, writes
 * comma-separated report files for exchange MCX and lists them in tblFilename's cfile_name column.
 * The seed gives firm EF1 the prefix EFTOP, two MCX reconciliation types, one NCD type and an MCX
 * financial header; the run yields two files. The second test checks the message for a missing
 * file.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace jalletro.Tests
{
    public class ExportCommodityclientfundsTests
    {
        static readonly DateTime mdDate = new DateTime(2024, 3, 15);

        static ExportCommodityclientfundsTests()
        {
            // Session rows go before their headers, because the inner SELECT finds them through
            // slfinancialheader.
            Db.Exec(@"DELETE FROM setupparameters WHERE firmnumber='EF1'; DELETE FROM pk_reconciliations WHERE firmnumber='EF1';
                DELETE FROM slsessionheader WHERE financialheaderkey IN (SELECT trxkey FROM slfinancialheader WHERE firmnumber='EF1'); DELETE FROM slfinancialheader WHERE firmnumber='EF1';
                INSERT INTO setupparameters VALUES ('EF1',1,5,'EFTOP');
                INSERT INTO pk_reconciliations VALUES ('EF1','MCX','FS'), ('EF1','MCX','AC'), ('EF1','NCD','FI');
                INSERT INTO slfinancialheader VALUES (6101,'EF1','2024','MCX');
                INSERT INTO slsessionheader VALUES (6101,'TOT',current_date + time '09:30');");
        }

        static string Folder()
        {
            string lcDir = Path.Combine(Path.GetTempPath(), "ef-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lcDir);
            var loFunds = new DataTable("FUNDS");
            foreach (string lcColumn in new[] { "funsub", "mtm_fundsflag", "balance", "filler1", "filler2", "segment", "cb_bs", "inst_type", "pledgesetdate", "exchangecode" })
                loFunds.Columns.Add(lcColumn, lcColumn == "balance" ? typeof(decimal) : typeof(string));
            loFunds.Rows.Add("EFC1", "M", 1500.5m, "a", "b", "COM", "CB", "FUT", "2024-03-14", "MCX");
            // The negative balance shows the sign kept in the output as -20.
            loFunds.Rows.Add("EFC2", "F", -20m, "c", "d", "COM", "BS", "OPT", "2024-03-13", "MCX");
            loFunds.WriteXml(Path.Combine(lcDir, "funds.xml"), XmlWriteMode.WriteSchema);
            return lcDir;
        }

        static string Run(Ldcommon.ldclasslibrary loLdcommon, string tcDir, out DataTable tblFilename, string tcFile = "funds.xml")
        {
            using var loReport = new Sebienreport();
            return loReport.ExportCommodityclientfunds(loLdcommon, tcDir, Path.Combine(tcDir, tcFile), mdDate, out tblFilename, "MCX");
        }

        [Fact]
        public void Each_report_type_gives_its_file_with_header_and_one_line_a_row()
        {
            string lcDir = Folder();
            var loLdcommon = Db.Login("EF1");
            Assert.Equal("OK", Run(loLdcommon, lcDir, out DataTable tblFilename));
            // The active-traders file name carries today's date as well as the report date, so the
            // expected name is built at run time.
            string lcActive = "ACTIVETRADERSCOUNT_" + DateTime.Today.ToString("dd-MM-yyyy") + "-15-03-2024.csv";
            Assert.Equal(new[] { lcActive, "ONHANDFUNDBAL_2024-03-15.csv" },
                tblFilename.Rows.Cast<DataRow>().Select(r => Path.GetFileName((string)r["cfile_name"])).OrderBy(f => f).ToArray());
            // The on-hand file has a header and a blank line, then per row the report date as
            // yyyy-MM-dd followed by eight of the ten columns, leaving out inst_type and
            // pledgesetdate.
            Assert.Equal(new[] { "Date,Cash Balance,Collateral Value", "", "2024-03-15,EFC1,M,1500.5,a,b,COM,CB,MCX", "2024-03-15,EFC2,F,-20,c,d,COM,BS,MCX" },
                File.ReadAllLines(Path.Combine(lcDir, "ONHANDFUNDBAL_2024-03-15.csv")));
            // The active-traders file has no blank line; after the date it lists all ten columns
            // in the order they have in the XML.
            Assert.Equal(new[] { "Date,Filler1,Filler2,Filler3,Seg1", "2024-03-15,EFC1,M,1500.5,a,b,COM,CB,FUT,2024-03-14,MCX", "2024-03-15,EFC2,F,-20,c,d,COM,BS,OPT,2024-03-13,MCX" },
                File.ReadAllLines(Path.Combine(lcDir, lcActive)));
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void Missing_xml_file_returns_null_with_its_message()
        {
            string lcDir = Folder();
            var loLdcommon = Db.Login("EF1");
            Assert.Null(Run(loLdcommon, lcDir, out DataTable tblFilename, "none.xml"));
            // The message embeds the full path of the missing file.
            Assert.Equal("XmlFile (" + Path.Combine(lcDir, "none.xml") + ") Not found.", loLdcommon.gcErrormessage);
        }
    }
}

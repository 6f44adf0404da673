/*
 * Checks the SebiBankPledge_unpledge_export report. It reads an XML table of pledge requests,
 * writes an NSDL file and a CDSL file, and returns both paths through out parameters. The static
 * constructor clears the earlier BE rows, then seeds two slip books, SLIPW2 and SLIPBO, and one
 * xbs row. After the run, the main test reads the slip book counts and the userimportfilesstat
 * rows back from the database. This shows that each written file was both counted and recorded.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace jalletro.Tests
{
    public class BankPledgeUnpledgeExportTests
    {
        static readonly DateTime mdDate = new DateTime(2024, 3, 15);
        /// <summary>
        /// A new folder name for each run keeps files from earlier runs out of the file asserts.
        /// </summary>
        static readonly string mcDir = Path.Combine(Path.GetTempPath(), "jalletro-BE-" + Guid.NewGuid().ToString("N"));

        static BankPledgeUnpledgeExportTests()
        {
            Db.Exec(@"DELETE FROM slipbook WHERE litemnorm='BE'; DELETE FROM userimportfilesstat WHERE firmnumber='BE'; DELETE FROM xbs;
                INSERT INTO slipbook (litemnorm, lsliptype, lbookno, lserialid, lserialno, p2_rcdcnt) VALUES ('BE','SLIPW2','B1',1,5000,3), ('BE','SLIPBO','B7',2,9000,0);
                INSERT INTO xbs VALUES ('12010600');");
        }

        static DataTable Run(Ldcommon.ldclasslibrary loLdcommon, string tcInput, out string tcNsdlfile, out string tcCdslfile)
        {
            using var loReport = new Sebienreport();
            return loReport.SebiBankPledge_unpledge_export(mdDate, loLdcommon, Path.Combine(mcDir, "out"), tcInput, out tcNsdlfile, new LdAddon.ldclasslibrary(), out tcCdslfile);
        }

        [Fact]
        public void Writes_the_numbered_nsdl_pledge_and_cdsl_unpledge_files()
        {
            var loInput = new DataTable("PLEDGE");
            // The column names are the ones SebiBankPledge_unpledge returns, and P3QUANTITY is
            // decimal, as it is there.
            foreach (string lcColumn in new[] { "P3QUANTITY", "TRANTYPE", "P3DPID", "P3CLIENTID", "TRANSEQNO", "AN_DATE2", "P3ENTERBY", "P3REMARKS" })
                loInput.Columns.Add(lcColumn, lcColumn == "P3QUANTITY" ? typeof(decimal) : typeof(string));
            loInput.Rows.Add(15m, "BKPL", "IN300001", "10000001", "R1", "20240315", "OPR", "loan 1");
            loInput.Rows.Add(7m, "CDUP", "12010600", "00000022", "R2", "20240316", "OPR", "release");
            // R3 has quantity 0. It still comes back among the three result rows, but each file
            // gets one detail line and records 1 in totalrecords.
            loInput.Rows.Add(0m, "BKPL", "IN300001", "10000001", "R3", "20240315", "OPR", "nothing");
            Directory.CreateDirectory(mcDir);
            string lcInput = Path.Combine(mcDir, "pledge.xml");
            // WriteSchema stores the column types with the rows, so P3QUANTITY reads back as
            // decimal and not as string.
            loInput.WriteXml(lcInput, XmlWriteMode.WriteSchema);

            var loLdcommon = Db.Login("BE");
            DataTable loTable = Run(loLdcommon, lcInput, out string lcNsdlfile, out string lcCdslfile);
            // "0-" with nothing after it is the success message this report leaves.
            Assert.Equal("0-", loLdcommon.gcErrormessage);
            Assert.Equal(3, loTable.Rows.Count);
            Assert.Equal(Path.Combine(mcDir, "out", "77054240315BFC0000101.txt"), lcNsdlfile);
            string[] laNsdl = File.ReadAllLines(lcNsdlfile);
            Assert.Equal(5, laNsdl.Length);
            Assert.Equal(("01", "01"), (laNsdl[0], laNsdl[4]));
            Assert.StartsWith("0005003|IN3000011000000100001240315", laNsdl[1]);
            Assert.Equal("0005003|00001|  R1          000000000015000240315 240315BKPLOPR" + new string(' ', 28) + "loan 1" + new string(' ', 14) + "0.0.0.0" + new string(' ', 8), laNsdl[2]);
            Assert.Equal("00050030-      " + new string('0', 45) + "000000000015000" + new string('0', 60) + "000000000015000", laNsdl[3]);
            Assert.Equal(new[] { "CRTUNCDSLREQ     000001,00000007,20240315,TEST  ", "01,12010600,R2          ,1201060000000022,CDUPOPR,7,9000,NSE,release,20240315,20240316" },
                File.ReadAllLines(lcCdslfile));

            // The checking queries run on a login of their own, which is disposed once both tables
            // are filled.
            var loCheck = Db.Login("BE");
            var loCounts = new DataTable();
            new Oracle.ManagedDataAccess.Client.OracleDataAdapter("SELECT lsliptype, p2_rcdcnt FROM slipbook WHERE litemnorm = 'BE' ORDER BY lsliptype", loCheck.gcConn).Fill(loCounts);
            // Ordered by slip type, SLIPBO goes from 0 to 1 and SLIPW2 from 3 to 4, so each book
            // rises by one during the run.
            Assert.Equal((1, 4), (Convert.ToInt32(loCounts.Rows[0]["p2_rcdcnt"]), Convert.ToInt32(loCounts.Rows[1]["p2_rcdcnt"])));
            var loStats = new DataTable();
            new Oracle.ManagedDataAccess.Client.OracleDataAdapter("SELECT filename, totalrecords FROM userimportfilesstat WHERE firmnumber = 'BE' AND filetype = 'EXPORT' ORDER BY statid", loCheck.gcConn).Fill(loStats);
            loCheck.gcConn.Dispose();
            // Each file is recorded under its full output path, with one record, in statid order:
            // the NSDL file first, then the CDSL file.
            Assert.Equal((lcNsdlfile, 1L, lcCdslfile, 1L), ((string)loStats.Rows[0]["filename"], (long)loStats.Rows[0]["totalrecords"], (string)loStats.Rows[1]["filename"], (long)loStats.Rows[1]["totalrecords"]));

            // a date in another layout fails the run, and the message names the line that failed
            loInput.Rows[0]["AN_DATE2"] = "15/03/2024";
            loInput.WriteXml(lcInput, XmlWriteMode.WriteSchema);
            loLdcommon = Db.Login("BE");
            Assert.Null(Run(loLdcommon, lcInput, out _, out _));
            Assert.Matches(@"^Error : .*\nMethod : SebiBankPledge_unpledge_export Line : [1-9][0-9]*$", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Missing_input_file_returns_null_with_its_message()
        {
            var loLdcommon = Db.Login("BE");
            string lcInput = Path.Combine(mcDir, "missing.xml");
            // Without an input file the report returns null and puts the missing path between bars
            // in the message. It also leaves gcConn null on this early return.
            Assert.Null(Run(loLdcommon, lcInput, out _, out _));
            Assert.Equal("fileNamenotfound|" + lcInput + "|", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}

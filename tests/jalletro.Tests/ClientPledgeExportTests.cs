/*
 * Builds a two-row holding table, writes it with its schema to a per-run temp folder, and passes
 * it to Sebienreport.SebiClientPledgeexport for firm CE. The success test checks the returned
 * table, the S2ST and H2MER text files, and the database side effects. Those side effects are the
 * NSDL_TPIN counter row and the userimportfilesstat rows. The static constructor resets the CE
 * seed and that counter before any test runs, so the expected step value holds on every run.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace jalletro.Tests
{
    public class ClientPledgeExportTests
    {
        static readonly DateTime mdDate = new DateTime(2024, 3, 15);
        /// <summary>
        /// A fresh GUID per test run keeps output from earlier runs out of the folder. Both tests
        /// share this folder.
        /// </summary>
        static readonly string mcDir = Path.Combine(Path.GetTempPath(), "jalletro-CE-" + Guid.NewGuid().ToString("N"));

        static ClientPledgeExportTests()
        {
            // The NSDL_TPIN row is deleted and reinserted with last_n 1000 and step_n 1, so one
            // export moves step_n to exactly 2.
            Db.Exec(@"DELETE FROM client WHERE clientcode LIKE 'CE%'; DELETE FROM client1 WHERE firm_n='CE'; DELETE FROM firms WHERE firmnumber='CE';
                DELETE FROM charges_sheet_n WHERE firmnumber='CE'; DELETE FROM institution WHERE instpayoutid='CEINST'; DELETE FROM userimportfilesstat WHERE firmnumber='CE';
                DELETE FROM ac_step_rev_log WHERE steptypecode='NSDL_TPIN';
                INSERT INTO client (clientcode, clientname, penno, party_code) VALUES ('CEA1','Asha','ABCDE1234F','CEP1'); INSERT INTO client1 VALUES ('CEP1','CE');
                INSERT INTO client (clientcode, clientname, penno, party_code) VALUES ('CEA2','Bala','PQRST6789K','CEP2'); INSERT INTO client1 VALUES ('CEP2','CE'); INSERT INTO firms VALUES ('CE','2024','EQ','NSE');
                INSERT INTO charges_sheet_n VALUES ('2024','CE','NSE','12','CEINST'); INSERT INTO institution VALUES ('CEINST','Pledge Bank');
                INSERT INTO ac_step_rev_log VALUES ('NSDL_TPIN','2024',1000,1,'CE','2024-04-01','2024-04-01');");
        }

        static DataTable Run(Ldcommon.ldclasslibrary loLdcommon, string tcInput, out string tcS2stfile, out string tcH2merfile)
        {
            using var loReport = new Sebienreport();
            // The date, export folder and input path are passed straight through. "NSE" matches
            // the exchange in the seeded firms and charges_sheet_n rows.
            return loReport.SebiClientPledgeexport(mdDate, loLdcommon, mcDir, tcInput, "NSE", "Y", out tcS2stfile, out tcH2merfile, new LdAddon.ldclasslibrary());
        }

        [Fact]
        public void Writes_the_s2st_and_tpin_numbered_h2mer_files()
        {
            var loInput = new DataTable("HOLDING");
            // BALANCE is typed decimal and every other column is a string. The schema written
            // below keeps those types when the file is read back.
            foreach (string lcColumn in new[] { "BALANCE", "isin_code", "demat_accid", "participant_acc_no", "participant_id", "expirydt", "strecuritylocation", "athexchangeid", "reference_no" })
                loInput.Columns.Add(lcColumn, lcColumn == "BALANCE" ? typeof(decimal) : typeof(string));
            loInput.Rows.Add(25m, "INECE0000001", "CEA1", "10000001", "IN300001", "31/12/2024", "L1", "NSE", "REF1");
            // The second holding has a negative balance of -4. It still appears in S2ST but is
            // missing from H2MER.
            loInput.Rows.Add(-4m, "INECE0000002", "CEA2", "10000001", "IN300001", "31/12/2024", "L1", "NSE", "REF2");
            Directory.CreateDirectory(mcDir);
            string lcInput = Path.Combine(mcDir, "holding.xml");
            loInput.WriteXml(lcInput, XmlWriteMode.WriteSchema);

            var loLdcommon = Db.Login("CE");
            DataTable loTable = Run(loLdcommon, lcInput, out string lcS2stfile, out string lcH2merfile);
            Assert.Equal("", loLdcommon.gcErrormessage);
            Assert.Equal(2, loTable.Rows.Count);
            // The S2ST file lands in a subfolder named after the date in ddMMMyyyy form, here
            // 15Mar2024, then "01".
            Assert.Equal(Path.Combine(mcDir, "15Mar2024", "01", "S2ST.txt"), lcS2stfile);
            string[] laS2st = File.ReadAllLines(lcS2stfile);
            Assert.Equal(2, laS2st.Length);
            // Each S2ST line starts with the client's penno, found through demat_accid CEA1 in the
            // client table. The ISIN appears twice, and the date is written as dd-MM-yyyy.
            Assert.Equal("ABCDE1234F,INECE0000001,CEA1,25,,15-03-2024,NSDL-MPLG,INECE0000001,", laS2st[0]);
            Assert.Equal("PQRST6789K,INECE0000002,CEA2,-4,,15-03-2024,NSDL-MPLG,INECE0000002,", laS2st[1]);
            string[] laH2mer = File.ReadAllLines(lcH2merfile);
            Assert.Equal(5, laH2mer.Length);
            Assert.Equal(("TYPE01", "TYPE01"), (laH2mer[0], laH2mer[4]));
            // The header holds the participant account, the participant id, then 00002, which
            // equals the input row count here, then the date as dd-MMM-yyyy.
            Assert.StartsWith("0001001,10000001IN3000010000215-Mar-2024", laH2mer[1]);
            // The quantity 25 is written as 15 digits with three trailing decimal places:
            // 000000000025000. The expiry 31/12/2024 becomes 31-Dec-2024.
            Assert.Equal("0001001,00001, ,INECE0000001000000000025000" + "15-Mar-2024,31-Dec-2024L1NSE,       ,                   REF1                ,1,       ", laH2mer[2]);
            // The trailer repeats the 25.000 total in two zero-padded fields.
            Assert.Equal("0001001SEQINTR,     ," + new string('0', 44) + "000000000025000," + new string('0', 59) + "000000000025000", laH2mer[3]);

            var loCheck = Db.Login("CE");
            var loStep = new DataTable();
            // A separate login reads the results, and its connection is disposed once both tables
            // are filled.
            new Oracle.ManagedDataAccess.Client.OracleDataAdapter("SELECT last_n, step_n FROM ac_step_rev_log WHERE steptypecode = 'NSDL_TPIN'", loCheck.gcConn).Fill(loStep);
            var loStats = new DataTable();
            new Oracle.ManagedDataAccess.Client.OracleDataAdapter("SELECT filetype, totalrecords, processedrecords FROM userimportfilesstat WHERE firmnumber = 'CE' ORDER BY statid", loCheck.gcConn).Fill(loStats);
            loCheck.gcConn.Dispose();
            // step_n has moved from 1 to 2 while last_n stays at 1000.
            Assert.Equal((1000, 2), ((int)loStep.Rows[0]["last_n"], (int)loStep.Rows[0]["step_n"]));
            // Ordered by statid, the POA row counts both inputs as processed, while the CLP row
            // processes 1 of 2. This matches the single detail line in H2MER.
            Assert.Equal(("POA", 2L, 2L, "CLP", 2L, 1L), ((string)loStats.Rows[0]["filetype"], (long)loStats.Rows[0]["totalrecords"], (long)loStats.Rows[0]["processedrecords"],
                (string)loStats.Rows[1]["filetype"], (long)loStats.Rows[1]["totalrecords"], (long)loStats.Rows[1]["processedrecords"]));
        }

        [Fact]
        public void Missing_input_file_returns_null_with_its_message()
        {
            var loLdcommon = Db.Login("CE");
            string lcInput = Path.Combine(mcDir, "missing.xml");
            Assert.Null(Run(loLdcommon, lcInput, out _, out _));
            // The message embeds the full input path, and the login's connection is left null.
            Assert.Equal("XP00029 - Unable file " + lcInput + " to import.", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}

/*
 * Seeds firm CP1's clients, pledges, holdings and reconciliation rows, then runs
 * Sebienreport.ClientPledgereport through Run. Run feeds the fixed report date into every date
 * argument and varies only the angle, operation, client filter and day-to-day switch. Qty adds up
 * the pledged quantity per client and ISIN, so totals can be checked whether they come from one
 * row or several. The tests cover two angles, the day-to-day mode, client filtering, branch and
 * sub-office logins, and two failure paths. Each Run gets a new login because a failed run leaves
 * gcConn null.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace jalletro.Tests
{
    public class ClientPledgereportTests
    {
        static readonly DateTime mdDate = new DateTime(2024, 3, 15);
        /// <summary>
        /// The path ends with "/" because the export file names are appended directly to it.
        /// </summary>
        static readonly string mcPath = Path.Combine(Path.GetTempPath(), "CP-" + Guid.NewGuid().ToString("N")) + "/";

        static ClientPledgereportTests()
        {
            // Of the pledges, CPR4 has holding type M, and CPR5 is dated 2024-03-20, after the
            // report date. CPR9 exists only in cidb_trn_pledgerecon, for CPB2 with 25 shares. CPB1
            // holds only 30 of INE002A01012, while CPR2 pledges 50 of it.
            Db.Exec(@"DELETE FROM cidb_trn_pledgemst WHERE firmnumber='CP1'; DELETE FROM cidb_trn_cliholding WHERE firmnumber='CP1';
                DELETE FROM cidb_trn_pledgerecon WHERE firmnumber='CP1'; DELETE FROM cidb_mst_holdingtype WHERE firmnumber='CP1';
                DELETE FROM cidb_mst_isinmst WHERE firmnumber='CP1'; DELETE FROM cidb_trn_segmentactivation WHERE firmnumber='CP1';
                DELETE FROM cidb_mst_firmdetails WHERE firmnumber='CP1'; DELETE FROM cidb_trn_bentopool WHERE firmnumber='CP1';
                DELETE FROM userimportfilesstat WHERE firmnumber='CP1'; DELETE FROM cidb_trn_clients WHERE clientcode LIKE 'CP%';
                DELETE FROM cidb_trn_ptyinfo WHERE cti_pty_clientcode LIKE 'CP%'; DELETE FROM cidb_trn_bankinf WHERE cti_pbk_clientcode LIKE 'CP%';
                DELETE FROM cidb_trn_dpmast WHERE dpm_dpcode LIKE 'CP%'; DELETE FROM cidb_mst_mcshmst WHERE cti_mcw_dpid LIKE 'CP%';
                DELETE FROM cidb_trn_digitalsign WHERE cti_dtb_clientcode LIKE 'CP%';
                INSERT INTO cidb_trn_clients VALUES ('T1','CPC1','CPB1','CPN1','2020-01-01','1900-01-01','1900-01-01',1,'ACTIVE',0,'Chitra'),
                  ('T1','CPC2','CPB2','CPN2','2020-01-01','1900-01-01','1900-01-01',1,'ACTIVE',0,'Dinesh');
                INSERT INTO cidb_trn_ptyinfo (cti_pty_clienttypeid, cti_pty_clientcode, cti_pty_holderclientcode, cti_pty_holderclienttypeid, cti_pty_holderind,
                  cti_pty_settlementno, branchho) VALUES ('T1','CPC1','CPC1','T1','H','0','CPBR1'), ('T1','CPC2','CPC2','T1','H','0','CPBR2');
                INSERT INTO cidb_trn_bankinf VALUES ('T1','CPC1','V','0','CPDP1','CDSL','CPBEN1','W'), ('T1','CPC2','V','0','CPDP1','CDSL','CPBEN2','W');
                INSERT INTO cidb_trn_dpmast VALUES ('CPDP1','Pledge DP','CDSL');
                INSERT INTO cidb_mst_mcshmst VALUES ('CPDP1','CDSL','CPBEN1',2024,'CPBEN1','CPCID1','CLIENT'), ('CPDP1','CDSL','CPBEN2',2024,'CPBEN2','CPCID2','CLIENT');
                INSERT INTO cidb_trn_digitalsign VALUES ('SIG','CDSL','CPDP1','CPC1','T1','W','CPB1',0,'A','V','YES'), ('SIG','CDSL','CPDP1','CPC2','T1','W','CPB2',0,'A','V','YES');
                INSERT INTO cidb_trn_pledgemst VALUES
                  ('CP1',2024,'CPR1','CPB1','CPN1','P','INE001A01011',100,'2024-03-10',NULL,'CPDP1','CPPB1','NORMAL','C',1,'CM','CPBR1','T1',0),
                  ('CP1',2024,'CPR2','CPB1','CPN1','P','INE002A01012',50,'2024-03-11','2024-06-30','CPDP1','CPPB1','NORMAL','C',1,'CM','CPBR1','T1',0),
                  ('CP1',2024,'CPR3','CPB2','CPN2','P','INE001A01011',40,'2024-03-12',NULL,'CPDP1','CPPB1','NORMAL','C',1,'CM','CPBR2','T1',0),
                  ('CP1',2024,'CPR4','CPB2','CPN2','M','INE001A01011',30,'2024-03-12',NULL,'CPDP1','CPPB1','MARGIN','C',1,'CM','CPBR2','T1',0),
                  ('CP1',2024,'CPR5','CPB1','CPN1','P','INE001A01011',70,'2024-03-20',NULL,'CPDP1','CPPB1','NORMAL','C',1,'CM','CPBR1','T1',0);
                INSERT INTO cidb_trn_cliholding VALUES ('CP1',2024,'CPB1','INE001A01011',500,'NORMAL','2024-01-01'), ('CP1',2024,'CPB1','INE002A01012',30,'NORMAL','2024-01-01'),
                  ('CP1',2024,'CPN1','INE001A01011',500,'NORMAL','2024-01-01'), ('CP1',2024,'CPN1','INE002A01012',30,'NORMAL','2024-01-01'),
                  ('CP1',2024,'CPB2','INE001A01011',80,'NORMAL','2024-01-01'), ('CP1',2024,'CPN2','INE001A01011',80,'NORMAL','2024-01-01');
                INSERT INTO cidb_trn_pledgerecon VALUES ('CP1','CPR1','CPB1','INE001A01011',100,'P','CPDP1','CPPB1','CM','2024-03-09','MARGIN','MAKE','M'),
                  ('CP1','CPR2','CPB1','INE002A01012',50,'P','CPDP1','CPPB1','CM','2024-03-09','MARGIN','MAKE','M'),
                  ('CP1','CPR3','CPB2','INE001A01011',40,'P','CPDP1','CPPB1','CM','2024-03-09','MARGIN','MAKE','M'),
                  ('CP1','CPR5','CPB1','INE001A01011',70,'P','CPDP1','CPPB1','CM','2024-03-09','MARGIN','MAKE','M'),
                  ('CP1','CPR9','CPB2','INE001A01011',25,'P','CPDP1','CPPB1','CM','2024-03-13','MARGIN','MAKE','M');
                INSERT INTO cidb_mst_holdingtype VALUES ('CP1','P','Pledge','A',1,'0',1,'N','PLEDGE',0,'P'), ('CP1','M','Margin pledge','A',1,'0',1,'N','MARGINPLEDGE',0,'M');
                INSERT INTO cidb_mst_isinmst VALUES ('INE001A01011','Alpha','ACTIVE','EQ','CP1','2000-01-01',NULL,20), ('INE002A01012','Beta','ACTIVE','EQ','CP1','2000-01-01',NULL,20);
                INSERT INTO cidb_trn_segmentactivation VALUES ('CP1','CPB1','CM',1), ('CP1','CPB2','CM',1), ('CP1','CPN1','CM',1), ('CP1','CPN2','CM',1);
                INSERT INTO cidb_mst_firmdetails VALUES ('CP1','2024','CPF','Chitra Pledge Firm','ACTIVE','2024-03-14');");
        }

        /// <summary>
        /// The client range runs from "CP" to "CPZZ", which covers every seeded CP client code.
        /// tcOperation defaults to "P", the holding type of the ordinary pledges.
        /// </summary>
        static DataTable Run(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, out string tcExportfile, out string tcBlankexportfile,
            int tnDaytodaypledge = 0, string tcOperation = "P", string tcClientfilter = "")
        {
            using var loReport = new Sebienreport();
            return loReport.ClientPledgereport(mdDate, loLdcommon, 0, 0, 0, mdDate, tcClientfilter, "CP", "CPZZ", "", "", mdDate, 1, 1, mcPath, out tcExportfile, 1,
                tcOperation, mdDate, 0, mdDate, mdDate, 0, mdDate, 0, tnAngleselection, 0, tnDaytodaypledge, out tcBlankexportfile);
        }

        /// <summary>
        /// Returns 0 when no row matches the client and ISIN.
        /// </summary>
        static decimal Qty(DataTable loTable, string tcClient, string tcIsin) =>
            loTable.Rows.Cast<DataRow>().Where(r => (string)r["CLIENT_CODE"] == tcClient && (string)r["ISIN"] == tcIsin).Sum(r => (decimal)r["PLEDGE_QUANTITY"]);

        [Fact]
        public void Pledges_per_client_and_the_export_file()
        {
            using var loCulture = Db.Culture(); // dates reach the database in English all the same
            var loLdcommon = Db.Login("CP1");
            // Angle 2 gives four rows. CPB1/INE001A01011 is 100 from CPR1, with CPR5 left out by
            // date. CPB1/INE002A01012 is 30, the holding rather than CPR2's 50. CPB2/INE001A01011
            // is 65, which is CPR3's 40 plus CPR9's 25. CPR4 of type M is absent.
            DataTable loTable = Run(loLdcommon, 2, out string lcExportfile, out string lcBlankexportfile);
            Assert.Equal("OK.", loLdcommon.gcErrormessage);
            Assert.Equal(4, loTable.Rows.Count);
            Assert.Equal(100m, Qty(loTable, "CPB1", "INE001A01011"));
            Assert.Equal(30m, Qty(loTable, "CPB1", "INE002A01012"));
            Assert.Equal(65m, Qty(loTable, "CPB2", "INE001A01011"));
            // The export name is the firm's short code from cidb_mst_firmdetails, then
            // CLIENTPLEDGE and the date as ddMMyyyy.
            Assert.Equal(mcPath + "CPF_CLIENTPLEDGE_15032024.csv", lcExportfile);
            string[] laLines = File.ReadAllLines(lcExportfile);
            // The file has five lines for the four result rows.
            Assert.Equal(5, laLines.Length);
            // CPR2's line carries its expiry as dd/MM/yyyy.
            Assert.Contains("CPB1,INE002A01012,30,CPPB1,CPB1,30/06/2024,Y", laLines);
            Assert.Equal(mcPath + "CPF_CLIENTPLEDGE_15032024_BLANK.csv", lcBlankexportfile);
            // The blank export file is created even though it is empty.
            Assert.Empty(File.ReadAllLines(lcBlankexportfile));

            // In day-to-day mode the rows are keyed by the CPN codes instead. CPN2 gets only
            // CPR3's 40, without the reconciliation-only 25. No export file is produced, so
            // lcExportfile is null.
            loTable = Run(Db.Login("CP1"), 1, out lcExportfile, out lcBlankexportfile, tnDaytodaypledge: 1);
            Assert.Equal(100m, Qty(loTable, "CPN1", "INE001A01011"));
            Assert.Equal(40m, Qty(loTable, "CPN2", "INE001A01011"));
            Assert.Null(lcExportfile);
        }

        [Fact]
        public void Client_list_filters_the_clients()
        {
            // The client filter matches the CPB codes in the normal mode and the CPN codes in
            // day-to-day mode.
            DataTable loTable = Run(Db.Login("CP1"), 1, out _, out _, tcClientfilter: "CPB2");
            Assert.Equal(new[] { "CPB2" }, loTable.Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]).Distinct());

            loTable = Run(Db.Login("CP1"), 1, out _, out _, tnDaytodaypledge: 1, tcClientfilter: "CPN2");
            Assert.Equal(new[] { "CPN2" }, loTable.Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]).Distinct());
        }

        [Fact]
        public void Branch_and_sub_office_logins_see_their_branches_pledges_only()
        {
            // A branch login with code CPBR1 sees pledges whose branch is CPBR1, such as CPR1, but
            // not CPBR2's CPR3.
            var loLdcommon = Db.Login("CP1");
            loLdcommon.gcBranchid = "H01";
            loLdcommon.gcBranchcode = "CPBR1";
            var laRefs = Run(loLdcommon, 1, out _, out _).Rows.Cast<DataRow>().Select(r => (string)r["PLEDGE_REFERENCE_NO"]).ToArray();
            Assert.Contains("CPR1", laRefs);
            Assert.DoesNotContain("CPR3", laRefs);

            loLdcommon = Db.Login("CP1");
            // With gnSubho set, the sub-branch list decides visibility. CPBR9 has no pledges, so
            // only CPBR2's CPR3 shows.
            loLdcommon.gcBranchid = "H02";
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "CPBR2", "CPBR9" };
            laRefs = Run(loLdcommon, 1, out _, out _).Rows.Cast<DataRow>().Select(r => (string)r["PLEDGE_REFERENCE_NO"]).ToArray();
            Assert.Contains("CPR3", laRefs);
            Assert.DoesNotContain("CPR1", laRefs);
        }

        [Fact]
        public void Closed_connection_and_empty_operation_return_null_with_their_message()
        {
            var loLdcommon = Db.Login("CP1", tlOpen: false);
            // This message differs from the one the cash equivalent report gives for the same
            // closed-connection case.
            Assert.Null(Run(loLdcommon, 1, out _, out _));
            Assert.Equal("Invalid connection handle..", loLdcommon.gcErrormessage);

            loLdcommon = Db.Login("CP1");
            // An empty operation returns null with a message that starts with the generic prefix.
            // The connection is also cleared.
            Assert.Null(Run(loLdcommon, 1, out _, out _, tcOperation: ""));
            Assert.StartsWith("Sebi backoffice error:", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}

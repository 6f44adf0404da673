/*
 * Integration tests for the pledge digital client filter report. A static constructor clears and
 * re-seeds PD-prefixed rows across the client, transaction, depository, signature and circular
 * tables, and writes a marker file under a temp path. Each test logs in through Db, calls the
 * report through Run, and reads rows back with Scrip. The fixtures are shared by every test, so
 * all of them see the same three clients, PDC1 to PDC3.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace jalletro.Tests
{
    public class PledgedigitalclifilterTests
    {
        /// <summary>
        /// Passed as every date argument. All fixture transactions fall on 10 to 12 March, before
        /// this date.
        /// </summary>
        static readonly DateTime mdDate = new DateTime(2024, 3, 15);
        /// <summary>
        /// A unique temp folder per test run. The trailing slash matters because file paths are
        /// built from it by plain concatenation.
        /// </summary>
        static readonly string mcPath = Path.Combine(Path.GetTempPath(), "PD-" + Guid.NewGuid().ToString("N")) + "/";

        /// <summary>
        /// Runs once before the class is first used, so all tests share one seeding. Deleting the
        /// PD rows first keeps reruns from duplicating them, which would make Scrip's Single throw.
        /// </summary>
        static PledgedigitalclifilterTests()
        {
            // PDC1 trades 100 of PDS1 at ratio 0.5 and has an ALC credit of 30. PDC2 and PDC3 each
            // trade 40 of PDS2. The cidb_mst_txnmstr ids join DP code PDDP1 to either a
            // beneficiary account or a client id. Only PDC1 has a digital signature and a circular
            // row, the one for PDISIN1.
            Db.Exec(@"DELETE FROM cidb_trx_trxfile WHERE cti_txn_clientcode LIKE 'PD%' OR cti_alc_clientcode LIKE 'PD%';
                DELETE FROM cidb_trn_ptyinfo WHERE cti_pty_clientcode LIKE 'PD%'; DELETE FROM cidb_trn_clients WHERE clientcode LIKE 'PD%';
                DELETE FROM cidb_trn_bankinf WHERE cti_pbk_clientcode LIKE 'PD%'; DELETE FROM cidb_trn_dpmast WHERE dpm_dpcode LIKE 'PD%';
                DELETE FROM cidb_mst_mcshmst WHERE cti_mcw_dpid LIKE 'PD%'; DELETE FROM cidb_mst_txnmstr WHERE id LIKE 'PD%';
                DELETE FROM cidb_trn_digitalsign WHERE cti_dtb_clientcode LIKE 'PD%'; DELETE FROM cidb_mst_exccircular WHERE exc_dpcode LIKE 'PD%';
                INSERT INTO cidb_trx_trxfile (cti_txn_myalias, cti_txn_clienttypeid, cti_txn_clientcode, cti_txn_scripcode, cti_txn_tradedquantity, cti_txn_settlementno,
                  cti_txn_settlementtype, cti_txn_sequenceno, cti_txn_trxtypecode, cti_txn_trxno, cti_txn_txndate, cti_txn_billflag, cti_txn_confirmstatus, stampedbuyratio,
                  cti_trx_myalias, cti_trx_clienttypeid, cti_trx_clientcode, cti_trx_scripcode, cti_trx_quantity, cti_trx_settlementno, cti_trx_settlementtype,
                  cti_trx_sequenceno, cti_trx_trxtypecode, cti_trx_trxno, cti_trx_txndate, cti_trx_confirmstatus, cti_trx_dptrxno) VALUES
                  ('PDISIN1','T1','PDC1','PDS1',100,'0','N',1,'PRF','PDT1','2024-03-10',1,0,0.5,'PDISIN1','T1','PDC1','PDS1',100,'0','N',1,'PRF','PDT1','2024-03-10',0,'D1'),
                  ('PDISIN2','T1','PDC2','PDS2',40,'0','N',2,'PRF','PDT2','2024-03-11',1,0,1,'PDISIN2','T1','PDC2','PDS2',40,'0','N',2,'PRF','PDT2','2024-03-11',0,'D2'),
                  ('PDISIN2','T1','PDC3','PDS2',40,'0','N',3,'PRF','PDT3','2024-03-12',1,0,1,'PDISIN2','T1','PDC3','PDS2',40,'0','N',3,'PRF','PDT3','2024-03-12',0,'D3');
                INSERT INTO cidb_trx_trxfile (cti_alc_credit, cti_alc_myalias, cti_alc_clienttypeid, cti_alc_clientcode, cti_alc_scripcode, cti_alc_financialyear,
                  cti_alc_settlementno, cti_alc_settlementtype, cti_alc_trxtypecode) VALUES (30,'PDISIN1','T1','PDC1','PDS1',2024,'0','N','ALC');
                INSERT INTO cidb_trn_ptyinfo (cti_pty_clienttypeid, cti_pty_clientcode, cti_pty_holderclientcode, cti_pty_holderclienttypeid, cti_pty_holderind,
                  cti_pty_settlementno, cti_pty_workertypecode, ssb_cli_subbrokercode) VALUES ('T1','PDC1','PDC1','T1','H','0','W','PDBR1'), ('T1','PDC2','PDC2','T1','H','0','W','PDBR2'),
                  ('T1','PDC3','PDC3','T1','H','0','W','PDBR3');
                INSERT INTO cidb_trn_clients VALUES ('T1','PDC1','PDB1','PDN1','2020-01-01','1900-01-01','1900-01-01',1,'ACTIVE',0),
                  ('T1','PDC2','PDB2','PDN2','2020-01-01','1900-01-01','1900-01-01',1,'ACTIVE',0), ('T1','PDC3','PDB0','PDN0','2020-01-01','1900-01-01','1900-01-01',1,'ACTIVE',0);
                INSERT INTO cidb_trn_bankinf VALUES ('T1','PDC1','V','0','PDDP1','CDSL','PDBEN1','W'), ('T1','PDC2','V','0','PDDP1','CDSL','PDBEN2','W'), ('T1','PDC3','V','0','PDDP1','CDSL','PDBEN3','W');
                INSERT INTO cidb_trn_dpmast VALUES ('PDDP1','Pledge DP','CDSL');
                INSERT INTO cidb_mst_mcshmst VALUES ('PDDP1','CDSL','PDBEN1',2024,'PDBEN1','PDCID1','CLIENT'), ('PDDP1','CDSL','PDBEN2',2024,'PDBEN2','PDCID2','CLIENT'),
                  ('PDDP1','CDSL','PDBEN3',2024,'PDBEN3','PDCID3','CLIENT');
                INSERT INTO cidb_mst_txnmstr VALUES ('PDDP1PDBEN1','2020-01-01',77,'PDPREF1'), ('PDDP1PDBEN2','2020-01-01',0,NULL), ('PDDP1PDBEN3','2020-01-01',0,NULL),
                  ('PDDP1PDCID1','2021-01-01',77,'PDPREF1');
                INSERT INTO cidb_trn_digitalsign VALUES ('PDSIG1','CDSL','PDDP1','PDC1','T1','W','PDBEN1',0,'A','V','YES');
                INSERT INTO cidb_mst_exccircular VALUES ('NO',77,'PDISIN1','BA','PDDP1','PDPREF1','2024-01-01','2024-12-31');");
            Directory.CreateDirectory(mcPath);
            // A marker file whose name joins the report date as 20240315 with scrip PDS1. PDS2
            // gets no such file.
            File.WriteAllText(mcPath + "20240315\\PDS1.dat", "pass");
        }

        /// <summary>
        /// Fixes every date to mdDate and the client range to PD through PDZZ. Only the mode, the
        /// client filter and the provider vary between calls.
        /// </summary>
        static DataTable Run(Ldcommon.ldclasslibrary loLdcommon, int tnDaytodaypledge, string tcClientfilter = "", string tcDigitalprovider = "CDSL")
        {
            // The report is disposed after the call, and the caller keeps only the returned table.
            using var loReport = new Sebienreport();
            return loReport.Sebipledgedigitalclifilter(mdDate, loLdcommon, 0, 0, 0, mdDate, tcClientfilter, "PD", "PDZZ", "", "", tcDigitalprovider, mcPath, null, mdDate, 0, 0,
                tnDaytodaypledge, mdDate, mdDate, 0, "", mdDate, 0, 1, 0, mdDate, 0);
        }

        /// <summary>
        /// Single throws if no row or several rows match. CLI_ISIN holds both ISINs and scrip
        /// codes, since the tests look up both.
        /// </summary>
        static DataRow Scrip(DataTable loTable, string tcScrip) => loTable.Rows.Cast<DataRow>().Single(r => Convert.ToString(r["CLI_ISIN"]) == tcScrip);

        [Fact]
        public void Signed_clients_and_pledged_scrips_in_both_modes()
        {
            using var loCulture = Db.Culture(); // dates reach the database in English all the same
            // Each check must hold both with and without the day-to-day pledge mode.
            foreach (int lnDaytodaypledge in new[] { 0, 1 })
            {
                // A fresh login on each pass, because the report leaves gcConn null (checked at
                // the end of the loop).
                var loLdcommon = Db.Login("PD1");
                DataTable loTable = Run(loLdcommon, lnDaytodaypledge);
                Assert.NotNull(loTable);
                DataRow loSigned = Scrip(loTable, "PDISIN1");
                Assert.Equal("PDSIG1", loSigned["signature"]);
                Assert.Equal("PDCID1", loSigned["CLI_CLIENTID"]);
                Assert.Equal("PD1", loSigned["T_ID"]);
                Assert.Equal(new DateOnly(2020, 1, 1), loSigned["cti_dpd_benaccountopendate"]);
                DataRow loScrip = Scrip(loTable, "PDS1");
                // 100 traded minus the ALC credit of 30 gives 70.
                Assert.Equal(70m, Convert.ToDecimal(loScrip["CLI_QTY"]));
                // The ratio of 0.5 times the 70 remaining gives 35.
                Assert.Equal(35m, Convert.ToDecimal(loScrip["StampedbuyRatio"]));
                Assert.Equal("PDT1", loScrip["cti_txn_trxno"]);
                // YES for PDS1 because its marker file exists. PDS2 has no file, so it expects NO.
                Assert.Equal("YES", loScrip["flagpass"]);
                loScrip = Scrip(loTable, "PDS2");
                // Exactly one PDS2 row of 40 is expected, even though PDC2 and PDC3 each trade 40
                // of it.
                Assert.Equal(40m, Convert.ToDecimal(loScrip["CLI_QTY"]));
                Assert.Equal("NO", loScrip["flagpass"]);
                Assert.Null(loLdcommon.gcConn);
            }
            // NSDL keys the depository master on the client id, CDSL on the beneficiary account.
            DataRow loNsdl = Scrip(Run(Db.Login("PD1"), 0, tcDigitalprovider: "NSDL"), "PDISIN1");
            // With NSDL the row used is the one keyed PDDP1PDCID1, dated 2021 rather than 2020.
            Assert.Equal(new DateOnly(2021, 1, 1), loNsdl["cti_dpd_benaccountopendate"]);
        }

        [Fact]
        public void Client_list_and_branch_login_restrict_the_clients()
        {
            // PDB2 and PDN2 are PDC2's values in the third and fourth cidb_trn_clients columns.
            // Each narrows the report to PDC2, which has no signature row, so only PDS2 is left.
            DataTable loTable = Run(Db.Login("PD1"), 0, "PDB2");
            Assert.Equal(new[] { "PDS2" }, loTable.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["CLI_ISIN"])));
            loTable = Run(Db.Login("PD1"), 1, "PDN2");
            Assert.Equal(new[] { "PDS2" }, loTable.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["CLI_ISIN"])));

            var loLdcommon = Db.Login("PD1");
            // PDBR1 is PDC1's ssb_cli_subbrokercode, so only PDC1's two rows remain.
            loLdcommon.gcBranchid = "S1";
            loLdcommon.gcBranchcode = "PDBR1";
            loTable = Run(loLdcommon, 0);
            // Sorted so that the check does not depend on row order.
            Assert.Equal(new[] { "PDISIN1", "PDS1" }, loTable.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["CLI_ISIN"])).OrderBy(c => c));

            loLdcommon = Db.Login("PD1");
            loLdcommon.gcBranchid = "S1";
            // The sub-HO list spans PDBR1 and PDBR2, but the dealer filter PDX matches no fixture.
            // The result is empty, so the report returns null with this message.
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "PDBR1", "PDBR2" };
            loLdcommon.gnDealerfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "PDX" };
            Assert.Null(Run(loLdcommon, 1));
            Assert.Equal("No Records.", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Closed_connection_returns_null_with_its_message()
        {
            // The login is made without opening a connection, so the report fails before querying.
            var loLdcommon = Db.Login("PD1", tlOpen: false);
            Assert.Null(Run(loLdcommon, 0));
            Assert.Equal("CONNECTION ERROR", loLdcommon.gcErrormessage);
        }
    }
}

/*
 * Checks Sebienreport.DebtorCreditorLedgerbalance against rows seeded for firm DC1. It covers one
 * debtor/creditor row per account, the margin and exclude-bill switches, branch and dealer filters
 * for a branch login, and the closed-connection path. Each run takes a new login from Db.Login,
 * because a finished report leaves gcConn null.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace jalletro.Tests
{
    public class DebtorCreditorLedgerbalanceTests
    {
        static readonly DateTime mdDate = new DateTime(2024, 3, 15);

        static DebtorCreditorLedgerbalanceTests()
        {
            // Runs once per test class. The deletes clear the DC keys first, so a rerun starts
            // from the same rows.
            Db.Exec(@"DELETE FROM ac_ledgertx WHERE firmnumber='DC1'; DELETE FROM ac_billtx WHERE firmnumber='DC1'; DELETE FROM ac_clientbal WHERE firmnumber='DC1';
                DELETE FROM ac_codetx WHERE accountid LIKE 'DC%'; DELETE FROM pldetail WHERE plcode LIKE 'DC%'; DELETE FROM fa_codetx WHERE faid LIKE 'DC%';
                INSERT INTO ac_codetx (accountid, cliname, dealer_team, faid, plcode, activestatus, branchid, firmnumber, dealer) VALUES
                  ('DCA1','Asha','T1','DCF','DCPL',1,'BR1','DC1','D1'), ('DCA2','Bala','T2',NULL,'DCMG',1,'BR2','DC1','D2'),
                  ('DCA3','Chitra','T1',NULL,'DCPL',1,'BR1','DC1','D1'), ('DCA4','Devi','T2',NULL,'DCMG',1,'BR2','DC1','D2');
                INSERT INTO fa_codetx VALUES ('DCF','Family A');
                INSERT INTO pldetail VALUES ('DCMG',1,'LS'), ('DCPL',1,'NR');
                INSERT INTO ac_ledgertx VALUES ('DC1',2024,'DCA1','V1','2024-03-10','BL','D',1000,0,1), ('DC1',2024,'DCA1','V2','2024-03-12','RC','C',300,0,1),
                  ('DC1',2024,'DCA1','V3','2024-03-20','BL','D',200,0,1), ('DC1',2024,'DCA1','V4','2024-03-11','RC','D',999,1,1),
                  ('DC1',2024,'DCA1','V5','2024-03-11','RC','D',77,0,0), ('DC1',2023,'DCA1','V6','2024-03-11','RC','D',50,0,1),
                  ('DC1',2024,'DCA2','V7','2024-03-01','RC','C',500,0,1);
                INSERT INTO ac_billtx VALUES ('DC1','DCA1','B1',20240310,20240318,'D',1000,0), ('DC1','DCA1','B2',20240301,20240305,'D',80,0),
                  ('DC1','DCA1','B3',20240314,20240316,'C',40,0), ('DC1','DCA1','B4',20240314,20240316,'C',9,1);
                INSERT INTO ac_clientbal VALUES ('DC1','DCA3','C',250), ('DC1','DCA4','C',60);");
        }

        /// <summary>
        /// Passes the fixed report date of 15 March 2024 and 1 as the third argument; the report
        /// object is disposed as soon as the table comes back.
        /// </summary>
        static DataTable Run(Ldcommon.ldclasslibrary loLdcommon, int tnMargin = 0, int tnExcludebill = 0)
        {
            using var loReport = new Sebienreport();
            return loReport.DebtorCreditorLedgerbalance(mdDate, loLdcommon, 1, tnMargin, tnExcludebill);
        }

        /// <summary>
        /// Gives null when the account has no row, which the absence checks rely on;
        /// SingleOrDefault throws if two rows ever come back for one account.
        /// </summary>
        static DataRow Row(DataTable loTable, string tcAccount) => loTable.Rows.Cast<DataRow>().SingleOrDefault(r => (string)r["ACCOUNTID"] == tcAccount);

        [Fact]
        public void Debtor_and_creditor_balances_per_client_with_margin_and_bill_switches()
        {
            using var loCulture = Db.Culture("th-TH"); // Buddhist calendar and Thai month names: the dates reach the database as Gregorian English all the same
            var loLdcommon = Db.Login("DC1");
            DataTable loTable = Run(loLdcommon);
            Assert.Equal("OK.", loLdcommon.gcErrormessage);
            DataRow loRow = Row(loTable, "DCA1");
            // Only V1 and V2 of DCA1's ledger rows count, so 1000 - 300 = 700. V3 is dated after
            // 15 March, V6 carries year 2023, and V4 and V5 differ from V1 in their last two
            // columns.
            Assert.Equal(700m, loRow["DEBTORBALANCE"]);
            Assert.Equal(0m, loRow["CREDITORBALANCE"]);
            // B1 falls due on 18 March and counts; B2 fell due on 5 March and does not. On the
            // credit side B3 (40) counts, while B4 (9), set apart by its last column, does not.
            Assert.Equal(1000m, loRow["PENDINGDEBITBILL"]);
            Assert.Equal(40m, loRow["PENDINGCREDITBILL"]);
            Assert.Equal("Family A", loRow["FANAME"]);
            // DCA2 and DCA4 have plcode DCMG and stay out while tnMargin is 0. DCA3 has no ledger
            // rows, so its 250 comes from ac_clientbal.
            Assert.Null(Row(loTable, "DCA2"));
            Assert.Equal(250m, Row(loTable, "DCA3")["CREDITORBALANCE"]);
            Assert.Null(Row(loTable, "DCA4"));
            Assert.Null(loLdcommon.gcConn);

            // This run needs a new open login. tnExcludebill 1 drops DCA1's BL vouchers and leaves
            // only the 300 credit; tnMargin 1 brings in the DCMG accounts, with DCA2's 500 from V7
            // and DCA4's 60 from ac_clientbal.
            loTable = Run(Db.Login("DC1"), tnMargin: 1, tnExcludebill: 1);
            Assert.Equal(0m, Row(loTable, "DCA1")["DEBTORBALANCE"]);
            Assert.Equal(300m, Row(loTable, "DCA1")["CREDITORBALANCE"]);
            Assert.Equal(500m, Row(loTable, "DCA2")["CREDITORBALANCE"]);
            Assert.Equal(60m, Row(loTable, "DCA4")["CREDITORBALANCE"]);
        }

        [Fact]
        public void Branch_login_sees_its_branches_only()
        {
            var loLdcommon = Db.Login("DC1");
            // Login sets gcBranchid to "/". Setting "HB" with gcBranchcode BR2 limits the rows to
            // accounts whose branchid is BR2.
            loLdcommon.gcBranchid = "HB";
            loLdcommon.gcBranchcode = "BR2";
            DataTable loTable = Run(loLdcommon, tnMargin: 1);
            Assert.Null(Row(loTable, "DCA1"));
            Assert.Equal(500m, Row(loTable, "DCA2")["CREDITORBALANCE"]);
            Assert.Null(Row(loTable, "DCA3"));

            loLdcommon = Db.Login("DC1");
            loLdcommon.gcBranchid = "HB";
            // With gnSubho 1 the branches come from gaSubbranchho instead, here BR1 only, so DCA1
            // shows and DCA2 does not.
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "BR1" };
            loTable = Run(loLdcommon, tnMargin: 1);
            Assert.Equal(700m, Row(loTable, "DCA1")["DEBTORBALANCE"]);
            Assert.Null(Row(loTable, "DCA2"));

            loLdcommon = Db.Login("DC1");
            loLdcommon.gcBranchid = "HB";
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "BR1", "BR2" };
            // gnDealerfilter 1 narrows both branches further, to accounts whose dealer is listed
            // in gaSubbranchcode. With D2 listed, DCA2 and DCA4 remain.
            loLdcommon.gnDealerfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "D2" };
            loTable = Run(loLdcommon, tnMargin: 1);
            Assert.Null(Row(loTable, "DCA1"));
            Assert.Equal(500m, Row(loTable, "DCA2")["CREDITORBALANCE"]);
            Assert.Null(Row(loTable, "DCA3"));
            Assert.Equal(60m, Row(loTable, "DCA4")["CREDITORBALANCE"]);
        }

        [Fact]
        public void Closed_connection_returns_null_with_its_message()
        {
            // The closed connection makes the report return null and set this message.
            var loLdcommon = Db.Login("DC1", tlOpen: false);
            Assert.Null(Run(loLdcommon));
            Assert.Equal("Connection should be passed open", loLdcommon.gcErrormessage);
        }
    }
}

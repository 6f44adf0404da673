/*
 * Checks Sebienreport.JalletroLedgerbalance for firm LB1 on 15 March 2024. It covers quantities
 * per client and commodity from sd_flttx, plus em_rmaecl quantities named through glcommodity, the
 * margin and reconciled switches, branch and dealer filters, and the closed-connection path.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace jalletro.Tests
{
    public class LedgerbalanceTests
    {
        static readonly DateTime mdDate = new DateTime(2024, 3, 15);

        static LedgerbalanceTests()
        {
            // Runs once per class; the deletes clear the LB keys first so a rerun seeds the same
            // rows.
            Db.Exec(@"DELETE FROM sd_flttx WHERE firmnumber='LB1'; DELETE FROM em_rmaecl WHERE firmnumber='LB1';
                DELETE FROM ac_codetx WHERE accountid LIKE 'LB%'; DELETE FROM glsymbole WHERE symbol LIKE 'LB%'; DELETE FROM sd_pricetx WHERE symbol LIKE 'LB%';
                DELETE FROM pldetail WHERE plcode LIKE 'LB%'; DELETE FROM glcommodity WHERE symbolid LIKE 'LB%';
                INSERT INTO ac_codetx (accountid, cliname, dealer_team, faid, plcode, activestatus, branchid, dealer) VALUES
                  ('LBA1','Asha','T1',NULL,'LBPL',1,'BR1','D1'), ('LBA2','Bala','T2',NULL,'LBMG',1,'BR2','D2');
                INSERT INTO pldetail VALUES ('LBMG',1,'LS'), ('LBPL',1,'NR');
                INSERT INTO glsymbole VALUES ('LBGOLD','LBG',3,'10'), ('LBSILV','LBS',2,'10');
                INSERT INTO sd_pricetx VALUES ('LBGOLD',2024,'2024-03-15'), ('LBSILV',2024,'2024-03-15');
                INSERT INTO sd_flttx VALUES ('LB1','LBA1','LBGOLD',10,0), ('LB1','LBA1','LBGOLD',5,2), ('LB1','LBA1','LBSILV',7,0), ('LB1','LBA2','LBGOLD',4,1);
                INSERT INTO glcommodity VALUES ('LBC','LBCOPR','Copper',2);
                INSERT INTO em_rmaecl VALUES ('LB1','LBA2','LBC',9);");
        }

        static DataTable Run(Ldcommon.ldclasslibrary loLdcommon, int tnMargin = 0, int tnReconciled = 0)
        {
            using var loReport = new Sebienreport();
            // The second argument is always 0 and the fourth always 1; only tnMargin and
            // tnReconciled vary.
            return loReport.JalletroLedgerbalance(mdDate, 0, loLdcommon, 1, tnMargin, tnReconciled);
        }

        /// <summary>
        /// Sum over no matching rows gives 0, so a 0 assertion holds whether the row is missing or
        /// zero. The (decimal) cast requires QUANTITY to come back as decimal.
        /// </summary>
        static decimal Qty(DataTable loTable, string tcAccount, string tcSymbol) =>
            loTable.Rows.Cast<DataRow>().Where(r => (string)r["ACCOUNTID"] == tcAccount && (string)r["SYMBOL"] == tcSymbol).Sum(r => (decimal)r["QUANTITY"]);

        [Fact]
        public void Balances_per_client_and_commodity_with_margin_and_reconciled_switches()
        {
            using var loCulture = Db.Culture(); // the price date reaches the database in English all the same
            var loLdcommon = Db.Login("LB1");
            DataTable loTable = Run(loLdcommon);
            Assert.Equal("Successful", loLdcommon.gcErrormessage);
            // 10 + 5 from LBA1's two gold rows. LBA2 has plcode LBMG and gets nothing while
            // tnMargin is 0.
            Assert.Equal(15m, Qty(loTable, "LBA1", "LBGOLD"));
            Assert.Equal(7m, Qty(loTable, "LBA1", "LBSILV"));
            Assert.Equal(0m, Qty(loTable, "LBA2", "LBGOLD"));
            Assert.Equal(0m, Qty(loTable, "LBA2", "LBCOPR"));
            Assert.Null(loLdcommon.gcConn);

            loTable = Run(Db.Login("LB1"), tnMargin: 1);
            // With tnMargin 1, LBA2 shows its gold 4 and the 9 from em_rmaecl, whose LBC maps to
            // LBCOPR through glcommodity.
            Assert.Equal(4m, Qty(loTable, "LBA2", "LBGOLD"));
            Assert.Equal(9m, Qty(loTable, "LBA2", "LBCOPR"));

            loTable = Run(Db.Login("LB1"), tnMargin: 1, tnReconciled: 1);
            // With tnReconciled 1 only rows whose last seeded column is nonzero remain: LBA1's
            // gold is 5 rather than 15, its silver is 0, and LBA2's 4 stays.
            Assert.Equal(5m, Qty(loTable, "LBA1", "LBGOLD"));
            Assert.Equal(0m, Qty(loTable, "LBA1", "LBSILV"));
            Assert.Equal(4m, Qty(loTable, "LBA2", "LBGOLD"));
        }

        [Fact]
        public void Branch_login_sees_its_branches_only()
        {
            var loLdcommon = Db.Login("LB1");
            // "/B" with gcBranchcode BR1 limits the rows to BR1, which leaves only LBA1.
            loLdcommon.gcBranchid = "/B";
            loLdcommon.gcBranchcode = "BR1";
            DataTable loTable = Run(loLdcommon, tnMargin: 1);
            Assert.Equal(15m, Qty(loTable, "LBA1", "LBGOLD"));
            Assert.Equal(0m, Qty(loTable, "LBA2", "LBGOLD"));
            Assert.Equal(0m, Qty(loTable, "LBA2", "LBCOPR"));

            loLdcommon = Db.Login("LB1");
            loLdcommon.gcBranchid = "/B";
            loLdcommon.gnSubho = 1;
            // With gnSubho 1 the branches come from gaSubbranchho, here BR2 only, which leaves
            // LBA2 with both of its commodities.
            loLdcommon.gaSubbranchho = new[] { "BR2" };
            loTable = Run(loLdcommon, tnMargin: 1);
            Assert.Equal(0m, Qty(loTable, "LBA1", "LBGOLD"));
            Assert.Equal(4m, Qty(loTable, "LBA2", "LBGOLD"));
            Assert.Equal(9m, Qty(loTable, "LBA2", "LBCOPR"));

            loLdcommon = Db.Login("LB1");
            loLdcommon.gcBranchid = "/B";
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "BR1", "BR2" };
            // The dealer filter over both branches keeps dealer D1 only, which is LBA1.
            loLdcommon.gnDealerfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "D1" };
            loTable = Run(loLdcommon, tnMargin: 1);
            Assert.Equal(15m, Qty(loTable, "LBA1", "LBGOLD"));
            Assert.Equal(0m, Qty(loTable, "LBA2", "LBGOLD"));
            Assert.Equal(0m, Qty(loTable, "LBA2", "LBCOPR"));
        }

        [Fact]
        public void Closed_connection_returns_null_with_its_message()
        {
            var loLdcommon = Db.Login("LB1", tlOpen: false);
            // The closed connection makes the report return null and set this message.
            Assert.Null(Run(loLdcommon));
            Assert.Equal("Connection should be passed open", loLdcommon.gcErrormessage);
        }
    }
}

/*
 * Seeds firm CS1 once, then checks the tables that Sebienreport.CashequivalentSummary returns for
 * angles 1 to 5 on two dates. The static constructor deletes every CS1 row before inserting, so
 * the seed starts the same on each run and is in place before the first test runs. Each test goes
 * through Run, which opens a fresh CS1 login unless one is passed in. Col turns a column into a
 * sorted string array, so the assertions do not depend on row order.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace jalletro.Tests
{
    public class CashequivalentSummaryTests
    {
        /// <summary>
        /// mdDate matches the seeded ntc and ubsnotify transaction day, and mdSaved matches the
        /// fdrinfo lastsavedate, so the two dates select different sources for the angle 4 and 5
        /// reports.
        /// </summary>
        static readonly DateTime mdDate = new DateTime(2024, 12, 10), mdSaved = new DateTime(2024, 12, 11);

        static CashequivalentSummaryTests()
        {
            Db.Exec(@"DELETE FROM security WHERE firmnumber='CS1'; DELETE FROM secmkt WHERE firmnumber='CS1'; DELETE FROM firmcode WHERE firmnumber='CS1';
                DELETE FROM ntc WHERE firmnumber='CS1'; DELETE FROM ubsnotify WHERE firmnumber='CS1'; DELETE FROM commodity_member WHERE firmnumber='CS1';
                DELETE FROM nsccnot WHERE firmnumber='CS1'; DELETE FROM fdrinfo WHERE firmnumber='CS1';
                INSERT INTO security VALUES ('CS1','CSSEC1','Alpha bond','01',1,1,20251231,NULL), ('CS1','CSSEC2','Beta note','02',1,2,20251231,NULL);
                INSERT INTO secmkt VALUES ('CS1','CS9','P1','CSSEC1',101.5,20241210,0,0), ('CS1','CS9','P2','CSSEC2',0,20241210,0,500);
                INSERT INTO firmcode VALUES ('CS1','DTC1',5,'31','00'), ('CS1','DTC3',0,'33','00');
                INSERT INTO commodity_member VALUES ('CS1','CS9','USD','00');
                INSERT INTO nsccnot VALUES ('CS1','CSN1','A'), ('CS1','CSN2','B'), ('CS1','CSU1','U');
                INSERT INTO ntc (firmnumber,commodityfirmnumber,account_id,transdate,ishareswithoutntc,usage_9f,controlnumber,trnamt,tax_code,trans_date,trshare_number,no_of_shares,settle_amt,gross_amt,net_amt)
                  VALUES ('CS1','CS9','33',20241210,0,'U1','CSN1',0,'0','2024-12-10','CSSEC1',100,990,1000,980), ('CS1','CS9','33',20241205,0,'U1','CSN2',0,'0','2024-12-05','CSSEC2',40,390,400,380);
                INSERT INTO ubsnotify (firmnumber,commodityfirmnumber,account_id,nscc_control,inactive,trans_date,income_code,transcode,trshare_number,no_of_shares,settle_amt,gross_amt,net_amt)
                  VALUES ('CS1','CS9','33','CSU1','0','2024-12-10','X','TR','CSSEC2',50,890,900,880);
                INSERT INTO fdrinfo (firmnumber,dg_fdr,prev_security,cumulative_id,lastsavedate,nscc_principal,nscc_posting,usage_9f,trshare_number,trshare_class,shareholder,sharedealer,sharesec,sharebnksec,sharefund,mkt_value,firmcode,custodian_id,account_id,fdr_depositary)
                  VALUES ('CS1','01','CSSEC0','CUM1','2024-12-11','CS1','CS9','U1','CSSEC1','2900',10,20,0,0,0,3000,'DTC1',5,'31','I');");
        }

        /// <summary>
        /// The second date argument is always the day before tdDate, and "CS9" is the commodity
        /// firm used by every seeded secmkt, ntc and ubsnotify row. The report object is disposed
        /// when Run returns, but the table it returned is still used afterwards.
        /// </summary>
        static DataTable Run(int tnAngle, DateTime tdDate, int tnGross = 0, Ldcommon.ldclasslibrary loLdcommon = null)
        {
            using var loReport = new Sebienreport();
            return loReport.CashequivalentSummary(loLdcommon ?? Db.Login("CS1"), tdDate, tdDate.AddDays(-1), 0, 0, 0, tnAngle, 0, "CS9", tnGross, 0, 0);
        }

        /// <summary>
        /// The values are sorted as strings, not numbers, so "1000" comes before "900" and an empty
        /// control comes first in the expected arrays below.
        /// </summary>
        static string[] Col(DataTable loTable, string tcColumn) => loTable.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[tcColumn])).OrderBy(c => c).ToArray();

        [Fact]
        public void Evaluated_price_total_face_and_combination_angles()
        {
            // Angle 1 keeps only CSSEC1, whose secmkt price is 101.5 while CSSEC2's is 0. Angle 2
            // keeps only CSSEC2, whose secmkt row carries 500 in its last column. Angle 3 returns
            // both. The test expects "December" in mert for the 2024-12-10 report date.
            DataTable loTable = Run(1, mdDate);
            Assert.Equal(new[] { "CSSEC1" }, Col(loTable, "trshare_number"));
            Assert.Equal("CS9", loTable.Rows[0]["nscc_posting"]);
            Assert.Equal("31", loTable.Rows[0]["account_id"]);
            Assert.Equal("December", loTable.Rows[0]["mert"]);
            Assert.Equal(new[] { "Beta note" }, Col(Run(2, mdDate), "issuedesc"));
            Assert.Equal(new[] { "Alpha bond", "Beta note" }, Col(Run(3, mdDate), "issuedesc"));
        }

        [Fact]
        public void Bnv_from_the_days_transactions_when_no_run_was_saved()
        {
            // Nothing is saved in fdrinfo for the 10th, so the rows come from that day's ntc
            // control CSN1 and ubsnotify control CSU1. Their action codes A and U are the nsccnot
            // entries for those controls.
            DataTable loTable = Run(4, mdDate);
            Assert.Equal(new[] { "CSN1", "CSU1" }, Col(loTable, "nscc_control"));
            Assert.Equal(new[] { "1000", "900" }, Col(loTable, "gross_amt"));
            Assert.All(loTable.Rows.Cast<DataRow>(), r => Assert.Equal("DTC3", r["dtc_par"]));
            Assert.Equal(new[] { "A", "U" }, Col(loTable, "action_code"));

            // Angle 5 also picks up CSN2, which is dated 2024-12-05, before the report date.
            Assert.Equal(new[] { "CSN1", "CSN2", "CSU1" }, Col(Run(5, mdDate), "nscc_control"));

            // With tnGross set, one extra row appears with a blank control, 30 shares and 3000
            // gross. That gross equals the seeded fdrinfo mkt_value.
            loTable = Run(4, mdDate, tnGross: 1);
            Assert.Equal(new[] { "", "CSN1", "CSU1" }, Col(loTable, "nscc_control"));
            Assert.Equal(new[] { "100", "30", "50" }, Col(loTable, "no_of_shares"));
            Assert.Equal(new[] { "1000", "3000", "900" }, Col(loTable, "gross_amt"));
        }

        [Fact]
        public void Bnv_reads_the_earlier_saved_run()
        {
            // On the 11th the fdrinfo row saved that day is read back, so mkt_value and the
            // multiplier come out as decimals.
            DataTable loTable = Run(4, mdSaved);
            Assert.Equal(new[] { "CSSEC1" }, Col(loTable, "trshare_number"));
            Assert.Equal(3000m, loTable.Rows[0]["mkt_value"]);
            Assert.Equal(1m, loTable.Rows[0]["adrexchratefor_multiplyer"]);
            Assert.Equal(new[] { "CSSEC1" }, Col(Run(5, mdSaved), "trshare_number"));
        }

        [Fact]
        public void Closed_connection_returns_null_with_its_message()
        {
            // tlOpen: false hands over a login whose connection is not open. The report then
            // returns null, sets the message and leaves gcConn null.
            var loLdcommon = Db.Login("CS1", tlOpen: false);
            Assert.Null(Run(1, mdDate, loLdcommon: loLdcommon));
            Assert.Equal("Data connection error. Please contact your Parkway Suite Support Team", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}

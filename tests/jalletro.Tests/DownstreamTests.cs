/*
 * Checks Sebienreport.Downstream for firm DS1, with report date 15 March 2024, a period from 1
 * January and 1 March as the third date. The seed links one cash account's position history to two
 * funds in period 81, along with their fee rows, margin types, an asset management fee, a pricing
 * level and NAV quotations on two dates. The first test expects a single fund row and pins values
 * drawn from several of these tables. The second checks the closed-connection message.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace jalletro.Tests
{
    public class DownstreamTests
    {
        static DownstreamTests()
        {
            // Runs once per class; each DELETE clears the DS keys so that a rerun seeds the same
            // rows again.
            Db.Exec(@"DELETE FROM adv.tbl_portfolio_position_history WHERE firmnumber='DS1'; DELETE FROM adv.dpa_portfolio_header WHERE firmnumber='DS1';
                DELETE FROM adv.tbl_broker_cashaccount WHERE firmnumber='DS1'; DELETE FROM adv.tbl_fund_full_detail WHERE firmnumber='DS1';
                DELETE FROM btbl_period_def WHERE period_id=81; DELETE FROM adv.tbl_fund_management_performance_fees WHERE fund_id IN (8001,8002);
                DELETE FROM adv.tbl_customer_margin_types WHERE customer_id=8001; DELETE FROM adv.tbl_asset_management_fee WHERE firmnumber='DS1';
                DELETE FROM adv.tbl_branch_account WHERE firmnumber='DS1'; DELETE FROM adv.tbl_daily_pricing_level WHERE stock_ex_type='DSE';
                DELETE FROM adv.tbl_investor_nav_quotation WHERE firmnumber='DS1'; DELETE FROM adv.tbl_investor_account_nav_limit WHERE firmnumber='DS1';
                INSERT INTO adv.tbl_portfolio_position_history VALUES (801,'2024-03-10',NULL,2024,'DSCA1','DS1','00001',100);
                INSERT INTO adv.dpa_portfolio_header VALUES ('DSCA1',2024,'DS1','00001');
                INSERT INTO adv.tbl_broker_cashaccount VALUES ('DS1','00001','DSCA1','DSCA1','DSSC');
                INSERT INTO adv.tbl_fund_full_detail VALUES (8001,'DSF1','Growth',1,2,81,'DS1','2024-01-01',1), (8002,'DSF2','Income',2,1,81,'DS1','2024-01-05',1);
                INSERT INTO btbl_period_def VALUES (81,2024,'2024-01-01','2024-12-31');
                INSERT INTO adv.tbl_fund_management_performance_fees (fund_management_performance_fees_id, fund_id, period_id, hurdle_rate, asset_value, return_needed,
                  mgmt_fees_perf, charge_rule) VALUES (1,8001,81,8,10000,500,1,2), (2,8002,81,6,100,0,1,2);
                INSERT INTO adv.tbl_customer_margin_types VALUES (4,8001,'DSW','DSSC',1,'2023-06-01',1), (5,8001,'DSX','DSSC',1,'2024-02-01',1);
                INSERT INTO adv.tbl_asset_management_fee VALUES (5,'DS1','00001','2024-01-01',NULL,0.05);
                INSERT INTO adv.tbl_branch_account VALUES ('DS1','03000097','DSE','DSG',0);
                INSERT INTO adv.tbl_daily_pricing_level VALUES (7,'00001','DSE','DSG');
                INSERT INTO adv.tbl_investor_account_nav_limit VALUES ('DS1','00001','DSBR1','2024-03-08',2024,1), ('DS1','00001','DSBR1','2024-03-12',2024,1);
                INSERT INTO adv.tbl_investor_nav_quotation VALUES (801,'DS1','00001','DSBR1','2024-03-12',2024,'DSS1',10,30), (801,'DS1','00001','DSBR1','2024-03-12',2024,'DSS2',5,20),
                  (801,'DS1','00001','DSBR1','2024-03-12',2024,'000001',7,9), (801,'DS1','00001','DSBR1','2024-03-08',2024,'DSS1',1000,30);");
        }

        static DataTable Run(Ldcommon.ldclasslibrary loLdcommon)
        {
            using var loReport = new Sebienreport();
            // Both tests pass the same three dates and a final 0.
            return loReport.Downstream(loLdcommon, new DateTime(2024, 3, 15), new DateTime(2024, 1, 1), new DateTime(2024, 3, 1), 0);
        }

        [Fact]
        public void Funds_with_a_positive_start_value_less_the_nav_of_their_positions()
        {
            var loLdcommon = Db.Login("DS1");
            DataTable loTable = Run(loLdcommon);
            Assert.NotNull(loTable);
            // Assert.Single fails unless exactly one fund comes back. The seed gives DSF2 an
            // asset_value of 100, against 10000 for DSF1.
            DataRow loRow = Assert.Single(loTable.Rows.Cast<DataRow>());
            Assert.Equal("DSF1", loRow["FUNDCODE"]);
            // 9700 sits 300 below DSF1's seeded asset_value of 10000.
            Assert.Equal(9700m, loRow["VALUE_START_PERIOD"]);
            // 0.05 is the rate in the single adv.tbl_asset_management_fee row for account 00001.
            Assert.Equal(0.05m, loRow["CHARGING_FEE_DAILY"]);
            // Convert.ToInt32 keeps the check independent of the column's numeric type; 7 is the
            // id in the pricing-level row for account 00001.
            Assert.Equal(7, Convert.ToInt32(loRow["DAILY_PRICING_LEVEL_ID"]));
            // Customer 8001 has two margin types, DSW from June 2023 and DSX from February 2024;
            // the expected one is DSX.
            Assert.Equal("DSX", loRow["守機"]);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void Closed_connection_returns_null_with_its_message()
        {
            var loLdcommon = Db.Login("DS1", tlOpen: false);
            Assert.Null(Run(loLdcommon));
            // The parts are joined with Environment.NewLine, so the expected text follows the
            // platform's line ending.
            Assert.Equal("Server not connected" + Environment.NewLine + "Please contact your system" + Environment.NewLine + "administrator", loLdcommon.gcErrormessage);
        }
    }
}

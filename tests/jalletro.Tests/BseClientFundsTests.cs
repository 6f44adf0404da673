/*
 * Checks the BseClientFunds report for firm BS1. For each client and commodity it returns share
 * and money balances, plus a row for the funds held by withdrawal requests. The static constructor
 * clears, then seeds, the omntype operation codes, the bulk share and money holdings, the drf and
 * bodrf requests and their processing dates. Firms BS2 and B'S hold copies of the same BS03
 * withdrawal, so results with a commodity firm number that has an apostrophe can be compared with
 * results for one that has none. Row picks one result row by client and commodity, and the tests
 * check the balances on it.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace jalletro.Tests
{
    public class BseClientFundsTests
    {
        static readonly DateTime mdDate = new DateTime(2024, 3, 15);

        static BseClientFundsTests()
        {
            Db.Exec(@"DELETE FROM omntype WHERE firmnumber IN ('BS1','BS2','B''S'); DELETE FROM ms_cs_bulk_share WHERE firmnumber='BS1'; DELETE FROM ms_cs_bulk_money WHERE firmnumber='BS1';
                DELETE FROM drf WHERE firmnumber IN ('BS1','BS2','B''S'); DELETE FROM bodrf WHERE firmnumber IN ('BS1','BS2','B''S'); DELETE FROM bo WHERE firmnumber='BS1'; DELETE FROM trade WHERE firmnumber='BS1';
                DELETE FROM client_details WHERE firmnumber='BS1'; DELETE FROM procdate WHERE firmnumber='BS1'; DELETE FROM ac_codetx WHERE accountid LIKE 'BS%';
                INSERT INTO omntype VALUES ('BS1','BSD','BSDEPOSIT','N','0',0,1), ('BS1','BSW','BSWITHDRAW','N','0',0,1), ('BS1','BSS','BSSHARE','S','0',0,1), ('BS2','BSW','BSWITHDRAW','N','0',0,1),
                  ('B''S','BSW','BSWITHDRAW','N','0',0,1);
                INSERT INTO trade VALUES ('BS1','BS01','B10',2024,'Gita','BSX','N1','A','E1',1), ('BS1','BS02','B10',2024,'Hari','BSX','N2','A','E2',1), ('BS1','BS03','B20',2024,'Indu','BSX','N3','A','E3',1);
                INSERT INTO bo (firmnumber, accountno, group1) VALUES ('BS1','BS01','CLIENT'), ('BS1','BS02','CLIENT');
                INSERT INTO client_details VALUES ('BS1','BS01'), ('BS1','BS02'), ('BS1','BS03');
                INSERT INTO ac_codetx (firmnumber, accountid, cliname, activestatus, branchid) VALUES ('BS1','BS01','Gita',1,'B10'), ('BS1','BS02','Hari',1,'B10');
                INSERT INTO ms_cs_bulk_share VALUES ('BS1','BS01','B10','BSGOLD','B',20,5,NULL), ('BS1','BS01','B10','BSSILV','B',4,0,NULL);
                INSERT INTO ms_cs_bulk_money VALUES ('BS1','BS02','B10','B',1000,250,'INR'), ('BS1','BS03','B20','B',500,0,'INR');
                INSERT INTO drf (id, firmnumber, accountno, branchno, refno, operation, reference, financialyear, transactiondate, transactiontime, operationapprovaltime,
                  procd, statusmatch, courierretstatus, uccregistered, field2, amtblock, amountdue, commission) VALUES
                  (11,'BS1','BS01','B10','BSR1','BSD','MARGINAMT',2024,'2024-03-01','10:00:00',NULL,NULL,'M','DLV',1,'MAKE',NULL,NULL,NULL),
                  (21,'BS1','BS02','B10','BSR2','BSW','RECOMONEY',2024,'2024-03-10','10:00:00','11/MAR/2024 10:00','2024-03-11','M','DLV',1,NULL,NULL,300,5),
                  (22,'BS1','BS02','B10','BSR3','BSW','PAYOUT',2024,'2024-03-12','11:00:00','12/MAR/2024 09:00','2024-03-12','M','DLV',1,NULL,500,NULL,NULL),
                  (31,'BS2','BS03','B20','BSR4','BSW','RECOMONEY',2024,'2024-03-10','10:00:00','11/MAR/2024 10:00','2024-03-11','M','DLV',1,NULL,NULL,NULL,NULL),
                  (32,'B''S','BS03','B20','BSR5','BSW','RECOMONEY',2024,'2024-03-10','10:00:00','11/MAR/2024 10:00','2024-03-11','M','DLV',1,NULL,NULL,NULL,NULL);
                INSERT INTO bodrf (firmnumber, accountno, refno, reference, transactiondate, statusmatch, uccregistered, branchno, operation, instclient) VALUES
                  ('BS1','BS02','BSR2','RECOMONEY','2024-03-10','M',1,'B10','BSW',0), ('BS2','BS03','BSR4','RECOMONEY','2024-03-10','M',1,'B20','BSW',0),
                  ('B''S','BS03','BSR5','RECOMONEY','2024-03-10','M',1,'B20','BSW',0);
                INSERT INTO procdate VALUES ('BS1','BSR2','2024-03-11'), ('BS1','BSR3','2024-03-12');");
        }

        /// <summary>
        /// tcOperation is a comma-separated list of omntype codes. The other arguments are fixed,
        /// with mdDate passed twice and the year running from 1 January to 31 March 2024.
        /// </summary>
        static DataTable Run(Ldcommon.ldclasslibrary loLdcommon, string tcOperation = "BSD,BSW", string tcCommodityfirmnumber = "")
        {
            using var loReport = new Sebienreport();
            return loReport.BseClientFunds(mdDate, loLdcommon, 1, 0, 1, mdDate, tcOperation, 1, 0, "", "", 0, new DateTime(2024, 1, 1), new DateTime(2024, 3, 31), 1, 1, 0, tcCommodityfirmnumber);
        }

        /// <summary>
        /// Single throws unless exactly one row matches, so each client and commodity pair must
        /// appear only once in the result.
        /// </summary>
        static DataRow Row(DataTable loTable, string tcClient, string tcCommodity) =>
            loTable.Rows.Cast<DataRow>().Single(r => (string)r["CLIENTNUMBER"] == tcClient && (string)r["COMMODITYCODE"] == tcCommodity);

        [Fact]
        public void Share_money_and_blocked_fund_balances_per_client_and_operation()
        {
            using var loCulture = Db.Culture(); // dates reach the database in English all the same
            var loLdcommon = Db.Login("BS1");
            DataTable loTable = Run(loLdcommon);
            Assert.Equal("OK.", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            // The four rows are BS01's BSGOLD and BSSILV, BS02's INR money row, and BS02's "-" row
            // for its withdrawals.
            Assert.Equal(4, loTable.Rows.Count);
            DataRow loGold = Row(loTable, "BS01", "BSGOLD");
            Assert.Equal("BSDEPOSIT", loGold["BPOSRANSACTIONTYPE"]);
            // SHARECODE joins all of BS01's share codes on each of its rows.
            Assert.Equal("BSGOLD,BSSILV", loGold["SHARECODE"]);
            // 15 is BS01's BSGOLD bulk share of 20 less 5, and BSSILV below is 4 less 0.
            Assert.Equal(15m, loGold["SECURITIESSUBJECTED5626"]);
            Assert.Equal(15m, loGold["BUYLIMIT"]);
            Assert.Equal(4m, Row(loTable, "BS01", "BSSILV")["BUYLIMIT"]);
            // 750 is BS02's money of 1000 less 250.
            Assert.Equal(750m, Row(loTable, "BS02", "INR")["BUYLIMIT"]);
            // amount due 300 + commission 5 of the processed money request, and the 500 blocked by the payout
            Assert.Equal(-805m, Row(loTable, "BS02", "-")["SECURITIESSUBJECTED5626"]);
            Assert.Equal("BSWITHDRAW", Row(loTable, "BS02", "-")["BPOSRANSACTIONTYPE"]);
            // an operation code with an apostrophe is a value, not SQL
            Assert.Equal(-805m, Row(Run(Db.Login("BS1"), "BSW,O'BS"), "BS02", "-")["SECURITIESSUBJECTED5626"]);
        }

        [Fact]
        public void Commodity_firm_requests_count_against_the_login_firm_holdings()
        {
            // Without a commodity firm number, BS03's holdings stay out; its withdrawal request
            // belongs to firm BS2.
            Assert.DoesNotContain(Run(Db.Login("BS1")).Rows.Cast<DataRow>(), r => (string)r["CLIENTNUMBER"] == "BS03");
            DataTable loTable = Run(Db.Login("BS1"), tcCommodityfirmnumber: "BS2");
            // With BS2 named, BS03 shows its money of 500 less 0, while BS02 keeps its 750.
            Assert.Equal(500m, Row(loTable, "BS03", "INR")["BUYLIMIT"]);
            Assert.Equal(750m, Row(loTable, "BS02", "INR")["BUYLIMIT"]);
            // a commodity firm number with an apostrophe is a value, not SQL
            Assert.Equal(500m, Row(Run(Db.Login("BS1"), tcCommodityfirmnumber: "B'S"), "BS03", "INR")["BUYLIMIT"]);
        }

        [Fact]
        public void Sub_office_login_leaves_out_other_branches_holdings()
        {
            var loLdcommon = Db.Login("BS1");
            loLdcommon.gcBranchid = "H01";
            loLdcommon.gnSubho = 1;
            // B90 has no seeded clients. BS01, in branch B10, drops out while the message stays
            // "OK.".
            loLdcommon.gaSubbranchho = new[] { "B20", "B90" };
            DataTable loTable = Run(loLdcommon);
            Assert.Equal("OK.", loLdcommon.gcErrormessage);
            Assert.DoesNotContain(loTable.Rows.Cast<DataRow>(), r => (string)r["CLIENTNUMBER"] == "BS01");
        }

        [Fact]
        public void Empty_operation_returns_null_with_its_message()
        {
            var loLdcommon = Db.Login("BS1");
            // A blank operation list makes the report return null, and gcConn is left null even on
            // this early return.
            Assert.Null(Run(loLdcommon, " "));
            Assert.Equal("Reporting operation code empty, can not proceed, please correct.", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}

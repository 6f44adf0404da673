/*
 * Seeds firm CF1 with operation types, clients, bulk share and money balances, fund requests and
 * pool stock. Each test then calls Sebienreport.CommodityClientFunds through Run. Switches on Run
 * turn on bento pool stock, UCC-only filtering or custodian exclusion, and the checks read
 * per-client sums from the returned table. A successful run leaves gcConn null, so every Run call
 * gets a fresh login.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace jalletro.Tests
{
    public class CommodityClientFundsTests
    {
        static readonly DateTime mdDate = new DateTime(2024, 3, 15);

        static CommodityClientFundsTests()
        {
            // Operation CFD is labelled CFDEPOSIT and CFW is labelled CFWITHDRAW. CF02's requests
            // cover several cases: CFR2, CFR4 and CFR6 are approved on or before the report date,
            // while CFR5 is approved on 20 March, after it. CFR6 is the only request with a rate.
            // FIR01 appears only in client_details and has no bo row.
            Db.Exec(@"DELETE FROM omntype WHERE firmnumber='CF1'; DELETE FROM ms_cs_bulk_share WHERE firmnumber='CF1'; DELETE FROM ms_cs_bulk_money WHERE firmnumber='CF1';
                DELETE FROM drf WHERE firmnumber='CF1'; DELETE FROM bodrf WHERE firmnumber='CF1'; DELETE FROM bo WHERE firmnumber='CF1'; DELETE FROM trade WHERE firmnumber='CF1';
                DELETE FROM client_details WHERE firmnumber='CF1'; DELETE FROM procdate WHERE firmnumber='CF1'; DELETE FROM udic_bentosstk WHERE firmnumber='CF1';
                INSERT INTO omntype VALUES ('CF1','CFD','CFDEPOSIT','N','0',0,1), ('CF1','CFW','CFWITHDRAW','N','0',1,1), ('CF1','CFS','CFSHARE','S','0',0,1);
                INSERT INTO trade VALUES ('CF1','CF01','B10',2024,'Chandra','CFX','N1','A','E1',1), ('CF1','CF02','B10',2024,'Devi','CFX','N2','A','E2',0),
                  ('CF1','CF03','B20',2024,'Esha','CFX','N3','A','E3',1), ('CF1','CF04','B10',2024,'Gita','CFX','N4','A','E4',1), ('CF1','FIR01','B10',2024,'Firdaus','CFX','N5','A','E5',1);
                INSERT INTO bo (firmnumber, accountno, group1, dealer) VALUES ('CF1','CF01','CLIENT','CFDL1'), ('CF1','CF02','CLIENT','CFDL2'), ('CF1','CF03','MARGIN A/C','CFDL2');
                INSERT INTO client_details VALUES ('CF1','CF02'), ('CF1','CF04'), ('CF1','FIR01');
                INSERT INTO ms_cs_bulk_share VALUES ('CF1','CF01','B10','CFGOLD','B',12,2,NULL), ('CF1','CF01','B10','CFSILV','B',5,0,NULL), ('CF1','CF03','B20','CFGOLD','B',7,0,NULL);
                INSERT INTO ms_cs_bulk_money VALUES ('CF1','CF02','B10','B',1000,200), ('CF1','CF04','B10','B',400,0), ('CF1','FIR01','B10','B',600,0);
                INSERT INTO drf (id, firmnumber, accountno, branchno, refno, operation, reference, financialyear, transactiondate, transactiontime, operationapprovaltime,
                  procd, statusmatch, courierretstatus, uccregistered, field2, amtblock, amountdue, commission, rate1) VALUES
                  (1,'CF1','CF01','B10','CFR1','CFD','RECOMARGIN',2024,'2024-03-01','10:00:00',NULL,NULL,'M','DLV',1,'MAKE',NULL,NULL,NULL,NULL),
                  (2,'CF1','CF03','B20','CFR3','CFD','RECOCOLLATERAL',2024,'2024-03-02','10:00:00',NULL,NULL,'M','DLV',1,'MAKE',NULL,NULL,NULL,NULL),
                  (3,'CF1','CF02','B10','CFR2','CFW','RECOMONEY',2024,'2024-03-10','10:00:00','11/MAR/2024 10:00','2024-03-11','M','DLV',1,'MAKE',NULL,300,5,NULL),
                  (4,'CF1','CF02','B10','CFR4','CFW','PAYOUT',2024,'2024-03-12','11:00:00','12/MAR/2024 09:00','2024-03-12','M','DLV',1,NULL,500,NULL,NULL,NULL),
                  (5,'CF1','CF02','B10','CFR5','CFW','PAYOUT',2024,'2024-03-14','11:00:00','20/MAR/2024 09:00','2024-03-14','M','DLV',1,NULL,1000,NULL,NULL,NULL),
                  (6,'CF1','CF02','B10','CFR6','CFW','PAYOUT',2024,'2024-03-13','11:00:00','13/MAR/2024 09:00','2024-03-13','M','DLV',1,NULL,700,NULL,NULL,2.5),
                  (7,'CF1','CF04','B10','CFR7','CFW','RECOMONEY',2024,'2024-03-12','16:30:00',NULL,'2024-03-12','M','DLV',1,'MAKE',NULL,NULL,NULL,NULL),
                  (8,'CF1','FIR01','B10','CFR8','CFW','RECOMONEY',2024,'2024-03-12','10:00:00',NULL,'2024-03-12','M','DLV',1,'MAKE',NULL,NULL,NULL,NULL);
                INSERT INTO bodrf (firmnumber, accountno, refno, reference, transactiondate, statusmatch, uccregistered) VALUES
                  ('CF1','CF02','CFR2','RECOMONEY','2024-03-10','M',1), ('CF1','CF02','CFR4','PAYOUT','2024-03-12','M',1),
                  ('CF1','CF04','CFR7','RECOMONEY','2024-03-12','P',1), ('CF1','FIR01','CFR8','RECOMONEY','2024-03-12','P',1);
                INSERT INTO procdate VALUES ('CF1','CFR2','2024-03-11'), ('CF1','CFR7','2024-03-12'), ('CF1','CFR8','2024-03-12');
                INSERT INTO udic_bentosstk VALUES ('CF1','CF03','CFGOLD','2024-02-10','MARGIN','DLV','2024-02-11','CFRT',4), ('CF1','CF01','CFSILV','2024-02-12','MARGIN',NULL,'2024-02-13','CFRT2',0);");
        }

        /// <summary>
        /// The operation is a comma-separated list of omntype codes. The last two dates span the
        /// first quarter of 2024.
        /// </summary>
        static DataTable Run(Ldcommon.ldclasslibrary loLdcommon, string tcOperation = "CFD,CFW", int tnBentopool = 0, int tnOnlyUcc = 0, int tnExcludecustodian = 0)
        {
            using var loReport = new Sebienreport();
            return loReport.CommodityClientFunds(mdDate, loLdcommon, 1, 0, 1, mdDate, tcOperation, 1, 0, "", 1, tnExcludecustodian, tnBentopool,
                new DateTime(2024, 1, 1), new DateTime(2024, 3, 31), tnOnlyUcc);
        }

        static DataRow[] Rows(DataTable loTable, string tcClient) =>
            loTable.Rows.Cast<DataRow>().Where(r => (string)r["CLIENTNUMBER"] == tcClient).ToArray();

        /// <summary>
        /// Returns 0 when the client has no rows or none carry the given commodity.
        /// </summary>
        static decimal Sum(DataTable loTable, string tcClient, string tcColumn, string tcCommodity = null) =>
            Rows(loTable, tcClient).Where(r => tcCommodity == null || (string)r["COMMODITYCODE"] == tcCommodity).Sum(r => Convert.ToDecimal(r[tcColumn]));

        [Fact]
        public void Holdings_and_blocked_funds_per_operation_with_bento_pool_and_ucc_switches()
        {
            var loLdcommon = Db.Login("CF1");
            // CF01's CFGOLD buy limit is 12 minus 2 from its bulk share row, which gives 10. The
            // first row lists all of the client's commodity codes joined by commas.
            DataTable loTable = Run(loLdcommon);
            Assert.Equal("Successfully proccessed.", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            Assert.Equal(10m, Sum(loTable, "CF01", "BUYLIMIT", "CFGOLD"));
            Assert.Equal(5m, Sum(loTable, "CF01", "BUYLIMIT", "CFSILV"));
            Assert.Equal("CFGOLD,CFSILV", Rows(loTable, "CF01")[0]["SHARECODE"]);
            Assert.All(Rows(loTable, "CF01"), r => Assert.Equal("CFDEPOSIT", r["BPOSRANSACTIONTYPE"]));
            Assert.Single(Rows(loTable, "CF03"));
            // CF02: the money balance row and the amounts on hold (amount due 300 + commission 5, block 500), not the request approved after the date
            // nor the one whose rates are valid while its operation validates rates.
            Assert.Equal(2, Rows(loTable, "CF02").Length);
            // The 805 is 300 + 5 + 500, and it is reported as a negative amount.
            Assert.Equal(-805m, Sum(loTable, "CF02", "SECURITIESSUBJECTED5626"));
            Assert.All(Rows(loTable, "CF02"), r => Assert.Equal("CFWITHDRAW", r["BPOSRANSACTIONTYPE"]));
            // CF04's money balance: its request came in the afternoon of a day before the report date. FIR01 is a custodian account, kept unless excluded.
            Assert.Single(Rows(loTable, "CF04"));
            Assert.Single(Rows(loTable, "FIR01"));
            // Setting tnExcludecustodian removes FIR01's row.
            Assert.Empty(Rows(Run(Db.Login("CF1"), tnExcludecustodian: 1), "FIR01"));

            // With the bento pool on, CF03 gains a second row, and its subjected quantity totals
            // 7.
            loTable = Run(Db.Login("CF1"), tnBentopool: 1);
            Assert.Equal(2, Rows(loTable, "CF03").Length);
            Assert.Equal(7m, Sum(loTable, "CF03", "SECURITIESSUBJECTED5626"));
            // pool stock whose courier status is blank
            Assert.Equal(5m, Sum(loTable, "CF01", "SECURITIESSUBJECTED5626", "CFSILV"));

            // UCC-only mode clears CF02's held amounts to 0 but leaves CF01's share buy limit at
            // 10.
            loTable = Run(Db.Login("CF1"), tnOnlyUcc: 1);
            Assert.Equal(0m, Sum(loTable, "CF02", "SECURITIESSUBJECTED5626"));
            Assert.Equal(10m, Sum(loTable, "CF01", "BUYLIMIT", "CFGOLD"));
        }

        [Fact]
        public void Sub_office_login_with_dealer_filter_sees_its_clients_only()
        {
            // The sub-office covers branches B10 and B20, and the dealer filter keeps only dealers
            // in the list. CF01, with dealer CFDL1, stays. CF03, with dealer CFDL2, drops out even
            // though its branch B20 is covered.
            var loLdcommon = Db.Login("CF1");
            loLdcommon.gcBranchid = "HB";
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "B10", "B20" };
            loLdcommon.gnDealerfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "CFDL1", "CFDLX" };
            DataTable loTable = Run(loLdcommon);
            Assert.Equal("Successfully proccessed.", loLdcommon.gcErrormessage);
            Assert.Equal(10m, Sum(loTable, "CF01", "BUYLIMIT", "CFGOLD"));
            Assert.Equal(0m, Sum(loTable, "CF03", "BUYLIMIT"));
        }

        [Fact]
        public void Empty_operation_returns_null_with_its_message()
        {
            var loLdcommon = Db.Login("CF1");
            // An operation that is only a space counts as empty.
            Assert.Null(Run(loLdcommon, tcOperation: " "));
            Assert.Equal("Reporting operation code empty, can not proceed, please correct.", loLdcommon.gcErrormessage);
        }
    }
}

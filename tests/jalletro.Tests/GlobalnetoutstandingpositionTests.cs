/*
 * Checks Sebienreport.globalnetoutstandingposition for firm GN. The report returns a DataSet whose
 * first table holds position detail and whose second holds a per-product summary with a TOTAL row.
 * tnAngle picks the view: 1 for the cash market, 2 for derivatives, 3 for derivatives in converted
 * units, while 4 fails. Seed rows are spread over SCRIP1, SCRIP2, SCRIP3, OSBAL and NEWPOSITION so
 * that the sums per party, exchange segment and product can be traced. A code with an apostrophe
 * checks how code lists are read.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xunit;

namespace jalletro.Tests
{
    public class GlobalnetoutstandingpositionTests
    {
        static readonly DateTime mdDate = new DateTime(2024, 3, 15);

        static GlobalnetoutstandingpositionTests()
        {
            // Runs once per class. The doubled apostrophe inside each SQL literal stores the code
            // GNO'NEIL.
            Db.Exec(@"DELETE FROM SCRIP1 WHERE FIRMNO='GN'; DELETE FROM SCRIP2 WHERE FIRMNO='GN'; DELETE FROM SCRIP3 WHERE FIRMNO='GN';
                DELETE FROM PARAM WHERE FIRMNO='GN'; DELETE FROM CUSTODIAN WHERE FIRMNO='GN'; DELETE FROM CLIENT WHERE CL_CODE LIKE 'GN%';
                DELETE FROM OSBAL WHERE OSCUSTCD='GN'; DELETE FROM NEWPOSITION WHERE FIRMNO='GN';
                INSERT INTO CLIENT VALUES ('GN01','Gopal','PANGN1',NULL,NULL,NULL,'GN01','GB1',NULL,NULL,'g@x.in','U1'), ('GN02','Hema','PANGN2',NULL,NULL,NULL,'GN02','GB1',NULL,NULL,'h@x.in','U1'),
                  ('GNO''NEIL','Neil','PANGN3',NULL,NULL,NULL,'GNO''NEIL','GB1',NULL,NULL,'n@x.in','U1');
                INSERT INTO PARAM VALUES ('GN01','GNINS','GB1','GNHO',NULL,'CL','GN'), ('GN02','GNINS','GB1','GNHO',NULL,'CL','GN'), ('GNO''NEIL','GNINS','GB1','GNHO',NULL,'CL','GN');
                INSERT INTO CUSTODIAN VALUES ('GN01','GN'), ('GN02','GN'), ('GNO''NEIL','GN');
                INSERT INTO SCRIP3 VALUES ('N','101','N','101','N','NORMAL','GN',NULL,NULL,'GNSHARE','EQ','GN01',100,40,1000,400,600,'N','N','2024-03-15','GB1'),
                  ('N','101','N','101','N','NORMAL','GN',NULL,NULL,'GNSHARE','EQ','GN02',10,30,100,300,-200,'N','N','2024-03-15','GB1'),
                  ('N','101','N','101','N','NORMAL','GN',NULL,NULL,'GNSHARE','EQ','GNO''NEIL',8,0,0,0,0,'N','N','2024-03-15','GB1');
                INSERT INTO SCRIP1 VALUES ('N','101','N','101','N','NORMAL','GN',NULL,'CM','E','GNSHARE','GNSHARE','EQ','GN01',25,2500,'N','2024','N','A','2024-03-15',NULL,0,NULL,0),
                  ('M','101','N','101','N','NORMAL','GN',NULL,'FUTURES','F','GNGOLD','GNGOLD','FUT','GN02',4,400,'M','2024','N','A','2024-03-15',NULL,0,'2024-04-30',1);
                INSERT INTO SCRIP2 VALUES ('X','101','N','101','N','NORMAL','GN',NULL,'F','GNUSD','FUT','GN01',3,1,300,100,200,'X','N','2024-03-15','GB1',NULL,0,'2024-03-27',1,1,1,2,1,1,'N'),
                  ('M','101','N','101','N','NORMAL','GN',NULL,'F','GNGOLD','FUT','GN02',6,0,600,0,600,'M','N','2024-03-15','GB1',NULL,0,'2024-04-30',5,2,20,3,1,1,'N');
                INSERT INTO OSBAL VALUES ('N','GN','GN','GNSHARE','GNSHARE','EQ','GN01','GN01','GB1','CR',20,5,200,'C1','1',NULL,0,NULL,'2024-03-15'),
                  ('NSE','GN','GN','GNDEMAT','GNDEMAT','EQ','GN02','GN02','GB1','DR',7,0,70,'DP',NULL,NULL,0,NULL,'2024-03-15');
                INSERT INTO NEWPOSITION VALUES ('N','GN','F','GNFUT','FUT','GB1','A',5,2,50,20,30,'GN01','A1');");
        }

        /// <summary>
        /// Wraps the report's long positional parameter list. Only angle, exchange, book type, firm
        /// filter, client filter, start and end codes and the main filter vary; every date is 15
        /// March 2024.
        /// </summary>
        static DataSet Run(Ldcommon.ldclasslibrary loLdcommon, int tnAngle, string tcExchange, string tcClientfilter = "", string tcStartcode = "", string tcEndcode = "",
            string tcBooktype = "N", string tcFirmfilter = null, string tcMainfilter = "")
        {
            using var loReport = new Sebienreport();
            // A non-null tcFirmfilter also sets the firm-filter flag to 1; null gives 0.
            return loReport.globalnetoutstandingposition(0, tcExchange, 0, tcBooktype, 101, 101, mdDate, mdDate, tcFirmfilter == null ? 0 : 1, tnAngle, 0, "", "", "", 0, "", "", false,
                tcClientfilter, 0, 0, mdDate, tcFirmfilter, loLdcommon, "", "", null, 0, tcStartcode, tcEndcode, "", "", tcMainfilter);
        }

        /// <summary>
        /// Builds the path to the report's source file from this file's compile-time location, so
        /// the error test can open the line that the message names.
        /// </summary>
        static string Source([CallerFilePath] string tcTestfile = "") => Path.Combine(Path.GetDirectoryName(tcTestfile), "..", "..", "src", "jalletro", "Sebienreport.Globalnetoutstandingposition.cs");

        /// <summary>
        /// Sums a column over the rows that pass toWhere, or over all rows. Convert.ToDecimal
        /// accepts any numeric cell type but throws on DBNull, so only filled columns can be summed
        /// this way.
        /// </summary>
        static decimal Sum(DataTable loTable, string tcColumn, Func<DataRow, bool> toWhere = null) =>
            loTable.Rows.Cast<DataRow>().Where(toWhere ?? (r => true)).Sum(r => Convert.ToDecimal(r[tcColumn]));

        /// <summary>
        /// Sums one summary column over the rows of one PRODUCT; a product with no rows gives 0.
        /// </summary>
        static decimal Product(DataTable loSummary, string tcProduct, string tcColumn) => Sum(loSummary, tcColumn, r => (string)r["PRODUCT"] == tcProduct);

        [Fact]
        public void Cash_market_angle_nets_trades_brought_forward_and_balances()
        {
            var loLdcommon = Db.Login("GN");
            DataSet loSet = Run(loLdcommon, 1, "N");
            DataTable loDetail = loSet.Tables["SEBIoutstandingposition"], loSummary = loSet.Tables["SEBIoutstandingpositionsummary"];
            // Even on success gcErrormessage is set, to this text plus the count of detail rows.
            Assert.Equal("IN GLOBALNETOUTSTANDINGPOSITION " + loDetail.Rows.Count, loLdcommon.gcErrormessage);
            // GN01's SCRIP3 row bought 100 and sold 40, which gives 60; GN02's bought 10 and sold
            // 30, which gives -20.
            Assert.Equal(60m, Sum(loDetail, "BALANCE", r => (string)r["PARTYCODE"] == "GN01" && (string)r["SYMBOL"] == "GNSHARE" && Convert.ToDecimal(r["BUYQTY"]) > 0));
            Assert.Equal(-20m, Sum(loDetail, "BALANCE", r => (string)r["PARTYCODE"] == "GN02" && Convert.ToDecimal(r["BUYQTY"]) > 0));
            // The brought-forward total is built from 25 from SCRIP1, 20 from OSBAL's CR row and
            // 30 from NEWPOSITION, with OSBAL's DR row of 7 counted negative.
            Assert.Equal(25m + 20m + 30m - 7m, Sum(loDetail, "BFQTY"));
            Assert.Equal(400m, Sum(loDetail, "FINVALUE"));
            // The summary's RTOT adds up to the same figure as the detail's.
            Assert.Equal(Sum(loDetail, "RTOT"), Sum(loSummary, "RTOT"));
            Assert.Equal(400m, Product(loSummary, "CM", "FINVALUE"));
            Assert.Equal(20m, Product(loSummary, "CM", "BFQTY"));
            Assert.Equal(25m, Product(loSummary, "TOTAL", "BFQTY"));

            // The client filter GN01 drops GN02's NORMAL rows, and CM FINVALUE becomes 600.
            loSet = Run(Db.Login("GN"), 1, "N", tcClientfilter: "GN01");
            Assert.DoesNotContain(loSet.Tables[0].Rows.Cast<DataRow>(), r => (string)r["PARTYCODE"] == "GN02" && (string)r["SETTLEMENTTYPETXT"] == "NORMAL");
            Assert.Equal(600m, Product(loSet.Tables[1], "CM", "FINVALUE"));
        }

        [Fact]
        public void Derivative_angles_list_positions_and_angle_3_converts_into_units()
        {
            // The exchange argument lands inside quotes in a list, so "X','M" names the two
            // segments X and M.
            DataSet loSet = Run(Db.Login("GN"), 2, "X','M");
            DataTable loDetail = loSet.Tables[0], loSummary = loSet.Tables[1];
            // Segment X holds GN01's SCRIP2 row, 3 - 1 = 2. Segment M holds GN02's SCRIP2 row of 6
            // plus the 4 from SCRIP1.
            Assert.Equal(2m, Sum(loDetail, "BALANCE", r => (string)r["EXCSEG"] == "X"));
            Assert.Equal(6m + 4m, Sum(loDetail, "BALANCE", r => (string)r["EXCSEG"] == "M"));
            // 20 - 7 + 4 brought forward. FUTURES FINVALUE is 800, from the SCRIP2 net values 200
            // and 600.
            Assert.Equal(20m - 7m + 4m, Sum(loDetail, "BFQTY"));
            Assert.Equal(800m, Product(loSummary, "FUTURES", "FINVALUE"));
            Assert.Equal(Sum(loDetail, "FNAMT"), Sum(loSummary, "FINVALUE"));
            Assert.Equal(4m, Product(loSummary, "TOTAL", "BFQTY"));
            Assert.Equal(20m, Product(loSummary, "CM", "BFQTY"));

            // Angle 3 turns X's 2 into 1 and M's SCRIP2 6 into 12, while the SCRIP1 quantity of 4
            // stays as it is.
            loDetail = Run(Db.Login("GN"), 3, "X','M").Tables[0];
            Assert.Equal(1m, Sum(loDetail, "BALANCE", r => (string)r["EXCSEG"] == "X"));
            Assert.Equal(12m + 4m, Sum(loDetail, "BALANCE", r => (string)r["EXCSEG"] == "M"));

            // Start and end code GN02 leave only GN02's 600 under FUTURES and nothing in X.
            loSet = Run(Db.Login("GN"), 2, "X','M", tcStartcode: "GN02", tcEndcode: "GN02");
            Assert.Equal(600m, Product(loSet.Tables[1], "FUTURES", "FINVALUE"));
            Assert.Equal(0m, Sum(loSet.Tables[0], "BALANCE", r => (string)r["EXCSEG"] == "X"));

            // The brought-forward rows and totals keep to the login's branch and to the main filter, as angle 1's do.
            var loLdcommon = Db.Login("GN");
            // Every seeded row has branch GB1, so GB2 matches none of them.
            loLdcommon.gcBranchcode = "GB2";
            loSet = Run(loLdcommon, 2, "X','M");
            Assert.DoesNotContain(loSet.Tables[0].Rows.Cast<DataRow>(), r => (string)r["SETTLEMENTTYPETXT"] == "NORMAL");
            Assert.Equal(DBNull.Value, loSet.Tables[1].Select("PRODUCT = 'TOTAL'")[0]["BFQTY"]);
            // tcMainfilter is passed as a SQL condition that keeps GN01, which leaves its 200
            // under FUTURES.
            loSet = Run(Db.Login("GN"), 2, "X','M", tcMainfilter: " AND CLIENT.CL_CODE = 'GN01'");
            Assert.Equal(200m, Product(loSet.Tables[1], "FUTURES", "FINVALUE"));
            Assert.Equal(DBNull.Value, loSet.Tables[1].Select("PRODUCT = 'TOTAL'")[0]["BFQTY"]);
        }

        [Fact]
        public void Codes_with_an_apostrophe_are_taken_as_codes()
        {
            // "GN01','GNO'NEIL" names two codes, and the apostrophe is read as part of the second.
            // GNO'NEIL's buy of 8 appears and GN02 stays out, so CM is 600, as with GN01 alone.
            DataSet loSet = Run(Db.Login("GN"), 1, "N", tcStartcode: "GN01','GNO'NEIL", tcEndcode: "GNO'NEIL");
            Assert.Equal(8m, Sum(loSet.Tables[0], "BALANCE", r => (string)r["PARTYCODE"] == "GNO'NEIL" && Convert.ToDecimal(r["BUYQTY"]) > 0));
            Assert.DoesNotContain(loSet.Tables[0].Rows.Cast<DataRow>(), r => (string)r["PARTYCODE"] == "GN02" && (string)r["SETTLEMENTTYPETXT"] == "NORMAL");
            Assert.Equal(600m, Product(loSet.Tables[1], "CM", "FINVALUE"));
            Assert.Equal(600m, Product(Run(Db.Login("GN"), 2, "X','M", tcStartcode: "GN02','GNO'NEIL", tcEndcode: "GNO'NEIL").Tables[1], "FUTURES", "FINVALUE"));

            // Each list below ends with an extra item holding an apostrophe. That item matches no
            // row, so FUTURES stays at 800, as it is without it.
            Assert.Equal(800m, Product(Run(Db.Login("GN"), 2, "X','M','M'X").Tables[1], "FUTURES", "FINVALUE"));
            Assert.Equal(800m, Product(Run(Db.Login("GN"), 2, "X','M", tcBooktype: "N','N'W").Tables[1], "FUTURES", "FINVALUE"));
            Assert.Equal(800m, Product(Run(Db.Login("GN"), 2, "X','M", tcFirmfilter: "GN','G'N").Tables[1], "FUTURES", "FINVALUE"));
        }

        [Fact]
        public void Closed_connection_or_unknown_angle_returns_null_with_its_message()
        {
            var loLdcommon = Db.Login("GN", false);
            Assert.Null(Run(loLdcommon, 1, "N"));
            // A closed connection gives null and this message, before any query runs.
            Assert.Equal("Error at: Connection state is not open as Database cannot be fetched. Kindly contact Client Support.", loLdcommon.gcErrormessage);
            loLdcommon = Db.Login("GN");
            // Angle 4 gives null and an Oracle ORA-00900 message ending in "LINE -> n". The check
            // below reads line n of the source file and expects a .Fill( call there.
            Assert.Null(Run(loLdcommon, 4, "N"));
            Assert.StartsWith("ERROR at: ORA-00900", loLdcommon.gcErrormessage);
            int lnLine = int.Parse(Regex.Match(loLdcommon.gcErrormessage, @"LINE -> (\d+)$").Groups[1].Value);
            Assert.Contains(".Fill(", File.ReadAllLines(Source())[lnLine - 1]);
        }
    }
}

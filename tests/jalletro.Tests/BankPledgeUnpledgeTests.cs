/*
 * Checks the SebiBankPledge_unpledge report for firm BP, which returns one row per request number
 * of the date, with its depository account, quantity and values. Run passes mdDate and the day
 * before it, and the seed has a close price for each of those two days, so the value shows which
 * price is used. The seed also holds requests that must stay out: R0 from an earlier date, R3
 * ending 'R' where the others end 'A', and R4 with 0 where the others have 1.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace jalletro.Tests
{
    public class BankPledgeUnpledgeTests
    {
        static readonly DateTime mdDate = new DateTime(2024, 3, 15);

        static BankPledgeUnpledgeTests()
        {
            // BPA1 also has an ac_codetx row under firm BQ in branch BR2. The branch test uses it
            // to show that another firm's row does not pull BPA1 into BR2.
            Db.Exec(@"DELETE FROM bankpledge_request WHERE firmnumber='BP'; DELETE FROM bankpledge_account WHERE firmnumber='BP'; DELETE FROM pledgebank WHERE firmnumber='BP';
                DELETE FROM ac_codetx WHERE accountid LIKE 'BP%'; DELETE FROM isin_master WHERE isin LIKE 'INEBP%'; DELETE FROM isin_closeprice WHERE isin LIKE 'INEBP%';
                INSERT INTO ac_codetx (accountid, cliname, activestatus, branchid, firmnumber) VALUES ('BPA1','Asha',1,'BR1','BP'), ('BPA2','Bala',1,'BR2','BP'), ('BPA1','Asha',1,'BR2','BQ');
                INSERT INTO bankpledge_account VALUES ('BP','BPA1','NSDL','IN300001','10000001','V'), ('BP','BPA1','CDSL','12010600','00000011','V'),
                    ('BP','BPA2','CDSL','12010600','00000022','V');
                INSERT INTO pledgebank VALUES ('BP','HDFC','HDFC Bank','IN300999','20000001');
                INSERT INTO isin_master VALUES ('INEBP0000001','BP Steel');
                INSERT INTO isin_closeprice VALUES ('INEBP0000001','NSE','2024-03-14',100), ('INEBP0000001','NSE','2024-03-15',120);
                INSERT INTO bankpledge_request VALUES
                    ('BP','R0',1,'BPA1','INEBP0000001','BKPL',3,'2024-03-10','2024-03-10',1,'HDFC','OPR','old pledge','A'),
                    ('BP','R1',1,'BPA1','INEBP0000001','BKPL',10,'2024-03-15','2024-03-15',1,'HDFC','OPR','loan 1','A'),
                    ('BP','R1',2,'BPA1','INEBP0000001','BKPL',5,'2024-03-15','2024-03-15',1,'HDFC','OPR','loan 1','A'),
                    ('BP','R2',1,'BPA2','INEBP0000001','CDUP',7,'2024-03-15','2024-03-16',1,'HDFC','OPR','release','A'),
                    ('BP','R3',1,'BPA1','INEBP0000001','BKPL',4,'2024-03-15','2024-03-15',1,'HDFC','OPR','rejected','R'),
                    ('BP','R4',1,'BPA2','INEBP0000001','CDUP',6,'2024-03-15','2024-03-15',0,'HDFC','OPR','other exchange','A');");
        }

        static DataTable Run(Ldcommon.ldclasslibrary loLdcommon)
        {
            using var loReport = new Sebienreport();
            return loReport.SebiBankPledge_unpledge(mdDate, mdDate.AddDays(-1), loLdcommon, 1);
        }

        [Fact]
        public void Pledge_and_unpledge_requests_of_the_date_come_back()
        {
            using var loCulture = Db.Culture(); // dates reach the database in English all the same
            var loLdcommon = Db.Login("BP");
            DataTable loTable = Run(loLdcommon);
            Assert.Equal("OK.", loLdcommon.gcErrormessage);
            // R1's two lines, 10 and 5, come back as a single row with P3QUANTITY 15.
            Assert.Equal(new[] { "R1", "R2" }, loTable.Rows.Cast<DataRow>().Select(r => (string)r["TRANSEQNO"]));
            DataRow loPledge = loTable.Rows[0], loUnpledge = loTable.Rows[1];
            // BPA1 has both an NSDL and a CDSL account, and the BKPL row takes the NSDL one.
            // AN_DATE2 comes back as yyyyMMdd.
            Assert.Equal(("BKPL", 15m, "IN300001", "10000001", "20240315", "OPR", "loan 1"), ((string)loPledge["TRANTYPE"], (decimal)loPledge["P3QUANTITY"],
                (string)loPledge["P3DPID"], (string)loPledge["P3CLIENTID"], (string)loPledge["AN_DATE2"], (string)loPledge["P3ENTERBY"], (string)loPledge["P3REMARKS"]));
            // PLEDGEVALUE 1500 is 15 times 100, the 14 March close, and not 120 from the 15th.
            // PLEDGEDBEFORE 3 is R0's earlier quantity, and BANKNAME comes from pledgebank.
            Assert.Equal((1500m, 3m, "HDFC Bank"), ((decimal)loPledge["PLEDGEVALUE"], (decimal)loPledge["PLEDGEDBEFORE"], (string)loPledge["BANKNAME"]));
            // The CDUP row of BPA2 takes its CDSL account, and its AN_DATE2 is the second of R2's
            // two dates, 16 March.
            Assert.Equal(("CDUP", 7m, "12010600", "00000022", "20240316"), ((string)loUnpledge["TRANTYPE"], (decimal)loUnpledge["P3QUANTITY"],
                (string)loUnpledge["P3DPID"], (string)loUnpledge["P3CLIENTID"], (string)loUnpledge["AN_DATE2"]));
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void Branch_and_sub_office_logins_see_their_branches_only()
        {
            var loLdcommon = Db.Login("BP");
            loLdcommon.gcBranchid = "HB";
            loLdcommon.gcBranchcode = "BR2";
            DataTable loTable = Run(loLdcommon);
            // Within BP only BPA2 is in branch BR2, so only R2 remains.
            Assert.Equal("R2", Assert.Single(loTable.Rows.Cast<DataRow>())["TRANSEQNO"]);
            loLdcommon = Db.Login("BP");
            loLdcommon.gcBranchid = "HB";
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "BR2", "BR9" };
            // The sub-HO list of BR2 and BR9 gives the same single row, because BR9 has no
            // clients.
            Assert.Equal("R2", Assert.Single(Run(loLdcommon).Rows.Cast<DataRow>())["TRANSEQNO"]);
        }

        [Fact]
        public void Closed_connection_returns_null_with_its_message()
        {
            var loLdcommon = Db.Login("BP", tlOpen: false);
            Assert.Null(Run(loLdcommon));
            // This report words the closed-connection message differently from the digital client
            // filter report.
            Assert.Equal("Connection should be passed open", loLdcommon.gcErrormessage);
        }
    }
}

/*
 * Checks the Agtsdigitalclifilter report of Sebienreport against fixed data for firm AG, which the
 * static constructor seeds once before any test runs. Each test takes a login from Db.Login, calls
 * the report through Run with mostly fixed arguments, and uses Codes to compare the listed client
 * codes, in order, with the expected list. The seeded customer_selection rows for AG03, AG05 and
 * AG06 appear in no expected list. AG04, which is in client_nonintegrated and not in
 * customer_selection, is listed all the same.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace jalletro.Tests
{
    public class AgtsdigitalclifilterTests
    {
        static readonly DateTime mdDate = new DateTime(2024, 3, 15);
        static readonly string mcFolder = Path.Combine(Path.GetTempPath(), "agtsdigital");

        /// <summary>
        /// The DELETEs run before the INSERTs, so every run of the class starts from the same AG
        /// rows. AGB2 has two branch_code_master rows, 'Branch Two' and 'Old Two', and the first
        /// test uses them to check that only one name reaches the result.
        /// </summary>
        static AgtsdigitalclifilterTests()
        {
            Db.Exec(@"DELETE FROM customer_selection WHERE firm_number='AG'; DELETE FROM scrips_selected WHERE firm_number='AG';
                DELETE FROM client_nonintegrated WHERE firm_number='AG'; DELETE FROM client_master WHERE firm_number='AG';
                DELETE FROM branch_code_master WHERE firm_number='AG'; DELETE FROM firm_master WHERE firm_number='AG';
                INSERT INTO customer_selection VALUES ('AG01','AGB1',10,'T','NSE','N',101,'AG','2024-03-15','EQ','AGS1'), ('AG02','AGB1',5,'T','NSE','N',101,'AG','2024-03-15','EQ','AGS1'),
                  ('AG03','AGB2',0,'T','NSE','N',101,'AG','2024-03-15','EQ','AGS1'), ('AG05','AGB2',4,'BF','NSE','N',101,'AG','2024-03-15','EQ','AGS2'),
                  ('AG06','AGB1',7,'T','NSE','N',101,'AG','2024-04-03','EQ','AGS1'), ('AG08','AGB1',2,'T','N''SE','N',101,'AG','2024-03-15','EQ','AGS1');
                INSERT INTO scrips_selected VALUES ('NSE','N',101,'2024-03-15','EQ','AGS1','AG'), ('NSE','N',101,'2024-04-03','EQ','AGS1','AG'),
                  ('N''SE','N',101,'2024-03-15','EQ','AGS1','AG');
                INSERT INTO client_nonintegrated VALUES ('AG04','Devi','AGD2','Dealer Two','AGB2','PANAG4',3,'NSE','N',101,'AG','T','2024-03-15');
                INSERT INTO client_master VALUES ('AG01','Asha','AGD1','Dealer One','AGB1','PANAG1',NULL,'O','AG','U1','1'), ('AG02','Bala','AGD1','Dealer One','AGB1','PANAG2','b@x.in','C','AG','U1','1'),
                  ('AG03','Chitra','AGD2','Dealer Two','AGB2','PANAG3',NULL,'O','AG','U2','1'), ('AG04','Devi','AGD2','Dealer Two','AGB2','PANAG4','d@x.in','O','AG','U2','1'),
                  ('AG05','Esha','AGD2','Dealer Two','AGB2','PANAG5',NULL,'O','AG','U2','1'), ('AG06','Farah','AGD1','Dealer One','AGB1','PANAG6',NULL,'O','AG','U1','1'),
                  ('AG08','Gauri','AGD1','Dealer One','AGB1','PANAG8',NULL,'O','AG','U1','1');
                INSERT INTO branch_code_master VALUES ('AGB1','Branch One','KEY1','AG','O','2024'), ('AGB2','Branch Two','KEY2','AG','O','2024'), ('AGB2','Old Two','OLD2','AG','O','2023');
                INSERT INTO firm_master VALUES ('AG','Agts Firm');");
            // The report receives this folder as its last argument. AG01.pdf is the only file in
            // it, so the first test expects file_exist "1" for AG01 and "0" for AG02.
            Directory.CreateDirectory(mcFolder);
            File.WriteAllText(Path.Combine(mcFolder, "AG01.pdf"), "signed");
        }

        /// <summary>
        /// Only the arguments the tests vary are parameters here. tdDate defaults to mdDate and is
        /// passed in two places, and the flag before tnAngle is 1 only when tcFirmfilter is not
        /// empty.
        /// </summary>
        static DataTable Run(Ldcommon.ldclasslibrary loLdcommon, int tnAngle, int tnIgnoreExtra = 0, string tcClientfilter = "", string tcStartcode = "",
            string tcEndcode = "", string tcStartname = "", string tcEndname = "", int tnNonemail = 0, DateTime? tdDate = null, string tcExchangecode = "NSE", string tcFirmfilter = "")
        {
            using var loReport = new Sebienreport();
            return loReport.Agtsdigitalclifilter(0, tcExchangecode, 0, "N", 101, 101, tdDate ?? mdDate, tdDate ?? mdDate, tcFirmfilter == "" ? 0 : 1, tnAngle, 0, "", "", "", 0, "",
                "", false, tcClientfilter, tnIgnoreExtra, 0, mdDate, tcFirmfilter, loLdcommon, "", "", null, tnNonemail, tcStartcode, tcEndcode, tcStartname, tcEndname, "", "", mcFolder);
        }

        /// <summary>
        /// Joins client_code in row order, so each assert checks the order of the rows as well as
        /// which clients come back.
        /// </summary>
        static string Codes(DataTable loTable) => string.Join(",", loTable.Rows.Cast<DataRow>().Select(r => (string)r["client_code"]));

        [Fact]
        public void Each_angle_lists_the_selected_clients_with_branch_and_signature_file()
        {
            using var loCulture = Db.Culture(); // dates reach the database in English all the same
            foreach (int lnAngle in new[] { 1, 2, 3 })
            {
                // A fresh login is taken for each angle, because the report leaves gcConn null, as
                // the last assert in the loop expects.
                var loLdcommon = Db.Login("AG");
                DataTable loTable = Run(loLdcommon, lnAngle);
                // Three rows come back even though AGB2 has two names, so the branch lookup does
                // not duplicate AG04.
                Assert.Equal("AG01,AG02,AG04", Codes(loTable));
                DataRow loRow = loTable.Rows[0];
                Assert.Equal("Branch One", loRow["branchname"]);
                Assert.Equal("KEY1", loRow["encoded_key"]);
                Assert.Equal("1", loRow["file_exist"]);
                Assert.Equal("0", loTable.Rows[1]["file_exist"]);
                Assert.Equal(mdDate, loRow["transaction_date"]);
                Assert.Equal("Branch Two", loTable.Rows[2]["branchname"]);
                Assert.Null(loLdcommon.gcConn);
            }
            // tnIgnoreExtra set to 1 drops AG04, the client found only in client_nonintegrated.
            Assert.Equal("AG01,AG02", Codes(Run(Db.Login("AG"), 2, tnIgnoreExtra: 1)));
            // an exchange code with an apostrophe is a value, not SQL; a list takes each of its codes, and so does a firm list
            Assert.Equal("AG08", Codes(Run(Db.Login("AG"), 2, tcExchangecode: "N'SE")));
            // The exchange argument carries NSE and N'SE as one string, so AG08, the client listed
            // for N'SE above, joins the three clients of NSE.
            Assert.Equal("AG01,AG02,AG04,AG08", Codes(Run(Db.Login("AG"), 1, tcExchangecode: "NSE','N'SE", tcFirmfilter: "AG','BS1")));
        }

        [Fact]
        public void Client_filter_ranges_and_nonemail_narrow_the_list()
        {
            Assert.Equal("AG01", Codes(Run(Db.Login("AG"), 1, tcClientfilter: "AG01")));
            Assert.Equal("AG02,AG04", Codes(Run(Db.Login("AG"), 3, tcClientfilter: "AG02,AG04")));
            // The code range keeps both of its ends, AG02 and AG04.
            Assert.Equal("AG02,AG04", Codes(Run(Db.Login("AG"), 1, tcStartcode: "AG02", tcEndcode: "AG04")));
            // The name range from B to C keeps only AG02, the client whose name starts with B.
            Assert.Equal("AG02", Codes(Run(Db.Login("AG"), 2, tcStartname: "B", tcEndname: "C")));
            // tnNonemail set to 1 leaves only AG01, the one listed client whose client_master
            // email is NULL.
            Assert.Equal("AG01", Codes(Run(Db.Login("AG"), 1, tnNonemail: 1)));
            var loLdcommon = Db.Login("AG");
            loLdcommon.gcBranchcode = "AGB2";
            // With branch code AGB2 only AG04 of the three remains; with AGB1, below, AG01 and
            // AG02 remain.
            Assert.Equal("AG04", Codes(Run(loLdcommon, 1)));
            loLdcommon = Db.Login("AG");
            loLdcommon.gcBranchcode = "AGB1";
            Assert.Equal("AG01,AG02", Codes(Run(loLdcommon, 2)));
            loLdcommon = Db.Login("AG");
            loLdcommon.gcBranchid = "H1";
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "AGB1", "AGB9" };
            // With gnSubho at 1 the branches come from gaSubbranchho. AGB9 has no seeded clients,
            // so the result matches the AGB1 login above.
            Assert.Equal("AG01,AG02", Codes(Run(loLdcommon, 2)));
        }

        [Fact]
        public void Closed_connection_or_nothing_selected_returns_null_with_its_message()
        {
            // With false as the second argument the report returns null and sets its own
            // connection message. The bank pledge report words the same case differently.
            var loLdcommon = Db.Login("AG", false);
            Assert.Null(Run(loLdcommon, 1));
            Assert.Equal("Unable to establish connection.", loLdcommon.gcErrormessage);
            loLdcommon = Db.Login("AG");
            // No seeded selection is dated 4 March 2024, so the report returns null rather than an
            // empty table.
            Assert.Null(Run(loLdcommon, 1, tdDate: new DateTime(2024, 3, 4)));
            Assert.Equal("No data available for selection", loLdcommon.gcErrormessage);
        }
    }
}

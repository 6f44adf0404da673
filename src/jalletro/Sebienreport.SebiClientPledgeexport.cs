/*
 * Reads holdings rows from an XML file and writes two comma-separated text files from them into a
 * dated subfolder, returning the rows read, or null after putting a message in the shared error
 * field. The steps run in a fixed order: check the connection, process bitness, input file and
 * output folder; load the XML; query client details; write the first file; fetch a TPIN step
 * record and commit its incremented step; then write the second file with a header, detail lines
 * and a trailer. Both output paths go back through the out parameters. Every exit runs the finally
 * block, which disposes the shared connection and adapter and sets them to null.
 */
using System;
using System.Data;
using System.IO;
using BLL;
using Oracle.ManagedDataAccess.Client;

namespace jalletro
{
    public partial class Sebienreport : BllDisposable
    {
        /// <summary>
        /// Needs an open connection in loLdcommon.gcConn. After the call, whether it succeeds or
        /// fails, that field is null, so each later call needs a fresh connection. On failure, read
        /// loLdcommon.gcErrormessage for the reason.
        /// </summary>
        public DataTable SebiClientPledgeexport(DateTime tdTransactiondate, Ldcommon.ldclasslibrary loLdcommon, string tcFilepath, string tcFilename,
                                                string tcExchangecode, string tcOperation, out string tcExportfile,
                                                out string tcPledgeexportfile, LdAddon.ldclasslibrary loLdAddon)
        {
            string lcSqlstr = string.Empty;
            StreamWriter loStreamwriter = null;
            // The out values must be set before any early return, so both start as null and get a
            // path only once their file has been written.
            tcExportfile = null;
            tcPledgeexportfile = null;

            try
            {
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "XP00007 - Unable to connect to database";
                    return null;
                }
                // A 32-bit process is rejected only on a 64-bit operating system; on a 32-bit
                // system this check passes.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "COM0106 - Please use 64 bit server only.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                if (File.Exists(tcFilename) == false)
                {
                    loLdcommon.gcErrormessage = "XP00029 - Unable file " + tcFilename.Trim() + " to import.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                string lcDir;
                // A blank or whitespace-only path falls back to the user's temp directory.
                if (tcFilepath.Trim() == "")
                    lcDir = Path.GetTempPath();
                else
                    lcDir = tcFilepath.Trim();
                if (Directory.Exists(lcDir) == false)
                {
                    try
                    {
                        Directory.CreateDirectory(lcDir);
                    }
                    catch (Exception e)
                    {
                        var tcLinenumber = string.Empty;
                        var stacktrace = e.StackTrace;
                        if (System.Text.RegularExpressions.Regex.IsMatch(stacktrace, @":line [0-9]+"))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(stacktrace, @":line [0-9]+").Index > 0)
                                tcLinenumber = Convert.ToString(
                                    System.Text.RegularExpressions.Regex.Match(stacktrace, @":line [0-9]+").Value.Substring(6));
                        }
                        // The stack-trace line number worked out above is not used in this
                        // message; only the message and raw stack trace get logged.
                        loLdcommon.gcErrormessage = "XP00008 - Error in creating folder " + lcDir + " to import.";
                        loLdcommon.WriteToErrorLog("6067", e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, ",", lcSqlstr);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                DataTable ldtTransactions = new DataTable();
                // ReadXml builds the columns from the file itself, so the names read below
                // (BALANCE, demat_accid, isin_code, participant fields, expirydt and others) must
                // be present in the XML.
                ldtTransactions.ReadXml(tcFilename);
                if (ldtTransactions.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "XP00029 - Unable file " + tcFilename.Trim() + " to import. No data exists.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                DataTable ldtTransactions1 = new DataTable();
                lcSqlstr = string.Empty;
                // Lists every client with its PAN, name and a related institution name. The
                // institution is found through the firm's charges_sheet_n entry with intcode '12'
                // for the current financial year, firm and exchange; the outer joins keep clients
                // that have no match.
                lcSqlstr = "select client.clientcode demat_accid,nvl(client.penno,'') pan,";
                lcSqlstr = lcSqlstr + " client.clientname trading_account_name,";
                lcSqlstr = lcSqlstr + " instname related_party_name from client left outer join ";
                lcSqlstr = lcSqlstr + " client1 on client.party_code=client1.party_code left outer join ";
                lcSqlstr = lcSqlstr + " (SELECT seg_fin_year,segmentcode,firmnumber,exchangecode,nvl(";
                lcSqlstr = lcSqlstr + "  (SELECT instpayoutid FROM charges_sheet_n where";
                lcSqlstr = lcSqlstr + " charges_sheet_n.seg_fin_year=:FINYEAR";
                lcSqlstr = lcSqlstr + " and charges_sheet_n.firmnumber=:FIRMNUMBER";
                lcSqlstr = lcSqlstr + " and charges_sheet_n.exchangecode=:EXCHANGECODE";
                lcSqlstr = lcSqlstr + " and intcode='12'),'') instpayoutid from firms) firms on firms.firmnumber=client1.firm_n ";
                lcSqlstr = lcSqlstr + " left outer join institution on institution.instpayoutid=firms.instpayoutid";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("FINYEAR", loLdcommon.gcFinancialyear);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("FIRMNUMBER", loLdcommon.gcFirmnumber);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("EXCHANGECODE", tcExchangecode);
                loLdcommon.moDataadapter.Fill(ldtTransactions1);

                var tcPanno = string.Empty;

                long lnI = 1;
                string lcFilepath = string.Empty;
                // Both outcomes give the same layout: lcDir, then the date as ddMMMyyyy in the
                // current culture, then subfolder 01, then the file name. The second file later
                // goes into this same folder.
                if (tcOperation.Substring(0, 1) == "Y")
                    lcFilepath = Path.Combine(lcDir, tdTransactiondate.ToString("ddMMMyyyy"), lnI.ToString().PadLeft(2, '0'), "S2ST.txt");
                else
                    lcFilepath = Path.Combine(lcDir, tdTransactiondate.ToString("ddMMMyyyy"), lnI.ToString().PadLeft(2, '0'), "S2ST.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(lcFilepath));

                // Any file left by an earlier run for the same date is removed before writing.
                if (File.Exists(lcFilepath))
                {
                    File.Delete(lcFilepath);
                }

                // tcNoofRecords counts all input rows, while tcCount counts only the lines
                // written; both go into the stats call.
                var tcNoofRecords = ldtTransactions.Rows.Count;
                var tcCount = 0;
                loStreamwriter = new StreamWriter(lcFilepath);
                for (int i = 0; i <= ldtTransactions.Rows.Count - 1; i++)
                {
                    // Negative balances are written here as well; only zero balances are skipped.
                    if (Convert.ToDouble(ldtTransactions.Rows[i]["BALANCE"]) != 0) //print transactions with not 0 balance
                    {
                        // Single quotes are doubled so an account id containing a quote does not
                        // break the DataTable.Select filter expression.
                        DataRow[] laClient = ldtTransactions1.Select("demat_accid = '" + Convert.ToString(ldtTransactions.Rows[i]["demat_accid"]).Trim().Replace("'", "''") + "'");
                        tcPanno = laClient.Length != 0 ? Convert.ToString(laClient[0]["pan"]).Trim() : string.Empty;
                        // When no client matches, the PAN is empty and PadLeft turns it into
                        // "00000"; a 10-character PAN is left unchanged.
                        loStreamwriter.WriteLine(tcPanno.Trim().PadLeft(5, '0') + "," + Convert.ToString(ldtTransactions.Rows[i]["isin_code"]).Trim() + ","
                        + Convert.ToString(ldtTransactions.Rows[i]["demat_accid"]).Trim() + "," +
                        Convert.ToString(ldtTransactions.Rows[i]["BALANCE"]).Trim() +
                        ",," + tdTransactiondate.ToString("dd-MM-yyyy") + ",NSDL-MPLG," + Convert.ToString(ldtTransactions.Rows[i]["isin_code"]).Trim() + ",");
                        tcCount++;
                    }
                }
                tcExportfile = lcFilepath;

                if (loStreamwriter != null)
                    loStreamwriter.Close();

                // Stores the file's name, record counts, byte size and write time under type
                // "POA".
                loLdcommon.setUserImportFilesstat(DateTime.Now, "POA", lcFilepath, ",", ",", 0, tcNoofRecords, tcCount, new FileInfo(lcFilepath).Length,
                   File.GetLastWriteTime(lcFilepath), 0, 0);
                


                loLdcommon.gcErrormessage = "";
                // Only a message starting with "0-" counts as success here. Any other message is
                // left as it is for the caller, and the method cleans up and returns null.
                DataTable ldtTpin = loLdAddon.getslipbook(1, 1, "", "NSDL_TPIN", "", loLdcommon);
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "0-")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (loStreamwriter != null)
                        loStreamwriter.Dispose();
                    loStreamwriter = null;
                    if (ldtTransactions1 != null)
                        ldtTransactions1.Dispose();
                    ldtTransactions1 = null;
                    if (ldtTpin != null)
                        ldtTpin.Dispose();
                    ldtTpin = null;
                    lcSqlstr = null;
                    if (ldtTransactions != null)
                        ldtTransactions.Dispose();
                    ldtTransactions = null;
                    return null;
                }
                if (ldtTpin.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "XP00053 - TPIN not availabes in user journal master";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (loStreamwriter != null)
                        loStreamwriter.Dispose();
                    loStreamwriter = null;
                    if (ldtTransactions1 != null)
                        ldtTransactions1.Dispose();
                    ldtTransactions1 = null;
                    if (ldtTpin != null)
                        ldtTpin.Dispose();
                    ldtTpin = null;
                    lcSqlstr = null;
                    if (ldtTransactions != null)
                        ldtTransactions.Dispose();
                    ldtTransactions = null;
                    return null;
                }
                // The next TPIN is the last number plus the step. For example, last_n 100 and
                // step_n 5 give 105, which prefixes every line of the second file.
                long lnTpinno = Convert.ToInt32(ldtTpin.Rows[0]["last_n"]) + Convert.ToInt32(ldtTpin.Rows[0]["step_n"]);
                var tcStep = Convert.ToInt32(ldtTpin.Rows[0]["step_n"]);
                // The incremented step (6 in the example above) is kept in the row so the update
                // below can read it as the LNO parameter.
                ldtTpin.Rows[0]["step_n"] = Convert.ToInt32(ldtTpin.Rows[0]["step_n"]) + 1;


                using OracleCommand loUpdcommand = loLdcommon.gcConn.CreateCommand();
                using OracleCommand loUpdcommand1 = loLdcommon.gcConn.CreateCommand();
                loUpdcommand1.CommandType = CommandType.Text;
                using OracleTransaction loTrans = loLdcommon.gcConn.BeginTransaction(); // disposed uncommitted, it rolls back
                loUpdcommand1.Transaction = loTrans;
                // Writes the new step back to the row that matches the fetched steptypecode and
                // financial year. The create and modify dates are written again using the values
                // that were read.
                loUpdcommand1.CommandText = "update ac_step_rev_log set step_n=:LNO, create_by=:CREATEBY, create_dt=:CREATEDATE,";
                loUpdcommand1.CommandText += " modify_dt=:MODIFYDATE where steptypecode = :STEPCODE";
                loUpdcommand1.CommandText += " and seg_fin_year=:FINYEAR";
                OracleParameter loParapcdt5 = loUpdcommand1.Parameters.Add("LNO", Convert.ToInt32(ldtTpin.Rows[0]["step_n"]));
                loUpdcommand1.Parameters.Add("CREATEBY", loLdcommon.gcFirmnumber);
                OracleParameter loParapcdt7 = loUpdcommand1.Parameters.Add("CREATEDATE", ldtTpin.Rows[0]["create_dt"]);
                loUpdcommand1.Parameters.Add("MODIFYDATE", ldtTpin.Rows[0]["modify_dt"]);
                OracleParameter loParapcdt8 = loUpdcommand1.Parameters.Add("STEPCODE", ldtTpin.Rows[0]["steptypecode"]);
                OracleParameter loParapcdt9 = loUpdcommand1.Parameters.Add("FINYEAR", ldtTpin.Rows[0]["seg_fin_year"]);

                loUpdcommand1.ExecuteNonQuery();

                // The commit happens before the second file is written, so a later failure, such
                // as a bad expiry date, does not undo the step increment.
                loTrans.Commit();



                //create file

                lnI = 1;
                lcFilepath = string.Empty;
                // Uses the same dated folder that was created for the first file, so no further
                // directory creation is needed.
                lcFilepath = Path.Combine(lcDir, tdTransactiondate.ToString("ddMMMyyyy"), lnI.ToString().PadLeft(2, '0'), "H2MER.txt");

                if (File.Exists(lcFilepath))
                {
                    File.Delete(lcFilepath);
                }

                tcNoofRecords = ldtTransactions.Rows.Count;
                tcCount = 0;
                loStreamwriter = new StreamWriter(lcFilepath);
                loStreamwriter.WriteLine("TYPE01");
                // The header takes participant fields from the first row only, which exists
                // because empty input was rejected earlier. The count is padded to five digits, so
                // 42 rows become "00042", and ",".PadLeft(2) adds a space before the comma.
                loStreamwriter.WriteLine(lnTpinno.ToString().Trim().PadLeft(7, '0') + "," + Convert.ToString(ldtTransactions.Rows[0]["participant_acc_no"]).Trim() + Convert.ToString(ldtTransactions.Rows[0]["participant_id"]).Trim() + 
                    tcNoofRecords.ToString().Trim().PadLeft(5, '0') + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + DateTime.Now.ToString("HH:mm:ss") + ",".PadLeft(2, ' '));

                var lnSerino = 1;
                Double lnTotalholdings = 0;
                for (int i = 0; i <= ldtTransactions.Rows.Count - 1; i++)
                {
                    // Unlike the first file, only strictly positive balances go into this file.
                    if (Convert.ToDouble(ldtTransactions.Rows[i]["BALANCE"]) > 0)
                    {
                        // Balances are scaled by 1000 and zero-padded to 15 characters, so 12.5
                        // becomes "000000000012500". A fraction left after scaling would keep its
                        // decimal point in the output.
                        var lnBalance = (Math.Abs(Convert.ToDouble(ldtTransactions.Rows[i]["BALANCE"])) * 1000).ToString().Trim();

                        lnTotalholdings = lnTotalholdings + Math.Abs(Convert.ToDouble(ldtTransactions.Rows[i]["BALANCE"]));

                        lnBalance = lnBalance.PadLeft(15, '0');

                        // The expiry must be exactly dd/MM/yyyy. Any other form throws a
                        // FormatException, which the catch below turns into an error and a null
                        // result.
                        DateTime ldExpiryDate = DateTime.ParseExact(Convert.ToString(ldtTransactions.Rows[i]["expirydt"]), "dd/MM/yyyy", new System.Globalization.CultureInfo("en-us"));

                        // Each detail line holds the TPIN (7 digits), a serial number (5 digits,
                        // starting at 00001), the ISIN padded to 12, the scaled balance, the
                        // transaction and expiry dates, location and exchange ids, the reference
                        // padded to 20, and fixed comma and space fillers.
                        loStreamwriter.WriteLine(lnTpinno.ToString().Trim().PadLeft(7, '0') + "," + lnSerino.ToString().Trim().PadLeft(5, '0') + "," + ",".PadLeft(2, ' ')
                        + Convert.ToString(ldtTransactions.Rows[i]["isin_code"]).Trim().PadRight(12, ' ') + lnBalance
                        + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + ",".PadLeft(1, ' ') + ldExpiryDate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture)
                        + Convert.ToString(ldtTransactions.Rows[i]["strecuritylocation"]).Trim() + Convert.ToString(ldtTransactions.Rows[i]["athexchangeid"]).Trim()
                        + ",".PadRight(8, ' ') + ",".PadRight(20, ' ') + Convert.ToString(ldtTransactions.Rows[i]["reference_no"]).Trim().PadRight(20, ' ')
                        + ",1" + ",".PadRight(8, ' '));
                        // lnSerino ends one higher than the number of detail lines, which is why
                        // the check below compares it with 1.
                        lnSerino++;
                        tcCount++;
                    }
                }
                if (lnSerino != 1) // user to generate clientpledge file when pledge transactions available
                {

                    // The trailer total is the unscaled sum of the written balances, scaled once
                    // here. For example, 12.5 and 3 sum to 15.5, which is written as
                    // "000000000015500".
                    string lnBalance = (lnTotalholdings * 1000).ToString().Trim();
                    lnBalance = lnBalance.PadLeft(15, '0');

                    // The trailer writes the total twice, separated by fixed runs:
                    // ",".PadRight(45,'0') is a comma followed by 44 zeros.
                    loStreamwriter.WriteLine(lnTpinno.ToString().Trim().PadLeft(7, '0') + "SEQINTR" + ",".PadRight(6, ' ') + ",".PadRight(45, '0')
                        + lnBalance + ",".PadRight(60, '0') + lnBalance);
                    loStreamwriter.WriteLine("TYPE01");
                }
                tcPledgeexportfile = lcFilepath;

                if (loStreamwriter != null)
                    loStreamwriter.Close();

                // Stores the second file's stats under type "CLP", using the same count arguments
                // as the first.
                loLdcommon.setUserImportFilesstat(DateTime.Now, "CLP", lcFilepath, ",", ",", 0, tcNoofRecords, tcCount, new FileInfo(lcFilepath).Length, File.GetLastWriteTime(lcFilepath), 0, 0);

                // An empty error message signals success to the caller.
                loLdcommon.gcErrormessage = "";

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                if (loStreamwriter != null)
                    loStreamwriter.Dispose();
                loStreamwriter = null;
                if (ldtTransactions1 != null)
                    ldtTransactions1.Dispose();
                ldtTransactions1 = null;
                if (ldtTpin != null)
                    ldtTpin.Dispose();
                ldtTpin = null;
                lcSqlstr = null;

                // Returns the XML input table, not the client query; the caller finds both output
                // files through tcExportfile and tcPledgeexportfile.
                return ldtTransactions;

            }
            catch (Exception e)
            {
                var tcLinenumber = 0;
                var stacktrace = e.StackTrace;
                if (System.Text.RegularExpressions.Regex.IsMatch(stacktrace, @":line [0-9]+"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(stacktrace, @":line [0-9]+").Index > 0)
                        tcLinenumber = Convert.ToInt32(
                            System.Text.RegularExpressions.Regex.Match(stacktrace, @":line [0-9]+").Value.Substring(6));
                }
                loLdcommon.gcErrormessage = "XP00007 - " + e.Message + Environment.NewLine + "Error in " +
                    System.Reflection.MethodBase.GetCurrentMethod().Name + " at line " + tcLinenumber;
                // A writer left open by an exception is closed so that the partly written file is
                // flushed and released.
                if (loStreamwriter != null)
                    loStreamwriter.Close();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The user id and login IP are joined together in a single argument, and the last
                // SQL text that was built is logged with the error.
                loLdcommon.WriteToErrorLog("6067", e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstr);
                return null;
            }
            finally
            {
                // Runs after every return above as well, so the shared adapter and connection
                // never survive the call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}

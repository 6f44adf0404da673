/*
 * Writes one CSV report file per report-type code configured for the firm and exchange, filling
 * each with the rows of a supplied XML file, and returns the list of files it created. The shared
 * connection held on loLdcommon is checked first, then the setup parameters and two Oracle lookups
 * (report types and the current session start date) run through loLdcommon.moDataadapter, which is
 * replaced for each query. Each report type picks a file name and header, then every XML row is
 * written as one comma-joined line. On every path the finally block disposes the adapter and the
 * connection and sets both to null, so callers must open a new connection afterwards.
 */
using System;
using System.Data;
using System.Net.Mail;
using System.IO;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Net.Mime;
using Oracle.ManagedDataAccess.Client;

namespace jalletro
{
    public partial class Sebienreport : BLL.BllDisposable
    {
        /// <summary>
        /// Returns "OK" on success and null on any failure, with the reason left in
        /// loLdcommon.gcErrormessage; tblFilename receives one cfile_name row per file written.
        /// </summary>
        public string ExportCommodityclientfunds(Ldcommon.ldclasslibrary loLdcommon, string tcFilepath, string tcXmlfilename, DateTime tdTransactiondate, out DataTable tblFilename, string tcExchangecode)
        {
            string lcFilepath, lcSql, lcReturn;
            DataTable tblXml, tblRecon;
            StreamWriter loStreamwriter = null;

            // The out table is null on the early failure exits, so callers should test it before
            // reading rows.
            tblFilename = null;
            try
            {
                lcFilepath = string.Empty;            

                #region 	*** Check the connection status
                // The connection must already be open; this method never opens it, yet it closes
                // and disposes it on every exit.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Please open the database connection.";                  
                    lcReturn = null;
                    goto END;
                }
                #endregion

                #region 	*** Check C++ Dll(32 & 64 bit) built only run in same operating system (32 or 64 bit)
                // Only a 32-bit process on a 64-bit OS is rejected; a 64-bit process, or any
                // process on a 32-bit OS, passes.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Please Contact the administrator, You are trying with 32-bit FOLDER .dll in 64-bit OS(TRIED TO load Folder x86 in X64 PLATFORM) and vice versa.";                        
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        lcReturn = null;
                        goto END;
                    }
                }
                #endregion

                #region 	*** Check XML File available
                if (File.Exists(tcXmlfilename) == false)
                {
                    loLdcommon.gcErrormessage = "XmlFile (" + tcXmlfilename.Trim() + ") Not found.";                    
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    lcReturn = null;
                    goto END;
                }
                #endregion

                tblXml = new DataTable();
                // ReadXml fills both the schema and the rows from the file, so the column names
                // used below (funsub, balance, segment and the rest) must appear in the XML.
                tblXml.ReadXml(tcXmlfilename);

                #region 	*** Check Output file path 
                // A blank or whitespace-only path falls back to the user's temp folder.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }
                #endregion

                #region 	***** Get filename to export from pk_reconciliations *****
                tblFilename = new DataTable();
                // The 1=0 filter returns no rows, so Fill only builds an empty table with a single
                // cfile_name string column.
                lcSql = "select cast(null as varchar2(500)) cfile_name from dual where 1=0";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblFilename);

                tblRecon = loLdcommon.getsetupparameters(1, 5);
                // getsetupparameters reports success through gcErrormessage, which must begin with
                // "OK"; anything else aborts, keeping the message it set.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    tblXml?.Dispose();
                    tblFilename?.Dispose();
                    tblRecon?.Dispose();

                    tblXml = null;
                    tblFilename = null;
                    tblRecon = null;
                    lcReturn = null;
                    goto END;
                }

                DataTable tblReporttype = new DataTable();
                lcSql = string.Empty;
                // Each row returned is one report type for this firm and exchange, so zero rows
                // means no files are written but the method still returns "OK".
                lcSql = "select rc.i_type from pk_reconciliations rc";
                lcSql = lcSql + " where rc.firmnumber=:firmnumber";
                lcSql = lcSql + " and rc.exchangecode=:exchangecode";
                // The previous adapter and its command are disposed before a new adapter takes the
                // shared field.
                loLdcommon.moDataadapter.SelectCommand.Dispose();
                loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("exchangecode", tcExchangecode));
                loLdcommon.moDataadapter.Fill(tblReporttype);

                DataTable tblFinancialmonth = new DataTable();
                lcSql = string.Empty;
                // Looks for today's session start date for the 'TOT' division in the current
                // financial year; only the first row is used below, and an empty result drops the
                // start date from the FP and AC file names.
                lcSql = "select ss.session_startdate from slsessionheader ss";
                lcSql = lcSql + " left join slfinancialheader sf on(sf.trxkey = ss.financialheaderkey)";
                lcSql = lcSql + " where ss.division_code='TOT' and sf.firmnumber=:firmnumber";
                lcSql = lcSql + " and trunc(ss.session_startdate)=to_date(sysdate,'dd-mon-yy') and sf.financialyear=:financialyear";
                lcSql = lcSql + " and exchangecode=:exchangecode";
                loLdcommon.moDataadapter.SelectCommand.Dispose();
                loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("financialyear", loLdcommon.gcFinancialyear));
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("exchangecode", tcExchangecode));
                loLdcommon.moDataadapter.Fill(tblFinancialmonth);

                #endregion

                #region 	*** To write to file

                // Each pass produces exactly one file and one tblFilename row, in the order the
                // query returned the types.
                for (int lnCount = 0; lnCount <= tblReporttype.Rows.Count - 1; lnCount++)
                {
                    string lcFilename = string.Empty;

                    switch (Convert.ToString(tblReporttype.Rows[lnCount]["I_TYPE"]).Trim())
                    {
                        case "FS":
                            lcFilename = lcFilepath + Path.DirectorySeparatorChar + "ONHANDFUNDBAL_" + tdTransactiondate.ToString("yyyy-MM-dd") + ".csv";
                            break;
                        case "FP":
                            // With a session row the name becomes
                            // PROFITLOSSREALISED_<start>-<transaction date>.csv, both dates in
                            // yyyy-MM-dd form; without one only the transaction date is used.
                            if(tblFinancialmonth.Rows.Count!=0)
                                lcFilename = lcFilepath + Path.DirectorySeparatorChar + "PROFITLOSSREALISED_" + Convert.ToDateTime(tblFinancialmonth.Rows[0]["session_startdate"]).ToString("yyyy-MM-dd") + "-" + tdTransactiondate.ToString("yyyy-MM-dd")+".csv";
                            else
                                lcFilename = lcFilepath + Path.DirectorySeparatorChar + "PROFITLOSSREALISED_"  + tdTransactiondate.ToString("yyyy-MM-dd")+".csv";
                            break;
                        case "AC":
                            // AC names use dd-MM-yyyy instead of the yyyy-MM-dd used by the other
                            // report types.
                            if(tblFinancialmonth.Rows.Count!=0)
                                lcFilename = lcFilepath + Path.DirectorySeparatorChar + "ACTIVETRADERSCOUNT_" + Convert.ToDateTime(tblFinancialmonth.Rows[0]["session_startdate"]).ToString("dd-MM-yyyy") + "-" + tdTransactiondate.ToString("dd-MM-yyyy") + ".csv";
                            else
                                lcFilename = lcFilepath + Path.DirectorySeparatorChar + "ACTIVETRADERSCOUNT_" + tdTransactiondate.ToString("dd-MM-yyyy") + ".csv";
                            break;
                        case "CF":
                            lcFilename = lcFilepath + Path.DirectorySeparatorChar + "DIVISIONFUNDBAL_" + tdTransactiondate.ToString("yyyy-MM-dd") + ".csv";
                            break;
                        case "FI":
                            lcFilename = lcFilepath + Path.DirectorySeparatorChar + "FUNDOUTFLOW_" + tdTransactiondate.ToString("yyyy-MM-dd") + ".csv";
                            break;
                        // An unrecognised code leaves lcFilename empty, and it is still added to
                        // tblFilename and passed to the StreamWriter.
                        default:
                            break;
                    }

                    DataRow drFilename = tblFilename.NewRow();
                    drFilename["cfile_name"] = lcFilename;
                    tblFilename.Rows.Add(drFilename);

                    // StreamWriter overwrites any existing file with the same name.
                    loStreamwriter = new StreamWriter(lcFilename);
                    string lcDate = string.Empty;

                    // Only FS, FP and AC get a header line; CF and FI files start directly with
                    // data rows.
                    switch (Convert.ToString(tblReporttype.Rows[lnCount]["I_TYPE"]).Trim())
                    {
                        case "FS":
                            loStreamwriter.WriteLine("Date,Cash Balance,Collateral Value");
                            // The FS header is followed by a blank line before the data.
                            loStreamwriter.WriteLine("");
                            // lcDate prefixes each data row for FS and FP only; for CF and FI it
                            // stays empty, so those rows begin with funsub.
                            lcDate = tdTransactiondate.ToString("yyyy-MM-dd") + ",";
                            break;
                        case "FP":
                            loStreamwriter.WriteLine("Date,FunSub,Type,Balance");
                            lcDate = tdTransactiondate.ToString("yyyy-MM-dd") + ",";
                            break;
                        case "AC":
                            loStreamwriter.WriteLine("Date,Filler1,Filler2,Filler3,Seg1");
                            break;
                        default:
                            break;
                    }

                    for (int lnCnt = 0; lnCnt <= tblXml.Rows.Count - 1; lnCnt++)
                    {
                        // AC rows always begin with the transaction date and add inst_type and
                        // pledgesetdate before exchangecode, giving eleven fields against eight
                        // (or nine with a date) for the other types.
                        if (Convert.ToString(tblReporttype.Rows[lnCount]["I_TYPE"]).Trim() == "AC")
                        {
                            loStreamwriter.WriteLine(tdTransactiondate.ToString("yyyy-MM-dd") + "," + Convert.ToString(tblXml.Rows[lnCnt]["funsub"]).Trim() + "," + Convert.ToString(tblXml.Rows[lnCnt]["mtm_fundsflag"]).Trim() + "," + Convert.ToString(tblXml.Rows[lnCnt]["balance"]).Trim() + "," + Convert.ToString(tblXml.Rows[lnCnt]["filler1"]).Trim() + "," + Convert.ToString(tblXml.Rows[lnCnt]["filler2"]).Trim() + "," + Convert.ToString(tblXml.Rows[lnCnt]["segment"]).Trim()
                                + "," + Convert.ToString(tblXml.Rows[lnCnt]["cb_bs"]).Trim() + "," + Convert.ToString(tblXml.Rows[lnCnt]["inst_type"]).Trim() + "," + Convert.ToString(tblXml.Rows[lnCnt]["pledgesetdate"]).Trim() + "," + Convert.ToString(tblXml.Rows[lnCnt]["exchangecode"]).Trim());
                        }
                        else
                        {
                            // Fields are trimmed and joined with commas without quoting, so a
                            // value that itself contains a comma shifts the columns after it.
                            loStreamwriter.WriteLine(lcDate + Convert.ToString(tblXml.Rows[lnCnt]["funsub"]).Trim() + "," + Convert.ToString(tblXml.Rows[lnCnt]["mtm_fundsflag"]).Trim() + "," + Convert.ToString(tblXml.Rows[lnCnt]["balance"]).Trim() + "," + Convert.ToString(tblXml.Rows[lnCnt]["filler1"]).Trim() + "," + Convert.ToString(tblXml.Rows[lnCnt]["filler2"]).Trim() + "," + Convert.ToString(tblXml.Rows[lnCnt]["segment"]).Trim()
                                + "," + Convert.ToString(tblXml.Rows[lnCnt]["cb_bs"]).Trim() + "," + Convert.ToString(tblXml.Rows[lnCnt]["exchangecode"]).Trim());
                        }
                    }

                    //Close the File
                    if (loStreamwriter != null) { loStreamwriter.Close(); }
                    // The writer is set to null after each file so the catch block does not close
                    // a writer that has already been closed.
                    loStreamwriter?.Dispose();
                    loStreamwriter = null;
                }

                #endregion

                #region  *** To Dispose objects assigned

                // The local tables are cleared and disposed here on the success path; tblFilename
                // is left alone because the caller receives it.
                lcSql = null;
                tblXml?.Rows?.Clear();
                tblXml?.Dispose();
                tblXml = null;

                tblReporttype?.Rows?.Clear();
                tblReporttype?.Dispose();
                tblReporttype = null;

                tblFinancialmonth?.Rows?.Clear();
                tblFinancialmonth?.Dispose();
                tblFinancialmonth = null;

                tblRecon?.Rows?.Clear();
                tblRecon?.Dispose();
                tblRecon = null;
                #endregion

                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                lcReturn = "OK";
            }
            catch (Exception loe)
            {
                int lnLinenumber = 0;
                // The line number is taken from the first ":line N" in the stack trace, which is
                // present only when debug symbols are available; otherwise it stays 0.
                if (Regex.IsMatch(loe.StackTrace, ":line [0-9]+"))
                {
                    if (Regex.Match(loe.StackTrace, ":line [0-9]+").Index > 0)
                    {
                        lnLinenumber = Convert.ToInt32(Regex.Match(loe.StackTrace, ":line [0-9]+").Value.Substring(6));
                    }
                }
                loLdcommon.gcErrormessage = "Exception in " + loe.Message + System.Environment.NewLine + "Method: " + MethodBase.GetCurrentMethod().Name + " line: " + lnLinenumber.ToString();
                // Closing an open writer here releases the partly written file before the error is
                // logged.
                if (loStreamwriter != null) { loStreamwriter.Close(); }
                //Error Write in Log              
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loe.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, "");
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                lcReturn = null;
                goto END;

            }
            finally
            {
                // The finally block runs on every exit, including the goto jumps out of the try,
                // so the shared adapter and connection are always disposed and set to null.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

        // Every exit path meets here with lcReturn set to either "OK" or null.
        END:
            return lcReturn;
        }
    }
}

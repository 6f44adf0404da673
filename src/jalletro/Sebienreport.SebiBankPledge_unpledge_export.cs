/*
 * Reads pledge and unpledge rows from an XML table file and writes two text exports. Rows whose
 * TRANTYPE starts with "BK" go to a pipe-delimited file. Other rows with positive quantity go to a
 * comma-separated "CDSL_" file. Before each file is written, a slip-book row ("SLIPW2", then
 * "SLIPBO") is fetched through loLdAddon.getslipbook; its slip number is LSERIALNO + P2_RCDCNT,
 * and P2_RCDCNT is incremented and committed. Outcome is reported in loLdcommon.gcErrormessage
 * ("0-" on success); the shared connection is closed, disposed and nulled in finally, so each call
 * needs a freshly opened connection.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;
using System.Globalization;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using BLL;

namespace jalletro
{
	public partial class Sebienreport : BLL.BllDisposable
	{
        /// <summary>
        /// tcFilename is the XML input and tcFilepath the output folder. Both out paths start as
        /// null. tcExportfile is set only when at least one positive "BK" row exists.
        /// tcCdslexportfile is set whenever the run reaches the second export.
        /// </summary>
        public System.Data.DataTable SebiBankPledge_unpledge_export(DateTime tdTransactiondate, Ldcommon.ldclasslibrary loLdcommon, 
            string tcFilepath, string tcFilename, out string tcExportfile, LdAddon.ldclasslibrary loLdAddon, out string tcCdslexportfile)
        {
            var lcSqlstring = String.Empty;
            System.IO.StreamWriter sw = null;
            var oCmd = loLdcommon.gcConn.CreateCommand();
            tcExportfile = null;
            tcCdslexportfile = null;
            try
            {
                // The caller must hand over an open connection; code "2" returns at once, and
                // finally still disposes the connection.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "2";
                    return null;
                }
                else if (System.Environment.Is64BitOperatingSystem)
                {
                    if (System.Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "-1";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // A missing input file is reported with its trimmed name between pipes.
                if (File.Exists(tcFilename) == false)
                {
                    loLdcommon.gcErrormessage = "fileNamenotfound|" + tcFilename.Trim() + "|";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                string lcOutputfilepath;
                // A blank or whitespace-only output path falls back to the user's temp folder.
                if (tcFilepath.Trim() == "")
                {
                    lcOutputfilepath = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcOutputfilepath = tcFilepath.Trim();
                }

                if (System.IO.Directory.Exists(lcOutputfilepath) == false)
                {
                    try
                    {
                        // A folder that cannot be created is logged and reported as
                        // "OutoutFilepathisnotvalid|<path>|".
                        System.IO.Directory.CreateDirectory(lcOutputfilepath);
                    }
                    catch (Exception ex)
                    {
                        if (Regex.IsMatch(ex.StackTrace, @":line \d+$"))
                        {
                            if (Regex.Match(ex.StackTrace, @":line \d+$").Index > 0)
                            {
                                Convert.ToString(Regex.Match(ex.StackTrace, @":line \d+$").Value.Substring(6));
                            }
                        }
                        loLdcommon.gcErrormessage = "OutoutFilepathisnotvalid|" + lcOutputfilepath + "|";
                        loLdcommon.WriteToErrorLog("InitData()", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, String.Empty, lcSqlstring);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                var ladtinputfile = new DataTable();
                // The rows need the columns P3QUANTITY, TRANTYPE, P3DPID, P3CLIENTID, AN_DATE2,
                // TRANSEQNO, P3ENTERBY and P3REMARKS. A file DataTable.ReadXml cannot load throws
                // into the catch block.
                ladtinputfile.ReadXml(tcFilename);
                // An empty table stops the run before any slip number is taken; sw is still null
                // here.
                if (ladtinputfile.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "fileNamenotfound|" + tcFilename.Trim() + "|"   + "  Nodataexists";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (sw != null)
                    {
                        sw.Dispose();
                        sw = null;
                    }
                    lcSqlstring = null;
                    if (oCmd != null)
                    {
                        oCmd.Parameters.Clear();
                        oCmd.Dispose();
                        oCmd = null;
                    }
                    if (ladtinputfile != null)
                    {
                        ladtinputfile.Dispose();
                        ladtinputfile = null;
                    }
                    return null;
                }
                var lnFromslipno = 1;
                // getslipbook reports success by leaving gcErrormessage starting with "0-". A
                // message under two characters makes Substring throw, which ends in the catch
                // block.
                DataTable ladtSlipbook = loLdAddon.getslipbook(1, 1, "", "SLIPW2", "", loLdcommon);
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "0-")
                {
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (sw != null)
                    {
                        sw.Dispose();
                        sw = null;
                    }
                    lcSqlstring = null;
                    if (ladtSlipbook != null)
                    {
                        ladtSlipbook.Dispose();
                        ladtSlipbook = null;
                    }
                    if (oCmd != null)
                    {
                        oCmd.Parameters.Clear();
                        oCmd.Dispose();
                        oCmd = null;
                    }
                    if (ladtinputfile != null)
                    {
                        ladtinputfile.Dispose();
                        ladtinputfile = null;
                    }
                    return null;
                }
                if (ladtSlipbook.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "SLIPBOOKnotsetup";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (sw != null)
                    {
                        sw.Dispose();
                        sw = null;
                    }
                    lcSqlstring = null;
                    if (ladtSlipbook != null)
                    {
                        ladtSlipbook.Dispose();
                        ladtSlipbook = null;
                    }
                    if (oCmd != null)
                    {
                        oCmd.Parameters.Clear();
                        oCmd.Dispose();
                        oCmd = null;
                    }
                    if (ladtinputfile != null)
                    {
                        ladtinputfile.Dispose();
                        ladtinputfile = null;
                    }
                    return null;
                }
                // Slip number = serial base + counter; for LSERIALNO 5000 and P2_RCDCNT 12 the
                // slip is 5012 and the counter saved back is 13.
                lnFromslipno = Convert.ToInt32(ladtSlipbook.Rows[0]["LSERIALNO"]) + Convert.ToInt32(ladtSlipbook.Rows[0]["P2_RCDCNT"]);
                var lnNextslipno = Convert.ToInt32(ladtSlipbook.Rows[0]["P2_RCDCNT"]);
                ladtSlipbook.Rows[0]["P2_RCDCNT"] = Convert.ToInt32(ladtSlipbook.Rows[0]["P2_RCDCNT"])
                    + 1;
                oCmd.Dispose();
                oCmd = loLdcommon.gcConn.CreateCommand();
                oCmd.CommandType = System.Data.CommandType.Text;
                OracleTransaction transaction = null;
                // The counter update is committed on its own before any file is written. The slip
                // number stays consumed even if a later step fails or no "BK" row exists.
                transaction = loLdcommon.gcConn.BeginTransaction();
                oCmd.Transaction = transaction;
                // The row is located by firm number plus the serial id, slip type, serial number
                // and book number read from the fetched slip-book row.
                oCmd.CommandText = "UPDATE SLIPBOOK SET P2_RCDCNT = :p2rcdcnt ";
                oCmd.CommandText += "WHERE LITEMNORM = :firmnumber and LSERIALID = :serialid ";
                oCmd.CommandText += "and LSLIPTYPE = :sliptype  and lserialno = :serialno and LBOOKNO = :bookno ";
                oCmd.Parameters.Add("p2rcdcnt", Convert.ToInt32(ladtSlipbook.Rows[0]["P2_RCDCNT"]));
                oCmd.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                oCmd.Parameters.Add("serialid", ladtSlipbook.Rows[0]["LSERIALID"]);
                oCmd.Parameters.Add("sliptype", ladtSlipbook.Rows[0]["LSLIPTYPE"]);
                oCmd.Parameters.Add("serialno", ladtSlipbook.Rows[0]["LSERIALNO"]);
                oCmd.Parameters.Add("bookno", ladtSlipbook.Rows[0]["LBOOKNO"]);
                oCmd.ExecuteNonQuery();
                transaction.Commit();
                long lnSeqno = 1;
                var lcFilename = String.Empty;
                // Name is "77054" + yyMMdd + "BFC00001" + "01" + ".txt", since lnSeqno is 1. An
                // existing file of that name is deleted, so a rerun for the same date overwrites
                // it.
                lcFilename = Path.Combine(lcOutputfilepath, "77054" + tdTransactiondate.ToString("yyMMdd") + "BFC00001" + lnSeqno.ToString().PadLeft(2, '0') + ".txt");
                if (File.Exists(lcFilename) == true)
                {
                    File.Delete(lcFilename);
                }
                long lnTfrno = 0;
                long lnUnfrno = 0;
                // Counts "BK" rows with positive quantity for the header. A TRANTYPE shorter than
                // two characters after trimming makes Substring throw.
                for (int row = 0; row <= ladtinputfile.Rows.Count - 1; row++)
                {
                    if ((Convert.ToDouble(ladtinputfile.Rows[row]["P3QUANTITY"]) > 0))
                    {
                        if ((Convert.ToString(ladtinputfile.Rows[row]["TRANTYPE"]).Trim().Substring(0, 2) == "BK"))
                        {
                            lnTfrno = lnTfrno + 1;
                        }
                    }
                }
                double lnQty = 0;
                int lnEntryno = 1;
                // With no qualifying rows this file is neither created nor recorded.
                if (lnTfrno != 0)
                {
                    sw = new StreamWriter(lcFilename);
                    sw.WriteLine("01");
                    // Header: 7-digit slip (5012 gives "0005012"), "|", DP id and client id from
                    // the first input row whether or not it is a "BK" row, 5-digit row count,
                    // yyMMdd, current HHmmss, two spaces.
                    sw.WriteLine((lnFromslipno.ToString().Trim().PadLeft(7, '0')) + "|" + (Convert.ToString(ladtinputfile.Rows[0]["P3DPID"]).Trim()) + (Convert.ToString(ladtinputfile.Rows[0]["P3CLIENTID"]).Trim()) + (lnTfrno.ToString().Trim().PadLeft(5, '0')) + (tdTransactiondate.ToString("yyMMdd")) + (DateTime.Now.ToString("HHmmss")) + (String.Empty.PadLeft(2, ' ')));
                    for (int row = 0; row <= ladtinputfile.Rows.Count - 1; row++)
                    {
                        if ((Convert.ToDouble(ladtinputfile.Rows[row]["P3QUANTITY"]) > 0))
                        {
                            if ((Convert.ToString(ladtinputfile.Rows[row]["TRANTYPE"]).Trim().Substring(0, 2) == "BK"))
                            {
                                // Quantity is scaled by 1000 and left-padded to 15 digits: 25
                                // becomes "000000000025000". Its current-culture ToString keeps a
                                // decimal separator if the product is fractional, for example
                                // 2.0005 gives "2000.5".
                                var lnAmount = Convert.ToDouble(ladtinputfile.Rows[row]["P3QUANTITY"]) * 1000;
                                var lcChar = lnAmount.ToString().Trim();
                                lnQty = lnQty + Convert.ToDouble(ladtinputfile.Rows[row]["P3QUANTITY"]);
                                lcChar = lcChar.PadLeft(15, '0');
                                // AN_DATE2 must be exactly yyyyMMdd or ParseExact throws.
                                var ltDate2 = DateTime.ParseExact(Convert.ToString(ladtinputfile.Rows[row]["AN_DATE2"]), "yyyyMMdd", new CultureInfo("en-US"));
                                // Detail fields follow one another without separators after the
                                // two pipes. PadRight never truncates, so a TRANSEQNO over 12 or
                                // remarks over 20 characters shift every later field.
                                sw.WriteLine(((lnFromslipno.ToString().Trim().PadLeft(7, '0')) + "|" + (lnEntryno.ToString().Trim().PadLeft(5, '0')) + "|" + (String.Empty.PadLeft(2, ' ')) + (Convert.ToString(ladtinputfile.Rows[row]["TRANSEQNO"]).Trim().PadRight(12, ' ')) + (lcChar) + (tdTransactiondate.ToString("yyMMdd")) + (String.Empty.PadLeft(1, ' ')) + (ltDate2.ToString("yyMMdd")) + (Convert.ToString(ladtinputfile.Rows[row]["TRANTYPE"]).Trim()) + (Convert.ToString(ladtinputfile.Rows[row]["P3ENTERBY"]).Trim()) + (String.Empty.PadRight(8, ' ')) + (String.Empty.PadRight(20, ' ')) + (Convert.ToString(ladtinputfile.Rows[row]["P3REMARKS"]).Trim().PadRight(20, ' ')) + ("0.0.0.0") + (String.Empty.PadRight(8, ' '))));
                                lnEntryno = lnEntryno + 1;
                            }
                        }
                    }
                    // Trailer: slip, "0-", six spaces, 45 zeros, the scaled total, 60 zeros and
                    // the total again. A total quantity of 40 gives "000000000040000" twice.
                    if (lnEntryno != 1)
                    {
                        var lnTotal = lnQty * 1000;
                        var lcChar = lnTotal.ToString().Trim();
                        lcChar = lcChar.PadLeft(15, '0');
                        sw.WriteLine((lnFromslipno.ToString().Trim().PadLeft(7, '0')) + "0-" + (String.Empty.PadRight(6, ' ')) + ("0".PadRight(45, '0')) + (lcChar) + ("0".PadRight(60, '0')) + (lcChar));
                        sw.WriteLine("01");
                    }
                    tcExportfile = lcFilename;
                    if (sw != null)
                    {
                        sw.Close();
                    }
                    // Logs the export with its size and write time; lnUnfrno is still 0 here.
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "EXPORT", lcFilename, String.Empty, String.Empty, 0, lnTfrno, lnUnfrno, new System.IO.FileInfo(lcFilename).Length, System.IO.File.GetLastWriteTime(lcFilename), 0, 0);
                }
                ladtSlipbook = new DataTable();
                lnFromslipno = 1;
                // The second export takes its slip number from the "SLIPBO" book, with the same
                // checks as the first.
                ladtSlipbook = loLdAddon.getslipbook(1, 1, "", "SLIPBO", "", loLdcommon);
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "0-")
                {
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (sw != null)
                    {
                        sw.Dispose();
                        sw = null;
                    }
                    lcSqlstring = null;
                    if (ladtSlipbook != null)
                    {
                        ladtSlipbook.Dispose();
                        ladtSlipbook = null;
                    }
                    if (ladtinputfile != null)
                    {
                        ladtinputfile.Dispose();
                        ladtinputfile = null;
                    }
                    return null;
                }
                if (ladtSlipbook.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "SLIPBOOKnotsetup";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (sw != null)
                    {
                        sw.Dispose();
                        sw = null;
                    }
                    lcSqlstring = null;
                    if (ladtSlipbook != null)
                    {
                        ladtSlipbook.Dispose();
                        ladtSlipbook = null;
                    }
                    if (ladtinputfile != null)
                    {
                        ladtinputfile.Dispose();
                        ladtinputfile = null;
                    }
                    return null;
                }
                // Same derivation as the first book, applied to the "SLIPBO" row, and again
                // committed before writing.
                lnFromslipno = Convert.ToInt32(ladtSlipbook.Rows[0]["LSERIALNO"]) + Convert.ToInt32(ladtSlipbook.Rows[0]["P2_RCDCNT"]);
                int lnOldlslipno = Convert.ToInt32(ladtSlipbook.Rows[0]["P2_RCDCNT"]);
                ladtSlipbook.Rows[0]["P2_RCDCNT"] = Convert.ToInt32(ladtSlipbook.Rows[0]["P2_RCDCNT"])
                    + 1;
                oCmd.Dispose();
                oCmd = loLdcommon.gcConn.CreateCommand();
                oCmd.CommandType = System.Data.CommandType.Text;
                // The committed first transaction is disposed before a new one is opened on the
                // same connection.
                transaction.Dispose();
                transaction = null;
                transaction = loLdcommon.gcConn.BeginTransaction();
                oCmd.Transaction = transaction;
                oCmd.CommandText = "UPDATE SLIPBOOK SET P2_RCDCNT = :p2rcdcnt ";
                oCmd.CommandText += "WHERE LITEMNORM = :firmnumber and LSERIALID = :serialid ";
                oCmd.CommandText += "and LSLIPTYPE = :sliptype  and lserialno = :serialno and LBOOKNO = :bookno ";
                oCmd.Parameters.Add("p2rcdcnt", Convert.ToInt32(ladtSlipbook.Rows[0]["P2_RCDCNT"]));
                oCmd.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                oCmd.Parameters.Add("serialid", ladtSlipbook.Rows[0]["LSERIALID"]);
                oCmd.Parameters.Add("sliptype", ladtSlipbook.Rows[0]["LSLIPTYPE"]);
                oCmd.Parameters.Add("serialno", ladtSlipbook.Rows[0]["LSERIALNO"]);
                oCmd.Parameters.Add("bookno", ladtSlipbook.Rows[0]["LBOOKNO"]);
                oCmd.ExecuteNonQuery();
                transaction.Commit();
                lnSeqno = 1;
                lcFilename = String.Empty;
                // Same naming pattern with "CDSL_" in place of the first prefix; an existing file
                // is deleted.
                lcFilename = Path.Combine(lcOutputfilepath, "CDSL_" + tdTransactiondate.ToString("yyMMdd") + "BFC00001" + lnSeqno.ToString().PadLeft(2, '0') + ".txt");
                if (File.Exists(lcFilename) == true)
                {
                    File.Delete(lcFilename);
                }
                lnTfrno = 0;
                double lnTamt = 0;
                // Counts the non-"BK" positive rows and sums their unscaled quantities for the
                // header.
                for (int row = 0; row <= ladtinputfile.Rows.Count - 1; row++)
                {
                    if ((Convert.ToDouble(ladtinputfile.Rows[row]["P3QUANTITY"]) > 0))
                    {
                        if ((Convert.ToString(ladtinputfile.Rows[row]["TRANTYPE"]).Trim().Substring(0, 2) != "BK"))
                        {
                            lnTfrno = lnTfrno + 1;
                            lnTamt = lnTamt + Convert.ToDouble(ladtinputfile.Rows[row]["P3QUANTITY"]);
                        }
                    }
                }
                lnUnfrno = 0;
                // This file is written even with no qualifying rows; it then holds only a header
                // with zero count and total.
                sw = new StreamWriter(lcFilename);
                // Header: "CRTUNCDSLREQ", five spaces, 6-digit count, total padded to 8, yyyyMMdd,
                // user id padded or cut to 6 characters. Three rows totalling 150 give
                // "000003,00000150".
                sw.WriteLine("CRTUNCDSLREQ" + "     " + lnTfrno.ToString().Trim().PadLeft(6, '0') + "," + lnTamt.ToString().Trim().PadLeft(8, '0') + "," + tdTransactiondate.ToString("yyyyMMdd") + ","
                    + loLdcommon.gcUserid.PadRight(6, ' ').Substring(0,6));
                lnEntryno = 1;
                for (int row = 0; row <= ladtinputfile.Rows.Count - 1; row++)
                {
                    if ((Convert.ToDouble(ladtinputfile.Rows[row]["P3QUANTITY"]) > 0))
                    {
                        if ((Convert.ToString(ladtinputfile.Rows[row]["TRANTYPE"]).Trim().Substring(0, 2) != "BK"))
                        {
                            // Unlike the first file, quantity is written as-is without the ×1000
                            // scaling or padding.
                            lnQty = Convert.ToDouble(ladtinputfile.Rows[row]["P3QUANTITY"]);
                            var lcChar = lnQty.ToString().Trim();
                            var ltDate2 = DateTime.ParseExact(Convert.ToString(ladtinputfile.Rows[row]["AN_DATE2"]), "yyyyMMdd", new CultureInfo("en-US"));
                            DataTable ladt = new DataTable();
                            // The DP id comes from the first XBS row and is queried again for
                            // every output row. An empty XBS makes Rows[0] throw.
                            lcSqlstring = "SELECT A.SVPCL_DPID FROM XBS A WHERE ROWNUM = 1";
                            loLdcommon.moDataadapter?.Dispose();
                            // The adapter lives on loLdcommon; the previous one is disposed first,
                            // and finally disposes the last.
                            loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                            loLdcommon.moDataadapter.Fill(ladt);
                            // Fields: entry number padded to at least 2 digits, XBS DP id,
                            // TRANSEQNO padded to 12, DP id plus client id, TRANTYPE plus
                            // P3ENTERBY, quantity, unpadded slip number, "NSE", remarks,
                            // transaction date and AN_DATE2 as yyyyMMdd.
                            sw.WriteLine(lnEntryno.ToString().PadLeft(2, '0') + "," + Convert.ToString(ladt.Rows[0]["SVPCL_DPID"]) + "," + Convert.ToString(ladtinputfile.Rows[row]["TRANSEQNO"]).Trim().PadRight(12, ' ') + "," + Convert.ToString(ladtinputfile.Rows[row]["P3DPID"]).Trim() + Convert.ToString(ladtinputfile.Rows[row]["P3CLIENTID"]).Trim() + "," + Convert.ToString(ladtinputfile.Rows[row]["TRANTYPE"]).Trim() + Convert.ToString(ladtinputfile.Rows[row]["P3ENTERBY"]).Trim() + "," + lcChar + "," + lnFromslipno.ToString().Trim() + ",NSE," + Convert.ToString(ladtinputfile.Rows[row]["P3REMARKS"]).Trim() + "," + tdTransactiondate.ToString("yyyyMMdd") + "," + ltDate2.ToString("yyyyMMdd"));
                            lnEntryno = lnEntryno + 1;
                            ladt.Dispose();
                            ladt = null;
                        }
                    }
                }
                tcCdslexportfile = lcFilename;
                if (sw != null)
                {
                    sw.Close();
                }
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "EXPORT", lcFilename, String.Empty, String.Empty, 0, lnTfrno, lnUnfrno, new System.IO.FileInfo(lcFilename).Length, System.IO.File.GetLastWriteTime(lcFilename), 0, 0);
                // "0-" marks success for the caller.
                loLdcommon.gcErrormessage = "0-";
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                if (sw != null)
                {
                    sw.Dispose();
                    sw = null;
                }
                lcSqlstring = null;
                if (ladtSlipbook != null)
                {
                    ladtSlipbook.Dispose();
                    ladtSlipbook = null;
                }
                if (transaction != null)
                {
                    transaction.Dispose();
                    transaction = null;
                }
                if (oCmd != null)
                {
                    oCmd.Parameters.Clear();
                    oCmd.Dispose();
                    oCmd = null;
                }
                // The input table is returned undisposed; the caller owns it.
                return ladtinputfile;
            }
            catch (Exception ex)
            {
                // Takes the number from a trailing ":line N" in the stack trace; Substring(6)
                // drops ":line ". The value stays 0 when no line information exists.
                int lnLineno = 0;
                if (Regex.IsMatch(ex.StackTrace, @":line \d+$"))
                {
                    if (Regex.Match(ex.StackTrace, @":line \d+$").Index > 0)
                    {
                        lnLineno = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line \d+$").Value.Substring(6));
                    }
                }
                // Message format is "Error : <message>", newline, "Method : <name> Line : <n>".
                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "Method : " + MethodBase.GetCurrentMethod().Name + " Line : " + lnLineno.ToString();
                if (sw != null)
                {
                    sw.Close();
                }
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The user id and login IP are passed concatenated, along with the last SQL text
                // built (lcSqlstring).
                loLdcommon.WriteToErrorLog("SebiBankPledge_unpledge_export()", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstring);
                return null;
            }
            finally
            {
                // Runs after every return, including the early "2" case. The connection on
                // loLdcommon is disposed and nulled, so any later call needs a new one.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}

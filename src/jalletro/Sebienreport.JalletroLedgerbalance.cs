/*
 * Builds and runs a single SQL query that returns per-account, per-symbol summed quantities as a
 * DataTable sorted by client name. It reads its connection, branch, firm, financial year and
 * filter settings from the shared Ldcommon object. It also reports the outcome through that
 * object's gcErrormessage. The caller must pass an already open connection. On every exit path the
 * finally block disposes the connection and data adapter and sets them to null, so a fresh open
 * connection is needed for each call.
 */
using System;
using System.Data;
using BLL;

namespace jalletro
{
    public partial class Sebienreport : BLL.BllDisposable
    {
       

        /// <summary>
        /// Returns the filled table, or null after setting gcErrormessage when the connection is
        /// not open, the process is 32-bit on a 64-bit OS, or the query throws; tnRecomade,
        /// tnIncludemarginaccount and tnReconciledbalanceonly are spliced into the SQL as numbers.
        /// </summary>
        public DataTable JalletroLedgerbalance(DateTime tdTransactiondate, int tnRecomade, Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, int tnIncludemarginaccount, int tnReconciledbalanceonly)
        {
            string lcSql = string.Empty;
            try
            { 
                // The early return leaves the connection untouched here, but the finally block
                // still disposes it and clears gcConn.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection should be passed open";
                    return null;
                }

                // A 32-bit process on a 64-bit OS is rejected; a 32-bit OS passes this check.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Only compiled with X64 flag (see product summary on web site)";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return null;
                    }
                }

                string lcBranchcode = string.Empty;
                string lcDealerteamfilter = string.Empty;

                // A branch id starting with "/" selects branch filtering: exactly "/" means no
                // branch restriction, while any other value restricts by sub-branch list or by
                // gcBranchcode; a branch id not starting with "/" adds no branch filter at all.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "/")
                {
                    if (loLdcommon.gcBranchid != "/")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int I = 1;

                            lcBranchcode = "AND t2.branchid IN (";
                            // Each entry is quoted with embedded quotes doubled, and the list
                            // closes at the first blank entry or at the array end, e.g.
                            // ["A","B",""] gives "AND t2.branchid IN ('A', 'B') ".
                            for (I = 0; I < loLdcommon.gaSubbranchho.Length; I++)
                            {
                                lcBranchcode = lcBranchcode + "'" + (loLdcommon.gaSubbranchho[I] ?? string.Empty).Replace("'", "''") + "'";

                                if (I + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[I + 1].Trim() != string.Empty)
                                    { lcBranchcode += ", "; }
                                    else
                                    {
                                        lcBranchcode += ") ";
                                        break;
                                    }
                                }
                                else lcBranchcode += ") ";
                            }


                            // The dealer/team filter is only built for the sub-branch case; when
                            // several flags are set, the first in the chain below wins, and
                            // relationshipcode is used only when none of the earlier flags is 1.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1
                            || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1
                            || loLdcommon.gnCurDealerfilter    == 1)
                            {
                                I = 0;
                                lcDealerteamfilter += "AND (";
                                // Codes are joined with OR inside one bracket, e.g. dealer flag
                                // with ["D1","D2"] gives "AND (t2.dealer='D1' OR t2.dealer='D2')
                                // ", stopping at a blank entry just like the branch list.
                                for (I = 0; I < loLdcommon.gaSubbranchcode.Length; I++)
                                {
                                    string lcCode = "'" + (loLdcommon.gaSubbranchcode[I] ?? string.Empty).Replace("'", "''") + "'";
                                    if (loLdcommon.gnFamilyfilter == 1) { lcDealerteamfilter = lcDealerteamfilter + "t2.family=" + lcCode; }
                                    else if (loLdcommon.gnSubFamilyfilter == 1) { lcDealerteamfilter = lcDealerteamfilter + "t2.subfamily=" + lcCode; }
                                    else if (loLdcommon.gnDealerfilter == 1) { lcDealerteamfilter = lcDealerteamfilter + "t2.dealer=" + lcCode; }
                                    else if (loLdcommon.gnCurDealerfilter  == 1) { lcDealerteamfilter = lcDealerteamfilter + "t2.curdealer=" + lcCode; }
                                    else if (loLdcommon.gnTeamleaderfilter == 1) { lcDealerteamfilter = lcDealerteamfilter + "t2.teamleader=" + lcCode; }
                                    else if (loLdcommon.gnIntroducerfilter == 1) { lcDealerteamfilter = lcDealerteamfilter + "t2.introducer=" + lcCode; }
                                    else { lcDealerteamfilter = lcDealerteamfilter + "t2.relationshipcode=" + lcCode; }

                                    if (I + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[I + 1].Trim() != string.Empty) { lcDealerteamfilter += " OR "; }
                                        else
                                        {
                                            lcDealerteamfilter += ") ";
                                            break;
                                        }
                                    }
                                    else lcDealerteamfilter += ") ";
                                }
                            }


                        }
                        else
                        { lcBranchcode = "AND t2.branchid= '" + (loLdcommon.gcBranchcode ?? string.Empty).Replace("'", "''") + "'"; }
                    }

                }

                DataTable loTable = new DataTable();

                // The firm number is quote-doubled once here and reused in both halves of the
                // union.
                string lcFirmnumber = (loLdcommon.gcFirmnumber ?? string.Empty).Replace("'", "''");

                lcSql = string.Empty;
                // The empty-string and zero columns keep this select's column list the same in
                // count and order as the second select, which UNION requires.
                lcSql += "SELECT t3.symbol as commodityname, ";

                lcSql += "  t2.accountid, t2.cliname,   ";
                lcSql += "'' as selected_currency, ";
                lcSql += "'' as selected_currency_rate,";
                lcSql += "SUM(t1.sugtquantity) as quantity,";

                lcSql += "      COALESCE(bt2.floatstatus,'N') as floatstatus,  ";
                lcSql += "  0 as currentbalanceamt, '' as PR_CurrentBalanceAmt, '' as NT_CurrentBalanceAmt,  ";
                lcSql += "    t3.decimalpoint, t3.symbol, t3.symbolid, t2.dealer_team as dealer_team ";
                lcSql += " FROM sd_flttx t1  ";

                lcSql += " INNER JOIN ac_codetx t2 ON t1.accountid = t2.accountid ";
                lcSql += " INNER JOIN glsymbole t3 ON t1.symbol = t3.symbol ";
                lcSql += " LEFT JOIN fa_codetx fa_codetx  ON t2.faid = fa_codetx.faid ";
                lcSql += " LEFT JOIN ms_bondane  bt2 ON t3.symbol = bt2.symbol ";
                // The inner join on sd_pricetx keeps only symbols that have a price row for the
                // transaction date and financial year filtered below.
                lcSql += " INNER JOIN sd_pricetx t4 ON t1.symbol = t4.symbol ";

                lcSql += " WHERE t3.class <> '69' ";
                // When tnIncludemarginaccount is 1, the text becomes "1 = 1 OR ..." and the margin
                // check is bypassed; otherwise accounts whose plcode is an active LS or GJ entry
                // in pldetail are excluded.
                lcSql += " AND (" + tnIncludemarginaccount.ToString() + " = 1 OR t2.plcode NOT IN (SELECT plcode FROM pldetail WHERE activestatus = 1 AND plstype IN ('LS','GJ'))) ";
                lcSql += " AND t4.financialyear = " + loLdcommon.gnFinancialyear.ToString() + " ";
                lcSql += " AND t1.firmnumber = '" + lcFirmnumber + "'";
                // The invariant culture keeps English month abbreviations in the dd-MMM-yyyy
                // literal whatever the thread culture is.
                lcSql += " AND t4.pricedate = '" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'";
                // Both filter fragments begin with AND and are empty when no filter applies, so
                // appending them unconditionally is valid.
                lcSql += " AND t2.activestatus =1 " + lcBranchcode + lcDealerteamfilter;
                lcSql += " ";
                // With tnRecomade 1, only accounts present in em_rmaecl are kept and zero
                // quantities are allowed through by the next line; with 0, all accounts are kept
                // but rows with zero quantity are dropped.
                lcSql += " AND (" + tnRecomade.ToString() + " = 0 OR t2.accountid IN (SELECT accountid FROM em_rmaecl)) ";
                lcSql += " AND (" + tnRecomade.ToString() + " = 1 OR t1.sugtquantity <> 0) ";
                // Value 0 applies no filter and value 1 keeps rows with positive sdsalquantity;
                // any other value makes the predicate false and empties this half of the union.
                lcSql += " AND (" + tnReconciledbalanceonly.ToString() + " = 0 OR (" + tnReconciledbalanceonly.ToString() + " = 1 AND t1.sdsalquantity > 0)) ";

                lcSql += " GROUP BY COALESCE(bt2.floatstatus,'N'), t2.accountid , t2.cliname, fa_codetx.faname, ";
                lcSql += " t3.decimalpoint, t3.symbol, t3.symbolid, t2.dealer_team ";

                // UNION rather than UNION ALL removes duplicate rows across both selects. The
                // second select does not apply the price date, financial year, tnRecomade or
                // reconciled filters.
                lcSql += " UNION  ";
                lcSql += "  SELECT t3.descrip as commodityname,t1.accountid, t2.cliname,  '' as selected_currency, '' as selected_currency_rate, ";
                lcSql += "  SUM(t1.sugtquantity) as quantity, ";
                // Rows from em_rmaecl always report floatstatus 'N'. Because glcommodity is
                // left-joined, an unmatched symbolid yields null commodity columns instead of
                // dropping the row.
                lcSql += "  'N' as floatstatus, ";
                lcSql += "  0 as currentbalanceamt, '' as PR_CurrentBalanceAmt, '' as NT_CurrentBalanceAmt, ";
                lcSql += "  t3.decimalpoint, t3.symbol, t3.symbolid,t2.dealer_team as dealer_team ";

                lcSql += "  FROM em_rmaecl t1 ";
                lcSql += "  INNER JOIN  ";
                lcSql += "  ac_codetx t2  ";
                lcSql += "  ON  ";
                lcSql += "   t1.accountid = t2.accountid ";

                lcSql += "  LEFT JOIN  ";
                lcSql += "  glcommodity t3  ";
                lcSql += "  ON  ";
                lcSql += "   t1.symbolid = t3.symbolid ";

                lcSql += "  WHERE  ";
                lcSql += "  t2.activestatus = 1 " + lcBranchcode + lcDealerteamfilter;
                lcSql += "  AND t1.firmnumber = '" + lcFirmnumber + "'";
                lcSql += " AND (" + tnIncludemarginaccount.ToString() + " = 1 OR t2.plcode NOT IN (SELECT plcode FROM pldetail WHERE activestatus = 1 AND plstype IN ('LS','GJ'))) ";

                lcSql += " Group by t3.descrip, t1.accountid , t2.cliname, ";
                lcSql += " t3.decimalpoint, t3.symbol, t3.symbolid, t2.dealer_team ";

                // The ORDER BY sorts the whole union result, not just the second select.
                lcSql += " Order By cliname  ";


                // The adapter is stored on the shared object so the finally block can dispose it.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loTable);

                // Callers read "Successful" in gcErrormessage to tell a normal return from the
                // null returned on failure.
                loLdcommon.gcErrormessage = "Successful";

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Once the SQL is cleared here, an exception raised after this point is logged
                // with null SQL text.
                lcSql = null;

                return loTable;
            }
            catch (Exception ex)
            {
                int lnLinenumber = 0;
                // Takes the first ":line N" in the stack trace; Substring(6) drops the six
                // characters of ":line " to leave the digits. The number stays 0 when the trace
                // carries no line information.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line \d+"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \d+").Index > 0)
                    {
                        lnLinenumber = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \d+").Value.Substring(6));
                    }
                }
                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "Error Occured : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "  " + lnLinenumber.ToString();
                

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log receives the stack trace, the composed message, the firm, the user id
                // concatenated directly with the login IP, and whatever SQL had been built before
                // the failure.
                loLdcommon.WriteToErrorLog("Sebienreport-JalletroLedgerbalance", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
            finally
            {
                // This runs after every return, including the early ones, so gcConn is always null
                // afterwards.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    
}
}

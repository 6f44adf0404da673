/*
 * Runs a ledger balance query against the Oracle connection held by the shared loLdcommon object
 * and returns the rows as a DataTable, or null with loLdcommon.gcErrormessage set. The query text
 * is assembled from string-table fragments, with the transaction date, firm number, margin flag,
 * financial year and two optional branch filter fragments spliced in. The branch filters are built
 * first from loLdcommon's sub-branch arrays and filter flags, then appended in two places in the
 * query. Whatever the outcome, the finally block disposes the adapter and the connection and sets
 * both to null, so each call needs a fresh connection assigned to loLdcommon.gcConn.
 */
using System;
using Oracle.ManagedDataAccess.Client;
using System.Data;

namespace jalletro
{
    public partial class Sebienreport : BLL.BllDisposable
    {
        public DataTable DebtorCreditorLedgerbalance(System.DateTime tdTransactiondate, Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, int tnIncludemarginaccount, int tnExcludebill)
        {
            // Declared outside the try so the catch block can pass the partly or fully built SQL
            // to the error log.
            string lcSql = string.Empty;
            try
            {
                // The connection must already be open on entry; this method never opens it. Even
                // on this early return, the finally block still disposes the connection and sets
                // it to null.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.Get(1);
                    return null;
                }
                // On a 64-bit OS a 32-bit process is refused, and the connection is closed before
                // returning null.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = StringTable.Get(153);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                string lcSubcompany = string.Empty;
                string lcCompany = string.Empty;
                // Both filter fragments stay empty unless the first character of gcBranchid
                // matches one table string and the whole id differs from another. An empty
                // gcBranchid makes Substring throw, and the catch block then returns null.
                if (loLdcommon.gcBranchid.Substring(0, 1) == StringTable.Get(274))
                {
                    if (loLdcommon.gcBranchid != StringTable.Get(277))
                    {
                        // With gnSubho equal to 1, the filter is a list built from gaSubbranchho;
                        // otherwise a single-code fragment built from gcBranchcode is used, and
                        // lcCompany stays empty.
                        if (loLdcommon.gnSubho == 1)
                        {
                            lcSubcompany = StringTable.Get(288);
                            // Each entry is escaped and wrapped in fragments. A separator is added
                            // only when the next entry is non-blank. A blank next entry closes the
                            // list and stops the loop, so entries after the first blank are
                            // ignored. For example, {"A","B","","C"} yields the opening fragment,
                            // A, separator, B, then the closing fragment, and C is skipped.
                            for (int lnIndex = 0; lnIndex <= loLdcommon.gaSubbranchho.Length - 1; lnIndex++)
                            {
                                lcSubcompany = lcSubcompany + StringTable.Get(132584) + EscapeLedgerBalanceValue(loLdcommon.gaSubbranchho[lnIndex]) + StringTable.Get(350);
                                if (lnIndex + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[lnIndex + 1].Trim() != string.Empty)
                                    {
                                        lcSubcompany += StringTable.Get(355);
                                    }
                                    else
                                    {
                                        lcSubcompany += StringTable.Get(364);
                                        break;
                                    }
                                }
                                else lcSubcompany += StringTable.Get(364);
                            }
                            // The second filter list is built only when at least one of the seven
                            // filter flags equals 1.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                lcCompany += StringTable.Get(288);
                                for (int lnIndex = 0; lnIndex <= loLdcommon.gaSubbranchcode.Length - 1; lnIndex++)
                                {
                                    string lcCode = EscapeLedgerBalanceValue(loLdcommon.gaSubbranchcode[lnIndex]);
                                    // The first flag set to 1 picks the fragment, in this
                                    // priority: family, sub-family, dealer, current dealer, team
                                    // leader, introducer, then relationship. The priority differs
                                    // from the order in the condition above. The flags do not
                                    // change inside the loop, so every code in the list uses the
                                    // same fragment.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcCompany = lcCompany + StringTable.Get(367) + lcCode + StringTable.Get(350);
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcCompany = lcCompany + StringTable.Get(400) + lcCode + StringTable.Get(350);
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcCompany = lcCompany + StringTable.Get(439) + lcCode + StringTable.Get(350);
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcCompany = lcCompany + StringTable.Get(480) + lcCode + StringTable.Get(350);
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcCompany = lcCompany + StringTable.Get(529) + lcCode + StringTable.Get(350);
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcCompany = lcCompany + StringTable.Get(572) + lcCode + StringTable.Get(350);
                                    }
                                    else
                                    {
                                        lcCompany = lcCompany + StringTable.Get(623) + lcCode + StringTable.Get(350);
                                    }
                                    // The list is separated and terminated with the same
                                    // blank-stops-the-list rule as the sub-branch loop above.
                                    if (lnIndex + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnIndex + 1].Trim() != string.Empty)
                                        {
                                            lcCompany += StringTable.Get(355);
                                        }
                                        else
                                        {
                                            lcCompany += StringTable.Get(364);
                                            break;
                                        }
                                    }
                                    else lcCompany += StringTable.Get(364);
                                }
                            }
                        }
                        else
                        {
                            lcSubcompany = StringTable.Get(132625) + EscapeLedgerBalanceValue(loLdcommon.gcBranchcode) + StringTable.Get(350);
                        }
                    }
                }
                DataTable loDatatable = new DataTable();
                // The date is formatted with the invariant culture using a table format and parsed
                // to an int. A format that produces non-digits throws, and the catch block handles
                // it. The number is embedded unquoted in two places below.
                int lnDate = Convert.ToInt32(Convert.ToString(tdTransactiondate.ToString(StringTable.Get(18378), System.Globalization.CultureInfo.InvariantCulture)));
                // Escaped once here and reused at both firm-number positions in the query.
                string lcFirmnumber = EscapeLedgerBalanceValue(loLdcommon.gcFirmnumber);
                lcSql = string.Empty;
                lcSql += StringTable.Get(58739);
                lcSql += StringTable.Get(132674);
                lcSql += StringTable.Get(132767);
                lcSql += StringTable.Get(132860);
                lcSql += StringTable.Get(4695);
                lcSql += StringTable.Get(358297);
                lcSql = lcSql + StringTable.Get(358433) + lnDate.ToString() + StringTable.Get(358565);
                lcSql += StringTable.Get(358580);
                lcSql += StringTable.Get(187156);
                lcSql += StringTable.Get(358697);
                lcSql += StringTable.Get(358758);
                lcSql += StringTable.Get(4695);
                lcSql += StringTable.Get(358861);
                lcSql = lcSql + StringTable.Get(358433) + lnDate.ToString() + StringTable.Get(358565);
                lcSql += StringTable.Get(358580);
                lcSql += StringTable.Get(187156);
                lcSql += StringTable.Get(358697);
                lcSql += StringTable.Get(358997);
                lcSql += StringTable.Get(133832);
                lcSql += StringTable.Get(30068);
                lcSql += StringTable.Get(133972);
                lcSql += StringTable.Get(134077);
                lcSql += StringTable.Get(134213);
                lcSql += StringTable.Get(37795);
                lcSql += StringTable.Get(134340);
                lcSql += StringTable.Get(134476);
                // Any nonzero tnExcludebill takes the second closing fragment.
                // tnIncludemarginaccount is inserted as its plain integer text.
                if (tnExcludebill == 0)
                {
                    lcSql = lcSql + StringTable.Get(359100) + tnIncludemarginaccount.ToString() + StringTable.Get(134762);
                }
                else
                {
                    lcSql = lcSql + StringTable.Get(359100) + tnIncludemarginaccount.ToString() + StringTable.Get(359242);
                }
                lcSql = lcSql + StringTable.Get(31082) + loLdcommon.gnFinancialyear.ToString() + StringTable.Get(1605);
                lcSql += StringTable.Get(134775);
                lcSql += StringTable.Get(134860);
                lcSql += StringTable.Get(134985);
                lcSql = lcSql + StringTable.Get(59177) + lcFirmnumber + StringTable.Get(350);
                // The transaction date also goes into the query as text, using a second
                // invariant-culture format.
                lcSql = lcSql + StringTable.Get(59626) + tdTransactiondate.ToString(StringTable.Get(2568), System.Globalization.CultureInfo.InvariantCulture) + StringTable.Get(2589);
                // Both filter fragments are appended one after the other. Either may be empty, and
                // then it adds nothing.
                lcSql = lcSql + StringTable.Get(135100) + lcSubcompany + lcCompany;
                lcSql += StringTable.Get(135554);
                lcSql += StringTable.Get(135591);
                lcSql += StringTable.Get(135656);
                lcSql += StringTable.Get(135721);
                lcSql += StringTable.Get(135794);
                lcSql += StringTable.Get(135819);
                lcSql += StringTable.Get(135916);
                lcSql += StringTable.Get(136013);
                lcSql += StringTable.Get(136102);
                lcSql += StringTable.Get(136209);
                lcSql += StringTable.Get(137692);
                lcSql += StringTable.Get(137791);
                lcSql += StringTable.Get(136404);
                lcSql += StringTable.Get(136441);
                lcSql += StringTable.Get(137872);
                lcSql += StringTable.Get(136209);
                lcSql += StringTable.Get(137925);
                lcSql += StringTable.Get(138024);
                lcSql += StringTable.Get(136404);
                lcSql += StringTable.Get(136441);
                lcSql += StringTable.Get(359303);
                lcSql += StringTable.Get(359356);
                lcSql += StringTable.Get(359494);
                lcSql += StringTable.Get(359632);
                lcSql += StringTable.Get(138166);
                lcSql += StringTable.Get(138237);
                lcSql = lcSql + StringTable.Get(138373) + lcFirmnumber + StringTable.Get(350);
                // The second part of the query gets the same branch filters. It always uses the
                // first margin fragment, whatever tnExcludebill is.
                lcSql = lcSql + StringTable.Get(134476) + StringTable.Get(359100) + tnIncludemarginaccount.ToString() + StringTable.Get(134762) + lcSubcompany + lcCompany;
                lcSql += StringTable.Get(138484);
                lcSql += StringTable.Get(138636);
                lcSql += StringTable.Get(138671);
                // The adapter is kept on loLdcommon so the finally block can dispose it on every
                // path.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);
                // On success the error message field is overwritten with a table string, so
                // callers reading it after a non-null result do not see an earlier error.
                loLdcommon.gcErrormessage = StringTable.Get(78198);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSql = null;
                return loDatatable;
            }
            catch (System.Exception loError)
            {
                int lnResult = 0;
                // The line number stays 0 unless the stack trace matches the table pattern at a
                // position past its start.
                if (System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, StringTable.Get(78205)))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loError.StackTrace, StringTable.Get(78205)).Index > 0)
                    {
                        // The pattern plus "[0-9]+" is matched, and Substring(6) drops the first
                        // six characters of that match, leaving only the digits, which are parsed
                        // as the line number.
                        lnResult = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(loError.StackTrace, StringTable.Get(78216) + "[0-9]+").Value.Substring(6));
                    }
                }
                // The message combines a prefix, the exception text, this method's name and the
                // extracted number.
                loLdcommon.gcErrormessage = StringTable.Get(78229) + loError.Message + System.Environment.NewLine + StringTable.Get(78276) + System.Reflection.MethodBase.GetCurrentMethod().Name + StringTable.Get(78295) + lnResult.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The user id and login IP address are concatenated into one argument. lcSql holds
                // whatever had been built when the exception occurred, which may be empty.
                loLdcommon.WriteToErrorLog(StringTable.Get(359862), loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
            finally
            {
                // This runs after every return, including the two early null returns, so
                // loLdcommon.gcConn and moDataadapter are always null after the call.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// a'b becomes a''b. Null is returned as null, and concatenating null into the query adds
        /// nothing.
        /// </summary>
        private static string EscapeLedgerBalanceValue(string tcValue)
        {
            if (tcValue == null)
            {
                return null;
            }
            return tcValue.Replace("'", "''");
        }
    }
}

/*
 * Builds an Oracle query for one firm, a market date, a transaction date and an exchange pledge
 * value, and returns the rows as a DataTable. The query can be narrowed by branch and by dealer or
 * team filters that are read from the shared loLdcommon state. The caller passes an open
 * connection in loLdcommon.gcConn, which is used once. On each exit path, that connection and the
 * adapter are disposed and set to null, so a fresh connection is needed before the next call.
 * Failures return null and leave the reason in loLdcommon.gcErrormessage, and exceptions are also
 * written to the error log.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace jalletro
{
    public partial class Sebienreport : BLL.BllDisposable
    {

        #region SebiBankPledge_unpledge
        /// <summary>
        /// Returns the filled table, or null in three cases: the connection is not open, the code
        /// is running as a 32-bit process on a 64-bit system, or any step throws.
        /// </summary>
        public DataTable SebiBankPledge_unpledge(DateTime tdTransactiondate, DateTime tdMarketdate, Ldcommon.ldclasslibrary loLdcommon, int tnExchangepledge)
        {
            // Declared outside the try so the catch block can pass the query text built before a
            // failure to the error log. It is still empty if the failure came before the query was
            // started.
            string lcSelstr = string.Empty;
            try
            {

                // The finally block still runs after this early return, so the connection is
                // disposed and nulled even though it was never used here.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.Get(1);
                    return null;
                }

                // Rejects a 32-bit process on a 64-bit operating system. The error text comes from
                // the string table, and the connection is closed before returning.
                if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = StringTable.Get(153);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }

                // Both filters stay empty unless the branch id checks below pass. When they stay
                // empty, nothing is added to the query's conditions and no branch restriction
                // applies.
                string lcBranchfilter = string.Empty;
                string lcDealerteamfilter = string.Empty;
                // Substring(0, 1) throws on an empty gcBranchid. The exception is caught below and
                // the method returns null.
                if (loLdcommon.gcBranchid.Substring(0, 1) == StringTable.Get(274))
                {
                    if (loLdcommon.gcBranchid != StringTable.Get(277))
                    {
                        // When gnSubho equals 1, a list is built from the sub-branch array. Any
                        // other value uses the single gcBranchcode instead.
                        if (loLdcommon.gnSubho == 1)
                        {
                            lcBranchfilter = StringTable.Get(288);
                            // Each element is wrapped between two fixed fragments. It is followed
                            // by a separator when the next element is non-blank, or by a closing
                            // fragment otherwise. For example, ["A", "B", ""] gives A, a
                            // separator, B, then the closing fragment, and the loop stops at index
                            // 1. With an empty array, only the opening fragment is added.
                            for (int lnIndex = 0; lnIndex <= loLdcommon.gaSubbranchho.Length - 1; lnIndex++)
                            {
                                lcBranchfilter = lcBranchfilter + StringTable.Get(132584) + loLdcommon.gaSubbranchho[lnIndex] + StringTable.Get(350);
                                if (lnIndex + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[lnIndex + 1].Trim() != string.Empty)
                                    {
                                        lcBranchfilter += StringTable.Get(355);
                                    }
                                    else
                                    {
                                        lcBranchfilter += StringTable.Get(364);
                                        break;
                                    }
                                }
                                else lcBranchfilter += StringTable.Get(364);

                            }

                            // The dealer or team filter is built only when at least one of these
                            // seven flags equals exactly 1. It is appended after the branch
                            // filter.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                lcDealerteamfilter += StringTable.Get(288);
                                for (int lnIndex = 0; lnIndex <= loLdcommon.gaSubbranchcode.Length - 1; lnIndex++)
                                {
                                    // The flags are tested in a fixed order: family, sub-family,
                                    // dealer, current dealer, team leader, then introducer. The
                                    // first flag that is set picks the fragment for every element.
                                    // Given the outer check, the final else is reached only when
                                    // the relationship flag alone is set.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {

                                        lcDealerteamfilter = lcDealerteamfilter + StringTable.Get(367) + loLdcommon.gaSubbranchcode[lnIndex] + StringTable.Get(350);

                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {

                                        lcDealerteamfilter = lcDealerteamfilter + StringTable.Get(400) + loLdcommon.gaSubbranchcode[lnIndex] + StringTable.Get(350);

                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {

                                        lcDealerteamfilter = lcDealerteamfilter + StringTable.Get(439) + loLdcommon.gaSubbranchcode[lnIndex] + StringTable.Get(350);

                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {

                                        lcDealerteamfilter = lcDealerteamfilter + StringTable.Get(480) + loLdcommon.gaSubbranchcode[lnIndex] + StringTable.Get(350);

                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcDealerteamfilter = lcDealerteamfilter + StringTable.Get(529) + loLdcommon.gaSubbranchcode[lnIndex] + StringTable.Get(350);

                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {

                                        lcDealerteamfilter = lcDealerteamfilter + StringTable.Get(572) + loLdcommon.gaSubbranchcode[lnIndex] + StringTable.Get(350);

                                    }
                                    else
                                    {

                                        lcDealerteamfilter = lcDealerteamfilter + StringTable.Get(623) + loLdcommon.gaSubbranchcode[lnIndex] + StringTable.Get(350);
                                    }

                                    // Uses the same joining rule as the sub-branch list. A
                                    // separator goes before a non-blank next code. The closing
                                    // fragment is added, and the loop stops, at the first blank
                                    // code or after the last element.
                                    if (lnIndex + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnIndex + 1].Trim() != string.Empty)
                                        {
                                            lcDealerteamfilter += StringTable.Get(355);
                                        }
                                        else
                                        {
                                            lcDealerteamfilter += StringTable.Get(364);
                                            break;
                                        }
                                    }
                                    else lcDealerteamfilter += StringTable.Get(364);

                                }

                            }

                        }
                        else
                        {
                            // Single-branch case: one fragment is built around gcBranchcode.
                            lcBranchfilter = StringTable.Get(132625) + loLdcommon.gcBranchcode + StringTable.Get(350);
                        }

                    }

                }
                DataTable loDatatable = new DataTable();

                // The query text is assembled from fixed string-table fragments in a set order.
                // The firm number, dates, pledge value and filters are spliced in at fixed points,
                // so reordering these lines changes the query.
                lcSelstr += StringTable.Get(138871);
                lcSelstr += StringTable.Get(138918);
                lcSelstr += StringTable.Get(139011);
                lcSelstr += StringTable.Get(139124);
                lcSelstr = lcSelstr + StringTable.Get(139187) + loLdcommon.gcFirmnumber + StringTable.Get(350);
                lcSelstr += StringTable.Get(92183);
                lcSelstr += StringTable.Get(139268);
                lcSelstr += StringTable.Get(139343);
                lcSelstr += StringTable.Get(139460);
                lcSelstr += StringTable.Get(139577);
                lcSelstr += StringTable.Get(139707);
                lcSelstr += StringTable.Get(139839);
                lcSelstr += StringTable.Get(139995);
                lcSelstr += StringTable.Get(140110);
                lcSelstr += StringTable.Get(140217);
                lcSelstr += StringTable.Get(140338);
                lcSelstr += StringTable.Get(140451);
                lcSelstr += StringTable.Get(140560);
                lcSelstr += StringTable.Get(140665);
                lcSelstr += StringTable.Get(140772);
                lcSelstr += StringTable.Get(140857);
                lcSelstr += StringTable.Get(140888);
                lcSelstr += StringTable.Get(141074);
                lcSelstr += StringTable.Get(141242);
                lcSelstr += StringTable.Get(141279);
                lcSelstr += StringTable.Get(141320);
                lcSelstr += StringTable.Get(140857);
                lcSelstr += StringTable.Get(141379);
                lcSelstr += StringTable.Get(141565);
                lcSelstr += StringTable.Get(141242);
                lcSelstr += StringTable.Get(141743);
                lcSelstr += StringTable.Get(141778);
                lcSelstr += StringTable.Get(141841);
                lcSelstr += StringTable.Get(141916);
                lcSelstr += StringTable.Get(142102);
                lcSelstr += StringTable.Get(142264);
                lcSelstr += StringTable.Get(141743);
                lcSelstr += StringTable.Get(142299);
                lcSelstr += StringTable.Get(142396);
                lcSelstr += StringTable.Get(142582);
                lcSelstr += StringTable.Get(136404);
                lcSelstr += StringTable.Get(128947);
                lcSelstr += StringTable.Get(142760);
                lcSelstr += StringTable.Get(142857);
                lcSelstr += StringTable.Get(142972);
                lcSelstr += StringTable.Get(143091);
                lcSelstr += StringTable.Get(143259);
                lcSelstr += StringTable.Get(143437);
                lcSelstr += StringTable.Get(143512);
                lcSelstr += StringTable.Get(143656);
                lcSelstr += StringTable.Get(96620);
                lcSelstr += StringTable.Get(143796);
                lcSelstr += StringTable.Get(143942);
                lcSelstr += StringTable.Get(144082);
                lcSelstr += StringTable.Get(144169);
                lcSelstr += StringTable.Get(144327);
                lcSelstr += StringTable.Get(144404);
                lcSelstr += StringTable.Get(144519);
                // Both dates are formatted with the invariant culture and a format taken from the
                // string table. This keeps the text the same whatever the thread's culture
                // settings are.
                lcSelstr = lcSelstr + StringTable.Get(144618) + tdMarketdate.ToString(StringTable.Get(2568), System.Globalization.CultureInfo.InvariantCulture) +
                    StringTable.Get(2589);
                // The firm number is inserted here a second time, in addition to the earlier point
                // near the start of the query.
                lcSelstr = lcSelstr + StringTable.Get(144709) + loLdcommon.gcFirmnumber + StringTable.Get(350);
                lcSelstr = lcSelstr + StringTable.Get(144806) + tdTransactiondate.ToString(StringTable.Get(2568), System.Globalization.CultureInfo.InvariantCulture) +
                    StringTable.Get(2589);
                lcSelstr = lcSelstr + StringTable.Get(144915) + tnExchangepledge.ToString() +
                    StringTable.Get(1605);
                // The branch filter and the dealer or team filter go in here, and either may be an
                // empty string.
                lcSelstr = lcSelstr + StringTable.Get(1605) + lcBranchfilter + lcDealerteamfilter;
                lcSelstr += StringTable.Get(18395);
                lcSelstr += StringTable.Get(145000);
                lcSelstr += StringTable.Get(145101);
                lcSelstr += StringTable.Get(145196);
                lcSelstr += StringTable.Get(145297);
                lcSelstr += StringTable.Get(145402);
                lcSelstr += StringTable.Get(145497);
                lcSelstr += StringTable.Get(145594);
                lcSelstr += StringTable.Get(145687);
                lcSelstr += StringTable.Get(145784);
                lcSelstr += StringTable.Get(145879);
                lcSelstr += StringTable.Get(145976);
                lcSelstr += StringTable.Get(146069);
                lcSelstr += StringTable.Get(146164);
                lcSelstr += StringTable.Get(146225);
                lcSelstr += StringTable.Get(146278);
                lcSelstr += StringTable.Get(146305);
                // The adapter is stored on the shared loLdcommon object, which is why the finally
                // block disposes and clears it there.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSelstr, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);
                // Overwritten after a successful fill, replacing any message left by an earlier
                // call.
                loLdcommon.gcErrormessage = StringTable.Get(78198);
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                lcSelstr = null;
                return loDatatable;
            }
            catch (Exception ex)
            {
                int line = 0;
                // Extracts a line number from the stack trace. If the first pattern matches at an
                // index above 0, a second pattern followed by digits is matched. The first six
                // characters of that match are dropped and the rest is parsed as an integer.
                // Otherwise, line stays 0.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, StringTable.Get(78205)))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, StringTable.Get(78205)).Index > 0)
                    {
                        line = System.Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace,
                        StringTable.Get(78216) + "[0-9]+").Value.Substring(6));
                    }

                }

                // The message combines the exception text, the method name taken from reflection
                // and the extracted line number. Callers read this message after the null return.
                loLdcommon.gcErrormessage = StringTable.Get(78229) + ex.Message + System.Environment.NewLine +
                    StringTable.Get(78276) + System.Reflection.MethodBase.GetCurrentMethod().Name +
                    StringTable.Get(78295) + line.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                // The user id and login IP address are joined into one argument. lcSelstr passes
                // the query text built so far, which may be partial.
                loLdcommon.WriteToErrorLog(StringTable.Get(60369), ex.StackTrace, loLdcommon.gcErrormessage,
                  loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSelstr);

                return null;
            }
            finally
            {
                // Runs after every return above, including the early ones, so the adapter and the
                // caller's connection are disposed and set to null on each exit path.
                // loLdcommon.gcConn must be replaced before it is used again.
                if (loLdcommon.moDataadapter != null) { loLdcommon.moDataadapter.Dispose(); }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        #endregion
    }

}

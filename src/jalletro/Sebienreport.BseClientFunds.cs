/*
 * Builds one long Oracle select statement filtered to one firm and runs it, returning the rows as
 * a DataTable, or null on any failure. The statement text is assembled from getlangvalue
 * fragments, with the firm number, dates and integer switches spliced in as text. The firm numbers
 * and the split pieces of tcOperation are also passed as named bind parameters. A first probe
 * query's row count sets lbUccactivation, which switches several sections of the main statement on
 * or off. The caller must pass loLdcommon with an open connection. Every exit runs the finally
 * block, which disposes the shared adapter and the connection and leaves gcConn null.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace jalletro
{
    public partial class Sebienreport : BllDisposable
    {
        /// <summary>
        /// Returns the filled table on success; on any failure it returns null and leaves a message
        /// in loLdcommon.gcErrormessage. Several int switches are written into the statement as
        /// their decimal text, so a value such as 2 reaches the SQL unchanged rather than being
        /// treated as 0 or 1. Because the finally block disposes loLdcommon.gcConn and sets it to
        /// null, each call consumes the connection, and a second call on the same object needs a
        /// new connection assigned first.
        /// </summary>
        public System.Data.DataTable BseClientFunds(System.DateTime tdTransactiondate, ldclasslibrary loLdcommon, int tnIncludemarginaccount, int tnReconciledbalanceonly, int tnIncludebenmarginaccount, System.DateTime tdMarketdate, string tcOperation, int tnRecomade, int tnCheckSegmentactivation, string tcReportingexchangecode, string tcReportingexchangesegment, int tnIncludebentopoolstk, System.DateTime tdBentopoolstartdate, System.DateTime tdBentopoolenddate, int tnIncludecashcollateral, int tnIncludeInstclient, int tnDaytodaypledge, string tcCommodityfirmnumber)
        {
            // Despite its name, this holds the whole statement text. It is initialised before the
            // try because the catch block passes it to WriteToErrorLog and needs a definitely
            // assigned value. On a failure before the main build it is logged as empty or as the
            // probe query text.
            string lcSPName = string.Empty;
            string lcFirmnumberfilter;
            string lcprefirmmovement;
            string lcfirmmovementfilter;
            // Receives the main query's rows and is the value handed back to the caller on
            // success.
            System.Data.DataTable loDatatable;
            System.Data.DataTable loUcc;
            // True when the probe query returns no rows. It is inverted into the text 1 or 0
            // wherever it is spliced into the main statement, and when it is false it also adds an
            // extra repeated block.
            bool lbUccactivation;
            try
            {
                // Checked first because every later step runs commands on this connection. Even
                // this early return passes through finally, so the connection is still disposed
                // and gcConn becomes null.
                if (loLdcommon.gcConn.State != ConnectionState.Open) //'Return immediately if the connection is closed
                {
                    loLdcommon.gcErrormessage = getlangvalue(1);
                    return null;
                }
                // Rejects only one combination: a 32-bit process on a 64-bit operating system,
                // which gets the 153 lookup message and a closed connection. On a 32-bit operating
                // system the inner check is skipped entirely, and a 64-bit process always passes.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = getlangvalue(153);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // A null tcOperation makes Trim throw here, and the catch turns that into a null
                // result carrying the exception message. A blank or whitespace-only value instead
                // gets the 149912 lookup message. The value must be non-blank because it is split
                // into bind parameters and later compared to choose between two clause variants.
                if (string.IsNullOrEmpty(tcOperation.Trim()))
                {
                    loLdcommon.gcErrormessage = getlangvalue(149912); //Operation parameter is empty
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Both filters default to empty, so the unconditional splice further down inserts
                // nothing of them when the branch conditions below are not met.
                lcFirmnumberfilter = string.Empty;
                lcfirmmovementfilter = string.Empty;
                // The outer if has no braces, so its only body is the inner if. A filter is built
                // only when the first character of gcBranchid equals the 274 lookup and the whole
                // id differs from the 277 lookup. An empty gcBranchid makes Substring throw, which
                // ends in the catch with a null result.
                if (loLdcommon.gcBranchid.Substring(0, 1) == getlangvalue(274))
                    if (loLdcommon.gcBranchid != getlangvalue(277))
                    {
                        // With gnSubho equal to 1, the filter lists the sub-branches from
                        // gaSubbranchho. Any other value falls to the single gcBranchcode filter
                        // in the else branch, and the movement filter then stays empty.
                        if (loLdcommon.gnSubho == 1) // Report Run By Sub Office
                        {
                            int i = 1;
                            lcFirmnumberfilter = getlangvalue(288);
                            // Each element is wrapped in the 132584 and 350 fragments and joined
                            // to the next by the 355 fragment. The 364 fragment closes the list
                            // either after the last element or before the first blank one, and
                            // finding a blank one also stops the loop. For {"A", "B", "", "C"}: A
                            // is added; B is non-blank, so the separator follows; B is added; the
                            // next entry is blank, so the list is closed and C is never read. An
                            // empty array adds nothing after the opening 288 fragment.
                            for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                lcFirmnumberfilter = lcFirmnumberfilter + getlangvalue(132584) + loLdcommon.gaSubbranchho[i] + getlangvalue(350);
                                if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != String.Empty)
                                    {
                                        lcFirmnumberfilter = lcFirmnumberfilter + getlangvalue(355);
                                    }
                                    else
                                    {
                                        lcFirmnumberfilter = lcFirmnumberfilter + getlangvalue(364);
                                        break;
                                    }
                                }
                                else lcFirmnumberfilter = lcFirmnumberfilter + getlangvalue(364);
                            }
                            // The movement filter is built only when at least one of the seven
                            // filter flags equals 1. It reads gaSubbranchcode rather than
                            // gaSubbranchho, with the same separator and stop-at-blank rules as
                            // the branch list.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                i = 0;
                                lcfirmmovementfilter = lcfirmmovementfilter + getlangvalue(288);
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    // One prefix fragment is used for every element, picked by the
                                    // first flag found set in this order: family, sub-family,
                                    // dealer, current dealer, team leader, introducer. This order
                                    // differs from the outer condition, so with both the current
                                    // dealer and team leader flags set, the current dealer prefix
                                    // wins.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcfirmmovementfilter = lcfirmmovementfilter + getlangvalue(367) + loLdcommon.gaSubbranchcode[i] + getlangvalue(350);
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcfirmmovementfilter = lcfirmmovementfilter + getlangvalue(400) + loLdcommon.gaSubbranchcode[i] + getlangvalue(350);
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcfirmmovementfilter = lcfirmmovementfilter + getlangvalue(439) + loLdcommon.gaSubbranchcode[i] + getlangvalue(350);
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcfirmmovementfilter = lcfirmmovementfilter + getlangvalue(480) + loLdcommon.gaSubbranchcode[i] + getlangvalue(350);
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcfirmmovementfilter = lcfirmmovementfilter + getlangvalue(529) + loLdcommon.gaSubbranchcode[i] + getlangvalue(350);
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcfirmmovementfilter = lcfirmmovementfilter + getlangvalue(572) + loLdcommon.gaSubbranchcode[i] + getlangvalue(350);
                                    }
                                    else
                                    {
                                        // Reaching this else needs none of the six flags above
                                        // set. The outer condition leaves that possible only when
                                        // the relationship flag is 1, so the 623 prefix serves
                                        // that case.
                                        lcfirmmovementfilter = lcfirmmovementfilter + getlangvalue(623) + loLdcommon.gaSubbranchcode[i] + getlangvalue(350);
                                    }

                                    // Same lookahead as the branch list: a blank next code closes
                                    // the filter with the 364 fragment and breaks, so codes after
                                    // a blank entry are ignored.
                                    if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != String.Empty)
                                        {
                                            lcfirmmovementfilter = lcfirmmovementfilter + getlangvalue(355);
                                        }
                                        else
                                        {
                                            lcfirmmovementfilter = lcfirmmovementfilter + getlangvalue(364);
                                            break;
                                        }
                                    }
                                    else lcfirmmovementfilter = lcfirmmovementfilter + getlangvalue(364);
                                }
                            }


                        }
                        else
                        {
                            // Outside sub-office mode, the filter names only the user's own
                            // gcBranchcode, wrapped in the 132625 and 350 fragments.
                            lcFirmnumberfilter = getlangvalue(132625) + loLdcommon.gcBranchcode + getlangvalue(350);

                        }  // If main.gnSubho=1 Then
                    }  // If main.gcBranchid<>getlangvalue(277) Then
                // Collects bind names and values for the operation list. Nothing else in this
                // method adds to it, so any entries it holds after the Bindlist call came from
                // there. Each entry is added as a parameter of the main command just before
                // execution.
                Dictionary<string, string> loBinds = new Dictionary<string, string>();
                // tcOperation is split on the 149704 fragment and handed to Bindlist with the base
                // name operation. The text Bindlist returns is wrapped in the 149999 and 150095
                // fragments and is spliced into the main statement much later.
                lcprefirmmovement = getlangvalue(149999) + Bindlist(tcOperation.Split(getlangvalue(149704)), "operation", getlangvalue(149704), loBinds) + getlangvalue(150095);
                loDatatable = new System.Data.DataTable();
                loUcc = new System.Data.DataTable();
                // The probe statement is built from three fixed fragments with no parameters and
                // runs on its own adapter.
                lcSPName = getlangvalue(735);
                lcSPName = lcSPName + getlangvalue(792);
                lcSPName = lcSPName + getlangvalue(807);
                // The adapter is stored on loLdcommon rather than in a local, so both the later
                // replacement and the finally block can reach and dispose it.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSPName, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loUcc);
                // The flag is true only for an empty result: with 0 rows it is true, with 3 rows
                // it is false. Later splices write (lbUccactivation == false ? 1 : 0), so 3 rows
                // yields the text 1 and 0 rows yields 0.
                lbUccactivation = (loUcc.Rows.Count == 0);
                // From here lcSPName is rebuilt from scratch as the main statement. Every addition
                // below is plain string concatenation, so line order is the statement's order, and
                // moving a line moves SQL text.
                lcSPName = string.Empty;
                lcSPName = lcSPName + getlangvalue(44354);
                lcSPName = lcSPName + getlangvalue(18555);
                lcSPName = lcSPName + getlangvalue(18602);
                lcSPName = lcSPName + getlangvalue(18709);
                // The firm number is spliced as literal text between lookup fragments in many
                // places, while other places use the :firmnumber bind. Both carry gcFirmnumber, so
                // the two forms agree as long as that field does not change between build and
                // execution.
                lcSPName = lcSPName + getlangvalue(18802) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(18891);
                lcSPName = lcSPName + getlangvalue(19006);
                lcSPName = lcSPName + getlangvalue(19039);
                lcSPName = lcSPName + getlangvalue(19086);
                lcSPName = lcSPName + getlangvalue(18709);
                lcSPName = lcSPName + getlangvalue(19195) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(19296);
                lcSPName = lcSPName + getlangvalue(19006);
                lcSPName = lcSPName + getlangvalue(19039);
                lcSPName = lcSPName + getlangvalue(19426);
                lcSPName = lcSPName + getlangvalue(18709);
                lcSPName = lcSPName + getlangvalue(19195) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(19535);
                lcSPName = lcSPName + getlangvalue(19006);
                lcSPName = lcSPName + getlangvalue(19039);
                lcSPName = lcSPName + getlangvalue(19658);
                lcSPName = lcSPName + getlangvalue(18709);
                lcSPName = lcSPName + getlangvalue(19773) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(19874);
                lcSPName = lcSPName + getlangvalue(150102);
                lcSPName = lcSPName + getlangvalue(150145);
                lcSPName = lcSPName + getlangvalue(150236);
                lcSPName = lcSPName + getlangvalue(150331);
                lcSPName = lcSPName + getlangvalue(150438);
                lcSPName = lcSPName + getlangvalue(150525);
                lcSPName = lcSPName + getlangvalue(150612);
                lcSPName = lcSPName + getlangvalue(150711);
                lcSPName = lcSPName + getlangvalue(150802);
                lcSPName = lcSPName + getlangvalue(105196);
                lcSPName = lcSPName + getlangvalue(105089);
                lcSPName = lcSPName + getlangvalue(105319);
                lcSPName = lcSPName + getlangvalue(150905);
                lcSPName = lcSPName + getlangvalue(150966);
                lcSPName = lcSPName + getlangvalue(151104);
                lcSPName = lcSPName + getlangvalue(151157);
                lcSPName = lcSPName + getlangvalue(151258);
                lcSPName = lcSPName + getlangvalue(151390);
                lcSPName = lcSPName + getlangvalue(151513);
                lcSPName = lcSPName + getlangvalue(151586);
                lcSPName = lcSPName + getlangvalue(151718);
                // Integer switches enter as their ToString text, so the SQL compares against
                // whatever number the caller passed.
                lcSPName = lcSPName + getlangvalue(151850) + tnIncludemarginaccount.ToString() + getlangvalue(134762);
                lcSPName = lcSPName + getlangvalue(151996) + loLdcommon.gcFirmnumber + getlangvalue(350);
                // Dates are formatted with the 2568 format lookup under InvariantCulture, so the
                // text does not change with the thread's culture settings. The same pattern
                // repeats for every date below.
                lcSPName = lcSPName + getlangvalue(152079) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                // The financial year comes from loLdcommon, not from the parameters, so it must be
                // set on that object before the call.
                lcSPName = lcSPName + getlangvalue(152176) + loLdcommon.gnFinancialyear.ToString() + getlangvalue(1605);
                // The 152265 fragment is added for any value other than 1, so 0, 2 and -1 all
                // include it.
                if (tnIncludebenmarginaccount != 1)
                {
                    lcSPName = lcSPName + getlangvalue(152265);
                }
                lcSPName = lcSPName + getlangvalue(152342);
                // tnRecomade is spliced twice in a row, and tnReconciledbalanceonly twice within
                // one line, each time between its own pair of fragments.
                lcSPName = lcSPName + getlangvalue(152530) + tnRecomade.ToString() + getlangvalue(31737);
                lcSPName = lcSPName + getlangvalue(152722) + tnRecomade.ToString() + getlangvalue(31934);
                lcSPName = lcSPName + getlangvalue(152914) + tnReconciledbalanceonly.ToString() + getlangvalue(152963) + tnReconciledbalanceonly.ToString() + getlangvalue(11321);
                lcSPName = lcSPName + getlangvalue(152982);
                lcSPName = lcSPName + getlangvalue(153069);
                lcSPName = lcSPName + getlangvalue(153190);
                lcSPName = lcSPName + getlangvalue(153295);
                lcSPName = lcSPName + getlangvalue(153388);
                lcSPName = lcSPName + getlangvalue(153518);
                lcSPName = lcSPName + getlangvalue(153648);
                lcSPName = lcSPName + getlangvalue(153802);
                lcSPName = lcSPName + getlangvalue(153946);
                lcSPName = lcSPName + getlangvalue(5693) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(154023);
                lcSPName = lcSPName + getlangvalue(154134);
                // Both filters go in here, each preceded by a 1605 fragment. When the branch
                // conditions were not met, both filters are empty and only the fragments remain.
                lcSPName = lcSPName + getlangvalue(1605) + lcFirmnumberfilter + getlangvalue(1605) + lcfirmmovementfilter;
                lcSPName = lcSPName + getlangvalue(25753);
                lcSPName = lcSPName + getlangvalue(154231);
                lcSPName = lcSPName + getlangvalue(154294);
                lcSPName = lcSPName + getlangvalue(22747);
                lcSPName = lcSPName + getlangvalue(22802);
                lcSPName = lcSPName + getlangvalue(22911);
                lcSPName = lcSPName + getlangvalue(22976);
                lcSPName = lcSPName + getlangvalue(23063);
                lcSPName = lcSPName + getlangvalue(23178);
                // The :firmnumber placeholder is a named Oracle bind. Once BindByName is set on
                // the command it is matched by name, so every occurrence takes the single
                // firmnumber parameter.
                lcSPName = lcSPName + getlangvalue(23277) + ":firmnumber" + getlangvalue(1605);
                lcSPName = lcSPName + getlangvalue(23350);
                lcSPName = lcSPName + getlangvalue(23429);
                lcSPName = lcSPName + getlangvalue(23534);
                // tnIncludeInstclient is spliced as decimal text into each of the four firm
                // sub-blocks and into each commodity sub-block.
                lcSPName = lcSPName + getlangvalue(154361) + tnIncludeInstclient.ToString() + getlangvalue(1605);
                lcSPName = lcSPName + getlangvalue(23647) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                lcSPName = lcSPName + getlangvalue(23787);
                lcSPName = lcSPName + getlangvalue(23816);
                lcSPName = lcSPName + getlangvalue(23929);
                lcSPName = lcSPName + getlangvalue(24002) + ":firmnumber" + getlangvalue(1605);
                lcSPName = lcSPName + getlangvalue(24079);
                lcSPName = lcSPName + getlangvalue(24162);
                lcSPName = lcSPName + getlangvalue(154361) + tnIncludeInstclient.ToString() + getlangvalue(1605);
                lcSPName = lcSPName + getlangvalue(24279) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                lcSPName = lcSPName + getlangvalue(23787);
                lcSPName = lcSPName + getlangvalue(24376);
                lcSPName = lcSPName + getlangvalue(24485);
                lcSPName = lcSPName + getlangvalue(23277) + ":firmnumber" + getlangvalue(1605);
                lcSPName = lcSPName + getlangvalue(23350);
                lcSPName = lcSPName + getlangvalue(23534);
                lcSPName = lcSPName + getlangvalue(154361) + tnIncludeInstclient.ToString() + getlangvalue(1605);
                lcSPName = lcSPName + getlangvalue(23647) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                // Here the probe flag becomes text: no probe rows gives 0, any rows gives 1.
                lcSPName = lcSPName + getlangvalue(154404) + (lbUccactivation == false ? 1 : 0).ToString();
                lcSPName = lcSPName + getlangvalue(23787);
                lcSPName = lcSPName + getlangvalue(23816);
                lcSPName = lcSPName + getlangvalue(24598);
                lcSPName = lcSPName + getlangvalue(24002) + ":firmnumber" + getlangvalue(1605);
                lcSPName = lcSPName + getlangvalue(24079);
                lcSPName = lcSPName + getlangvalue(24162);
                lcSPName = lcSPName + getlangvalue(154361) + tnIncludeInstclient.ToString() + getlangvalue(1605);
                lcSPName = lcSPName + getlangvalue(24279) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                lcSPName = lcSPName + getlangvalue(154404) + (lbUccactivation == false ? 1 : 0).ToString();
                // The commodity block repeats the four firm sub-blocks above with
                // :commodityfirmnumber in place of :firmnumber. Its condition matches the one that
                // adds the commodity parameter before execution. The two must stay in step, or the
                // command text and its binds would disagree.
                if (!string.IsNullOrEmpty(tcCommodityfirmnumber))
                {
                    lcSPName = lcSPName + getlangvalue(23787);
                    lcSPName = lcSPName + getlangvalue(24376);
                    lcSPName = lcSPName + getlangvalue(22911);
                    lcSPName = lcSPName + getlangvalue(23277) + ":commodityfirmnumber" + getlangvalue(1605);
                    lcSPName = lcSPName + getlangvalue(23350);
                    lcSPName = lcSPName + getlangvalue(23534);
                    lcSPName = lcSPName + getlangvalue(154361) + tnIncludeInstclient.ToString() + getlangvalue(1605);
                    lcSPName = lcSPName + getlangvalue(23647) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                    lcSPName = lcSPName + getlangvalue(23787);
                    lcSPName = lcSPName + getlangvalue(23816);
                    lcSPName = lcSPName + getlangvalue(23929);
                    lcSPName = lcSPName + getlangvalue(24002) + ":commodityfirmnumber" + getlangvalue(1605);
                    lcSPName = lcSPName + getlangvalue(24079);
                    lcSPName = lcSPName + getlangvalue(24162);
                    lcSPName = lcSPName + getlangvalue(154361) + tnIncludeInstclient.ToString() + getlangvalue(1605);
                    lcSPName = lcSPName + getlangvalue(24279) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                    lcSPName = lcSPName + getlangvalue(23787);
                    lcSPName = lcSPName + getlangvalue(24376);
                    lcSPName = lcSPName + getlangvalue(24485);
                    lcSPName = lcSPName + getlangvalue(23277) + ":commodityfirmnumber" + getlangvalue(1605);
                    lcSPName = lcSPName + getlangvalue(23350);
                    lcSPName = lcSPName + getlangvalue(23534);
                    lcSPName = lcSPName + getlangvalue(154361) + tnIncludeInstclient.ToString() + getlangvalue(1605);
                    lcSPName = lcSPName + getlangvalue(23647) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                    lcSPName = lcSPName + getlangvalue(23787);
                    lcSPName = lcSPName + getlangvalue(23816);
                    lcSPName = lcSPName + getlangvalue(24598);
                    lcSPName = lcSPName + getlangvalue(24002) + ":commodityfirmnumber" + getlangvalue(1605);
                    lcSPName = lcSPName + getlangvalue(24079);
                    lcSPName = lcSPName + getlangvalue(24162);
                    lcSPName = lcSPName + getlangvalue(154361) + tnIncludeInstclient.ToString() + getlangvalue(1605);
                    lcSPName = lcSPName + getlangvalue(154404) + (lbUccactivation == false ? 1 : 0).ToString();
                    lcSPName = lcSPName + getlangvalue(24279) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);

                }
                lcSPName = lcSPName + getlangvalue(24719);
                lcSPName = lcSPName + getlangvalue(154447);
                lcSPName = lcSPName + getlangvalue(154490);
                lcSPName = lcSPName + getlangvalue(154585);
                lcSPName = lcSPName + getlangvalue(154692);
                lcSPName = lcSPName + getlangvalue(154749) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(154828);
                lcSPName = lcSPName + getlangvalue(152079) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                // A second date, 366 days before the transaction date, follows the transaction
                // date itself. AddDays works in whole days and keeps the time of day of
                // tdTransactiondate, and the invariant format applies as elsewhere.
                lcSPName = lcSPName + getlangvalue(154990) + tdTransactiondate.AddDays(-366).ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                lcSPName = lcSPName + getlangvalue(92183);
                lcSPName = lcSPName + getlangvalue(155087);
                // This repeated block is added only when the probe returned rows, that is, when
                // lbUccactivation is false.
                if (lbUccactivation == false)
                {
                    lcSPName = lcSPName + getlangvalue(155156);
                    lcSPName = lcSPName + getlangvalue(155197);
                    lcSPName = lcSPName + getlangvalue(154585);
                    lcSPName = lcSPName + getlangvalue(155292);
                    lcSPName = lcSPName + getlangvalue(154749) + loLdcommon.gcFirmnumber + getlangvalue(350);
                    lcSPName = lcSPName + getlangvalue(154828);
                    lcSPName = lcSPName + getlangvalue(152079) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                    lcSPName = lcSPName + getlangvalue(154990) + tdTransactiondate.AddDays(-366).ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                    lcSPName = lcSPName + getlangvalue(92183);
                    lcSPName = lcSPName + getlangvalue(155087);
                }
                lcSPName = lcSPName + getlangvalue(155156);
                lcSPName = lcSPName + getlangvalue(155397);
                lcSPName = lcSPName + getlangvalue(155520);
                lcSPName = lcSPName + getlangvalue(155662);
                lcSPName = lcSPName + getlangvalue(155763) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(92183);
                lcSPName = lcSPName + getlangvalue(155870);
                lcSPName = lcSPName + getlangvalue(155965);
                lcSPName = lcSPName + getlangvalue(155988);
                lcSPName = lcSPName + getlangvalue(156027);
                // Date closers vary by position: 156208 here, while other date splices use 156636
                // or 162128 instead of the usual 2589. Copying a date splice therefore means
                // copying its closing fragment too.
                lcSPName = lcSPName + getlangvalue(156159) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(156208);
                lcSPName = lcSPName + getlangvalue(156311);
                lcSPName = lcSPName + getlangvalue(156394);
                lcSPName = lcSPName + getlangvalue(156443);
                lcSPName = lcSPName + getlangvalue(156536);
                lcSPName = lcSPName + getlangvalue(156581) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(156636);
                lcSPName = lcSPName + getlangvalue(155965);
                lcSPName = lcSPName + getlangvalue(156721);
                lcSPName = lcSPName + getlangvalue(156760);
                lcSPName = lcSPName + getlangvalue(156845);
                lcSPName = lcSPName + getlangvalue(156940);
                lcSPName = lcSPName + getlangvalue(156989) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(157068);
                lcSPName = lcSPName + getlangvalue(157155);
                lcSPName = lcSPName + getlangvalue(25753);
                lcSPName = lcSPName + getlangvalue(157262);
                lcSPName = lcSPName + getlangvalue(157329);
                lcSPName = lcSPName + getlangvalue(157356);
                lcSPName = lcSPName + getlangvalue(157457);
                lcSPName = lcSPName + getlangvalue(157580);
                lcSPName = lcSPName + getlangvalue(157679);
                lcSPName = lcSPName + getlangvalue(157782);
                lcSPName = lcSPName + getlangvalue(157879);
                lcSPName = lcSPName + getlangvalue(158004);
                lcSPName = lcSPName + getlangvalue(158063);
                lcSPName = lcSPName + getlangvalue(158172);
                lcSPName = lcSPName + getlangvalue(158308);
                lcSPName = lcSPName + getlangvalue(158425);
                // The ben margin switch appears here a second time, as raw text, in addition to
                // deciding earlier whether the 152265 fragment was added.
                lcSPName = lcSPName + getlangvalue(158550) + tnIncludebenmarginaccount.ToString() + getlangvalue(158684);
                lcSPName = lcSPName + getlangvalue(158691);
                lcSPName = lcSPName + getlangvalue(158780);
                lcSPName = lcSPName + getlangvalue(158895);
                lcSPName = lcSPName + getlangvalue(158996);
                lcSPName = lcSPName + getlangvalue(159130);
                lcSPName = lcSPName + getlangvalue(159270);
                lcSPName = lcSPName + getlangvalue(159420);
                lcSPName = lcSPName + getlangvalue(159572) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(159661) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                lcSPName = lcSPName + getlangvalue(159770);
                lcSPName = lcSPName + getlangvalue(159900);
                lcSPName = lcSPName + getlangvalue(159997);
                // The branch filter is reused after Replace swaps every occurrence of the 2665
                // fragment for the 160127 fragment. When the filter is empty the result is empty
                // too. lcFirmnumberfilter itself is unchanged, because Replace returns a new
                // string.
                lcSPName = lcSPName + getlangvalue(160112) + lcFirmnumberfilter.Replace(getlangvalue(2665), getlangvalue(160127));
                lcSPName = lcSPName + getlangvalue(110686);
                lcSPName = lcSPName + getlangvalue(160152);
                lcSPName = lcSPName + getlangvalue(160229);
                lcSPName = lcSPName + getlangvalue(160304);
                lcSPName = lcSPName + getlangvalue(160345);
                // Only a value of exactly 1 adds this block. It is the only place where
                // tdBentopoolstartdate and tdBentopoolenddate are used, so with any other value
                // those dates are ignored.
                if (tnIncludebentopoolstk == 1)
                {
                    lcSPName = lcSPName + getlangvalue(160458);
                    lcSPName = lcSPName + getlangvalue(160493);
                    lcSPName = lcSPName + getlangvalue(157782);
                    lcSPName = lcSPName + getlangvalue(160596);
                    lcSPName = lcSPName + getlangvalue(158004);
                    lcSPName = lcSPName + getlangvalue(158691);
                    lcSPName = lcSPName + getlangvalue(158780);
                    lcSPName = lcSPName + getlangvalue(158895);
                    lcSPName = lcSPName + getlangvalue(160691);
                    lcSPName = lcSPName + getlangvalue(160829);
                    lcSPName = lcSPName + getlangvalue(160967);
                    lcSPName = lcSPName + getlangvalue(161119);
                    lcSPName = lcSPName + getlangvalue(161273);
                    lcSPName = lcSPName + getlangvalue(161358);
                    lcSPName = lcSPName + getlangvalue(161479);
                    lcSPName = lcSPName + getlangvalue(161592);
                    lcSPName = lcSPName + getlangvalue(161703);
                    lcSPName = lcSPName + getlangvalue(161808) + loLdcommon.gcFirmnumber + getlangvalue(350);
                    lcSPName = lcSPName + getlangvalue(161875);
                    lcSPName = lcSPName + getlangvalue(161956);
                    lcSPName = lcSPName + getlangvalue(162039) + tdBentopoolstartdate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(162128);
                    lcSPName = lcSPName + getlangvalue(162163) + tdBentopoolenddate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(162128);
                    lcSPName = lcSPName + getlangvalue(162252);
                    lcSPName = lcSPName + getlangvalue(162313);
                    lcSPName = lcSPName + getlangvalue(162376);
                    lcSPName = lcSPName + getlangvalue(162457);
                    lcSPName = lcSPName + getlangvalue(162558);
                    lcSPName = lcSPName + getlangvalue(162651);
                    lcSPName = lcSPName + getlangvalue(162742);
                    lcSPName = lcSPName + getlangvalue(162827) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(162128);
                    lcSPName = lcSPName + getlangvalue(162916);
                    lcSPName = lcSPName + getlangvalue(163029);
                    // The same Replace on the branch filter is applied again inside this block,
                    // with the same empty-filter behaviour.
                    lcSPName = lcSPName + getlangvalue(160112) + lcFirmnumberfilter.Replace(getlangvalue(2665), getlangvalue(160127));
                    lcSPName = lcSPName + getlangvalue(110686);
                    lcSPName = lcSPName + getlangvalue(160152);
                    lcSPName = lcSPName + getlangvalue(160229);
                    lcSPName = lcSPName + getlangvalue(160304);
                    lcSPName = lcSPName + getlangvalue(163128);
                }
                lcSPName = lcSPName + getlangvalue(163211);
                lcSPName = lcSPName + getlangvalue(88290);
                lcSPName = lcSPName + getlangvalue(163276);
                lcSPName = lcSPName + getlangvalue(24719);
                lcSPName = lcSPName + getlangvalue(163355);
                lcSPName = lcSPName + getlangvalue(163394);
                lcSPName = lcSPName + getlangvalue(163524);
                lcSPName = lcSPName + getlangvalue(163651) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(163778) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(81057);
                lcSPName = lcSPName + getlangvalue(163920);
                lcSPName = lcSPName + getlangvalue(163971);
                lcSPName = lcSPName + getlangvalue(164105);
                lcSPName = lcSPName + getlangvalue(164237);
                lcSPName = lcSPName + getlangvalue(164381);
                lcSPName = lcSPName + getlangvalue(164563);
                // Here the firm number's closing fragment is 164816 rather than the usual 350.
                lcSPName = lcSPName + getlangvalue(164695) + loLdcommon.gcFirmnumber + getlangvalue(164816);
                lcSPName = lcSPName + getlangvalue(164819);
                lcSPName = lcSPName + getlangvalue(156159) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(162128);
                lcSPName = lcSPName + getlangvalue(164944);
                lcSPName = lcSPName + getlangvalue(165053);
                lcSPName = lcSPName + getlangvalue(165162);
                lcSPName = lcSPName + getlangvalue(91760);
                lcSPName = lcSPName + getlangvalue(165275);
                lcSPName = lcSPName + getlangvalue(165336);
                lcSPName = lcSPName + getlangvalue(165466);
                lcSPName = lcSPName + getlangvalue(165591);
                lcSPName = lcSPName + getlangvalue(165721);
                lcSPName = lcSPName + getlangvalue(165985);
                lcSPName = lcSPName + getlangvalue(166098);
                lcSPName = lcSPName + getlangvalue(166215);
                lcSPName = lcSPName + getlangvalue(166397);
                lcSPName = lcSPName + getlangvalue(166577);
                lcSPName = lcSPName + getlangvalue(166749);
                lcSPName = lcSPName + getlangvalue(166832);
                lcSPName = lcSPName + getlangvalue(166984);
                lcSPName = lcSPName + getlangvalue(167085);
                lcSPName = lcSPName + getlangvalue(167251);
                // tdMarketdate is used only here and in one later splice; the rest of the
                // statement uses tdTransactiondate.
                lcSPName = lcSPName + getlangvalue(167409) + tdMarketdate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                lcSPName = lcSPName + getlangvalue(167522) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(167623);
                // tnDaytodaypledge is spliced here and again in the matching later clause, both
                // times as decimal text.
                lcSPName = lcSPName + getlangvalue(167714) + tnDaytodaypledge.ToString() + getlangvalue(1605);
                lcSPName = lcSPName + getlangvalue(167751);
                lcSPName = lcSPName + getlangvalue(167786);
                lcSPName = lcSPName + getlangvalue(167883);
                lcSPName = lcSPName + getlangvalue(167976);
                lcSPName = lcSPName + getlangvalue(168013);
                lcSPName = lcSPName + getlangvalue(168147);
                lcSPName = lcSPName + getlangvalue(168279);
                lcSPName = lcSPName + getlangvalue(168400);
                lcSPName = lcSPName + getlangvalue(168558);
                lcSPName = lcSPName + getlangvalue(168694);
                lcSPName = lcSPName + getlangvalue(168952);
                lcSPName = lcSPName + getlangvalue(169067);
                lcSPName = lcSPName + getlangvalue(169190);
                lcSPName = lcSPName + getlangvalue(169356);
                lcSPName = lcSPName + getlangvalue(169518);
                lcSPName = lcSPName + getlangvalue(169692);
                lcSPName = lcSPName + getlangvalue(169753);
                lcSPName = lcSPName + getlangvalue(169897);
                lcSPName = lcSPName + getlangvalue(170041);
                lcSPName = lcSPName + getlangvalue(170132);
                lcSPName = lcSPName + getlangvalue(170288);
                lcSPName = lcSPName + getlangvalue(170436) + tdMarketdate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                lcSPName = lcSPName + getlangvalue(170533) + loLdcommon.gcFirmnumber + getlangvalue(164816);
                lcSPName = lcSPName + getlangvalue(170630) + tnDaytodaypledge.ToString() + getlangvalue(1605);
                lcSPName = lcSPName + getlangvalue(170665);
                lcSPName = lcSPName + getlangvalue(170774) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(162128);
                lcSPName = lcSPName + getlangvalue(170819);
                lcSPName = lcSPName + getlangvalue(170844);
                lcSPName = lcSPName + getlangvalue(170943);
                lcSPName = lcSPName + getlangvalue(171038);
                lcSPName = lcSPName + getlangvalue(171059);
                lcSPName = lcSPName + getlangvalue(155965);
                lcSPName = lcSPName + getlangvalue(171267);
                lcSPName = lcSPName + getlangvalue(171312);
                lcSPName = lcSPName + getlangvalue(171437);
                lcSPName = lcSPName + getlangvalue(171603);
                lcSPName = lcSPName + getlangvalue(171735);
                lcSPName = lcSPName + getlangvalue(171883);
                lcSPName = lcSPName + getlangvalue(171988);
                lcSPName = lcSPName + getlangvalue(172035);
                lcSPName = lcSPName + getlangvalue(155965);
                lcSPName = lcSPName + getlangvalue(172138);
                lcSPName = lcSPName + getlangvalue(172203);
                lcSPName = lcSPName + getlangvalue(172320);
                lcSPName = lcSPName + getlangvalue(172460);
                lcSPName = lcSPName + getlangvalue(172555) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(172658) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                lcSPName = lcSPName + getlangvalue(172792);
                lcSPName = lcSPName + getlangvalue(172831);
                lcSPName = lcSPName + getlangvalue(172916);
                lcSPName = lcSPName + getlangvalue(172955);
                lcSPName = lcSPName + getlangvalue(172320);
                lcSPName = lcSPName + getlangvalue(173072);
                lcSPName = lcSPName + getlangvalue(172555) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(172658) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                // This is the same inversion of the probe flag as above, written with ! instead of
                // == false.
                lcSPName = lcSPName + getlangvalue(173216) + (!lbUccactivation ? 1 : 0).ToString();
                lcSPName = lcSPName + getlangvalue(172792);
                lcSPName = lcSPName + getlangvalue(172831);
                lcSPName = lcSPName + getlangvalue(172916);
                lcSPName = lcSPName + getlangvalue(173267);
                lcSPName = lcSPName + getlangvalue(173394);
                lcSPName = lcSPName + getlangvalue(173544);
                lcSPName = lcSPName + getlangvalue(173659) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(173772) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                lcSPName = lcSPName + getlangvalue(172792);
                lcSPName = lcSPName + getlangvalue(173916);
                lcSPName = lcSPName + getlangvalue(174011);
                lcSPName = lcSPName + getlangvalue(20008);
                lcSPName = lcSPName + getlangvalue(174036);
                lcSPName = lcSPName + getlangvalue(20140);
                lcSPName = lcSPName + getlangvalue(20243);
                lcSPName = lcSPName + getlangvalue(20316) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(20407);
                lcSPName = lcSPName + getlangvalue(174137) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                lcSPName = lcSPName + getlangvalue(20670) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                lcSPName = lcSPName + getlangvalue(20779);
                // The cash collateral switch reuses the 152914 opening fragment that also precedes
                // the reconciled balance switch.
                lcSPName = lcSPName + getlangvalue(152914) + tnIncludecashcollateral.ToString() + getlangvalue(1605);
                lcSPName = lcSPName + getlangvalue(6979);
                lcSPName = lcSPName + getlangvalue(20890);
                lcSPName = lcSPName + getlangvalue(174244);
                lcSPName = lcSPName + getlangvalue(174299);
                lcSPName = lcSPName + getlangvalue(174435);
                lcSPName = lcSPName + getlangvalue(174585);
                lcSPName = lcSPName + getlangvalue(174704);
                lcSPName = lcSPName + getlangvalue(174757);
                lcSPName = lcSPName + getlangvalue(174011);
                lcSPName = lcSPName + getlangvalue(174870);
                lcSPName = lcSPName + getlangvalue(174919);
                lcSPName = lcSPName + getlangvalue(175065);
                lcSPName = lcSPName + getlangvalue(175184);
                lcSPName = lcSPName + getlangvalue(175289);
                lcSPName = lcSPName + getlangvalue(175453);
                lcSPName = lcSPName + getlangvalue(175601) + loLdcommon.gcFirmnumber + getlangvalue(350);
                // The operation list prepared before the probe query enters here, between the
                // 175712 and 175723 fragments. Its bind names are the ones added from loBinds at
                // execution.
                lcSPName = lcSPName + getlangvalue(175712) + lcprefirmmovement + getlangvalue(175723);
                lcSPName = lcSPName + getlangvalue(175802);
                lcSPName = lcSPName + getlangvalue(175827);
                lcSPName = lcSPName + getlangvalue(175920);
                lcSPName = lcSPName + getlangvalue(176009);
                lcSPName = lcSPName + getlangvalue(176098);
                lcSPName = lcSPName + getlangvalue(176183);
                lcSPName = lcSPName + getlangvalue(176260);
                lcSPName = lcSPName + getlangvalue(176349);
                lcSPName = lcSPName + getlangvalue(176430);
                lcSPName = lcSPName + getlangvalue(176523);
                lcSPName = lcSPName + getlangvalue(176634);
                lcSPName = lcSPName + getlangvalue(176729);
                lcSPName = lcSPName + getlangvalue(176848);
                lcSPName = lcSPName + getlangvalue(176883);
                lcSPName = lcSPName + getlangvalue(177029);
                lcSPName = lcSPName + getlangvalue(43956);
                lcSPName = lcSPName + getlangvalue(177096);
                lcSPName = lcSPName + getlangvalue(177193);
                lcSPName = lcSPName + getlangvalue(176848);
                lcSPName = lcSPName + getlangvalue(177256);
                lcSPName = lcSPName + getlangvalue(177386);
                lcSPName = lcSPName + getlangvalue(43956);
                lcSPName = lcSPName + getlangvalue(177487);
                lcSPName = lcSPName + getlangvalue(177568);
                lcSPName = lcSPName + getlangvalue(176848);
                lcSPName = lcSPName + getlangvalue(177637);
                lcSPName = lcSPName + getlangvalue(177783);
                lcSPName = lcSPName + getlangvalue(43956);
                lcSPName = lcSPName + getlangvalue(177850);
                lcSPName = lcSPName + getlangvalue(177947);
                lcSPName = lcSPName + getlangvalue(178010);
                lcSPName = lcSPName + getlangvalue(178123);
                lcSPName = lcSPName + getlangvalue(178289);
                lcSPName = lcSPName + getlangvalue(178398);
                lcSPName = lcSPName + getlangvalue(178503);
                lcSPName = lcSPName + getlangvalue(178647);
                lcSPName = lcSPName + getlangvalue(178766);
                lcSPName = lcSPName + getlangvalue(178875);
                lcSPName = lcSPName + getlangvalue(179005);
                lcSPName = lcSPName + getlangvalue(179126);
                // Only an exact match of the trimmed tcOperation against the 179201 lookup picks
                // the first branch, so case and inner spacing count. The two branches differ only
                // in their third fragment, 179418 versus 179791.
                if (tcOperation.Trim() == getlangvalue(179201))
                {
                    lcSPName = lcSPName + getlangvalue(176848);
                    lcSPName = lcSPName + getlangvalue(179210);
                    lcSPName = lcSPName + getlangvalue(179418);
                    lcSPName = lcSPName + getlangvalue(179469);
                    lcSPName = lcSPName + getlangvalue(179418);
                    lcSPName = lcSPName + getlangvalue(43956);
                    lcSPName = lcSPName + getlangvalue(179601);
                    lcSPName = lcSPName + getlangvalue(179724);
                }
                else
                {
                    lcSPName = lcSPName + getlangvalue(176848);
                    lcSPName = lcSPName + getlangvalue(179210);
                    lcSPName = lcSPName + getlangvalue(179791);
                    lcSPName = lcSPName + getlangvalue(179469);
                    lcSPName = lcSPName + getlangvalue(179418);
                    lcSPName = lcSPName + getlangvalue(43956);
                    lcSPName = lcSPName + getlangvalue(179601);
                    lcSPName = lcSPName + getlangvalue(179724);
                }
                lcSPName = lcSPName + getlangvalue(179844);
                lcSPName = lcSPName + getlangvalue(179915);
                lcSPName = lcSPName + getlangvalue(180014);
                lcSPName = lcSPName + getlangvalue(180148);
                lcSPName = lcSPName + getlangvalue(180209) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(180288);
                lcSPName = lcSPName + getlangvalue(180464);
                lcSPName = lcSPName + getlangvalue(180529) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(180612);
                lcSPName = lcSPName + getlangvalue(180792);
                lcSPName = lcSPName + getlangvalue(180899);
                lcSPName = lcSPName + getlangvalue(181029);
                lcSPName = lcSPName + getlangvalue(181102);
                lcSPName = lcSPName + getlangvalue(138237);
                lcSPName = lcSPName + getlangvalue(138373) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(181217);
                // Only a value of exactly 1 adds the two extra fragments; any other value leaves
                // them out.
                if (tnCheckSegmentactivation == 1) // Check Consider Segment Activation
                {
                    lcSPName = lcSPName + getlangvalue(181357);
                    lcSPName = lcSPName + getlangvalue(181460);
                }
                lcSPName = lcSPName + getlangvalue(181579);
                lcSPName = lcSPName + getlangvalue(181686) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(181783);
                lcSPName = lcSPName + getlangvalue(181913);
                lcSPName = lcSPName + getlangvalue(182036);
                lcSPName = lcSPName + getlangvalue(182178);
                lcSPName = lcSPName + getlangvalue(182299);
                lcSPName = lcSPName + getlangvalue(182505);
                lcSPName = lcSPName + getlangvalue(182594);
                lcSPName = lcSPName + getlangvalue(182784);
                lcSPName = lcSPName + getlangvalue(182897) + loLdcommon.gcFirmnumber + getlangvalue(350);
                lcSPName = lcSPName + getlangvalue(183002) + tdTransactiondate.ToString(getlangvalue(2568), System.Globalization.CultureInfo.InvariantCulture) + getlangvalue(2589);
                lcSPName = lcSPName + getlangvalue(183134);
                lcSPName = lcSPName + getlangvalue(183233);
                lcSPName = lcSPName + getlangvalue(183340);
                lcSPName = lcSPName + getlangvalue(183437);
                lcSPName = lcSPName + getlangvalue(183532);
                lcSPName = lcSPName + getlangvalue(183639);
                lcSPName = lcSPName + getlangvalue(183746);
                lcSPName = lcSPName + getlangvalue(183847);
                lcSPName = lcSPName + getlangvalue(34265);
                lcSPName = lcSPName + getlangvalue(183880);
                lcSPName = lcSPName + getlangvalue(183913);
                // The probe adapter and its command are disposed before the field is overwritten.
                // Otherwise the only reference to them would be lost without disposal.
                loLdcommon.moDataadapter.SelectCommand.Dispose();
                loLdcommon.moDataadapter.Dispose();
                // The finished text becomes the command text of a new adapter on the same
                // connection.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSPName, loLdcommon.gcConn);
                // BindByName makes Oracle match parameters by name instead of by position. Without
                // it, the repeated :firmnumber placeholders and the operation binds would be
                // matched in the order the parameters were added.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // The firm number is added first, then every loBinds entry, then the commodity
                // firm number only when it was given.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                foreach (KeyValuePair<string, string> loBind in loBinds) loLdcommon.moDataadapter.SelectCommand.Parameters.Add(loBind.Key, loBind.Value);
                if (!string.IsNullOrEmpty(tcCommodityfirmnumber))
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add("commodityfirmnumber", tcCommodityfirmnumber);
                }
                // Fill runs the statement and adds its rows to loDatatable; the column set comes
                // entirely from the query.
                loLdcommon.moDataadapter.Fill(loDatatable);
                // On success gcErrormessage is overwritten with the 78198 lookup, so a caller
                // reads that value instead of any earlier message.
                loLdcommon.gcErrormessage = getlangvalue(78198);
                // The connection is closed here and disposed again in finally. The state check
                // means only an open connection is closed.
                if (loLdcommon.gcConn.State == ConnectionState.Open) //'Return immediately if the connection is closed
                {
                    loLdcommon.gcConn.Close();
                }
                // The statement text is cleared and the probe table disposed before returning.
                // loDatatable is handed to the caller, who owns it from then on.
                lcSPName = null;
                loUcc?.Dispose();
                loUcc = null;
                return loDatatable;


            }
            catch (Exception loEx)
            {
                // Stays 0 when the stack trace has no match for the 78205 pattern, or when the
                // match starts at the trace's first character.
                int lnLinenumber = 0;
                if (Regex.IsMatch(loEx.StackTrace, getlangvalue(78205)))
                {
                    if (Regex.Match(loEx.StackTrace, getlangvalue(78205)).Index > 0)
                    {
                        // The number is taken from a second match: the 78216 text followed by
                        // digits. Substring(6) drops the first six characters of that match and
                        // the rest is converted to an int.
                        lnLinenumber = Convert.ToInt32(Regex.Match(loEx.StackTrace, getlangvalue(78216) + @"\d+").Value.Substring(6));

                    }
                }
                //Show Error Message
                loLdcommon.gcErrormessage = getlangvalue(78229) + loEx.Message + Environment.NewLine + getlangvalue(78276) + System.Reflection.MethodBase.GetCurrentMethod().Name + getlangvalue(78295) + lnLinenumber.ToString();
                // An exception inside the try can leave the connection open, so it is closed
                // before logging.
                if (loLdcommon.gcConn.State == ConnectionState.Open) //'Return immediately if the connection is closed
                {
                    loLdcommon.gcConn.Close();
                }

                // The log entry receives the stack trace, the composed message, the firm number,
                // the user id joined directly to the login IP with no separator, and the statement
                // text as it stood at the failure point. That text is empty, the probe text, or a
                // partial or complete main statement.
                loLdcommon.WriteToErrorLog(getlangvalue(183974), //file name 
        loEx.StackTrace, //error
        loLdcommon.gcErrormessage, //Error Message
        loLdcommon.gcFirmnumber, //Firmnumber
        loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, //Userid & LoginIP
        lcSPName);
                // Every failure path ends here with null; the caller must read gcErrormessage for
                // the reason.
                return null;
            }
            finally
            {
                // finally runs on every return, including the early ones. It disposes the adapter
                // if there is one, and disposes and nulls the connection even when no command ran.
                // A caller reusing loLdcommon afterwards must assign a new connection first.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}

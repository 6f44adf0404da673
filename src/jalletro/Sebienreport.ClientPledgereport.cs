/*
 * Builds and runs one large Oracle query for a client pledge report and, when asked, writes the
 * rows to a delimited text file plus an empty companion file. ClientPledgereport checks that the
 * shared connection in loLdcommon is open and that the process is not 32-bit on a 64-bit OS. It
 * then turns the branch, client-code, client-name and flag parameters into SQL fragments and
 * splices them between numbered string-table entries. tnDaytodaypledge picks one of two parallel
 * statement layouts, and the filled DataTable is the return value. A second query supplies the
 * firm code used in export file names, and each written file is recorded through
 * setUserImportFilesstat. The finally block always disposes the loLdcommon adapter and connection,
 * and handled failures return null with the reason in gcErrormessage.
 */
using Stringtable = jalletro.StringTable;
using BLL;
using Ldcommon;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System;



namespace jalletro
{

    public partial class Sebienreport : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the report rows, or null when the connection check, the bitness check, directory
        /// creation or any step inside the try fails. The two out strings start as null and get
        /// file paths only when tnAngleselection is 2 and both files are written. Most integer
        /// parameters are flags compared with 1, so any other value takes the off path;
        /// tnIgnoreeconfirm has separate cases for 1 and 2. loLdcommon supplies the connection,
        /// firm number, financial year, branch data and error message. Its connection is disposed
        /// and set to null on every exit, so a caller needs a fresh open connection before the next
        /// call.
        /// </summary>
        public DataTable ClientPledgereport(System.DateTime tdTransactiondate, Ldcommon.ldclasslibrary loLdcommon, int tnIncludemarginaccount, int tnReconciledbalanceonly, int tnIncludebenmarginaccount, System.DateTime tdMarketdate, string tcClientfilter, string tcStartclientcode, string tcEndclientcode, string tcStartclientname, string tcEndclientname, System.DateTime tdSpandate, int tnRecomade, int tnEntireClientDetails, string tcFilepath, out string tcExportfile, int tnSegmentactivation, string tcOperation, System.DateTime tdHoldingdate, int tnIncludebentopoolstk, System.DateTime tdBentopoolstartdate, System.DateTime tdBentopoolenddate, int tnFutureflag, System.DateTime tdFuturedate, int tnIgnoreeconfirm, int tnAngleselection, int tnExcludesebiexceptional, int tnDaytodaypledge, out string tcBlankexportfile)
        {

            var lcSqlstatement = string.Empty;




            // Kept outside the try so the catch can close a file that a failure left open partway
            // through writing rows.
            var loStreamwriter = default(StreamWriter);
            // Both out parameters must be assigned before any return path, including the early
            // null returns. Null here means no file was produced, which is what callers see
            // whenever tnAngleselection is not 2.
            tcExportfile = null;
            tcBlankexportfile = null;

            try
            {
                // The connection is only checked, never opened, so the caller must open it first.
                // The return inside the try still runs the finally block, which disposes the
                // connection even on this early exit.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Invalid connection handle..";
                    return null;
                }

                // Only a 32-bit process on a 64-bit operating system is rejected. On a 32-bit
                // operating system the inner test is never reached and the call goes on. The
                // connection is closed here before returning, and the finally block disposes it
                // afterwards.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "All Sebi backoffice applications must be executed in x64Bit platform..";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                // Branch Conditions
                var lcHoconditions = string.Empty;
                // Substring(0, 1) throws on an empty gcBranchid, and that lands in the catch and
                // returns null. Only branch ids starting with "H" other than "HO01" get a branch
                // restriction. Every other id leaves lcHoconditions empty, so the margin
                // subqueries that append it are not limited by branch.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "HO01")
                    {
                        // With gnSubho equal to 1 the restriction lists every entry of
                        // gaSubbranchho. Any other value restricts to the single gcBranchcode
                        // instead.
                        if (loLdcommon.gnSubho == 1)
                        {
                            var i = 1;
                            lcHoconditions = " and branchho in (";
                            // Trace for gaSubbranchho = {"A", "B", ""}. At i = 0 the text gets "
                            // ('A')" and, because the next entry "B" is not blank, " , ". At i = 1
                            // it gets " ('B')", and then the blank next entry appends " ) " and
                            // breaks. The result is " and branchho in ( ('A') ,  ('B') ) ". If the
                            // array ends without a blank, the last iteration closes the list
                            // through the else arm instead.
                            for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                // Each value is wrapped in quotes and its own parentheses. Single
                                // quotes inside the branch value are doubled so an apostrophe
                                // stays inside the Oracle string literal and does not end it.
                                lcHoconditions = lcHoconditions + " " + "(" + "'" + loLdcommon.gaSubbranchho[i].Replace("'", "''") + "'" + ")";
                                if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    // A blank or whitespace-only next entry ends the list early
                                    // and closes the parenthesis. Trailing empty slots in a
                                    // fixed-size gaSubbranchho are therefore never emitted.
                                    // Entries after the first blank are ignored even if they are
                                    // not blank.
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != "")
                                    {
                                        lcHoconditions = lcHoconditions + " " + "," + " ";
                                    }
                                    else
                                    {
                                        lcHoconditions = lcHoconditions + " " + ")" + " ";
                                        break;
                                    }
                                }
                                else lcHoconditions = lcHoconditions + " " + ")" + " ";
                            }
                        }
                        else
                        {
                            // The single-value form takes gcBranchcode, not the gcBranchid tested
                            // above, and doubles its quotes like the list form.
                            lcHoconditions = " and branchho in  ('" + loLdcommon.gcBranchcode.Replace("'", "''") + "'" + ")";
                        }
                    }
                }

                // Builds the holding-code predicate used in the main query at 476 and 961 and in
                // the firm query at 1126. Entry 149704 in tcOperation is swapped for entry 150044
                // before the quotes are doubled. Entry 149704 is also the field separator in the
                // export rows. A null tcOperation throws here and the call returns null through
                // the catch.
                var lcOperationtype = " AND cm.holdingcode =" + "'" + tcOperation.Replace(Stringtable.Get(149704), Stringtable.Get(150044)).Replace("'", "''") + "'" + " ";
                var lcClientfilter = string.Empty;
                var lcFutClientfilter = string.Empty;
                var lcMarginfilter = string.Empty;


                // The two tests overlap because IsNullOrEmpty already rejects null. The
                // non-short-circuit & evaluates both sides, which does no harm here since neither
                // side dereferences the string.
                if ((!string.IsNullOrEmpty(tcClientfilter)) & tcClientfilter != null)
                {
                    // The same raw filter text becomes three SQL fragments, one for each subquery
                    // family, through Inputstringsplitter with different second arguments. Only
                    // the main client filter's argument depends on tnDaytodaypledge. The margin
                    // argument (25) and the futures argument (24) are fixed.
                    if (tnDaytodaypledge == 0)
                        lcClientfilter = loLdcommon.Inputstringsplitter(tcClientfilter, 26);
                    else
                        lcClientfilter = loLdcommon.Inputstringsplitter(tcClientfilter, 39);

                    lcMarginfilter = loLdcommon.Inputstringsplitter(tcClientfilter, 25);
                    lcFutClientfilter = loLdcommon.Inputstringsplitter(tcClientfilter, 24);
                }

                // A code range is added only when both the start and end codes are non-empty. A
                // start code without an end code, or the reverse, adds no range at all rather than
                // an open-ended bound.
                if ((!string.IsNullOrEmpty(tcStartclientcode)) & (tcStartclientcode != null))
                {
                    if ((!string.IsNullOrEmpty(tcEndclientcode)) & (tcEndclientcode != null))
                    {
                        // The main filter ranges over the party code in the normal layout and over
                        // the pledgee account code in the day-to-day layout. This keeps it matched
                        // to the column set used by that layout's main subquery.
                        if (tnDaytodaypledge == 0)
                            lcClientfilter = lcClientfilter + " " + "AND CM.PARTY_CODE BETWEEN " + "'" + tcStartclientcode.Replace("'", "''") + "'" + " AND " + "'" + tcEndclientcode.Replace("'", "''") + "'" + " ";
                        else
                            lcClientfilter = lcClientfilter + " " + "AND CM.PLEDGEE_ACCT_CODE BETWEEN " + "'" + tcStartclientcode.Replace("'", "''") + "'" + " AND " + "'" + tcEndclientcode.Replace("'", "''") + "'" + " ";
                        // The margin and futures filters get the same bounds on their own column
                        // names (CM1.PARTY_CODE and CLIENT_CODE), with quotes doubled as above.
                        // The margin column is switched below for day-to-day mode.
                        lcMarginfilter = lcMarginfilter + " " + "AND CM1.PARTY_CODE BETWEEN " + "'" + tcStartclientcode.Replace("'", "''") + "'" + " AND " + "'" + tcEndclientcode.Replace("'", "''") + "'" + " ";
                        lcFutClientfilter = lcFutClientfilter + " " + "AND CLIENT_CODE BETWEEN " + "'" + tcStartclientcode.Replace("'", "''") + "'" + " AND " + "'" + tcEndclientcode.Replace("'", "''") + "'" + " ";
                    }
                }

                // In day-to-day mode every "CM1.PARTY_CODE" in the margin filter becomes
                // "CM1.PLEDGEE_ACCT_CODE", including any produced by Inputstringsplitter. Example:
                // "AND CM1.PARTY_CODE BETWEEN 'A1' AND 'A9'" becomes "AND CM1.PLEDGEE_ACCT_CODE
                // BETWEEN 'A1' AND 'A9'". The futures filter is left unchanged.
                if (tnDaytodaypledge != 0)
                    lcMarginfilter = lcMarginfilter.Replace("CM1.PARTY_CODE", "CM1.PLEDGEE_ACCT_CODE");

                // The single table that Fill populates and that the method returns on success. It
                // is created before the query runs, but the caller never sees it on a failure path
                // because those return null.
                var loDataset = new DataTable();
                lcSqlstatement = "";
                // A tnDaytodaypledge of 0 selects the first layout and any other value selects the
                // second. Both layouts emit most of the same entries in the same order, so a
                // change to a shared part of one usually has a counterpart in the other.
                if (tnDaytodaypledge == 0)
                {
                    // The statement is assembled purely by concatenation. Each entry must end or
                    // begin with whatever whitespace or punctuation the next piece needs, because
                    // nothing between pieces adds separators.
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(259266);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(259313);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(259445);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(132860);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(259538);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(259674);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(259737);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(259848);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(259990);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(30769);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(260124);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(260264);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(260418);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(260558);
                    // Integer flags are spliced in as their decimal text, so a
                    // tnIncludemarginaccount of 1 puts the character 1 between entries 260716 and
                    // 260763. This part of the statement uses the numeric gnFinancialyear. The
                    // firm query later uses the string gcFinancialyear.
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(260716) + tnIncludemarginaccount.ToString() + Stringtable.Get(260763);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(260828) + loLdcommon.gnFinancialyear.ToString() + Stringtable.Get(1605);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(260919);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(261067);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(261223);
                    // The exceptional-exclusion fragments appear at several points in each layout,
                    // each guarded by the same test. A value of 1 adds all of them together, and
                    // any other value adds none. Adding or removing one occurrence without its
                    // partners changes the shape of the statement.
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(261381);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(261504);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(261648);
                    }
                    // gcFirmnumber is inserted as it stands, without quote doubling, between a
                    // fixed prefix and entry 350. This pattern repeats for every firm-number slot
                    // in the statement.
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(261788) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    // Dates use "dd/MMM/yyyy" with the invariant culture: a two-digit day, a
                    // three-letter English month and a four-digit year, whatever the thread
                    // culture. The same format is used for every date spliced into both SQL
                    // layouts.
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(152079) + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(152342);
                    // tnRecomade is spliced twice and tnReconciledbalanceonly twice, each between
                    // different fixed entries, so one flag value drives two places in the
                    // statement.
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(152530) + tnRecomade.ToString() + Stringtable.Get(31737);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(152722) + tnRecomade.ToString() + Stringtable.Get(31934);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(152914) + tnReconciledbalanceonly.ToString() + Stringtable.Get(152963) + tnReconciledbalanceonly.ToString() + Stringtable.Get(11321);
                    // The futures filter, which ranges over CLIENT_CODE, belongs to this first
                    // subquery. The margin filter and the main client filter are placed further
                    // down.
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(1605) + lcFutClientfilter;
                    // The name range, like the code range, needs both ends to be non-empty. It is
                    // repeated in each subquery that filters by name (here and at 302, 368 and
                    // 443), with quotes doubled each time.
                    if (!string.IsNullOrEmpty(tcStartclientname))
                    {
                        if (!string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(261863) + tcStartclientname.Replace("'", "''") + Stringtable.Get(350);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(261910) + tcEndclientname.Replace("'", "''") + Stringtable.Get(350);
                        }
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(261957);
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162916);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(39282);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(154231);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(262084);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(262149);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(262222);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(262277);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(262376);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(262491);
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(262574);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(262701);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(262851);
                    }
                    // This firm-number slot uses a different prefix entry from the earlier ones,
                    // but every slot in the statement ends with entry 350.
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(262997) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263092);
                    // tdTransactiondate fills two consecutive slots with different prefixes,
                    // giving the same day on both sides of whatever those fragments compare.
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263185) + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263298) + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162916);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263409);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263450);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263535);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263586);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263711);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263995);
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(262574);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(264094);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(264254);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(264414) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    // tdSpandate is used only in this one slot in each layout. No other part of
                    // the statement depends on it.
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(264519) + tdSpandate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(264638);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(264757);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(264800);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(264901);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(264948);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265053);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265158);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265261);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265411);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265470) + tnIncludemarginaccount.ToString() + Stringtable.Get(265543);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265562);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265694);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265765);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265834);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265921);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266006);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266117);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266265);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266368);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266518);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266549);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266592);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266679);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266782);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266841) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266924);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267015);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(172792);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267126);
                    // The alternative fragment at 237 needs both tnIncludebentopoolstk and
                    // tnEntireClientDetails to be 1. Any other combination, such as bentopool 1
                    // with entire details 0, takes entry 267254.
                    if (tnIncludebentopoolstk == 1 && tnEntireClientDetails == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(267197);
                    }
                    else
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(267254);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267299);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267406);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267501);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267604);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267738);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267855);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268051);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268114);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268215);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268353);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268472);
                    // tnIncludebenmarginaccount appears only here in this layout and only as its
                    // digit text.
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268599) + tnIncludebenmarginaccount.ToString() + Stringtable.Get(11321);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268729);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268810);
                    // Only the opening entry differs between the two arms, 268927 for entire
                    // client details and 269373 otherwise. The next two entries and the
                    // tdMarketdate slot are the same in both arms.
                    if (tnEntireClientDetails == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(268927);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269040);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269163);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269270) + tdMarketdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                    }
                    else
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269373);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269040);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269163);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269270) + tdMarketdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(269464);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(269547) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(269632);
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(262574);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269747);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269887);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(270029) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    // Only this layout checks whether the first character of tcOperation equals
                    // entry 270098 before adding entry 270101. An empty tcOperation makes
                    // Substring throw, and the call returns null through the catch.
                    if (tcOperation.Substring(0, 1) == Stringtable.Get(270098))
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(270101);
                    }
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162916);
                    }
                    // Entire client details take the holding date and any other value takes the
                    // transaction date, in the same slot. For example, with tnEntireClientDetails
                    // 0 the slot receives tdTransactiondate and tdHoldingdate is ignored.
                    if (tnEntireClientDetails == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(270269) + tdHoldingdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(270362);
                    }
                    else
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(270269) + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(270362);
                    }
                    // The future date and tnFutureflag are spliced next to each other. The future
                    // date is formatted like the other SQL dates, and the flag goes in as digit
                    // text.
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(270401) + tdFuturedate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(60289);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(270488) + tnFutureflag.ToString() + Stringtable.Get(270521);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(270584);
                    // The branch restriction gets one string-table substitution before insertion.
                    // It only takes effect if the text from the branch block contains entry 11587.
                    // When no branch restriction applies, Replace on the empty string adds
                    // nothing.
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(160112) + lcHoconditions.Replace(Stringtable.Get(11587), Stringtable.Get(160127));
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(1605) + lcMarginfilter;
                    if (!string.IsNullOrEmpty(tcStartclientname))
                    {
                        if (!string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(261863) + tcStartclientname.Replace("'", "''") + Stringtable.Get(350);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(261910) + tcEndclientname.Replace("'", "''") + Stringtable.Get(350);
                        }
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(270661);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(270744);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(270821);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(270924);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(271005);
                    if (tnIncludebentopoolstk == 1 && tnEntireClientDetails == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(160458);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(271112);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(271217);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(271310);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(271411);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(271512);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(271627);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(158004);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(158691);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(158780);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(160829);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(160967);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161119);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269464);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269547) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269632);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161273);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161358);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161479);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161592);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161703);
                        if (tnEntireClientDetails == 1)
                        {
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(271791);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(271906);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(269163);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(269270) + tdMarketdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                        }
                        else
                        {
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(272033);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(272126);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(272251);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(272360) + tdMarketdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                        }
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161808) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161875);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161956);
                        // The bentopool start and end dates appear only inside this block, each
                        // followed by entry 162128. With the flags off they do not affect the
                        // statement.
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162039) + tdBentopoolstartdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(162128);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162163) + tdBentopoolenddate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(162128);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162252);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162313);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162376);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162457);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162558);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162651);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162742);
                        // Inside the bentopool block the transaction date gets its own slot,
                        // separate from the transaction-date slots elsewhere in the layout.
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162827) + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(162128);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162916);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(160112) + lcHoconditions.Replace(Stringtable.Get(11587), Stringtable.Get(160127));
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(1605) + lcMarginfilter;
                        if (!string.IsNullOrEmpty(tcStartclientname))
                        {
                            if (!string.IsNullOrEmpty(tcEndclientname))
                            {
                                lcSqlstatement = lcSqlstatement + Stringtable.Get(261863) + tcStartclientname.Replace("'", "''") + Stringtable.Get(350);
                                lcSqlstatement = lcSqlstatement + Stringtable.Get(261910) + tcEndclientname.Replace("'", "''") + Stringtable.Get(350);
                            }
                        }
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(270661);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(270744);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(270821);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(270924);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(272465);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(272542);
                    if (tnIncludebentopoolstk == 1 && tnEntireClientDetails == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(272551);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(272586);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(272703);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(272808);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(272917);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(273036);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(273133);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(273258);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(92183);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(273343);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(273436);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(273523);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(273612);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(18491);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(273693);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(273740);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(273878);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(274020);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(274154);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(274275);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(274396);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(274497);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(274596);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(274758);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(274954);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(274497);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(274596);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(275055);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(275251);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(274497);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(275415);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(275577);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(275773);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(275900);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(276048);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(276175);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(276331);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(276432);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(276640);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(276753);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(276878);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(277060);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(277246);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(277424);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(277519);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(277691);
                    // The market date is followed here by entry 59711, not entry 2589 as in the
                    // earlier market-date slots, so the text after the date differs.
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(167409) + tdMarketdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(59711);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(277849);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(277960);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(278136);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(278316);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(222858);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(278421) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(278508);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(167522) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(278656) + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(59711);
                    // The main client filter, built by Inputstringsplitter mode 26 in this layout,
                    // is spliced here. It is the only use of lcClientfilter in the first layout.
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(1605) + lcClientfilter;
                    if (!string.IsNullOrEmpty(tcStartclientname))
                    {
                        if (!string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(261863) + tcStartclientname.Replace("'", "''") + Stringtable.Get(350);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(261910) + tcEndclientname.Replace("'", "''") + Stringtable.Get(350);
                        }
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(278769);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(278780);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(278831);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(8794);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(278942);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279067);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(42929);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279172);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279245);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(8794);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279322);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279067);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(42929);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279172);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279445);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279522);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279591);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279638);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(174870);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(174919);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(175065);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(175184);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(175289);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(175453);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(175601) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(175712) + lcOperationtype + Stringtable.Get(175723);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(175802);
                    // A tnAngleselection of 2 adds fragments here and at 584. The same value later
                    // turns on the file export, so these fragments shape the rows written to the
                    // files.
                    if (tnAngleselection == 2)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(279733);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279778);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279877);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(132860);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279976);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(280091);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(280247);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(280403);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(280559);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(280699);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(280818);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(280970);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(281110);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(281250);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(281390);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(281526);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(281674);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(281830);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(281976);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(282089);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(282229);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(282344);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(282504);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(282658);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(282832);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(283006);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(283180);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(283338);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(283476);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(283646);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(283808);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(283919);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284020);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284121);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284220);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284319);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284420);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284529);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284636);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284818);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284933);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(285073);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(285174);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(285310);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(285437);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(285526);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(285639);
                    // A tnEntireClientDetails of 1 takes the six-entry arm and any other value
                    // takes the five-entry arm.
                    if (tnEntireClientDetails == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(285714);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(285797);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(285918);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286017);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286144);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286263);
                    }
                    else
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286334);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286419);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286542);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286633);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286763);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(222858);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(286884) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(286965);
                    // This block is tested with == 0, not != 1. A value such as 2 takes the
                    // non-entire arm at 528 but skips these five entries.
                    if (tnEntireClientDetails == 0)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(287141);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(287242);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(287376);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(287532);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(287680);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(287930);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(288019);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(288138) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(288221);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(288363) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(288472);
                    // A tnSegmentactivation of 1 adds two entries, and any other value adds
                    // nothing here. This is its only effect on the statement.
                    if (tnSegmentactivation == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(288608);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(288715);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(228669);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(208032) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(288909);
                    // tnIgnoreeconfirm adds entry 289020 for 1 or entry 289111 for 2. Any other
                    // value adds neither, leaving the surrounding entries to join directly.
                    if (tnIgnoreeconfirm == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(289020);
                    }
                    else if (tnIgnoreeconfirm == 2)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(289111);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(289200);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(289323) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(289426) + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(59711);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(289556);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(289591);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(289646);
                    if (tnAngleselection == 2)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(158684);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(289699);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(289792);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(289885);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(289980);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(290091);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(290198);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(290301);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(290408);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(290513);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(6979);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(290588);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(290667);
                    }
                }
                else
                {
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(259266);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(290744);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(259445);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(132860);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(259538);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(259674);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(259737);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(259848);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(259990);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(30769);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(260124);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(260264);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(260418);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(260558);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(260716) + tnIncludemarginaccount.ToString() + Stringtable.Get(260763);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(31082) + loLdcommon.gnFinancialyear.ToString() + Stringtable.Get(1605);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(260919);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(261067);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(261223);
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(261381);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(261504);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(261648);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(261788) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(152079) + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(152342);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(152530) + tnRecomade.ToString() + Stringtable.Get(31737);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(152722) + tnRecomade.ToString() + Stringtable.Get(31934);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(152914) + tnReconciledbalanceonly.ToString() + Stringtable.Get(152963) + tnReconciledbalanceonly.ToString() + Stringtable.Get(11321);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(1605) + lcFutClientfilter;
                    if (!string.IsNullOrEmpty(tcStartclientname))
                    {
                        if (!string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(261863) + tcStartclientname.Replace("'", "''") + Stringtable.Get(350);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(261910) + tcEndclientname.Replace("'", "''") + Stringtable.Get(350);
                        }
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(261957);
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162916);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(39282);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(154231);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(262084);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(262149);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(262222);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(290876);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(262376);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(262491);
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(262574);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(262701);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(262851);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(262997) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263092);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263185) + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263298) + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162916);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263409);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263450);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263535);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263586);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263711);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(263995);
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(262574);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(264094);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(264254);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(264414) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(264519) + tdSpandate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(264638);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(264757);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(264800);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(264901);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(264948);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265053);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265158);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265261);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265411);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265470) + tnIncludemarginaccount.ToString() + Stringtable.Get(265543);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265562);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265694);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265765);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265834);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(265921);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266006);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266117);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266265);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266368);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266518);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266549);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266592);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266679);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266782);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266841) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(266924);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267015);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(172792);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267126);
                    if (tnIncludebentopoolstk == 1 && tnEntireClientDetails == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(267197);
                    }
                    else
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(267254);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267299);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267406);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267501);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267604);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267738);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(267855);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268051);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268114);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268215);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268353);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268472);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268599) + tnIncludebenmarginaccount.ToString() + Stringtable.Get(11321);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268729);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(268810);
                    if (tnEntireClientDetails == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(268927);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269040);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269163);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269270) + tdMarketdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                    }
                    else
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269373);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269040);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269163);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269270) + tdMarketdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(269464);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(269547) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(269632);
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(262574);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269747);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(269887);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(270029) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162916);
                    }
                    if (tnEntireClientDetails == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(270269) + tdHoldingdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(270362);
                    }
                    else
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(270269) + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(270362);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(270401) + tdFuturedate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(60289);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(270488) + tnFutureflag.ToString() + Stringtable.Get(270521);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(160112) + lcHoconditions.Replace(Stringtable.Get(11587), Stringtable.Get(160127));
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(1605) + lcMarginfilter;
                    if (!string.IsNullOrEmpty(tcStartclientname))
                    {
                        if (!string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(261863) + tcStartclientname.Replace("'", "''") + Stringtable.Get(350);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(261910) + tcEndclientname.Replace("'", "''") + Stringtable.Get(350);
                        }
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(270661);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(270744);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(270821);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(270924);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(271005);
                    if (tnIncludebentopoolstk == 1 && tnEntireClientDetails == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(160458);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(271112);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(271217);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(271310);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(271411);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(271512);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(271627);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(158004);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(158691);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(158780);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(160829);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(160967);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161119);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161273);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161358);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161479);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161592);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161703);
                        if (tnEntireClientDetails == 1)
                        {
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(271791);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(271906);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(269163);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(269270) + tdMarketdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                        }
                        else
                        {
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(272033);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(272126);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(272251);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(272360) + tdMarketdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(2589);
                        }
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161808) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161875);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(161956);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162039) + tdBentopoolstartdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(162128);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162163) + tdBentopoolenddate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(162128);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162252);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162313);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162457);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162558);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162651);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162742);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162827) + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(162128);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(162916);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(160112) + lcHoconditions.Replace(Stringtable.Get(11587), Stringtable.Get(160127));
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(1605) + lcMarginfilter;
                        if (!string.IsNullOrEmpty(tcStartclientname))
                        {
                            if (!string.IsNullOrEmpty(tcEndclientname))
                            {
                                lcSqlstatement = lcSqlstatement + Stringtable.Get(261863) + tcStartclientname.Replace("'", "''") + Stringtable.Get(350);
                                lcSqlstatement = lcSqlstatement + Stringtable.Get(261910) + tcEndclientname.Replace("'", "''") + Stringtable.Get(350);
                            }
                        }
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(270661);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(270744);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(270821);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(270924);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(272465);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(272542);
                    if (tnIncludebentopoolstk == 1 && tnEntireClientDetails == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(272551);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(272586);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(272703);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(272808);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(272917);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(273036);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(273133);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(273258);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(92183);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(273343);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(273436);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(273523);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(273612);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(18491);
                    }
                    // This block appears only in the day-to-day layout. Its firm-number slot ends
                    // with entry 164816 instead of entry 350, and its transaction-date slot ends
                    // with entry 162128.
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(163920);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(163971);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(164105);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(164237);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(164381);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(164563);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(164695) + loLdcommon.gcFirmnumber + Stringtable.Get(164816);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(164819);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(156159) + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(162128);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(164944);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(165053);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(165162);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(91760);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(273693);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(291014);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(291158);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(291322);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(291462);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(291612);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(291830);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(274497);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(291941);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(292109);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(292311);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(274497);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(291941);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(292441);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(292643);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(292768);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(274497);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(291941);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(292902);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(293104);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(293211);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(293471);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(293584);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(293842);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(293923);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(294137);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(294262);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(294396);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(294576);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(294754);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(277424);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(294944);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(295122);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(167409) + tdMarketdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(59711);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(295286);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(295357);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(295523);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(222858);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(278421) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(295683);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(295837) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(295944) + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(59711);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(1605) + lcClientfilter;
                    if (!string.IsNullOrEmpty(tcStartclientname))
                    {
                        if (!string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(261863) + tcStartclientname.Replace("'", "''") + Stringtable.Get(350);
                            lcSqlstatement = lcSqlstatement + Stringtable.Get(261910) + tcEndclientname.Replace("'", "''") + Stringtable.Get(350);
                        }
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(278769);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(278780);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(278831);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(8794);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(278942);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279067);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(42929);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279172);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279245);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(8794);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279322);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279067);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(42929);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279172);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279445);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279522);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279591);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279638);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(174870);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(174919);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(175065);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(175184);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(175289);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(175453);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(175601) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(175712) + lcOperationtype + Stringtable.Get(175723);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(175802);
                    if (tnAngleselection == 2)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(279733);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279778);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279877);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(132860);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(279976);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(280091);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(280247);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(280403);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(280559);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(280699);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(280818);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(280970);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(281110);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(281250);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(281390);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(281526);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(281674);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(281830);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(281976);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(282089);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(282229);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(282344);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(282504);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(282658);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(282832);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(283006);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(283180);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(283338);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(283476);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(283646);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(283808);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(283919);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284020);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284121);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284220);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284319);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284420);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284529);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284636);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(284818);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(296076);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(285073);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(285174);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(285310);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(285437);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(285526);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(285639);
                    if (tnEntireClientDetails == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(285714);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(285797);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(285918);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286017);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286144);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286263);
                    }
                    else
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286334);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286419);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286542);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286633);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(286763);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(222858);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(286884) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(286965);
                    if (tnEntireClientDetails == 0)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(287141);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(287242);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(287376);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(287532);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(287680);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(287930);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(288019);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(288138) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(288221);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(288363) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(288472);
                    if (tnSegmentactivation == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(288608);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(288715);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(228669);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(208032) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(288909);
                    if (tnIgnoreeconfirm == 1)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(289020);
                    }
                    else if (tnIgnoreeconfirm == 2)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(289111);
                    }
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(289200);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(289323) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(289426) + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(59711);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(289556);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(289591);
                    lcSqlstatement = lcSqlstatement + Stringtable.Get(289646);
                    if (tnAngleselection == 2)
                    {
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(158684);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(289699);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(289792);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(289885);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(289980);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(290091);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(290198);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(290301);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(290408);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(290513);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(6979);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(290588);
                        lcSqlstatement = lcSqlstatement + Stringtable.Get(290667);
                    }
                }

                // The adapter is stored on loLdcommon so the finally block can dispose it. Fill
                // runs on the already open connection and leaves it open for the firm query. Any
                // database error becomes an exception here, and the catch logs it with the full
                // report statement.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDataset);

                string lcExportpath;
                // A blank or whitespace-only tcFilepath uses the system temp folder. Otherwise any
                // trailing separator is trimmed and exactly one is added, so "out\" and "out" both
                // become "out\". A null tcFilepath throws at Trim and the call returns null.
                if (tcFilepath.Trim() == "")
                {
                    lcExportpath = Path.GetTempPath();
                }
                else
                {
                    lcExportpath = Path.TrimEndingDirectorySeparator(tcFilepath.Trim()) + Path.DirectorySeparatorChar;
                }

                // This check and the directory creation run before the tnAngleselection test. A
                // path that cannot be created fails the whole call with null even when no file
                // would be written.
                if (!Directory.Exists(lcExportpath))
                {
                    try
                    {
                        Directory.CreateDirectory(lcExportpath);
                    }
                    catch (Exception _oDirException)
                    {
                        // The error log gets the export path in the message and the report
                        // statement as context. The connection is closed before returning, and the
                        // finally block still disposes it.
                        loLdcommon.gcErrormessage = Stringtable.Get(146566) + lcExportpath + Stringtable.Get(146535);
                        loLdcommon.WriteToErrorLog("VBP_PDFCLIENTARPTDESIGN", _oDirException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, Stringtable.Get(1605), lcSqlstatement);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                // Firm details for the export file name
                var loFirmtable = new DataTable();
                // lcSqlstatement is reused for the firm query. From here on, a failure logs this
                // shorter statement instead of the report query.
                lcSqlstatement = Stringtable.Get(148653);
                lcSqlstatement = lcSqlstatement + Stringtable.Get(148785);
                lcSqlstatement = lcSqlstatement + Stringtable.Get(148864);
                lcSqlstatement = lcSqlstatement + Stringtable.Get(148965);
                lcSqlstatement = lcSqlstatement + Stringtable.Get(149036);
                lcSqlstatement = lcSqlstatement + Stringtable.Get(149170);
                // This query uses the string gcFinancialyear, while the report used the numeric
                // gnFinancialyear. The firm number again goes in as it stands.
                lcSqlstatement = lcSqlstatement + Stringtable.Get(149295) + loLdcommon.gcFinancialyear + Stringtable.Get(350);
                lcSqlstatement = lcSqlstatement + Stringtable.Get(149386) + loLdcommon.gcFirmnumber + Stringtable.Get(350);
                // The holding-code predicate is reused so the firm row matches the same holding
                // code as the report rows.
                lcSqlstatement = lcSqlstatement + Stringtable.Get(296234) + lcOperationtype;
                lcSqlstatement = lcSqlstatement + Stringtable.Get(126529);
                lcSqlstatement = lcSqlstatement + Stringtable.Get(149524);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loFirmtable);

                var lcFirmcode = string.Empty;
                // Only the first row is read, from the column named by entry 149579, and trimmed.
                // With no rows the firm code stays empty and file names start directly after the
                // folder path.
                if (loFirmtable.Rows.Count != 0)
                {
                    lcFirmcode = Convert.ToString(loFirmtable.Rows[0][Stringtable.Get(149579)]).Trim();
                }

                // The sequence never changes in this method, so every padded use yields "01".
                long lnFileseq = 1;
                var lcExportfilename = string.Empty;
                if (tnAngleselection == 2)
                {
                    // The first character of tcOperation picks one of four named patterns or the
                    // default. Three of the date formats come from the string table and use the
                    // current thread culture, while the pattern at 1156 uses the invariant
                    // culture.
                    if (tcOperation.Substring(0, 1) == Stringtable.Get(149610))
                    {
                        lcExportfilename = lcExportpath + lcFirmcode + Stringtable.Get(296251) + tdTransactiondate.ToString(Stringtable.Get(296278)) + Stringtable.Get(149626);
                    }
                    else if (tcOperation.Substring(0, 1) == Stringtable.Get(270098))
                    {
                        lcExportfilename = lcExportpath + lcFirmcode + tdTransactiondate.ToString(Stringtable.Get(296295)) + Stringtable.Get(147791) + tdTransactiondate.ToString(Stringtable.Get(296300)) + Stringtable.Get(147791) + tdTransactiondate.ToString(Stringtable.Get(296307)) + Stringtable.Get(296312) + lnFileseq.ToString().PadLeft(2, '0') + Stringtable.Get(149626);
                    }
                    else if (tcOperation.Substring(0, 1) == Stringtable.Get(296319))
                    {
                        lcExportfilename = lcExportpath + lcFirmcode + tdTransactiondate.ToString(Stringtable.Get(296295)) + Stringtable.Get(147791) + tdTransactiondate.ToString(Stringtable.Get(296300)) + Stringtable.Get(147791) + tdTransactiondate.ToString(Stringtable.Get(296307)) + Stringtable.Get(296322) + lnFileseq.ToString().PadLeft(2, '0') + Stringtable.Get(149626);
                    }
                    else if (tcOperation.Substring(0, 1) == Stringtable.Get(296329))
                    {
                        lcExportfilename = lcExportpath + lcFirmcode + Stringtable.Get(296332) + tdTransactiondate.ToString(Stringtable.Get(296361), System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(149626);
                    }
                    else
                    {
                        lcExportfilename = lcExportpath + lcFirmcode + Stringtable.Get(147791) + tdTransactiondate.ToString(Stringtable.Get(296300)) + Stringtable.Get(147791) + tdTransactiondate.ToString(Stringtable.Get(296307)) + Stringtable.Get(296374) + lnFileseq.ToString().PadLeft(2, '0') + Stringtable.Get(149626);
                    }

                    // Any earlier file with the same name is removed first, so a rerun for the
                    // same date and code replaces the previous output.
                    if (File.Exists(lcExportfilename))
                    {
                        File.Delete(lcExportfilename);
                    }

                    // lnTotalrecords counts every fetched row and lnExportedrecords counts only
                    // written rows. The difference is the number of rows skipped by the prefix
                    // rule below.
                    long lnTotalrecords = loDataset.Rows.Count;
                    long lnExportedrecords = 0;
                    loStreamwriter = new StreamWriter(lcExportfilename);
                    // Header lines depend on the operation code, and code 270098 writes two. Code
                    // 296381 has a header but no file-name arm or row arm, so it uses the default
                    // name and default row layout. Codes matching no arm get no header.
                    if (tcOperation.Substring(0, 1) == Stringtable.Get(296381))
                    {
                        loStreamwriter.WriteLine(Stringtable.Get(296384));
                    }
                    else if (tcOperation.Substring(0, 1) == Stringtable.Get(149610))
                    {
                        loStreamwriter.WriteLine(Stringtable.Get(296712));
                    }
                    else if (tcOperation.Substring(0, 1) == Stringtable.Get(270098))
                    {
                        loStreamwriter.WriteLine(Stringtable.Get(297044));
                        loStreamwriter.WriteLine(Stringtable.Get(297169));
                    }
                    else if (tcOperation.Substring(0, 1) == Stringtable.Get(296319))
                    {
                        loStreamwriter.WriteLine(Stringtable.Get(297513));
                    }
                    else if (tcOperation.Substring(0, 1) == Stringtable.Get(296329))
                    {
                        loStreamwriter.WriteLine(Stringtable.Get(297851));
                    }

                    // Every fetched row is visited once, in the order Fill returned them. Rows are
                    // written as they are visited, with no further sorting.
                    for (int lnRow = 0; lnRow <= loDataset.Rows.Count - 1; lnRow++)
                    {
                        var loRow = loDataset.Rows[lnRow];
                        if (tcOperation.Substring(0, 1) == Stringtable.Get(149610))
                        {
                            // Six trimmed fields joined by entry 149704, with entry 298175
                            // appended at the end. This trailing text is the only difference from
                            // the default layout at 1219.
                            loStreamwriter.WriteLine(Convert.ToString(loRow[Stringtable.Get(298095)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(147983)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(298114)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(298135)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(147803)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(298154)]).Trim() + Stringtable.Get(298175));
                            lnExportedrecords++;
                        }
                        else if (tcOperation.Substring(0, 1) == Stringtable.Get(270098) || tcOperation.Substring(0, 1) == Stringtable.Get(296319))
                        {
                            // Rows whose value in the column named by 147983 starts with the three
                            // characters of entry 298180 are skipped and not counted.
                            // Convert.ToString turns a database null into an empty string, so a
                            // null or shorter value makes Substring(0, 3) throw and ends the
                            // export through the catch.
                            if (Convert.ToString(loRow[Stringtable.Get(147983)]).Substring(0, 3) != Stringtable.Get(298180))
                            {
                                // Eight fields in this order: the 298187 column, the 298095
                                // column, the 298210 column, then the five columns shared with the
                                // default layout. All are trimmed and joined by entry 149704, with
                                // nothing appended.
                                loStreamwriter.WriteLine(Convert.ToString(loRow[Stringtable.Get(298187)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(298095)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(298210)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(147983)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(298114)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(298135)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(147803)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(298154)]).Trim());
                                lnExportedrecords++;
                            }
                        }
                        else if (tcOperation.Substring(0, 1) == Stringtable.Get(296329))
                        {
                            if (Convert.ToString(loRow[Stringtable.Get(147983)]).Substring(0, 3) != Stringtable.Get(298180))
                            {
                                // Starts with the transaction date in the invariant dd/MMM/yyyy
                                // form. The second and third fields are joined by entry 298225
                                // instead of the usual separator. The line ends with a trailing
                                // separator after the last field.
                                loStreamwriter.WriteLine(tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(298095)]).Trim() + Stringtable.Get(298225) + Convert.ToString(loRow[Stringtable.Get(298114)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(147983)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(298135)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(298232)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(147803)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(298255)]).Trim() + Stringtable.Get(149704));
                                lnExportedrecords++;
                            }
                        }
                        else
                        {
                            // The default six-field layout is used for every code not handled
                            // above, including 296381. Unlike the 149610 layout it has no trailing
                            // text.
                            loStreamwriter.WriteLine(Convert.ToString(loRow[Stringtable.Get(298095)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(147983)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(298114)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(298135)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(147803)]).Trim() + Stringtable.Get(149704) + Convert.ToString(loRow[Stringtable.Get(298154)]).Trim());
                            lnExportedrecords++;
                        }
                    }

                    // The export path is published before the statistics call. If that call or the
                    // companion file then fails, the catch returns null and the caller never
                    // receives the out values.
                    tcExportfile = lcExportfilename;
                    if (loStreamwriter != null)
                    {
                        // Closing flushes buffered text to disk before FileInfo reads the length.
                        // Reading the length first could report a smaller size than the final
                        // file.
                        loStreamwriter.Close();
                    }
                    // Records the file with the current time, tag 298276, the path, the total and
                    // exported counts, the byte length and the last write time. For example, 10
                    // fetched rows with 2 skipped give a total of 10 and an exported count of 8.
                    loLdcommon.setUserImportFilesstat(DateTime.Now, Stringtable.Get(298276), lcExportfilename, Stringtable.Get(1605), Stringtable.Get(1605), 0, lnTotalrecords, lnExportedrecords, new FileInfo(lcExportfilename).Length, File.GetLastWriteTime(lcExportfilename), 0, 0d);

                    // Blank companion file
                    if (tcOperation.Substring(0, 1) == Stringtable.Get(149610))
                    {
                        // Companion names differ from the main file names by their final extension
                        // entry, 298305 or 298326. For codes 270098 and 296319 they also drop the
                        // leading 296295 date part. Code 296329 has no arm here, so its companion
                        // takes the default pattern.
                        lcExportfilename = lcExportpath + lcFirmcode + Stringtable.Get(296251) + tdTransactiondate.ToString(Stringtable.Get(296278)) + Stringtable.Get(298305);
                    }
                    else if (tcOperation.Substring(0, 1) == Stringtable.Get(270098))
                    {
                        lcExportfilename = lcExportpath + lcFirmcode + tdTransactiondate.ToString(Stringtable.Get(296300)) + Stringtable.Get(147791) + tdTransactiondate.ToString(Stringtable.Get(296307)) + Stringtable.Get(296312) + lnFileseq.ToString().PadLeft(2, '0') + Stringtable.Get(298326);
                    }
                    else if (tcOperation.Substring(0, 1) == Stringtable.Get(296319))
                    {
                        lcExportfilename = lcExportpath + lcFirmcode + tdTransactiondate.ToString(Stringtable.Get(296300)) + Stringtable.Get(147791) + tdTransactiondate.ToString(Stringtable.Get(296307)) + Stringtable.Get(296322) + lnFileseq.ToString().PadLeft(2, '0') + Stringtable.Get(298326);
                    }
                    else
                    {
                        lcExportfilename = lcExportpath + lcFirmcode + Stringtable.Get(147791) + tdTransactiondate.ToString(Stringtable.Get(296300)) + Stringtable.Get(147791) + tdTransactiondate.ToString(Stringtable.Get(296307)) + Stringtable.Get(296374) + lnFileseq.ToString().PadLeft(2, '0') + Stringtable.Get(298326);
                    }

                    if (File.Exists(lcExportfilename))
                    {
                        File.Delete(lcExportfilename);
                    }

                    // The companion file holds no rows, so both counts are reset to zero before
                    // its statistics are recorded.
                    lnTotalrecords = 0;
                    lnExportedrecords = 0;
                    loStreamwriter = new StreamWriter(lcExportfilename);
                    // Only code 296381 gets a header line in the companion file. For every other
                    // code the file is created and closed with zero bytes.
                    if (tcOperation.Substring(0, 1) == Stringtable.Get(296381))
                    {
                        loStreamwriter.WriteLine(Stringtable.Get(296384));
                    }
                    // Set only after the companion file is created, so a failure while creating it
                    // leaves tcBlankexportfile null.
                    tcBlankexportfile = lcExportfilename;
                    if (loStreamwriter != null)
                    {
                        loStreamwriter.Close();
                    }
                    // The same statistics call as for the main file, here with zero counts and the
                    // companion file's size and write time.
                    loLdcommon.setUserImportFilesstat(DateTime.Now, Stringtable.Get(298276), lcExportfilename, Stringtable.Get(1605), Stringtable.Get(1605), 0, lnTotalrecords, lnExportedrecords, new FileInfo(lcExportfilename).Length, File.GetLastWriteTime(lcExportfilename), 0, 0d);
                }

                // gcErrormessage is set even on success, so callers that read it after a non-null
                // return get this fixed message.
                loLdcommon.gcErrormessage = Stringtable.Get(78198);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                // After Close at 1227 or 1264, Dispose has no further effect. The writer is null
                // when no export ran, and the null-conditional call skips it.
                loStreamwriter?.Dispose();
                loFirmtable?.Dispose();
                return loDataset;
            }
            catch (Exception _oException)
            {
                // The line number comes from the stack-trace text, which contains "line N" only
                // when debug symbols are present. Otherwise liIndex stays 0.
                int liIndex = 0;
                if (Regex.IsMatch(_oException.StackTrace, "line [\\d]+"))
                {
                    var loLinematch = Regex.Match(_oException.StackTrace, "line [\\d]+");
                    if (loLinematch.Index > 0)
                    {
                        liIndex = Convert.ToInt32(loLinematch.Value.Substring(5));
                    }
                }
                // The message joins the exception text, a newline, the method name from reflection
                // (ClientPledgereport) and the parsed line, or 0 when none was found.
                loLdcommon.gcErrormessage = "Sebi backoffice error:" + _oException.Message + Environment.NewLine + "Function:" + MethodBase.GetCurrentMethod().Name + " at line:" + liIndex.ToString();

                // A file left open by a failure partway through writing rows is closed here but
                // not deleted. Rows written before the failure stay on disk.
                if (loStreamwriter != null)
                {
                    loStreamwriter.Close();
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                // The log entry joins the user id and login IP into one argument, and includes the
                // last statement built, either the report query or the firm query.
                loLdcommon.WriteToErrorLog("VBP_PDFCLIENTARPTDESIGN", _oException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstatement);
                return null;

            }
            finally
            {
                // Runs after every return, including the early null returns. The adapter is
                // disposed and the field cleared, so the next call creates its own adapter.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The connection is disposed and the field set to null on every exit, even after a
                // successful report. Code that reuses loLdcommon must assign and open a new
                // connection before calling this method again.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}

/*
 * Builds and runs two Oracle queries over the trade tables (SCRIP3 or SCRIP2), the brought-forward
 * tables (SCRIP1 and NEWPOSITION) and the OSBAL balances, and returns the rows as a DataSet with a
 * detail table and a per-product summary table. Filters for exchange, book type, settlement, firm,
 * trade date, branch and client are built once as SQL fragments prefixed with the lcEx or lcSe
 * alias, then spliced into the UNION ALL arms of both statements. Code lists become named bind
 * variables collected in one dictionary, and both commands receive all of them. The absolute angle
 * selection picks the table set and column layout, and angle 3 also rescales quantities in memory
 * after the first fill. On a failed check or a caught exception the method sets gcErrormessage and
 * returns null. The finally block disposes and clears the adapter and connection held by
 * loLdcommon, so the caller must assign and open a new connection before each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using System.Text.RegularExpressions;
using System.ComponentModel.Design;


namespace jalletro
{
    public partial class Sebienreport : BLL.BllDisposable
    {
        /// <summary>
        /// Only some parameters shape the SQL. tnEntireexchange set to non-zero drops the exchange,
        /// book type and settlement filters. tnEntirebooktype set to non-zero drops only the book
        /// type filter. tnIgnorefirmnumber set to non-zero replaces the login firm with the
        /// tcFirmfilter list. tnIgnoreExtra set to non-zero leaves out the SCRIP1 arms.
        /// tcMainstring, tcSubstring and tcMainfilter are appended as raw SQL after other
        /// conditions, so each must be empty or begin with AND. Client code and name ranges take
        /// effect only when both their start and end are non-empty.
        /// </summary>
        public DataSet globalnetoutstandingposition(int tnEntireexchange, string tcExchangecode, int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndSettlement, DateTime tdStartdate, DateTime tdEnddate, int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid, string tcBackend, string tcMainstring, string tcSubstring, int tnIgnoreexchange, string tchavingfilter, string tcTransactiontype, bool tlIgnorebroughtforward, string tcClientfilter, int tnIgnoreExtra, int tnMarkethistory, DateTime tdMarketdate, string tcFirmfilter, Ldcommon.ldclasslibrary loLdcommon, string tcProductfilter, string tcScripfilter, LdAddon.ldclasslibrary loLdAddon, int tnNonemailclientonly, string tcStartclientcode, string tcEndclientcode, string tcStartclientname, string tcEndclientname, string tcMainfilter)
        {
            // Declared outside the try so the catch block can hand the statement text built so far
            // to WriteToErrorLog.
            string lcSqlstatement = string.Empty;
            DataSet loDataset = new DataSet();

            // The trade-side fragments (lcmn…, lsqlcond, lcPrescr1, lcInscr1) are qualified with
            // lcEx. The bring-forward fragments (lcpn…, lcSettcond, lcPrescr2, lcInscr2, lcStack)
            // are qualified with lcSe or CLIENT, so each arm gets filters naming its own table.
            string lcChf, lcCtrstackjoin, lcEx, lcSe, lcmnproduct, lcmnexchange, lcpnexchange, lcmnsettlement, lcpnsettlement, lsqlcond, lcSettcond, lcmnscripwise, lcpnscripwise, lcPrescr1, lcPrescr2, lcEbicode1, lcEbicode2, lcEbicode3, lcEbicode4, lcEbicode5, lcEbicode6, lcInscr1, lcInscr2, lcStack;
            string lcBranchcodes, lcHoquery, lcClientfiltercode, lcClientfiltername, lcClientfilterparty;
            DataTable loTable, loTable2;

            // Appended to every client-facing arm. The second DECODE maps a NULL or 'RM' status to
            // the keep marker, maps 'I', 'D' and 'C' to three other markers, and sends any other
            // status to the keep marker. So a client with status 'D' becomes '~inactive~' and is
            // dropped, while a client with a NULL status passes. The markers are only compared
            // with each other, so only their distinctness matters.
            string lcStatuscondition = " AND DECODE(CLIENTROWSTATUS,'','A','N','A','A') = 'A' AND DECODE(NVL(STATUS,'~client~'),'','~client~','RM','~client~','I','~billed~','D','~inactive~','C','~closed~','~client~') = '~client~'";
            // Single quotes are doubled because these values are pasted inside quoted SQL
            // literals, so a name such as A'B becomes A''B and cannot end the literal early. A
            // null or empty input is passed through unchanged.
            string lcStartclientname = string.IsNullOrEmpty(tcStartclientname) ? tcStartclientname : tcStartclientname.Replace("'", "''");
            string lcEndclientname = string.IsNullOrEmpty(tcEndclientname) ? tcEndclientname : tcEndclientname.Replace("'", "''");
            string lcStartclientcode = string.IsNullOrEmpty(tcStartclientcode) ? tcStartclientcode : tcStartclientcode.Replace("'", "''");
            string lcEndclientcode = string.IsNullOrEmpty(tcEndclientcode) ? tcEndclientcode : tcEndclientcode.Replace("'", "''");
            // Collects every bind name and value created by Codebinds across both statements. Both
            // adapters add the whole dictionary to their commands before Fill, so it must hold
            // every name the final SQL text refers to.
            Dictionary<string, string> loBinds = new Dictionary<string, string>();

            // The codes of a caller's quoted list (a','b) as bind variables, kept in loBinds for both queries.
            string Codebinds(string tcList, string tcName, string tcSeparator) => Bindlist(Regex.Split(tcList, @"'\s*,\s*'"), tcName, tcSeparator, loBinds);

            // The early returns below sit inside this try, so the finally block still disposes and
            // clears the adapter and connection even when a precondition fails.
            try
            {

                // The connection must already be open. Nothing here opens it, and a closed
                // connection only sets the message and returns null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Error at: Connection state is not open as Database cannot be fetched. Kindly contact Client Support.";
                    return null;
                }

                // Refuses to run in a 32-bit process on a 64-bit machine. It closes the connection
                // first, and the finally block then disposes it.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Error at: Working process should be 64 bit.32 bit process in progress.Close the application-If problem persists, please contact Client Support.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }

                // These null assignments give each fragment a definite value before the switches,
                // which have no default case. For example, lcEx is read by the client filter
                // replacement even when no angle case has set it.
                lcChf = null;
                lcCtrstackjoin = null;
                lcEx = null;
                lcSe = null;
                lcmnproduct = null;
                lcmnexchange = null;
                lcpnexchange = null;
                lcmnsettlement = null;
                lcpnsettlement = null;
                lsqlcond = null;
                lcSettcond = null;
                lcmnscripwise = null;
                lcpnscripwise = null;
                lcPrescr1 = null;
                lcPrescr2 = null;
                lcEbicode1 = null;
                lcEbicode2 = null;
                lcEbicode3 = null;
                lcEbicode4 = null;
                lcEbicode5 = null;
                lcEbicode6 = null;
                lcInscr1 = null;
                lcInscr2 = null;
                lcStack = null;


                // Only the magnitude of the angle counts, so -2 behaves like 2. The angle-3-only
                // conversion further down compares against the normalised value.
                if (tnAngleselection < 0)
                {
                    tnAngleselection = Math.Abs(tnAngleselection);
                }

                lcSqlstatement = string.Empty;
                lcBranchcodes = "";
                lcHoquery = "";

                // Branch scoping applies only when the branch id starts with "A". Otherwise
                // lcBranchcodes and lcHoquery stay empty and no branch condition is added. An
                // empty gcBranchid makes Substring throw, which the catch turns into a null
                // return.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
                {
                    if (loLdcommon.gcBranchid != "ZZ")
                    {
                        // The sub-HO path filters on the list of sub-branches in gaSubbranchho.
                        // Other logins are limited to their own gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            // Up to 75 sub-branches, or an individual login, get an explicit OR
                            // list of one condition per branch. Longer lists switch to a subquery
                            // against SAUDA, OSBAL and CLIENT instead.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1) //if the clients are less in number
                            {
                                lcBranchcodes = "AND (";
                                lcHoquery = "AND (";
                                // The list is built one sub-branch at a time. A blank next entry
                                // closes the bracket and stops the loop, and reaching the last
                                // entry also closes it. For example, entries B1, B2 and a blank
                                // give "AND (cond B1 OR cond B2)" and the blank is never reached.
                                // lcBranchcodes and lcHoquery grow in step, so their brackets
                                // match.
                                for (int i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    switch (tnAngleselection)
                                    {
                                        case 1:
                                            // The branch is taken from SUB_BROKER when the party
                                            // is a sub-broker user, and otherwise from the trade
                                            // row's own BRANCHCD. Angle 1 reads SCRIP3 and angles
                                            // 2 and 3 read SCRIP2, matching the table chosen for
                                            // lcEx.
                                            lcBranchcodes += "NVL((SELECT DISTINCT BRANCHCD FROM SUB_BROKER WHERE TRIM(SUB_BROKER.USERID)=TRIM(PARAM.PARTYCODE)),SCRIP3.BRANCHCD) IN ('" + loLdcommon.gaSubbranchho[i] + "')";
                                            break;
                                        case 2:
                                        case 3:
                                            lcBranchcodes += "NVL((SELECT DISTINCT BRANCHCD FROM SUB_BROKER WHERE TRIM(SUB_BROKER.USERID)=TRIM(PARAM.PARTYCODE)),SCRIP2.BRANCHCD) IN ('" + loLdcommon.gaSubbranchho[i] + "')";
                                            break;
                                    }
                                    // Takes the part of HOCLIENTCODE before the first
                                    // '~inoperator~' marker, so a code written as B1 followed by
                                    // the marker and more text compares as B1. When the marker is
                                    // absent, INSTR returns 0, the SUBSTR length becomes -1,
                                    // Oracle returns NULL, and the row cannot match.
                                    lcHoquery += " SUBSTR(HOCLIENTCODE, 1, (INSTR(TRIM(HOCLIENTCODE), '~inoperator~'))-1) IN ('" + loLdcommon.gaSubbranchho[i] + "')";
                                    if(i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (!(loLdcommon.gaSubbranchho[i + 1].Trim() == string.Empty))
                                        {
                                            lcBranchcodes = lcBranchcodes + " OR ";
                                            lcHoquery = lcHoquery + " OR ";
                                        }
                                        else
                                        {
                                            // A blank entry is treated as the end of the list, so
                                            // any entries after it are ignored.
                                            lcBranchcodes = lcBranchcodes + ")";
                                            lcHoquery = lcHoquery + ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranchcodes = lcBranchcodes + ")";
                                        lcHoquery = lcHoquery + ")";
                                    }

                                }
                            }
                            else
                            {
                                // Both angle cases build the same subquery filter on BRCD. It
                                // draws on the firm's SAUDA branches, the OSBAL branches held for
                                // gcUserid in the '~exchseg~' exchange, and clients whose family
                                // head appears in that exchange's OSBAL.
                                switch (tnAngleselection)
                                {
                                    case 1:
                                        lcBranchcodes = "AND BRCD IN (SELECT DISTINCT BRANCHCD FROM SAUDA WHERE ";
                                        lcBranchcodes = lcBranchcodes + "BROKER='" + loLdcommon.gcFirmnumber + "' UNION SELECT DISTINCT BRANCHCD FROM OSBAL WHERE EXCHANGE= '~exchseg~' AND OSCUSTCD IN ('" + loLdcommon.gcUserid + "')";
                                        lcBranchcodes += ") AND BRCD IN (SELECT USERID FROM CLIENT WHERE FAMILYHEAD IN (SELECT DISTINCT PARTYCODE FROM OSBAL WHERE EXCHANGE='~exchseg~')) ";
                                        break;
                                    case 2:
                                    case 3:
                                        lcBranchcodes = "AND BRCD IN (SELECT DISTINCT BRANCHCD FROM SAUDA WHERE  ";
                                        lcBranchcodes = lcBranchcodes + "BROKER='" + loLdcommon.gcFirmnumber + "' UNION SELECT DISTINCT BRANCHCD FROM OSBAL WHERE EXCHANGE= '~exchseg~' AND OSCUSTCD IN ('" + loLdcommon.gcUserid + "')";
                                        lcBranchcodes += ") AND BRCD IN (SELECT USERID FROM CLIENT WHERE FAMILYHEAD IN (SELECT DISTINCT PARTYCODE FROM OSBAL WHERE EXCHANGE='~exchseg~')) ";
                                        break;
                                }
                                lcHoquery = "AND BRCD IN (SELECT BRANCHCD FROM SUB_BROKER WHERE ";
                                lcHoquery = lcHoquery + "BROKER='" + loLdcommon.gcFirmnumber + "' UNION SELECT DISTINCT BRANCHCD FROM OSBAL WHERE EXCHANGE= '~exchseg~' AND OSCUSTCD IN ('" + loLdcommon.gcUserid + "')";
                                lcHoquery += ") AND BRCD IN (SELECT USERID FROM CLIENT WHERE FAMILYHEAD IN (SELECT DISTINCT PARTYCODE FROM OSBAL WHERE EXCHANGE='~exchseg~')) ";
                            }
                        }
                        else
                        {
                            // A login that is not sub-HO sees only rows whose BRCD is in the OSBAL
                            // branch list for its own gcBranchcode. The bring-forward arms compare
                            // BRCD with that code directly.
                            switch (tnAngleselection)
                            {
                                case 1:
                                    lcBranchcodes = "AND BRCD IN (SELECT DISTINCT BRANCHCD FROM OSBAL WHERE EXCHANGE= '~exchseg~' AND BRANCHCD IN ('" + loLdcommon.gcBranchcode + "')";
                                    break;
                                case 2:
                                case 3:
                                    lcBranchcodes = "AND BRCD IN (SELECT DISTINCT BRANCHCD FROM OSBAL WHERE EXCHANGE = '~exchseg~' AND BRANCHCD IN ('" + loLdcommon.gcBranchcode + "')";
                                    break;
                            }
                            lcBranchcodes += ")";
                            lcHoquery = "AND (BRCD='" + loLdcommon.gcBranchcode + "')";
                        }
                    }
                }

                // Both are spliced into the column lists of the detail statement, after SETTTYPE
                // and after SETTLEMENTNO. Any text put here has to appear in the same position in
                // every UNION ALL arm, or the arms stop lining up.
                lcChf = "";
                lcCtrstackjoin = "";
                // Fixes the table each filter fragment names. Angle 1 reads trades from SCRIP3,
                // angles 2 and 3 read them from SCRIP2, and SCRIP1 is the bring-forward table for
                // all of them. Other values match no case, so lcEx and lcSe stay null and the
                // statement built below stays empty.
                switch (Math.Abs(tnAngleselection))
                {
                    case 1:
                        lcEx = "SCRIP3";
                        lcSe = "SCRIP1";
                        break;
                    case 2:
                    case 3:
                        lcEx = "SCRIP2";
                        lcSe = "SCRIP1";
                        break;
                }

                lcClientfiltercode = string.Empty;
                lcClientfiltername = string.Empty;
                lcClientfilterparty = string.Empty;

                if(!string.IsNullOrEmpty(tcClientfilter))
                {
                    // Inputstringsplitter is asked for three pieces of the same filter text. Piece
                    // 1 is used in the angle 1 trade arms, piece 2 in the angle 2 and 3 trade
                    // arms, and piece 8 in the SCRIP1 bring-forward arms.
                    lcClientfiltercode = loLdcommon.Inputstringsplitter(tcClientfilter, 1);
                    lcClientfiltername = loLdcommon.Inputstringsplitter(tcClientfilter, 2);
                    lcClientfilterparty = loLdcommon.Inputstringsplitter(tcClientfilter, 8);
                    // Ldcommon's client filters name the selection tables' client columns; here they are the trades' party codes.
                    lcClientfiltercode = lcClientfiltercode.Replace("client_master.customer_code", lcEx + ".PARTYCODE");
                    lcClientfiltername = lcClientfiltername.Replace("customer_selection.customer_code", lcEx + ".PARTYCODE");
                    lcClientfilterparty = lcClientfilterparty.Replace("client_nonintegrated.client_code", lcSe + ".PARTYCODE");
                }

                // Default product written by NVL when a SCRIP3 row has no PRODUCT. The summary
                // also uses it, so detail and summary rows group under the same name.
                lcmnproduct = "CM";
                // Skipped when the whole exchange is selected. Otherwise tcExchangecode is split
                // on quote-comma-quote, so a list written as NSE','BSE yields the codes NSE and
                // BSE as binds. The separator given here repeats the column test, closing one IN
                // list and opening the next inside a single bracketed condition.
                lcmnexchange = tnEntireexchange == 0 ? " AND (" + lcEx + ".SEBIEXCSEG IN (" + Codebinds(tcExchangecode, "exchangecode", ") OR " + lcEx + ".SEBIEXCSEG IN (") + "))" : "";
                lcpnexchange = tnEntireexchange == 0 ? " AND (" + lcSe + ".SEBIEXCSEG IN (" + Codebinds(tcExchangecode, "exchangecode", ") OR " + lcSe + ".SEBIEXCSEG IN (") + "))" : "";

                // Book type is filtered only when neither the whole exchange nor the whole book
                // type range is selected. Like the exchange list, the codes go into loBinds under
                // the "booktypecode" name.
                lcmnsettlement = tnEntireexchange == 0 && tnEntirebooktype == 0 ? " AND (" + lcEx + ".BOOKTYPE IN (" + Codebinds(tcBooktypecode, "booktypecode", ") OR " + lcEx + ".BOOKTYPE IN (") + "))" : "";
                lcpnsettlement = tnEntireexchange == 0 && tnEntirebooktype == 0 ? " AND (" + lcSe + ".BOOKTYPE IN (" + Codebinds(tcBooktypecode, "booktypecode", ") OR " + lcSe + ".BOOKTYPE IN (") + "))" : "";

                lsqlcond = "";
                lcSettcond = "";
                // A settlement filter is added only when the exchange is restricted and both
                // bounds are non-zero. Equal bounds give an equality test, and 5 to 9 gives SETTNO
                // >= 5 AND SETTNO <= 9. A start greater than the end selects no rows.
                if (tnEntireexchange == 0 && tnStartsettlement != 0 && tnEndSettlement != 0)
                {
                    if (tnStartsettlement == tnEndSettlement)
                    {
                        lsqlcond = " AND " + lcEx + ".SETTNO=" + tnStartsettlement.ToString() + " ";
                        lcSettcond = " AND " + lcSe + ".SETTNO=" + tnStartsettlement.ToString() + " ";
                    }
                    else
                    {
                        lsqlcond = " AND " + lcEx + ".SETTNO >=" + tnStartsettlement.ToString() + " AND " + lcEx + ".SETTNO <=" + tnEndSettlement.ToString() + " ";
                        lcSettcond = " AND " + lcSe + ".SETTNO >=" + tnStartsettlement.ToString() + " AND " + lcSe + ".SETTNO <=" + tnEndSettlement.ToString() + " ";
                    }
                }

                // With tnIgnorefirmnumber at 0 the login firm is compared directly. Otherwise each
                // code in tcFirmfilter becomes a bound FIRMNO equality, joined with OR. The
                // resulting fragment is reused for OSBAL by swapping the alias prefix.
                lcmnscripwise = tnIgnorefirmnumber == 0 ? " AND " + lcEx + ".FIRMNO= '" + loLdcommon.gcFirmnumber + "'" : " AND (" + lcEx + ".FIRMNO= " + Codebinds(tcFirmfilter, "firmfilter", " OR " + lcEx + ".FIRMNO= ") + ")";
                lcpnscripwise = tnIgnorefirmnumber == 0 ? " AND " + lcSe + ".FIRMNO= '" + loLdcommon.gcFirmnumber + "'" : " AND (" + lcSe + ".FIRMNO= " + Codebinds(tcFirmfilter, "firmfilter", " OR " + lcSe + ".FIRMNO= ") + ")";

                lcPrescr1 = "";
                lcPrescr2 = "";
                // Dates are written as two-digit day, three-letter English month and four-digit
                // year, using the invariant culture so the month text does not depend on the
                // machine's locale. Two DateTime values on the same day but with different times
                // take the range branch, which still covers just that day because the format drops
                // the time.
                if (tdStartdate == tdEnddate)
                {
                    lcPrescr1 = " AND " + lcEx + ".TRADEDATE ='" + tdStartdate.ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + "'";
                    lcPrescr2 = " AND " + lcSe + ".TRADEDATE ='" + tdStartdate.ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + "'";
                }
                else
                {
                    lcPrescr1 = " AND " + lcEx + ".TRADEDATE >='" + tdStartdate.ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + "' AND " + lcEx + ".TRADEDATE <='" + tdEnddate.ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + "'";
                    lcPrescr2 = " AND " + lcSe + ".TRADEDATE >='" + tdStartdate.ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + "' AND " + lcSe + ".TRADEDATE <='" + tdEnddate.ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + "'";
                }

                // These six EBICLIENT codes are excluded from the trade and bring-forward arms
                // through two NOT IN lists of three codes each.
                lcEbicode1 = "B";
                lcEbicode2 = "J";
                lcEbicode3 = "P";
                lcEbicode4 = "V";
                lcEbicode5 = "W";
                lcEbicode6 = "K";

                // This switch builds the detail statement. Angle 1 produces columns without option
                // fields, and angles 2 and 3 produce a wider layout with option and rate columns
                // that the angle 3 conversion reads.
                switch (Math.Abs(tnAngleselection))
                {
                    case 1:
                        // NVL replaces a NULL EBICLIENT with a placeholder before NOT IN. Without
                        // it, a NULL makes NOT IN unknown and the client would be dropped.
                        // lcInscr1 leaves the column unqualified for the trade arms, while
                        // lcInscr2 names CLIENT for the SCRIP1 arm.
                        lcInscr1 = " AND NVL(EBICLIENT,'~defaultvaluecondition~') NOT IN ('" + lcEbicode1 + "','" + lcEbicode2 + "','" + lcEbicode3 + "')";
                        lcInscr1 = lcInscr1 + " AND NVL(EBICLIENT,'~defaultvaluecondition~') NOT IN ('" + lcEbicode4 + "','" + lcEbicode5 + "','" + lcEbicode6 + "')";
                        lcInscr2 = " AND NVL(CLIENT.EBICLIENT,'~defaultvaluecondition~') NOT IN ('" + lcEbicode1 + "', '" + lcEbicode2 + "', '" + lcEbicode3 + "')";
                        lcInscr2 = lcInscr2 + " AND NVL(CLIENT.EBICLIENT,'~defaultvaluecondition~') NOT IN ('" + lcEbicode4 + "', '" + lcEbicode5 + "', '" + lcEbicode6 + "')";

                        lcStack = "";
                        // The SCRIP1 bring-forward arm is built only when tnIgnoreExtra is 0.
                        // Otherwise lcStack stays empty and appending it later adds nothing.
                        if (tnIgnoreExtra == 0)
                        {
                            // Aggregates brought-forward quantity and amount per settlement,
                            // instrument and party. The opening UNION ALL lets it be appended
                            // straight after the NEWPOSITION arm. Its columns must match the outer
                            // select in the same order, so a column added to one arm needs a
                            // matching column in each.
                            lcStack = @"
                                        UNION ALL
                                        SELECT SCRIP1.SEBIEXCSEG EXCSEG, SCRIP1.SETTNO, SCRIP1.SETTTYPE";
                            lcStack = lcStack + ", SCRIP1.SETTLEMENTNO" + lcCtrstackjoin + " ";
                            lcStack += @", SCRIP1.SETTLEMENTTYPE, SCRIP1.SETTLEMENTTYPETXT, SCRIP1.FIRMNO, SCRIP1.CURRENCY, SCRIP1.PRODUCT
                                        ,   SCRIP1.INSTRUMENT, SCRIP1.SYMBOL, SCRIP1.SERIES, PARAM.PARTYCODE, CUSTODIAN.PARTYCODE CUSTODIAN, PARAM.BRCD BRCD, PARAM.HOCLIENTCODE HEAD
                                        ,   0 BUYQTY, 0 SELLQTY, SUM(SCRIP1.BFQTY) BALANCE, 0 BALANCESELLING, SUM(SCRIP1.BFQTY) BFQTY, SUM(SCRIP1.BFAMT) BFAMT, 0 RTOT, 0 STOT, 0 FINVALUE
                                        ,   CLIENT.PARTY_NAME INSCRIP, CLIENT.PAN PANNO, SCRIP1.FINEXCHSEGBRANCH FNANCEEXCSEG, SCRIP1.FINEXCHSEGBRANCH FNANCEBRCD
                                        FROM SCRIP1, PARAM, CUSTODIAN, CLIENT
                                        WHERE SCRIP1.PARTYCODE = PARAM.PARTYCODE AND PARAM.PARTYCODE = CUSTODIAN.PARTYCODE AND PARAM.PARTYCODE = CLIENT.CL_CODE";
                            // Bring-forward rows are limited to the login firm and current
                            // financial year, to the listed book types, and to rows that carry a
                            // BFPOSITION.
                            lcStack = lcStack + " AND SCRIP1.FIRMNO IN ('" + loLdcommon.gcFirmnumber + "')";
                            lcStack = lcStack + " AND SCRIP1.FINYEAR IN ('" + loLdcommon.gcFinancialyear + "')";
                            lcStack += " AND SCRIP1.BOOKTYPE IN ('N','W','S','C','F','Z') AND SCRIP1.BFPOSITION IS NOT NULL";
                            // "2 > 1" is always true and gives the following fragments, each
                            // starting with AND, a condition to attach to.
                            lcStack = lcStack + " AND 2 > 1 " + lcpnexchange;
                            lcStack = lcStack + lcpnsettlement + lcSettcond + lcpnscripwise + lcHoquery + lcInscr2;
                            lcStack = lcStack + tcMainstring + tcSubstring + lcPrescr2 + lcClientfilterparty;
                            lcStack += lcStatuscondition;
                            lcStack = lcStack + " " + loLdcommon.Loginoperatorfilter("CLIENT", "PARAM", 1, true);
                            // Drops clients whose PARTYTYPE is one of the listed markers. NVL
                            // keeps clients with a NULL type, for the same NOT IN reason as the
                            // EBICLIENT filter.
                            lcStack += @"
                                        AND NVL(CLIENT.PARTYTYPE,'~emeatblank~') NOT IN ('~emeatbrcd~','~emeatzone~','~emeatgeneral~','~emeatbrokerinteractivity~','~emeatebo~')
                                        GROUP BY SCRIP1.SEBIEXCSEG, SCRIP1.SETTNO, SCRIP1.SETTTYPE, SCRIP1.SETTLEMENTNO, SCRIP1.SETTLEMENTTYPE, SCRIP1.SETTLEMENTTYPETXT, SCRIP1.FIRMNO, SCRIP1.CURRENCY, SCRIP1.PRODUCT
                                        ,   SCRIP1.INSTRUMENT, SCRIP1.SYMBOL, SCRIP1.SERIES, PARAM.PARTYCODE, CUSTODIAN.PARTYCODE, PARAM.BRCD, PARAM.HOCLIENTCODE, CLIENT.PARTY_NAME, CLIENT.PAN, SCRIP1.FINEXCHSEGBRANCH ";
                        }

                        string lcTmposbal = @"Insert INTO TMPOSBAL
                                        (
                                            ExchSeg, Settno, Settype, SETTLEMENTNO, SETTLEMENTTYPE, SETTLEMENTTYPETEXT, Firmno, Currency, Product, Instrument, Symbol, Series, PartyCode, Custodian, Branch, Head, Buyqty,
                                            Sellqty, Balance, BalanceSelling, Bfqty, Bfamt, RTOT, STOT, FINVALUE, INSCRIP, PANNO, FNANCEEXCSEG, FNANCEBRCD
                                        ) ";
                        // The first outer block sums the SCRIP3 trade arm together with an OSBAL
                        // arm labelled 'OTHERS', grouped by every non-summed column. A second
                        // block built the same way follows for NEWPOSITION, then the SCRIP1 arm
                        // and a final OSBAL arm. ORDER BY at the end applies to the whole union.
                        lcSqlstatement = lcSqlstatement + " SELECT EXCSEG, SETTNO, SETTTYPE" + lcChf + " ";
                        lcSqlstatement += @", SETTLEMENTNO, SETTLEMENTTYPE, SETTLEMENTTYPETXT, FIRMNO, CURRENCY, PRODUCT, INSTRUMENT, SYMBOL, SERIES, PARTYCODE, CUSTODIAN, BRCD, HEAD
                                        ,   SUM(BUYQTY) BUYQTY, SUM(SELLQTY) SELLQTY, SUM(BALANCE) BALANCE, SUM(BALANCESELLING) BALANCESELLING, SUM(BFQTY) BFQTY, SUM(BFAMT) BFAMT
                                        ,   SUM(RTOT) RTOT, SUM(STOT) STOT, SUM(FINVALUE) FINVALUE, INSCRIP, PANNO, FNANCEEXCSEG, FNANCEBRCD
                                        FROM (
                                        SELECT SCRIP3.SEBIEXCSEG EXCSEG, SCRIP3.SETTNO, SCRIP3.SETTTYPE, SCRIP3.SETTLEMENTNO, SCRIP3.SETTLEMENTTYPE, SCRIP3.SETTLEMENTTYPETXT, SCRIP3.FIRMNO, SCRIP3.CURRENCY";
                        lcSqlstatement = lcSqlstatement + ", NVL(SCRIP3.PRODUCT,'" + lcmnproduct + "')";
                        // BALANCE is bought minus sold and BALANCESELLING is its negative, so 100
                        // bought and 40 sold give 60 and -60. The brought-forward columns are 0 in
                        // trade rows, and the OSBAL and bring-forward arms fill them in.
                        lcSqlstatement += @" PRODUCT, PARAM.SCRIP_CD INSTRUMENT, SCRIP3.INSTRUMENT SYMBOL, SCRIP3.SERIES, PARAM.PARTYCODE, CUSTODIAN.PARTYCODE CUSTODIAN, PARAM.BRCD BRCD, PARAM.HOCLIENTCODE HEAD
                                        ,   SCRIP3.QUANTITYBOUGHT BUYQTY, SCRIP3.QUANTITYSOLD SELLQTY, SCRIP3.QUANTITYBOUGHT - SCRIP3.QUANTITYSOLD BALANCE, SCRIP3.QUANTITYSOLD - SCRIP3.QUANTITYBOUGHT BALANCESELLING
                                        ,   0 BFQTY, 0 BFAMT, SCRIP3.RTOT, SCRIP3.STOT, SCRIP3.FINVALUE, CLIENT.PARTY_NAME INSCRIP, CLIENT.PAN PANNO, SCRIP3.FINEXCHSEGBRANCH FNANCEEXCSEG, SCRIP3.FINEXCHSEGBRANCH FNANCEBRCD
                                        FROM SCRIP3, PARAM, CUSTODIAN, CLIENT
                                        WHERE SCRIP3.PARTYCODE = PARAM.PARTYCODE AND PARAM.PARTYCODE = CUSTODIAN.PARTYCODE AND PARAM.PARTYCODE = CLIENT.CL_CODE ";
                        // The trade arm gets the full filter set: EBICLIENT, exchange, book type,
                        // settlement, firm, branch, caller SQL, trade date, client filter and then
                        // client status.
                        lcSqlstatement = lcSqlstatement + lcInscr1 + lcmnexchange;
                        lcSqlstatement = lcSqlstatement + lcmnsettlement + lsqlcond + lcmnscripwise + lcBranchcodes;
                        lcSqlstatement = lcSqlstatement + tcMainstring + tcSubstring + lcPrescr1 + lcClientfiltercode;
                        lcSqlstatement += lcStatuscondition;
                        // The name range is inclusive at both ends and uses the quote-doubled
                        // copies. It applies only when both names are given.
                        if (!string.IsNullOrEmpty(tcStartclientname) && !string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstatement = lcSqlstatement + " AND (CLIENT.PARTY_NAME >= '" + lcStartclientname + "')";
                            lcSqlstatement = lcSqlstatement + " AND (CLIENT.PARTY_NAME <= '" + lcEndclientname + "')";
                        }
                        // A start code containing a comma is treated as a quoted list and sent as
                        // binds, ignoring the end code. Otherwise the start and end codes form an
                        // inclusive range on CL_CODE. The end code must still be non-empty for
                        // either form to apply.
                        if (!string.IsNullOrEmpty(tcStartclientcode) && !string.IsNullOrEmpty(tcEndclientcode))
                        {
                            if (tcStartclientcode.Contains(","))
                            {
                                lcSqlstatement = lcSqlstatement + " AND CLIENT.CL_CODE IN (" + Codebinds(tcStartclientcode, "clientcode", ",") + ")";
                            }
                            else
                            {
                                lcSqlstatement = lcSqlstatement + " AND (CLIENT.CL_CODE >= '" + lcStartclientcode + "')";
                                lcSqlstatement = lcSqlstatement + " AND (CLIENT.CL_CODE <= '" + lcEndclientcode + "')";
                            }
                        }
                        // The same Loginoperatorfilter call is appended to each arm that joins
                        // CLIENT and PARAM, so its condition applies alike to all of them.
                        lcSqlstatement = lcSqlstatement + " " + loLdcommon.Loginoperatorfilter("CLIENT", "PARAM", 1, true);
                        lcSqlstatement = lcSqlstatement + " AND SCRIP3.BOOKTYPE IN ('N','W','S','C','F','Z') " + tcMainfilter;
                        // Adds open OSBAL balances as 'OTHERS' rows. A 'DR' row's quantity is
                        // negated, so a TOTQTY of 50 marked DR gives -50 and any other marking
                        // gives 50. Rows with product 'DP' and rows whose TOTQTY equals DUEQTY are
                        // left out.
                        lcSqlstatement += @"
                                        UNION ALL
                                        SELECT OSBAL.EXCHANGE EXCSEG, '' SETTNO, '' SETTTYPE, '' SETTLEMENTNO, '' SETTLEMENTTYPE, 'OTHERS' SETTLEMENTTYPETXT, OSBAL.OSCUSTCD FIRMNO, '' CURRENCY, 'CM' PRODUCT
                                        ,   OSBAL.INSTRUMENT, OSBAL.SYMBOL, OSBAL.SERIES, OSBAL.PARTYCODE, OSBAL.CUSTODIANCODE CUSTODIAN, OSBAL.BRANCHCD BRCD, CLIENT.FAMILYHEAD HEAD
                                        ,   0 BUYQTY, 0 SELLQTY, DECODE(OSBAL.DR,'DR',-1,1)*OSBAL.TOTQTY BALANCE, 0 BALANCESELLING, DECODE(OSBAL.DR,'DR',-1,1)*OSBAL.TOTQTY BFQTY, OSBAL.AMT BFAMT
                                        ,   0 RTOT, 0 STOT, 0 FINVALUE, CLIENT.PARTY_NAME INSCRIP, CLIENT.PAN PANNO, OSBAL.EXCHANGE FNANCEEXCSEG, OSBAL.BRANCHCD FNANCEBRCD
                                        FROM OSBAL, CLIENT
                                        WHERE OSBAL.PARTYCODE = CLIENT.CL_CODE AND OSBAL.BRANCHCD = CLIENT.BRANCH_CD AND OSBAL.PRODUCT <> 'DP' AND (OSBAL.TOTQTY - OSBAL.DUEQTY) != 0";
                        // Reuses the firm filter by renaming the alias, so OSBAL rows follow the
                        // same firm choice, or the same bound firm list, as the trades.
                        lcSqlstatement = lcSqlstatement + " " + lcmnscripwise.Replace("SCRIP3.", "OSBAL.");
                        // Closes the first inner union and groups it. UNION ALL then joins the
                        // NEWPOSITION block, which has the same outer column list.
                        lcSqlstatement += @"
                                        ) OUTER
                                        GROUP BY EXCSEG, SETTNO, SETTTYPE, SETTLEMENTNO, SETTLEMENTTYPE, SETTLEMENTTYPETXT, FIRMNO, CURRENCY, PRODUCT, INSTRUMENT, SYMBOL, SERIES, PARTYCODE, CUSTODIAN, BRCD, HEAD, INSCRIP, PANNO, FNANCEEXCSEG, FNANCEBRCD
                                        UNION ALL ";
                        // NEWPOSITION contributes two arms. Futures, options and interest-rate
                        // futures with a BFPOSITION starting 'A' have their bought and sold
                        // quantities rounded and negated when ACTIVEBFSTATUS is 'A', so 10.6
                        // bought becomes -11. Equity rows are rounded but never negated. Product
                        // codes are renamed, for example 'F' to FUTURES.
                        lcSqlstatement = lcSqlstatement + " SELECT EXCSEG, SETTNO, SETTTYPE" + lcChf + " ";
                        lcSqlstatement += @", SETTLEMENTNO, SETTLEMENTTYPE, SETTLEMENTTYPETXT, FIRMNO, CURRENCY, PRODUCT, INSTRUMENT, SYMBOL, SERIES, PARTYCODE, CUSTODIAN, BRCD, HEAD
                                        ,   SUM(BUYQTY) BUYQTY, SUM(SELLQTY) SELLQTY, SUM(BALANCE) BALANCE, SUM(BALANCESELLING) BALANCESELLING, SUM(BFQTY) BFQTY, SUM(BFAMT) BFAMT
                                        ,   SUM(RTOT) RTOT, SUM(STOT) STOT, SUM(FINVALUE) FINVALUE, INSCRIP, PANNO, FNANCEEXCSEG, FNANCEBRCD
                                        FROM (
                                        SELECT NEWPOSITION.EXCSEG, '' SETTNO, '' SETTTYPE, '' SETTLEMENTNO, '' SETTLEMENTTYPE, '' SETTLEMENTTYPETXT, NEWPOSITION.FIRMNO, '' CURRENCY
                                        ,   DECODE(NEWPOSITION.PRODUCT,'F','FUTURES','E','EQUITY','O','OPTIONS','S','SPOT','I','INTERESTRATEFUTURE','CM') PRODUCT
                                        ,   NEWPOSITION.INSTRUMENT, NEWPOSITION.INSTRUMENT SYMBOL, NEWPOSITION.SERIES, PARAM.PARTYCODE, CUSTODIAN.PARTYCODE CUSTODIAN, NEWPOSITION.BRCD, PARAM.HOCLIENTCODE HEAD
                                        ,   DECODE(NEWPOSITION.ACTIVEBFSTATUS,'A',-1,1)*ROUND(NEWPOSITION.TOTBOUGHT,0) BUYQTY
                                        ,   DECODE(NEWPOSITION.ACTIVEBFSTATUS,'A',-1,1)*ROUND(NEWPOSITION.TOTSOLD,0) SELLQTY
                                        ,   NEWPOSITION.DEBIT - NEWPOSITION.CREDIT BALANCE, NEWPOSITION.CREDIT - NEWPOSITION.DEBIT BALANCESELLING
                                        ,   NEWPOSITION.DEBIT - NEWPOSITION.CREDIT BFQTY, NVL(NEWPOSITION.BFAMT,0) BFAMT, 0 RTOT, 0 STOT, 0 FINVALUE
                                        ,   CLIENT.PARTY_NAME INSCRIP, CLIENT.PAN PANNO, NEWPOSITION.EXCSEG FNANCEEXCSEG, NEWPOSITION.BRCD FNANCEBRCD
                                        FROM NEWPOSITION, PARAM, CUSTODIAN, CLIENT
                                        WHERE PARAM.PARTYCODE = NEWPOSITION.CUSTODIAN AND PARAM.PRCD is null AND PARAM.CLIENT_TYPE <> 'FO'
                                        AND PARAM.PARTYCODE = CUSTODIAN.PARTYCODE
                                        AND NEWPOSITION.CUSTODIAN = CLIENT.CL_CODE AND SUBSTR(NEWPOSITION.BFPOSITION, 1, 1) = 'A'
                                        AND NEWPOSITION.PRODUCT IN ('F','O','I')
                                        UNION ALL
                                        SELECT NEWPOSITION.EXCSEG, '' SETTNO, '' SETTTYPE, '' SETTLEMENTNO, '' SETTLEMENTTYPE, '' SETTLEMENTTYPETXT, NEWPOSITION.FIRMNO, '' CURRENCY
                                        ,   'EQUITY' PRODUCT
                                        ,   NEWPOSITION.INSTRUMENT, NEWPOSITION.INSTRUMENT SYMBOL, NEWPOSITION.SERIES, PARAM.PARTYCODE, CUSTODIAN.PARTYCODE CUSTODIAN, NEWPOSITION.BRCD, PARAM.HOCLIENTCODE HEAD
                                        ,   ROUND(NEWPOSITION.TOTBOUGHT,0) BUYQTY, ROUND(NEWPOSITION.TOTSOLD,0) SELLQTY
                                        ,   NEWPOSITION.DEBIT - NEWPOSITION.CREDIT BALANCE, NEWPOSITION.CREDIT - NEWPOSITION.DEBIT BALANCESELLING
                                        ,   NEWPOSITION.DEBIT - NEWPOSITION.CREDIT BFQTY, NVL(NEWPOSITION.BFAMT,0) BFAMT, 0 RTOT, 0 STOT, 0 FINVALUE
                                        ,   CLIENT.PARTY_NAME INSCRIP, CLIENT.PAN PANNO, NEWPOSITION.EXCSEG FNANCEEXCSEG, NEWPOSITION.BRCD FNANCEBRCD
                                        FROM NEWPOSITION, PARAM, CUSTODIAN, CLIENT
                                        WHERE PARAM.PARTYCODE = NEWPOSITION.CUSTODIAN AND PARAM.PRCD is null AND PARAM.CLIENT_TYPE <> 'FO'
                                        AND PARAM.PARTYCODE = CUSTODIAN.PARTYCODE
                                        AND NEWPOSITION.CUSTODIAN = CLIENT.CL_CODE AND NEWPOSITION.PRODUCT = 'E'
                                        ) OUTER2
                                        WHERE 2 > 1 ";
                        // Keeps only rows with a non-zero brought-forward quantity or balance.
                        // FNANCEEXCSEG must also be one of the SCRIP3 segments that pass the same
                        // filters as the trade arm, so brought-forward rows appear only for
                        // segments with trades in the selection.
                        lcSqlstatement = lcSqlstatement + " AND NVL(PRODUCT,'" + lcmnproduct + "')";
                        lcSqlstatement += " IS NOT NULL AND (BFQTY <> 0 OR BALANCE <> 0) AND FNANCEEXCSEG IN (SELECT SCRIP3.SEBIEXCSEG FROM SCRIP3, PARAM, CUSTODIAN, CLIENT WHERE SCRIP3.PARTYCODE = PARAM.PARTYCODE AND PARAM.PARTYCODE = CUSTODIAN.PARTYCODE AND PARAM.PARTYCODE = CLIENT.CL_CODE ";
                        lcSqlstatement = lcSqlstatement + lcInscr1 + lcmnexchange;
                        lcSqlstatement = lcSqlstatement + lcmnsettlement + lsqlcond + lcmnscripwise + lcBranchcodes;
                        lcSqlstatement = lcSqlstatement + tcMainstring + tcSubstring + lcPrescr1 + lcClientfiltercode;
                        // PARTYCODE must also belong to a client passing the status and operator
                        // filters. This block has no name, code or EBICLIENT test of its own
                        // beyond the segment subquery.
                        lcSqlstatement += ") AND PARTYCODE IN (SELECT CL_CODE FROM CLIENT WHERE 2 > 1 ";
                        lcSqlstatement += lcStatuscondition;
                        lcSqlstatement = lcSqlstatement + " " + loLdcommon.Loginoperatorfilter("CLIENT", "PARAM", 1, true);
                        lcSqlstatement += ") GROUP BY EXCSEG, SETTNO, SETTTYPE, SETTLEMENTNO, SETTLEMENTTYPE, SETTLEMENTTYPETXT, FIRMNO, CURRENCY, PRODUCT, INSTRUMENT, SYMBOL, SERIES, PARTYCODE, CUSTODIAN, BRCD, HEAD, INSCRIP, PANNO, FNANCEEXCSEG, FNANCEBRCD ";
                        // Appended after the GROUP BY of the NEWPOSITION block. lcStack starts
                        // with its own UNION ALL, so it forms a separate arm, or adds nothing when
                        // empty.
                        lcSqlstatement += lcStack;
                        // Adds OSBAL rows for the listed exchanges where FIFOIPLAPPL is not '1'.
                        // Products 'C109999' and 'C199999' are labelled CM and every other product
                        // DP. OSCUSTCD is selected as both FIRMNO and PARTYCODE, and
                        // OSBAL.PARTYCODE becomes the CUSTODIAN column.
                        lcSqlstatement += @"
                                        UNION ALL
                                        SELECT OSBAL.EXCHANGE EXCSEG, '' SETTNO, '' SETTTYPE, '' SETTLEMENTNO, '' SETTLEMENTTYPE, 'OTHERS' SETTLEMENTTYPETXT, OSBAL.OSCUSTCD FIRMNO, '' CURRENCY
                                        ,   DECODE(OSBAL.PRODUCT,'C109999','CM','C199999','CM','DP') PRODUCT, OSBAL.INSTRUMENT, '' SYMBOL, '' SERIES, OSBAL.OSCUSTCD PARTYCODE, OSBAL.PARTYCODE CUSTODIAN, OSBAL.BRANCHCD BRCD, CLIENT.FAMILYHEAD HEAD
                                        ,   OSBAL.TOTQTY BUYQTY, 0 SELLQTY, DECODE(OSBAL.DR,'DR',-1,1)*OSBAL.TOTQTY BALANCE, 0 BALANCESELLING, DECODE(OSBAL.DR,'DR',-1,1)*OSBAL.TOTQTY BFQTY, 0 BFAMT
                                        ,   0 RTOT, 0 STOT, 0 FINVALUE, CLIENT.PARTY_NAME INSCRIP, CLIENT.PAN PANNO, OSBAL.EXCHANGE FNANCEEXCSEG, OSBAL.BRANCHCD FNANCEBRCD
                                        FROM OSBAL, CLIENT
                                        WHERE OSBAL.PARTYCODE = CLIENT.CL_CODE AND OSBAL.EXCHANGE IN ('DPM','BSE','NSE','MSE','DSE') AND NVL(FIFOIPLAPPL,'0') <> '1'";
                        // Because OSCUSTCD must equal the login firm, the PARTYCODE and FIRMNO
                        // columns of these rows both hold gcFirmnumber.
                        lcSqlstatement = lcSqlstatement + " AND OSBAL.OSCUSTCD IN ('" + loLdcommon.gcFirmnumber + "')";
                        // The client's branch and code pair must belong to a client with a
                        // CUSTODIAN row under the login firm. The client must also have a PARAM
                        // row under that firm with a NULL PRCD.
                        lcSqlstatement += " AND CLIENT.BRANCH_CD || CLIENT.CL_CODE IN (SELECT DISTINCT BRANCH_CD || CL_CODE FROM CLIENT, CUSTODIAN WHERE CLIENT.CL_CODE = CUSTODIAN.PARTYCODE";
                        lcSqlstatement = lcSqlstatement + " AND CUSTODIAN.FIRMNO IN ('" + loLdcommon.gcFirmnumber + "')";
                        lcSqlstatement += ") AND CLIENT.CL_CODE IN (SELECT PARTYCODE FROM PARAM WHERE PRCD IS NULL";
                        lcSqlstatement = lcSqlstatement + " AND PARAM.FIRMNO IN ('" + loLdcommon.gcFirmnumber + "')";
                        lcSqlstatement += ")";
                        // A tnNonemailclientonly of 0 makes both tests true and switches them off.
                        // With 1, the text reduces to requiring NONEMAIL 'Y' and an EMAILID that
                        // is NULL or a single space.
                        lcSqlstatement = lcSqlstatement + " AND (" + tnNonemailclientonly.ToString() + " = 0 OR NVL(CLIENT.NONEMAIL,'N') = 'Y')";
                        lcSqlstatement = lcSqlstatement + " AND (" + tnNonemailclientonly.ToString() + " = 0 OR NVL(CLIENT.EMAILID,' ') = ' ')";
                        // This ORDER BY sorts the whole union, including the grouped trade and
                        // NEWPOSITION blocks.
                        lcSqlstatement += " ORDER BY FNANCEEXCSEG, EXCSEG, INSTRUMENT, PARTYCODE ";
                        break;
                    case 2:
                    case 3:
                        string lcAuctiontag = "AU";
                        // NVL turns a NULL AUCTIONTAG into 'AU' before the comparison, so trades
                        // with a NULL tag are excluded along with those tagged 'AU'.
                        string lcAuctionfilter = " AND NVL(SCRIP2.AUCTIONTAG,'" + lcAuctiontag + "') <> '" + lcAuctiontag + "' ";
                        // SCRIP2 trades without a party code are left out of the angle 2 and 3
                        // trade arm.
                        string lcPartyfilter = " AND SCRIP2.PARTYCODE IS NOT NULL ";
                        string lcBuyflag = "B";
                        string lcSellflag = "S";

                        lcStack = "";
                        // The angle 2 and 3 bring-forward arm adds option type, strike, expiry,
                        // trade date and DELTARATE as MARKETRATE. It sets the other rate columns
                        // to 0, so the angle 3 conversion leaves these rows unchanged.
                        if (tnIgnoreExtra == 0)
                        {
                            lcStack = @"
                                        UNION ALL
                                        SELECT SCRIP1.SEBIEXCSEG EXCSEG, SCRIP1.SETTNO, SCRIP1.SETTTYPE";
                            lcStack = lcStack + ", SCRIP1.SETTLEMENTNO" + lcCtrstackjoin + " ";
                            lcStack += @", SCRIP1.SETTLEMENTTYPE, SCRIP1.SETTLEMENTTYPETXT, SCRIP1.FIRMNO, SCRIP1.CURRENCY, SCRIP1.PRODUCT
                                        ,   SCRIP1.INSTRUMENT, SCRIP1.SYMBOL, SCRIP1.SERIES, PARAM.PARTYCODE, CUSTODIAN.PARTYCODE CUSTODIAN, ROWNUM DPID, PARAM.BRCD BRCD, PARAM.HOCLIENTCODE HEAD
                                        ,   0 BUYQTY, 0 SELLQTY, SUM(SCRIP1.BFQTY) BALANCE, 0 BALANCESELLING, SUM(SCRIP1.BFQTY) BFQTY, SUM(SCRIP1.BFAMT) BFAMT, 0 RTOT, 0 STOT, 0 FNAMT
                                        ,   CLIENT.PARTY_NAME INSCRIP, CLIENT.PAN PANNO, SCRIP1.OPTIONTYPE, SCRIP1.STRIKEPRICE, SCRIP1.EXPIRYDATE, SCRIP1.TRADEDATE
                                        ,   SCRIP1.DELTARATE MARKETRATE, 0 NOTIONALRATE, 0 PAYOUTOBLIGATION, 0 RATEBOUGHT, 0 QUANTITYBOUGHTF, 0 CONTRATE
                                        ,   SCRIP1.FINEXCHSEGBRANCH FNANCEEXCSEG, SCRIP1.FINEXCHSEGBRANCH FNANCEBRCD
                                        FROM SCRIP1, PARAM, CUSTODIAN, CLIENT
                                        WHERE SCRIP1.PARTYCODE = PARAM.PARTYCODE AND PARAM.PARTYCODE = CUSTODIAN.PARTYCODE AND PARAM.PARTYCODE = CLIENT.CL_CODE";
                            lcStack = lcStack + " AND SCRIP1.FIRMNO IN ('" + loLdcommon.gcFirmnumber + "')";
                            lcStack = lcStack + " AND SCRIP1.FINYEAR IN ('" + loLdcommon.gcFinancialyear + "')";
                            lcStack += " AND SCRIP1.BOOKTYPE IN ('N','W','S','C','F','Z') AND SCRIP1.BFPOSITION IS NOT NULL";
                            // Equity bring-forward rows from SCRIP1 are left out for angles 2 and
                            // 3.
                            lcStack = lcStack + " AND SCRIP1.PRODUCTCODE <> 'E' " + lcpnexchange;
                            lcStack = lcStack + lcpnsettlement + lcSettcond + lcpnscripwise + lcHoquery + lcInscr2;
                            lcStack = lcStack + tcMainstring + tcSubstring + lcPrescr2 + lcClientfilterparty;
                            lcStack += lcStatuscondition;
                            lcStack = lcStack + " " + loLdcommon.Loginoperatorfilter("CLIENT", "PARAM", 1, true);
                            lcStack += @"
                                        AND NVL(CLIENT.PARTYTYPE,'~emeatblank~') NOT IN ('~emeatbrcd~','~emeatzone~','~emeatgeneral~','~emeatbrokerinteractivity~','~emeatebo~')
                                        GROUP BY SCRIP1.SEBIEXCSEG, SCRIP1.SETTNO, SCRIP1.SETTTYPE, SCRIP1.SETTLEMENTNO, SCRIP1.SETTLEMENTTYPE, SCRIP1.SETTLEMENTTYPETXT, SCRIP1.FIRMNO, SCRIP1.CURRENCY, SCRIP1.PRODUCT
                                        ,   SCRIP1.INSTRUMENT, SCRIP1.SYMBOL, SCRIP1.SERIES, PARAM.PARTYCODE, CUSTODIAN.PARTYCODE, ROWNUM, PARAM.BRCD, PARAM.HOCLIENTCODE, CLIENT.PARTY_NAME, CLIENT.PAN
                                        ,   SCRIP1.OPTIONTYPE, SCRIP1.STRIKEPRICE, SCRIP1.EXPIRYDATE, SCRIP1.TRADEDATE, SCRIP1.DELTARATE, SCRIP1.FINEXCHSEGBRANCH ";
                        }

                        // The whole union is wrapped in SELECT * FROM ( … ) OUTER. The wrapper
                        // drops rows where both BFQTY and BALANCE are 0 and sorts by INSTRUMENT
                        // and EXPIRYDATE.
                        lcSqlstatement += @"
                                        SELECT * FROM (";
                        lcSqlstatement = lcSqlstatement + " SELECT SCRIP2.SEBIEXCSEG EXCSEG" + lcChf + " ";
                        // Trade rows are not summed for these angles, and each SCRIP2 row is
                        // returned with its option and rate fields. The angle 3 conversion reads
                        // MARKETRATE, NOTIONALRATE, PAYOUTOBLIGATION, QUANTITYBOUGHTF, CONTRATE
                        // and RATEBOUGHT from here.
                        lcSqlstatement += @", SCRIP2.SETTNO, SCRIP2.SETTTYPE, SCRIP2.SETTLEMENTNO, SCRIP2.SETTLEMENTTYPE, SCRIP2.SETTLEMENTTYPETXT, SCRIP2.FIRMNO, SCRIP2.CURRENCY
                                        ,   DECODE(SCRIP2.PRODUCTCODE,'F','FUTURES','E','EQUITY','O','OPTIONS','S','SPOT','I','INTERESTRATEFUTURE','CM') PRODUCT
                                        ,   PARAM.SCRIP_CD INSTRUMENT, SCRIP2.INSTRUMENT SYMBOL, SCRIP2.SERIES, PARAM.PARTYCODE, CUSTODIAN.PARTYCODE CUSTODIAN, ROWNUM DPID, PARAM.BRCD BRCD, PARAM.HOCLIENTCODE HEAD
                                        ,   SCRIP2.QUANTITYBOUGHT BUYQTY, SCRIP2.QUANTITYSOLD SELLQTY, SCRIP2.QUANTITYBOUGHT - SCRIP2.QUANTITYSOLD BALANCE, SCRIP2.QUANTITYSOLD - SCRIP2.QUANTITYBOUGHT BALANCESELLING
                                        ,   0 BFQTY, 0 BFAMT, SCRIP2.RTOT, SCRIP2.STOT, SCRIP2.FINVALUE FNAMT, CLIENT.PARTY_NAME INSCRIP, CLIENT.PAN PANNO
                                        ,   SCRIP2.OPTIONTYPE, SCRIP2.STRIKEPRICE, SCRIP2.EXPIRYDATE, SCRIP2.TRADEDATE, SCRIP2.DELTARATE MARKETRATE, SCRIP2.NOTIONALRATE, SCRIP2.PAYOUTOBLIGATION
                                        ,   SCRIP2.RATEBOUGHT, SCRIP2.QUANTITYBOUGHTF, SCRIP2.CONTRATE, SCRIP2.FINEXCHSEGBRANCH FNANCEEXCSEG, SCRIP2.FINEXCHSEGBRANCH FNANCEBRCD ";
                        // Party and auction filters come first. Exchange, book type, settlement,
                        // firm, branch, caller SQL, trade date and the name-based client filter
                        // then follow.
                        lcSqlstatement = lcSqlstatement + " FROM SCRIP2, PARAM, CUSTODIAN, CLIENT WHERE SCRIP2.PARTYCODE = PARAM.PARTYCODE AND PARAM.PARTYCODE = CUSTODIAN.PARTYCODE AND PARAM.PARTYCODE = CLIENT.CL_CODE " + lcPartyfilter + lcAuctionfilter;
                        lcSqlstatement = lcSqlstatement + lcmnexchange + lcmnsettlement + lsqlcond + lcmnscripwise + lcBranchcodes;
                        lcSqlstatement = lcSqlstatement + tcMainstring + tcSubstring + lcPrescr1 + lcClientfiltername;
                        lcSqlstatement += " AND SCRIP2.BOOKTYPE IN ('N','W','S','C','F','Z')" + lcStatuscondition;
                        if (!string.IsNullOrEmpty(tcStartclientname))
                        {
                            if (!string.IsNullOrEmpty(tcEndclientname))
                            {
                                lcSqlstatement = lcSqlstatement + " AND (CLIENT.PARTY_NAME >= '" + lcStartclientname + "')";
                                lcSqlstatement = lcSqlstatement + " AND (CLIENT.PARTY_NAME <= '" + lcEndclientname + "')";
                            }
                        }
                        if (!string.IsNullOrEmpty(tcStartclientcode))
                        {
                            if (!string.IsNullOrEmpty(tcEndclientcode))
                            {
                                // Here the code list or range is tested on PARAM.PARTYCODE rather
                                // than CLIENT.CL_CODE. The two match through the join on
                                // PARAM.PARTYCODE = CLIENT.CL_CODE.
                                if (tcStartclientcode.Contains(","))
                                {
                                    lcSqlstatement = lcSqlstatement + " AND PARAM.PARTYCODE IN (" + Codebinds(tcStartclientcode, "clientcode", ",") + ")";
                                }
                                else
                                {
                                    lcSqlstatement = lcSqlstatement + " AND (PARAM.PARTYCODE >= '" + lcStartclientcode + "')";
                                    lcSqlstatement = lcSqlstatement + " AND (PARAM.PARTYCODE <= '" + lcEndclientcode + "')";
                                }
                            }
                        }
                        lcSqlstatement = lcSqlstatement + " " + tcMainfilter;
                        lcSqlstatement = lcSqlstatement + " " + loLdcommon.Loginoperatorfilter("CLIENT", "PARAM", 1, true);
                        // The OSBAL 'OTHERS' arm for angles 2 and 3 also supplies option type,
                        // exercise price as STRIKEPRICE, expiry and trade date. It sets the rate
                        // columns to 0 to match the wider layout.
                        lcSqlstatement += @"
                                        UNION ALL
                                        SELECT OSBAL.EXCHANGE EXCSEG, '' SETTNO, '' SETTTYPE, '' SETTLEMENTNO, '' SETTLEMENTTYPE, 'OTHERS' SETTLEMENTTYPETXT, OSBAL.OSCUSTCD FIRMNO, '' CURRENCY, 'CM' PRODUCT
                                        ,   OSBAL.INSTRUMENT, OSBAL.SYMBOL, OSBAL.SERIES, OSBAL.PARTYCODE, OSBAL.CUSTODIANCODE CUSTODIAN, ROWNUM DPID, OSBAL.BRANCHCD BRCD, CLIENT.FAMILYHEAD HEAD
                                        ,   0 BUYQTY, 0 SELLQTY, DECODE(OSBAL.DR,'DR',-1,1)*OSBAL.TOTQTY BALANCE, 0 BALANCESELLING, DECODE(OSBAL.DR,'DR',-1,1)*OSBAL.TOTQTY BFQTY, OSBAL.AMT BFAMT
                                        ,   0 RTOT, 0 STOT, 0 FNAMT, CLIENT.PARTY_NAME INSCRIP, CLIENT.PAN PANNO, OSBAL.OPTIONTYPE, OSBAL.EXERCISEPRICE STRIKEPRICE, OSBAL.EXPIRYDATE, OSBAL.TRADEDATE
                                        ,   0 MARKETRATE, 0 NOTIONALRATE, 0 PAYOUTOBLIGATION, 0 RATEBOUGHT, 0 QUANTITYBOUGHTF, 0 CONTRATE, OSBAL.EXCHANGE FNANCEEXCSEG, OSBAL.BRANCHCD FNANCEBRCD
                                        FROM OSBAL, CLIENT
                                        WHERE OSBAL.PARTYCODE = CLIENT.CL_CODE AND OSBAL.BRANCHCD = CLIENT.BRANCH_CD AND OSBAL.PRODUCT <> 'DP' AND (OSBAL.TOTQTY - OSBAL.DUEQTY) != 0";
                        // The firm filter is renamed from SCRIP2 to OSBAL, which is the alias lcEx
                        // holds for these angles.
                        lcSqlstatement = lcSqlstatement + " " + lcmnscripwise.Replace("SCRIP2.", "OSBAL.");
                        /* Left out: this third block is SQL that no database parses (aliases without commas, CASE with DECODE arguments, FROM inside the select list).
                        lcSqlstatement += @"
                                        UNION ALL ";
                        lcSqlstatement = lcSqlstatement + " SELECT SCRIP2.SEBIEXCSEG EXCSEG" + lcChf + " ";
                        lcSqlstatement += @", SCRIP2.SETTNO, SCRIP2.SETTTYPE, SCRIP2.SETTLEMENTNO, SCRIP2.SETTLEMENTTYPE, SCRIP2.SETTLEMENTTYPETXT, SCRIP2.FIRMNO, SCRIP2.CURRENCY
                                        ,   DECODE(SCRIP2.PRODUCTCODE,'F','FUTURES','E','EQUITY','O','OPTIONS','S','SPOT','I','INTERESTRATEFUTURE','CM') PRODUCT
                                        ,   PARAM.SCRIP_CD INSTRUMENT, SCRIP2.INSTRUMENT SYMBOL, SCRIP2.SERIES, PARAM.PARTYCODE, CUSTODIAN.PARTYCODE CUSTODIAN, ROWNUM DPID, PARAM.BRCD BRCD, PARAM.HOCLIENTCODE HEAD";
                        lcSqlstatement = lcSqlstatement + ", SUM(DECODE(SCRIP2.BUYSELL,'" + lcBuyflag + "',SCRIP2.QUANTITY,0))";
                        lcSqlstatement += " BUYQTY";
                        lcSqlstatement = lcSqlstatement + ", SUM(DECODE(SCRIP2.BUYSELL,'" + lcSellflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " BUYQTY";
                        lcSqlstatement += ", 0 SELLQTY";
                        lcSqlstatement += " BUYQTY";
                        lcSqlstatement = lcSqlstatement + " - SUM(DECODE(SCRIP2.BUYSELL,'" + lcSellflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " BUYQTY";
                        lcSqlstatement = lcSqlstatement + " - SUM(DECODE(SCRIP2.BUYSELL,'" + lcBuyflag + "',SCRIP2.OPENQTY,0))";
                        lcSqlstatement += " BUYQTY";
                        lcSqlstatement += " BALANCE, 0 BALANCESELLING, 0 BFQTY, 0 BFAMT";
                        lcSqlstatement = lcSqlstatement + ", SUM(DECODE(SCRIP2.BUYSELL,'" + lcBuyflag + "',SCRIP2.QUANTITY,0))";
                        lcSqlstatement += " RTOT";
                        lcSqlstatement = lcSqlstatement + ", SUM(DECODE(SCRIP2.BUYSELL,'" + lcSellflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " RTOT";
                        lcSqlstatement += ", 0 STOT";
                        lcSqlstatement += " RTOT";
                        lcSqlstatement = lcSqlstatement + " - SUM(DECODE(SCRIP2.BUYSELL,'" + lcSellflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " RTOT";
                        lcSqlstatement = lcSqlstatement + " - SUM(DECODE(SCRIP2.BUYSELL,'" + lcBuyflag + "',SCRIP2.OPENQTY,0))";
                        lcSqlstatement += " RTOT";
                        lcSqlstatement += ", 0 FNAMT, CLIENT.PARTY_NAME INSCRIP, CLIENT.PAN PANNO";
                        lcSqlstatement += ", SCRIP2.OPTIONTYPE, SCRIP2.STRIKEPRICE, SCRIP2.EXPIRYDATE, SCRIP2.TRADEDATE";
                        lcSqlstatement += ", SCRIP2.DELTARATE MARKETRATE, SCRIP2.NOTIONALRATE, SCRIP2.PAYOUTOBLIGATION";
                        lcSqlstatement += ", SUM(CASE WHEN SCRIP2.BUYSELL = 'B' THEN SCRIP2.RATE ELSE 0 END) RATEBOUGHT, SUM(0) QUANTITYBOUGHTF, SUM(0) CONTRATE";
                        lcSqlstatement += ", SCRIP2.FINEXCHSEGBRANCH FNANCEEXCSEG";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.BUYSELL = '" + lcBuyflag + "',SCRIP2.QUANTITY,0))";
                        lcSqlstatement += " THEN ROUND(SCRIP2.QUANTITY,0) ELSE 0 END) ";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.BUYSELL = '" + lcSellflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " THEN ROUND(SCRIP2.QUANTITY,0) ELSE 0 END) ";
                        lcSqlstatement += ", SUM(CASE WHEN SCRIP2.BUYSELL IS NULL";
                        lcSqlstatement += " THEN ROUND(SCRIP2.AMOUNT,3) ELSE 0 END) ";
                        lcSqlstatement += ", SUM(CASE WHEN SCRIP2.BUYSELL = 'X'";
                        lcSqlstatement += " THEN ROUND(SCRIP2.AMOUNT,3) ELSE 0 END) ";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.AUCTIONTAG = '" + lcSellflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " THEN ROUND(SCRIP2.OPENQTY,0) ELSE 0 END) ";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.AUCTIONTAG = '" + lcBuyflag + "',SCRIP2.OPENQTY,0))";
                        lcSqlstatement += " THEN ROUND(SCRIP2.OPENQTY,0) ELSE 0 END) ";
                        lcSqlstatement += ", 0 SAUDAQTY, SCRIP2.FINEXCHSEGBRANCH FNANCEBRCD FROM SCRIP2";
                        lcSqlstatement += ", SCRIP2.FINEXCHSEGBRANCH FNANCEEXCSEG";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.BUYSELL = '" + lcBuyflag + "',SCRIP2.QUANTITY,0))";
                        lcSqlstatement += " BFQTY";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.BUYSELL = '" + lcSellflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " BFQTY";
                        lcSqlstatement += ", SUM(CASE WHEN SCRIP2.BUYSELL IS NULL BFAMT, SUM(CASE WHEN SCRIP2.BUYSELL = 'X' BFAMT";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.AUCTIONTAG = '" + lcSellflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " BALANCE";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.AUCTIONTAG = '" + lcBuyflag + "',SCRIP2.OPENQTY,0))";
                        lcSqlstatement += " BALANCE";
                        lcSqlstatement += ", 0 SAUDAQTY, SCRIP2.FINEXCHSEGBRANCH FNANCEBRCD FROM SCRIP2 WHERE 2 > 1 ";
                        lcSqlstatement += " BUYQTY";
                        lcSqlstatement = lcSqlstatement + ", SUM(DECODE(SCRIP2.BUYSELL,'" + lcBuyflag + "',SCRIP2.QUANTITY,0))";
                        lcSqlstatement += " BUYQTY";
                        lcSqlstatement = lcSqlstatement + ", SUM(DECODE(SCRIP2.BUYSELL,'" + lcSellflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " BUYQTY";
                        lcSqlstatement += ", 0 SELLQTY";
                        lcSqlstatement += " BUYQTY";
                        lcSqlstatement = lcSqlstatement + ", SUM(DECODE(SCRIP2.BUYSELL,'" + lcSellflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " BUYQTY";
                        lcSqlstatement = lcSqlstatement + ", SUM(DECODE(SCRIP2.BUYSELL,'" + lcBuyflag + "',SCRIP2.OPENQTY,0))";
                        lcSqlstatement += " BUYQTY";
                        lcSqlstatement += " BALANCE, 0 BALANCESELLING, 0 BFQTY, 0 BFAMT";
                        lcSqlstatement = lcSqlstatement + ", SUM(DECODE(NEWPOSITION.BUYSELL,'" + lcSellflag + "',SCRIP2.QUANTITY,0))";
                        lcSqlstatement += " STOT";
                        lcSqlstatement = lcSqlstatement + ", SUM(DECODE(NEWPOSITION.BUYSELL,'" + lcBuyflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " STOT";
                        lcSqlstatement += ", 0 FNAMT";
                        lcSqlstatement += " STOT";
                        lcSqlstatement = lcSqlstatement + " - SUM(DECODE(NEWPOSITION.BUYSELL,'" + lcBuyflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " STOT";
                        lcSqlstatement = lcSqlstatement + " - SUM(DECODE(NEWPOSITION.BUYSELL,'" + lcSellflag + "',SCRIP2.OPENQTY,0))";
                        lcSqlstatement += " STOT";
                        lcSqlstatement += ", CLIENT.PARTY_NAME INSCRIP, CLIENT.PAN PANNO, NEWPOSITION.BFPOSITION";
                        lcSqlstatement += ", SCRIP2.FINEXCHSEGBRANCH FNANCEEXCSEG";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.AUCTIONTAG = '" + lcSellflag + "',SCRIP2.QUANTITY,0))";
                        lcSqlstatement += " THEN ROUND(SCRIP2.OPENQTY,0) ELSE 0 END) ";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.AUCTIONTAG = '" + lcBuyflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " THEN ROUND(SCRIP2.QUANTITY,0) ELSE 0 END) ";
                        lcSqlstatement += ", SUM(CASE WHEN NEWPOSITION.BUYSELL IS NULL";
                        lcSqlstatement += " THEN ROUND(SCRIP2.AMOUNT,3) ELSE 0 END) ";
                        lcSqlstatement += ", SUM(CASE WHEN NEWPOSITION.BUYSELL = 'X'";
                        lcSqlstatement += " THEN ROUND(SCRIP2.AMOUNT,3) ELSE 0 END) ";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.BUYSELL = '" + lcBuyflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " THEN ROUND(SCRIP2.OPENQTY,0) ELSE 0 END) ";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.BUYSELL = '" + lcSellflag + "',SCRIP2.OPENQTY,0))";
                        lcSqlstatement += " THEN ROUND(SCRIP2.QUANTITY,0) ELSE 0 END) ";
                        lcSqlstatement += ", 0 SAUDAQTY, SCRIP2.FINEXCHSEGBRANCH FNANCEBRCD FROM SCRIP2";
                        lcSqlstatement += ", SCRIP2.FINEXCHSEGBRANCH FNANCEEXCSEG";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.AUCTIONTAG = '" + lcSellflag + "',SCRIP2.QUANTITY,0))";
                        lcSqlstatement += " BALANCE";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.AUCTIONTAG = '" + lcBuyflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " BALANCE";
                        lcSqlstatement += ", SUM(CASE WHEN NEWPOSITION.BUYSELL IS NULL BFAMT, SUM(CASE WHEN NEWPOSITION.BUYSELL = 'X' BFAMT";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.BUYSELL = '" + lcBuyflag + "',SCRIP2.AMOUNT,0))";
                        lcSqlstatement += " BFQTY";
                        lcSqlstatement = lcSqlstatement + ", SUM(CASE WHEN SCRIP2.BUYSELL = '" + lcSellflag + "',SCRIP2.OPENQTY,0))";
                        lcSqlstatement += " BFQTY";
                        lcSqlstatement += ", 0 SAUDAQTY, SCRIP2.FINEXCHSEGBRANCH FNANCEBRCD FROM SCRIP2 WHERE 2 > 1 ";
                        lcSqlstatement += @"
                                        FROM NEWPOSITION, PARAM, CUSTODIAN, CLIENT, SCRIP2
                                        WHERE PARAM.PARTYCODE = NEWPOSITION.CUSTODIAN
                                        AND PARAM.PRCD is null
                                        AND PARAM.CLIENT_TYPE <> 'FO'
                                        AND PARAM.PARTYCODE = CUSTODIAN.PARTYCODE
                                        AND NEWPOSITION.CUSTODIAN = CLIENT.CL_CODE ";
                        lcSqlstatement = lcSqlstatement + " " + loLdcommon.Loginoperatorfilter("CLIENT", "PARAM", 1, true);
                        lcSqlstatement = lcSqlstatement + " FROM SCRIP2, PARAM, CUSTODIAN, CLIENT WHERE SCRIP2.PARTYCODE = PARAM.PARTYCODE AND PARAM.PARTYCODE = CUSTODIAN.PARTYCODE AND PARAM.PARTYCODE = CLIENT.CL_CODE " + lcPartyfilter + lcAuctionfilter;
                        lcSqlstatement = lcSqlstatement + lcmnexchange + lcmnsettlement + lsqlcond + lcmnscripwise + lcBranchcodes;
                        lcSqlstatement = lcSqlstatement + tcMainstring + tcSubstring + lcPrescr1 + lcClientfiltername + " ";
                        lcSqlstatement += @" AND SCRIP2.BOOKTYPE IN ('N','W','S','C','F','Z')
                                        GROUP BY SCRIP2.SEBIEXCSEG, SCRIP2.SETTNO, SCRIP2.SETTTYPE, SCRIP2.SETTLEMENTNO, SCRIP2.SETTLEMENTTYPE, SCRIP2.SETTLEMENTTYPETXT, SCRIP2.FIRMNO, SCRIP2.CURRENCY, SCRIP2.PRODUCTCODE
                                        ,   PARAM.SCRIP_CD, SCRIP2.INSTRUMENT, SCRIP2.SERIES, PARAM.PARTYCODE, CUSTODIAN.PARTYCODE, ROWNUM, PARAM.BRCD, PARAM.HOCLIENTCODE, CLIENT.PARTY_NAME, CLIENT.PAN
                                        ,   SCRIP2.OPTIONTYPE, SCRIP2.STRIKEPRICE, SCRIP2.EXPIRYDATE, SCRIP2.TRADEDATE, SCRIP2.DELTARATE, SCRIP2.NOTIONALRATE, SCRIP2.PAYOUTOBLIGATION, SCRIP2.FINEXCHSEGBRANCH
                                        HAVING 2 > 1 ";
                        */
                        lcSqlstatement = lcSqlstatement + lcStack;
                        // OSBAL rows get the same exchange, FIFOIPLAPPL and product labelling as
                        // the angle 1 arm. Option fields are padded, and TRADEDATE is also used as
                        // EXPIRYDATE, so these rows sort among the others by that date.
                        lcSqlstatement += @"
                                        UNION ALL
                                        SELECT OSBAL.EXCHANGE EXCSEG, '' SETTNO, '' SETTTYPE, '' SETTLEMENTNO, '' SETTLEMENTTYPE, 'OTHERS' SETTLEMENTTYPETXT, OSBAL.OSCUSTCD FIRMNO, '' CURRENCY
                                        ,   DECODE(OSBAL.PRODUCT,'C109999','CM','C199999','CM','DP') PRODUCT, OSBAL.INSTRUMENT, '' SYMBOL, '' SERIES, OSBAL.OSCUSTCD PARTYCODE, OSBAL.PARTYCODE CUSTODIAN, ROWNUM DPID, OSBAL.BRANCHCD BRCD, CLIENT.FAMILYHEAD HEAD
                                        ,   OSBAL.TOTQTY BUYQTY, 0 SELLQTY, DECODE(OSBAL.DR,'DR',-1,1)*OSBAL.TOTQTY BALANCE, 0 BALANCESELLING, DECODE(OSBAL.DR,'DR',-1,1)*OSBAL.TOTQTY BFQTY, 0 BFAMT
                                        ,   0 RTOT, 0 STOT, 0 FNAMT, CLIENT.PARTY_NAME INSCRIP, CLIENT.PAN PANNO, '' OPTIONTYPE, 0 STRIKEPRICE, OSBAL.TRADEDATE EXPIRYDATE, OSBAL.TRADEDATE
                                        ,   0 MARKETRATE, 0 NOTIONALRATE, 0 PAYOUTOBLIGATION, 0 RATEBOUGHT, 0 QUANTITYBOUGHTF, 0 CONTRATE, OSBAL.EXCHANGE FNANCEEXCSEG, OSBAL.BRANCHCD FNANCEBRCD
                                        FROM OSBAL, CLIENT
                                        WHERE OSBAL.PARTYCODE = CLIENT.CL_CODE AND OSBAL.EXCHANGE IN ('DPM','BSE','NSE','MSE','DSE') AND NVL(FIFOIPLAPPL,'0') <> '1'";
                        // As in angle 1, OSCUSTCD must equal the login firm. The custodian, PARAM
                        // and no-email checks below repeat the angle 1 conditions.
                        lcSqlstatement = lcSqlstatement + " AND OSBAL.OSCUSTCD IN ('" + loLdcommon.gcFirmnumber + "')";
                        lcSqlstatement += " AND CLIENT.BRANCH_CD || CLIENT.CL_CODE IN (SELECT DISTINCT BRANCH_CD || CL_CODE FROM CLIENT, CUSTODIAN WHERE CLIENT.CL_CODE = CUSTODIAN.PARTYCODE";
                        lcSqlstatement = lcSqlstatement + " AND CUSTODIAN.FIRMNO IN ('" + loLdcommon.gcFirmnumber + "')";
                        lcSqlstatement += ") AND CLIENT.CL_CODE IN (SELECT PARTYCODE FROM PARAM WHERE PRCD IS NULL";
                        lcSqlstatement = lcSqlstatement + " AND PARAM.FIRMNO IN ('" + loLdcommon.gcFirmnumber + "')";
                        lcSqlstatement += ")";
                        lcSqlstatement = lcSqlstatement + " AND (" + tnNonemailclientonly.ToString() + " = 0 OR NVL(CLIENT.NONEMAIL,'N') = 'Y')";
                        lcSqlstatement = lcSqlstatement + " AND (" + tnNonemailclientonly.ToString() + " = 0 OR NVL(CLIENT.EMAILID,' ') = ' ')";
                        // Closes the wrapper opened at the start of the angle 2 and 3 statement.
                        // The zero-row filter and ordering therefore cover every arm, including
                        // the SCRIP1 and OSBAL ones.
                        lcSqlstatement += " ) OUTER WHERE (BFQTY <> 0 OR BALANCE <> 0) ORDER BY INSTRUMENT, EXPIRYDATE ";
                        break;
                }

                // loLdcommon keeps the adapter so that the finally block can dispose it even if
                // Fill throws.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                // Binding by name lets a placeholder appear more than once and in any order in the
                // text. ODP.NET binds by position unless this is set.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // Every entry in loBinds is added, matching the placeholders Codebinds wrote into
                // the detail statement.
                foreach (KeyValuePair<string, string> loBind in loBinds) loLdcommon.moDataadapter.SelectCommand.Parameters.Add(loBind.Key, loBind.Value);
                loTable = new DataTable();
                loLdcommon.moDataadapter.Fill(loTable);
                // Callers read the results by table name: this one for detail rows, and the
                // summary table added below.
                loTable.TableName = "SEBIoutstandingposition";

                // The unit conversion runs only for angle 3. Angle 2 returns the same rows with
                // quantities as fetched.
                if (tnAngleselection == 3)
                {
                    for (int i3 = 0; i3 <= loTable.Rows.Count - 1; i3++)
                    {
                        // Segment codes are trimmed so that padded values still match a case.
                        // Segments not listed are left unchanged.
                        string lcsqlcond = Convert.ToString(loTable.Rows[i3]["EXCSEG"]).Trim();
                        switch (lcsqlcond)
                        {
                            case "E":
                            case "X":
                            case "NE":
                            case "BE":
                                // Hands BFQTY and BALANCE to Ldcommon's Qtytounitconversion with
                                // the segment, product and RATEBOUGHT, and stores the returned
                                // values back in the row.
                                loTable.Rows[i3]["BFQTY"] = loLdcommon.Qtytounitconversion(Convert.ToDouble(loTable.Rows[i3]["BFQTY"]), Convert.ToString(loTable.Rows[i3]["EXCSEG"]).Trim(), Convert.ToString(loTable.Rows[i3]["PRODUCT"]).Trim(), Convert.ToDouble(loTable.Rows[i3]["RATEBOUGHT"]), Convert.ToString(loTable.Rows[i3]["EXCSEG"]));
                                loTable.Rows[i3]["BALANCE"] = loLdcommon.Qtytounitconversion(Convert.ToDouble(loTable.Rows[i3]["BALANCE"]), Convert.ToString(loTable.Rows[i3]["EXCSEG"]).Trim(), Convert.ToString(loTable.Rows[i3]["PRODUCT"]).Trim(), Convert.ToDouble(loTable.Rows[i3]["RATEBOUGHT"]), Convert.ToString(loTable.Rows[i3]["EXCSEG"]));
                                break;
                            case "M":
                            case "MCX":
                            case "MCD":
                            case "BSX":
                            case "BSC":
                            case "NEX":
                            case "NCE":
                            case "BCE":
                                    // Skips the row when either rate is zero. Double division by
                                    // zero would store infinity or NaN rather than throw. The
                                    // bring-forward and OSBAL arms select 0 for these rates, so
                                    // their rows are left as fetched.
                                    if (Convert.ToDouble(loTable.Rows[i3]["NOTIONALRATE"]) * Convert.ToDouble(loTable.Rows[i3]["MARKETRATE"]) == 0) break;
                                loTable.Rows[i3]["BFQTY"] = Convert.ToDouble(loTable.Rows[i3]["BFQTY"]) * Convert.ToDouble(loTable.Rows[i3]["PAYOUTOBLIGATION"]) / (Convert.ToDouble(loTable.Rows[i3]["NOTIONALRATE"]) * Convert.ToDouble(loTable.Rows[i3]["MARKETRATE"]));
                                loTable.Rows[i3]["BALANCE"] = Convert.ToDouble(loTable.Rows[i3]["BALANCE"]) * Convert.ToDouble(loTable.Rows[i3]["PAYOUTOBLIGATION"]) / (Convert.ToDouble(loTable.Rows[i3]["NOTIONALRATE"]) * Convert.ToDouble(loTable.Rows[i3]["MARKETRATE"]));
                                break;
                            case "U":
                            case "NCO":
                            case "BCO":
                                    // The guard covers only the divisor. A zero QUANTITYBOUGHTF
                                    // gives a quantity of 0 instead of being skipped.
                                    if (Convert.ToDouble(loTable.Rows[i3]["NOTIONALRATE"]) * Convert.ToDouble(loTable.Rows[i3]["MARKETRATE"]) * Convert.ToDouble(loTable.Rows[i3]["CONTRATE"]) == 0) break;
                                // Adds QUANTITYBOUGHTF to the numerator and CONTRATE to the
                                // divisor. BFQTY 10, obligation 100, bought 3, notional 2, market
                                // 5 and contract rate 3 give 3000 / 30 = 100.
                                loTable.Rows[i3]["BFQTY"] = Convert.ToDouble(loTable.Rows[i3]["BFQTY"]) * Convert.ToDouble(loTable.Rows[i3]["PAYOUTOBLIGATION"]) * Convert.ToDouble(loTable.Rows[i3]["QUANTITYBOUGHTF"]) / (Convert.ToDouble(loTable.Rows[i3]["NOTIONALRATE"]) * Convert.ToDouble(loTable.Rows[i3]["MARKETRATE"]) * Convert.ToDouble(loTable.Rows[i3]["CONTRATE"]));
                                loTable.Rows[i3]["BALANCE"] = Convert.ToDouble(loTable.Rows[i3]["BALANCE"]) * Convert.ToDouble(loTable.Rows[i3]["PAYOUTOBLIGATION"]) * Convert.ToDouble(loTable.Rows[i3]["QUANTITYBOUGHTF"]) / (Convert.ToDouble(loTable.Rows[i3]["NOTIONALRATE"]) * Convert.ToDouble(loTable.Rows[i3]["MARKETRATE"]) * Convert.ToDouble(loTable.Rows[i3]["CONTRATE"]));
                                break;
                        }
                    }
                }
  

                // The summary reuses every filter fragment and the same loBinds. Only the
                // statement text starts again from empty.
                lcSqlstatement = string.Empty;
                loTable2 = new DataTable();

                switch (Math.Abs(tnAngleselection))
                {
                    case 1:
                        // Rebuilds the same EBICLIENT exclusion text as the detail pass.
                        lcInscr1 = " AND NVL(EBICLIENT,'~defaultvaluecondition~') NOT IN ('" + lcEbicode1 + "','" + lcEbicode2 + "','" + lcEbicode3 + "')";
                        lcInscr1 = lcInscr1 + " AND NVL(EBICLIENT,'~defaultvaluecondition~') NOT IN ('" + lcEbicode4 + "','" + lcEbicode5 + "','" + lcEbicode6 + "')";
                        lcInscr2 = " AND NVL(CLIENT.EBICLIENT,'~defaultvaluecondition~') NOT IN ('" + lcEbicode1 + "', '" + lcEbicode2 + "', '" + lcEbicode3 + "')";
                        lcInscr2 = lcInscr2 + " AND NVL(CLIENT.EBICLIENT,'~defaultvaluecondition~') NOT IN ('" + lcEbicode4 + "', '" + lcEbicode5 + "', '" + lcEbicode6 + "')";

                        lcStack = "";
                        if (tnIgnoreExtra == 0)
                        {
                            // A single 'TOTAL' row sums SCRIP1 brought-forward quantity and
                            // amount. This arm has the summary's 7-column layout (EXCSEG, PRODUCT
                            // and five totals) and no GROUP BY, so it yields one row.
                            lcStack = @"
                                        UNION ALL
                                        SELECT 'TOTAL' EXCSEG, 'TOTAL' PRODUCT, SUM(SCRIP1.BFQTY) BFQTY, SUM(SCRIP1.BFAMT) BFAMT, SUM(0) RTOT, SUM(0) STOT, SUM(0) FINVALUE
                                        FROM SCRIP1, PARAM, CUSTODIAN, CLIENT
                                        WHERE SCRIP1.PARTYCODE = PARAM.PARTYCODE AND PARAM.PARTYCODE = CUSTODIAN.PARTYCODE AND PARAM.PARTYCODE = CLIENT.CL_CODE
                                        AND SCRIP1.BFPOSITION IS NOT NULL";
                            lcStack = lcStack + " AND 2 > 1 " + lcpnexchange;
                            lcStack = lcStack + lcpnsettlement + lcSettcond + lcpnscripwise + lcHoquery + lcInscr2;
                            lcStack = lcStack + tcMainstring + tcSubstring + lcPrescr2 + lcClientfilterparty + " ";
                            lcStack += lcStatuscondition;
                            lcStack = lcStack + " " + loLdcommon.Loginoperatorfilter("CLIENT", "PARAM", 1, true);
                            // Unlike the detail SCRIP1 arm, the summary one also applies the
                            // client name and code ranges and tcMainfilter, tested on
                            // SCRIP1.PARTYCODE.
                            if (!string.IsNullOrEmpty(tcStartclientname))
                            {
                                if (!string.IsNullOrEmpty(tcEndclientname))
                                {
                                    lcStack = lcStack + " AND (CLIENT.PARTY_NAME >= '" + lcStartclientname + "')";
                                    lcStack = lcStack + " AND (CLIENT.PARTY_NAME <= '" + lcEndclientname + "')";
                                }
                            }
                            if (!string.IsNullOrEmpty(tcStartclientcode))
                            {
                                if (!string.IsNullOrEmpty(tcEndclientcode))
                                {
                                    if (tcStartclientcode.Contains(","))
                                    {
                                        lcStack = lcStack + " AND SCRIP1.PARTYCODE IN (" + Codebinds(tcStartclientcode, "clientcode", ",") + ")";
                                    }
                                    else
                                    {
                                        lcStack = lcStack + " AND (SCRIP1.PARTYCODE >= '" + lcStartclientcode + "')";
                                        lcStack = lcStack + " AND (SCRIP1.PARTYCODE <= '" + lcEndclientcode + "')";
                                    }
                                }
                            }
                            lcStack = lcStack + " " + tcMainfilter;
                            lcStack += " AND SCRIP1.BOOKTYPE IN ('N','W','S','C','F','Z') ";
                        }

                        // The outer query regroups only by PRODUCT, so the inner arms' segments
                        // merge into one row per product, and 'TOTAL' and 'CM' form their own
                        // rows.
                        lcSqlstatement += @"
                                        SELECT PRODUCT, SUM(BFQTY) BFQTY, SUM(BFAMT) BFAMT, SUM(RTOT) RTOT, SUM(STOT) STOT, SUM(FINVALUE) FINVALUE
                                        FROM (
                                        SELECT SCRIP3.SEBIEXCSEG EXCSEG";
                        // Uses the same NVL default as the detail trade arm, so trades without a
                        // product add to the CM total.
                        lcSqlstatement = lcSqlstatement + ", NVL(SCRIP3.PRODUCT,'" + lcmnproduct + "')";
                        lcSqlstatement += @" PRODUCT, SUM(0) BFQTY, SUM(0) BFAMT, SUM(SCRIP3.RTOT) RTOT, SUM(SCRIP3.STOT) STOT, SUM(SCRIP3.FINVALUE) FINVALUE
                                        FROM SCRIP3, PARAM, CUSTODIAN, CLIENT
                                        WHERE SCRIP3.PARTYCODE = PARAM.PARTYCODE AND PARAM.PARTYCODE = CUSTODIAN.PARTYCODE AND PARAM.PARTYCODE = CLIENT.CL_CODE ";
                        lcSqlstatement = lcSqlstatement + lcInscr1 + lcmnexchange;
                        lcSqlstatement = lcSqlstatement + lcmnsettlement + lsqlcond + lcmnscripwise + lcBranchcodes;
                        lcSqlstatement = lcSqlstatement + tcMainstring + tcSubstring + lcPrescr1 + lcClientfiltercode + " ";
                        lcSqlstatement += lcStatuscondition;
                        if (!string.IsNullOrEmpty(tcStartclientname) && !string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcSqlstatement = lcSqlstatement + " AND (CLIENT.PARTY_NAME >= '" + lcStartclientname + "')";
                            lcSqlstatement = lcSqlstatement + " AND (CLIENT.PARTY_NAME <= '" + lcEndclientname + "')";
                        }
                        if (!string.IsNullOrEmpty(tcStartclientcode))
                        {
                            if (!string.IsNullOrEmpty(tcEndclientcode))
                            {
                                if (tcStartclientcode.Contains(","))
                                {
                                    lcSqlstatement = lcSqlstatement + " AND CLIENT.CL_CODE IN (" + Codebinds(tcStartclientcode, "clientcode", ",") + ")";
                                }
                                else
                                {
                                    lcSqlstatement = lcSqlstatement + " AND (CLIENT.CL_CODE >= '" + lcStartclientcode + "')";
                                    lcSqlstatement = lcSqlstatement + " AND (CLIENT.CL_CODE <= '" + lcEndclientcode + "')";
                                }
                            }
                        }
                        lcSqlstatement = lcSqlstatement + " " + tcMainfilter;
                        lcSqlstatement = lcSqlstatement + " " + loLdcommon.Loginoperatorfilter("CLIENT", "PARAM", 1, true);
                        lcSqlstatement += " AND SCRIP3.BOOKTYPE IN ('N','W','S','C','F','Z') ";
                        // Groups by segment and raw PRODUCT. A NULL product still ends up under
                        // 'CM' because the selected NVL expression is regrouped by the outer
                        // query.
                        lcSqlstatement += " GROUP BY SCRIP3.SEBIEXCSEG, SCRIP3.PRODUCT ";
                        lcSqlstatement += lcStack;
                        // Adds OSBAL totals as product 'CM', with the DR sign rule, the non-DP
                        // test and the TOTQTY versus DUEQTY test of the detail OSBAL arm,
                        // restricted to the login firm.
                        lcSqlstatement += @"
                                        UNION ALL
                                        SELECT OSBAL.EXCHANGE EXCSEG, 'CM' PRODUCT, SUM(DECODE(OSBAL.DR,'DR',-1,1)*OSBAL.TOTQTY) BFQTY, SUM(OSBAL.AMT) BFAMT, 0 RTOT, 0 STOT, 0 FINVALUE
                                        FROM OSBAL, CLIENT
                                        WHERE OSBAL.PARTYCODE = CLIENT.CL_CODE";
                        lcSqlstatement = lcSqlstatement + " AND OSBAL.OSCUSTCD IN ('" + loLdcommon.gcFirmnumber + "')";
                        lcSqlstatement += " AND OSBAL.PRODUCT <> 'DP' AND (OSBAL.TOTQTY - OSBAL.DUEQTY) != 0";
                        lcSqlstatement += " AND CLIENT.BRANCH_CD || CLIENT.CL_CODE IN (SELECT DISTINCT BRANCH_CD || CL_CODE FROM CLIENT, CUSTODIAN WHERE CLIENT.CL_CODE = CUSTODIAN.PARTYCODE";
                        lcSqlstatement = lcSqlstatement + " AND CUSTODIAN.FIRMNO IN ('" + loLdcommon.gcFirmnumber + "')";
                        lcSqlstatement += ") AND CLIENT.CL_CODE IN (SELECT PARTYCODE FROM PARAM WHERE PRCD IS NULL";
                        lcSqlstatement = lcSqlstatement + " AND PARAM.FIRMNO IN ('" + loLdcommon.gcFirmnumber + "')";
                        lcSqlstatement += ")";
                        lcSqlstatement = lcSqlstatement + " AND (" + tnNonemailclientonly.ToString() + " = 0 OR NVL(CLIENT.NONEMAIL,'N') = 'Y')";
                        lcSqlstatement = lcSqlstatement + " AND (" + tnNonemailclientonly.ToString() + " = 0 OR NVL(CLIENT.EMAILID,' ') = ' ')";
                        // Both GROUP BYs close here, and the summary is ordered by product name.
                        lcSqlstatement += " GROUP BY OSBAL.EXCHANGE ) OUTER GROUP BY PRODUCT ORDER BY PRODUCT ";
                        break;
                    case 2:
                    case 3:
                        string lcAuctiontag2 = "AU";
                        // Same auction rule as the detail pass, so a NULL tag is excluded as well
                        // as 'AU'.
                        string lcAuctionfilter2 = " AND NVL(SCRIP2.AUCTIONTAG,'" + lcAuctiontag2 + "') <> '" + lcAuctiontag2 + "' ";
                        string lcPartyfilter2 = " AND SCRIP2.PARTYCODE IS NOT NULL ";

                        lcStack = "";
                        if (tnIgnoreExtra == 0)
                        {
                            // The 'TOTAL' arm for angles 2 and 3 has the 6-column layout (PRODUCT
                            // and five totals) and excludes equity rows, like the detail SCRIP1
                            // arm for these angles.
                            lcStack = @"
                                        UNION ALL
                                        SELECT 'TOTAL' PRODUCT, SUM(SCRIP1.BFQTY) BFQTY, SUM(SCRIP1.BFAMT) BFAMT, SUM(0) RTOT, SUM(0) STOT, SUM(0) FINVALUE";
                            lcStack += " FROM SCRIP1, PARAM, CUSTODIAN, CLIENT";
                            lcStack += @"
                                        WHERE SCRIP1.PARTYCODE = PARAM.PARTYCODE AND PARAM.PARTYCODE = CUSTODIAN.PARTYCODE AND PARAM.PARTYCODE = CLIENT.CL_CODE
                                        AND SCRIP1.PRODUCTCODE <> 'E' AND SCRIP1.BFPOSITION IS NOT NULL";
                            lcStack = lcStack + " AND SCRIP1.PRODUCTCODE <> 'E' " + lcpnexchange;
                            lcStack = lcStack + lcpnsettlement + lcSettcond + lcpnscripwise + lcHoquery + lcInscr2;
                            lcStack = lcStack + tcMainstring + tcSubstring + lcPrescr2 + lcClientfilterparty + " ";
                            lcStack += lcStatuscondition;
                            lcStack = lcStack + " " + loLdcommon.Loginoperatorfilter("CLIENT", "PARAM", 1, true);
                            if (!string.IsNullOrEmpty(tcStartclientname))
                            {
                                if (!string.IsNullOrEmpty(tcEndclientname))
                                {
                                    lcStack = lcStack + " AND (CLIENT.PARTY_NAME >= '" + lcStartclientname + "')";
                                    lcStack = lcStack + " AND (CLIENT.PARTY_NAME <= '" + lcEndclientname + "')";
                                }
                            }
                            // Same list-or-range rule as the detail pass, applied to
                            // SCRIP1.PARTYCODE.
                            if (!string.IsNullOrEmpty(tcStartclientcode) && !string.IsNullOrEmpty(tcEndclientcode))
                            {
                                if (tcStartclientcode.Contains(","))
                                {
                                    lcStack = lcStack + " AND SCRIP1.PARTYCODE IN (" + Codebinds(tcStartclientcode, "clientcode", ",") + ")";
                                }
                                else
                                {
                                    lcStack = lcStack + " AND (SCRIP1.PARTYCODE >= '" + lcStartclientcode + "')";
                                    lcStack = lcStack + " AND (SCRIP1.PARTYCODE <= '" + lcEndclientcode + "')";
                                }
                            }
                            lcStack = lcStack + " " + tcMainfilter;
                            lcStack += " AND SCRIP1.BOOKTYPE IN ('N','W','S','C','F','Z') ";
                        }

                        // Product names come from the same DECODE as the detail trade arm, so
                        // summary products match the detail PRODUCT values.
                        lcSqlstatement += @"
                                        SELECT PRODUCT, SUM(BFQTY) BFQTY, SUM(BFAMT) BFAMT, SUM(RTOT) RTOT, SUM(STOT) STOT, SUM(FINVALUE) FINVALUE
                                        FROM (
                                        SELECT DECODE(SCRIP2.PRODUCTCODE,'F','FUTURES','E','EQUITY','O','OPTIONS','S','SPOT','I','INTERESTRATEFUTURE','CM') PRODUCT
                                        ,   SUM(0) BFQTY, SUM(0) BFAMT, SUM(SCRIP2.RTOT) RTOT, SUM(SCRIP2.STOT) STOT, SUM(SCRIP2.FINVALUE) FINVALUE
                                        FROM SCRIP2, PARAM, CUSTODIAN, CLIENT WHERE 2 > 1 ";
                        // Filters are ANDed, so the operator filter placed before the joins does
                        // not change the result.
                        lcSqlstatement = lcSqlstatement + " " + loLdcommon.Loginoperatorfilter("CLIENT", "PARAM", 1, true);
                        lcSqlstatement = lcSqlstatement + " AND SCRIP2.PARTYCODE = PARAM.PARTYCODE AND PARAM.PARTYCODE = CUSTODIAN.PARTYCODE AND PARAM.PARTYCODE = CLIENT.CL_CODE " + lcPartyfilter2 + lcAuctionfilter2;
                        lcSqlstatement = lcSqlstatement + lcmnexchange + lcmnsettlement + lsqlcond + lcmnscripwise + lcBranchcodes;
                        lcSqlstatement = lcSqlstatement + tcMainstring + tcSubstring + lcPrescr1 + lcClientfiltername + " ";
                        if (!string.IsNullOrEmpty(tcStartclientname))
                        {
                            if (!string.IsNullOrEmpty(tcEndclientname))
                            {
                                lcSqlstatement = lcSqlstatement + " AND (CLIENT.PARTY_NAME >= '" + lcStartclientname + "')";
                                lcSqlstatement = lcSqlstatement + " AND (CLIENT.PARTY_NAME <= '" + lcEndclientname + "')";
                            }
                        }
                        if (!string.IsNullOrEmpty(tcStartclientcode) && !string.IsNullOrEmpty(tcEndclientcode))
                        {
                            if (tcStartclientcode.Contains(","))
                            {
                                lcSqlstatement = lcSqlstatement + " AND PARAM.PARTYCODE IN (" + Codebinds(tcStartclientcode, "clientcode", ",") + ")";
                            }
                            else
                            {
                                lcSqlstatement = lcSqlstatement + " AND (PARAM.PARTYCODE >= '" + lcStartclientcode + "')";
                                lcSqlstatement = lcSqlstatement + " AND (PARAM.PARTYCODE <= '" + lcEndclientcode + "')";
                            }
                        }
                        lcSqlstatement = lcSqlstatement + " " + tcMainfilter;
                        // Grouping by PRODUCTCODE gives one row per decoded product, and the outer
                        // query then merges these with the 'TOTAL' and 'CM' rows.
                        lcSqlstatement += " AND SCRIP2.BOOKTYPE IN ('N','W','S','C','F','Z') GROUP BY SCRIP2.PRODUCTCODE ";
                        lcSqlstatement += lcStack;
                        // Same OSBAL 'CM' totals as angle 1, except that no segment column is
                        // selected.
                        lcSqlstatement += @"
                                        UNION ALL
                                        SELECT 'CM' PRODUCT, SUM(DECODE(OSBAL.DR,'DR',-1,1)*OSBAL.TOTQTY) BFQTY, SUM(OSBAL.AMT) BFAMT, 0 RTOT, 0 STOT, 0 FINVALUE
                                        FROM OSBAL, CLIENT
                                        WHERE OSBAL.PARTYCODE = CLIENT.CL_CODE";
                        lcSqlstatement = lcSqlstatement + " AND OSBAL.OSCUSTCD IN ('" + loLdcommon.gcFirmnumber + "')";
                        lcSqlstatement += " AND OSBAL.PRODUCT <> 'DP' AND (OSBAL.TOTQTY - OSBAL.DUEQTY) != 0";
                        lcSqlstatement += " AND CLIENT.BRANCH_CD || CLIENT.CL_CODE IN (SELECT DISTINCT BRANCH_CD || CL_CODE FROM CLIENT, CUSTODIAN WHERE CLIENT.CL_CODE = CUSTODIAN.PARTYCODE";
                        lcSqlstatement = lcSqlstatement + " AND CUSTODIAN.FIRMNO IN ('" + loLdcommon.gcFirmnumber + "')";
                        lcSqlstatement += ") AND CLIENT.CL_CODE IN (SELECT PARTYCODE FROM PARAM WHERE PRCD IS NULL";
                        lcSqlstatement = lcSqlstatement + " AND PARAM.FIRMNO IN ('" + loLdcommon.gcFirmnumber + "')";
                        lcSqlstatement += ")";
                        lcSqlstatement = lcSqlstatement + " AND (" + tnNonemailclientonly.ToString() + " = 0 OR NVL(CLIENT.NONEMAIL,'N') = 'Y')";
                        lcSqlstatement = lcSqlstatement + " AND (" + tnNonemailclientonly.ToString() + " = 0 OR NVL(CLIENT.EMAILID,' ') = ' ')";
                        lcSqlstatement += " ) OUTER GROUP BY PRODUCT ORDER BY PRODUCT ";
                        break;

                }

                // The first adapter and its command are disposed before the field is given a
                // second adapter, so the first does not stay open until the finally block.
                loLdcommon.moDataadapter.SelectCommand.Dispose();
                loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // All of loBinds goes to the summary command again, including the names created
                // for the detail statement, since both statements share the fragments that refer
                // to them.
                foreach (KeyValuePair<string, string> loBind in loBinds) loLdcommon.moDataadapter.SelectCommand.Parameters.Add(loBind.Key, loBind.Value);
                loLdcommon.moDataadapter.Fill(loTable2);
                loTable2.TableName = "SEBIoutstandingpositionsummary";

                // Detail is always table 0 and summary table 1, which callers can rely on as well
                // as the table names.
                loDataset.Tables.Add(loTable);
                loDataset.Tables.Add(loTable2);
                lcSqlstatement = null;


                // Close the database connection.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // On success gcErrormessage carries the detail row count, so callers cannot treat
                // a non-empty message as a failure.
                loLdcommon.gcErrormessage = "IN GLOBALNETOUTSTANDINGPOSITION " + loTable.Rows.Count.ToString();
                return loDataset;

            }
            catch (Exception ex)
            {
                int loError = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line [0-9]+"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line [0-9]+").Index > 0)
                    {
                        loError = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line [0-9]+").Value.Substring(6));
                    }
                }
                // The message combines the exception text, this method's name and the extracted
                // line number.
                loLdcommon.gcErrormessage = "ERROR at: " + ex.Message + Environment.NewLine + "PROGRAM -> " + System.Reflection.MethodBase.GetCurrentMethod().Name + " LINE -> " + loError;
                // Logs the stack trace, the message, the firm number and whatever SQL text was
                // being built. That is the detail or summary statement depending on where the
                // failure happened, or null if the failure came after the text was cleared.
                loLdcommon.WriteToErrorLog("DB00378", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, " ", lcSqlstatement);

                // Close the database connection.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // The null-conditional call copes with an adapter field that was never set, for
                // example after an early return. Otherwise it disposes whatever adapter is stored
                // there.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Disposing and clearing gcConn here means no later call can reuse this
                // connection. A new one has to be assigned and opened first.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;

            }



        }
    }
}

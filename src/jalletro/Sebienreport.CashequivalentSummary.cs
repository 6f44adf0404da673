/*
 * Builds and runs one Oracle query that returns a cash-equivalent summary for one firm and
 * transaction date, and picks one of five query shapes from tnAngleselection. Before any query it
 * checks that the connection is open and that a 64-bit system is not running a 32-bit process. It
 * then doubles the single quotes in both firm numbers and probes fdrinfo for a saved run on the
 * transaction date; only the two BNV shapes read the probe result. The chosen SQL text is filled
 * into a new DataTable through the shared adapter field on loLdcommon. Every exit, including
 * failures, passes through the finally block, which disposes and clears both the adapter and the
 * connection held by loLdcommon.
 */
using System;
using System.Linq;
using System.Data;

using System.Reflection;
using System.Data.Common;
using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;

namespace jalletro
{
    public partial class Sebienreport : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null in three cases: the connection is not open, a 32-bit
        /// process runs on a 64-bit system, or an exception is caught. Each null case puts the
        /// reason in loLdcommon.gcErrormessage. A query that matches nothing still returns an empty
        /// table, not null. The caller must supply an open connection in loLdcommon.gcConn and
        /// cannot reuse it afterwards, because the finally block disposes it and sets the field to
        /// null. The integer flags are compared only against 0 or 1, so any other value takes the
        /// same branch as the non-zero or non-one case.
        /// </summary>
        public DataTable CashequivalentSummary(ldclasslibrary loLdcommon, DateTime tdTransactiondate, DateTime tdMarketdate,int tnIncludemarginaccount,int tnIncludecustodian,int tnExcludepro,int tnAngleselection,int tnIncludefdrandepi,string tcCommodityfirmnumber,int tnGrossDebtorsCreditors, int tnEPN80,int tnExcludedvptrades)
        {
            // Declared outside the try block so the catch block can pass the statement that was
            // being built or run to the error log. It is built by repeated concatenation, so each
            // fragment must carry its own leading line break or space, or it runs into the text
            // before it.
            string lcSqlstatement = string.Empty;
            DataTable loDataTable;
            // Holds the transaction date as an eight-digit yyyyMMdd integer, that is year*10000 +
            // month*100 + day. The first three query shapes compare it with numeric columns such
            // as effenddate and transdate. Numeric order of these values matches calendar order,
            // so a greater-than test means a strictly later day.
            int lnTransactiondate;
            // Holds the market date as a yyyyMMdd integer in the same form. In the first three
            // shapes it only becomes the constant fdrmarketdate column and is never used as a
            // filter.
            int lnMarketdate;
            // Set true when the fdrinfo probe finds no saved run for the transaction date. Cases 4
            // and 5 use it to choose between rereading the saved rows and building rows from the
            // transaction tables; cases 1 to 3 ignore it.
            bool lbNorecord;
            string lcFirmnumber;

           
            try
            {
                // The method never opens the connection itself, so a closed or broken connection
                // ends the call at once with null. Even on this early return the finally block
                // still disposes the connection and clears gcConn.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Data connection error. Please contact your Parkway Suite Support Team";
                    return null;
                }

                // Only one combination is refused: a 64-bit operating system running a 32-bit
                // process. A 32-bit operating system skips the inner test entirely, and a 64-bit
                // process passes straight on.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    // 64 bit specific code
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Please ensure to set the platform target to x64";
                        // Closes the connection before returning. The finally block disposes it
                        // anyway, so the close only matters for code that runs between here and
                        // the finally.
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // This table only receives the result of the saved-run probe. The report rows go
                // into a separate table created after the switch, and this one is disposed before
                // the successful return.
                loDataTable = new DataTable();

                // Doubling each single quote keeps the value inside the quoted SQL literal it is
                // pasted into, and a null firm number becomes an empty string. For example, a firm
                // number AB'C is written into the query as 'AB''C'. Every query below uses
                // lcFirmnumber, but the error log call later passes the raw gcFirmnumber.
                lcFirmnumber = (loLdcommon.gcFirmnumber ?? string.Empty).Replace("'", "''");
                // The parameter is overwritten in place with the same escaping. Every later use of
                // tcCommodityfirmnumber therefore already has doubled quotes and must not be
                // escaped a second time.
                tcCommodityfirmnumber = (tcCommodityfirmnumber ?? string.Empty).Replace("'", "''");

                // Check if there are earlier runs for the date
                lcSqlstatement = "select dg_fdr from fdrinfo";
                // A saved fdrinfo row counts as an earlier run only when its dg_fdr is '01' and it
                // belongs to this firm. A matching row with a null prev_security or cumulative_id
                // is ignored, which leaves lbNorecord true and sends cases 4 and 5 down the
                // transaction-based path.
                lcSqlstatement = lcSqlstatement + Environment.NewLine + "where dg_fdr = '01' and prev_security is not null and cumulative_id is not null and firmnumber = '" + lcFirmnumber + "'"; // checks if values for cumulative_id and prev_security are not blank
                // The date is written as invariant dd-MMM-yyyy text: two-digit day, English
                // three-letter month and four-digit year. The dd-mon-yyyy mask reads it back. The
                // invariant culture keeps the month abbreviation English whatever the machine
                // culture is. to_date yields midnight, so if lastsavedate carries a time of day
                // the equality does not hold.
                lcSqlstatement = lcSqlstatement + Environment.NewLine + "and lastsavedate = to_date('" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', 'dd-mon-yyyy')";

                // The probe uses loLdcommon.moDataadapter, the same field the main query uses
                // later. Disposing its select command and the adapter right after the fill lets
                // the field be reassigned without leaving this first adapter alive.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDataTable);
                loLdcommon.moDataadapter.SelectCommand.Dispose();
                loLdcommon.moDataadapter.Dispose();

                // Only the row count matters here. The dg_fdr values that were fetched are never
                // read.
                lbNorecord = loDataTable.Rows.Count == 0;

                // ToString("yyyyMMdd") always gives eight digits for a DateTime, so the largest
                // possible value is well inside the int range and Convert.ToInt32 cannot overflow.
                // The text follows the current culture's calendar. The probe above uses the
                // invariant culture instead.
                lnTransactiondate = Convert.ToInt32(tdTransactiondate.ToString("yyyyMMdd"));
                lnMarketdate = Convert.ToInt32(tdMarketdate.ToString("yyyyMMdd"));
                
                // Cleared so that each case starts from an empty statement. Cases 2 to 5 also
                // reset it themselves.
                lcSqlstatement = string.Empty;


                // Selects the query shape: 1 evaluated price, 2 total face price, 3 both combined,
                // 4 BNV, 5 BNV daily. Any other value reaches default, which leaves lcSqlstatement
                // empty, and the adapter after the switch is then built with no SQL text.
                switch (tnAngleselection)
                {
                    case 1: //Evaluated Price Method
                       

                        #region Evaluated Price Method

                        // The first three shapes share one column layout. It holds keys from
                        // secmkt, ntc and security, the constants '2900' and 5, period text built
                        // from both dates, six share and value columns fixed at zero, and firmcode
                        // identifiers. Case 3 repeats this column list in each half of its union.
                        lcSqlstatement = lcSqlstatement + "select secmkt.firmnumber as nscc_principal";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ", secmkt.commodityfirmnumber as nscc_posting, ntc.usage_9f,security.security as trshare_number,security.issuedesc as issuedesc";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",'2900' as trshare_class,5 as MOT_class,security.secgroup as mtndcmv_group";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",security.adrexchratefor_divisor,security.adrexchratefor_multiplyer";
                        // Here the financial year and the integer transaction date have no
                        // aliases, so Oracle names those columns from the expression text. Cases 2
                        // and 3 quote them and alias them fyear and transdate. The alias
                        // firmnumber is used again further down for firmcode.firmcode, so the
                        // filled DataTable gives the second column a numbered name such as
                        // firmnumber1.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",'" + lcFirmnumber + "' as firmnumber,secmkt.postnumber," + loLdcommon.gnFinancialyear.ToString() + "," + lnTransactiondate + "";
                        // marketmonth and marketdate here come from tdTransactiondate. The columns
                        // from mmonth onward use tdMarketdate. ToString("MMMM") uses the current
                        // culture, so these month names follow the machine's language, unlike the
                        // invariant text in the probe.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",'" + tdTransactiondate.ToString("MMMM") + "' as transmonth,'" + tdTransactiondate.ToString("yyyyMMdd") + "' as transdate,";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "'" + tdTransactiondate.ToString("MMMM") + "' as marketmonth,'" + tdTransactiondate.ToString("yyyyMMdd") + "' as marketdate,";
                        // All six share and value columns are the literal 0 in every row of the
                        // first three shapes. No query in this method fills them.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "0 as shareholder";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharedealer";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharesec";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharebnksec";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharefund";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as mkt_value";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",'" + tdMarketdate.ToString("MMMM") + "' as mmonth,";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "'" + tdMarketdate.ToString("MMMM") + "' as mmonthert,'" + tdMarketdate.ToString("yyyyMMdd") + "' as dmonthert,'" + tdMarketdate.ToString("MMMM") + "' as mert,'" + tdMarketdate.ToString("yyyyMMdd") + "' as dert,";
                        // This fragment is appended with no line break and relies on the comma
                        // that ends the previous fragment. It adds the firmcode identifiers and
                        // the market date integer as fdrmarketdate, which closes the column list.
                        lcSqlstatement = lcSqlstatement + "firmcode.firmcode as firmnumber,firmcode.custodian_id," + lnMarketdate + " as fdrmarketdate ,firmcode.account_id";
                        // The tables are joined with comma syntax, and every join condition sits
                        // in the where clause below. Removing one of those conditions turns that
                        // join into a cross product.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "from secmkt secmkt, ntc ntc , security security ";
                        lcSqlstatement = lcSqlstatement + ",firmcode firmcode";
                        // The CASE gives 1 only for a security whose code starts with X and whose
                        // group is '07', and the row is kept when the result is not 1. The group
                        // list further down already excludes '07'.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "where (CASE WHEN substr(security.security,1,1) = 'X' AND security.secgroup = '07' THEN 1 ELSE 0 END)!=1";
                        // This fragment has no leading line break, so its "and" follows the
                        // previous text directly. It pins both security and secmkt to the escaped
                        // firm number.
                        lcSqlstatement = lcSqlstatement + "and security.firmnumber = '" + lcFirmnumber + "' and secmkt.firmnumber = '" + lcFirmnumber + "'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and security.firmnumber = secmkt.firmnumber  and secmkt.commodityfirmnumber='" + tcCommodityfirmnumber + "'";
                        // security.effenddate must be strictly later than the transaction date
                        // integer. secmkt.effenddate must equal that same integer, so only market
                        // rows stamped with exactly that day take part.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and secmkt.security = security.security  and security.effenddate > " + lnTransactiondate + "";
                        // Groups '03' to '07' are excluded. nvl turns a null evaluated price into
                        // 0, so a null price is dropped exactly like a zero price.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and security.secgroup nOt in ('03','04','05','06','07') and nvl(secmkt.evaluatedprice,0)!=0";
                        // firmcode is limited to owner '00' and accounts 31, 32 and 33, and it is
                        // not tied to secmkt, security or ntc by any column. Each row from the
                        // other tables therefore appears once for every qualifying firmcode row of
                        // the firm.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and firmcode.firmnumber = '" + lcFirmnumber + "' and firmcode.owner_id = '00' and firmcode.account_id in('31','32','33')";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and secmkt.effenddate = " + lnTransactiondate;
                        // ntc is matched by transaction date here, and by firm, commodity firm and
                        // ishareswithoutntc further down. It is not matched on the security code,
                        // so each market row is paired with every qualifying ntc row of the day.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and ntc.transdate = " + lnTransactiondate + "";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and ntc.firmnumber = '" + lcFirmnumber + "' ";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "And ntc.commodityfirmnumber = '" + tcCommodityfirmnumber + "' and ntc.ishareswithoutntc = 0 ";
                        // A bare comparison is used here. A null obvalue makes the test unknown,
                        // so those rows are dropped as well as any row with a non-zero value.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and secmkt.obvalue = 0";
                        // Securities whose code starts with FIL-UIT-PNDC are dropped. Every other
                        // code passes, including codes that only contain that text later on.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and security.security not like 'FIL-UIT-PNDC%'";
                        // A flag of 0 removes ntc rows on account '50'. Any other value keeps
                        // them. The same test is repeated in every branch of cases 1 to 3.
                        if (tnIncludemarginaccount == 0)
                        {
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "and ntc.account_id <> '50'";
                        }
                        // A flag of 0 removes firmcode rows whose custodian id is '00' or '90'.
                        // Any other value keeps all custodians.
                        if (tnIncludecustodian == 0)
                        {
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "and firmcode.custodian_id not in ('00','90')";
                        }

                        // Rows whose contract number or control number equals this fixed value are
                        // dropped. nvl maps null to 'X' so that rows with no number are kept,
                        // because a bare != against null would drop them.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and nvl(ntc.contractnumber,'X') != '1232216522'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and nvl(ntc.CONTROLNUMBER,'X') != '1232216522'";
                        // Drops securities whose special product code starts with HYP. A null code
                        // becomes 'X' and passes. A code shorter than three characters only
                        // matches if it is exactly those letters.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and (case when substr(nvl(security.specialproduct,'X'),1,3) = 'HYP' THEN 0 ELSE 1 END) = 1";
                        
                        // Drops ntc rows that have income code 'C' together with cash-in-lieu
                        // method 'EX'. A null in either column sends the CASE to ELSE 1, so those
                        // rows stay.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and (CASE WHEN ntc.income_code = 'C' AND ntc.CASH_IN_LIEU_METHOD = 'EX' THEN 0 ELSE 1 END) = 1";
                        // Rows are ordered by security group and then by security code. A union
                        // cannot use this form, which is why case 3 orders by column position.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "order by security.secgroup,security.security";

                        #endregion

                        break;
                    case 2://Total Face Price Method
                       

                        #region Total Face Price Method
                        // Total face price drops the evaluated-price and obvalue conditions and
                        // instead requires a non-zero shorelimit. The security number comes from
                        // ntc.trshare_number rather than from security.
                        lcSqlstatement = string.Empty;
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "select ntc.firmnumber as nscc_principal";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ", ntc.commodityfirmnumber as nscc_posting, ntc.usage_9f";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",ntc.trshare_number as trshare_number";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ", security.issuedesc as issuedesc,'2900' as trshare_class";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ", 5 as MOT_class,security.secgroup as mtndcmv_group,security.adrexchratefor_divisor";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",security.adrexchratefor_multiplyer";
                        // fyear and transdate are quoted here, so both come back as text, while
                        // case 1 returns them as numbers. The next fragment uses the alias
                        // transdate again, so the filled DataTable gives the second column a
                        // numbered name.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",'" + lcFirmnumber + "' as firmnumber,secmkt.postnumber,'" + loLdcommon.gnFinancialyear.ToString() + "' as fyear,'" + lnTransactiondate + "' as transdate,";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "'" + tdTransactiondate.ToString("MMMM") + "' as transmonth,'" + tdTransactiondate.ToString("yyyyMMdd") + "' as transdate,";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "'" + tdTransactiondate.ToString("MMMM") + "' as marketmonth,'" + tdTransactiondate.ToString("yyyyMMdd") + "' as marketdate,";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "0 as shareholder";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharedealer";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharesec";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharebnksec";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharefund";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as mkt_value";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",'" + tdMarketdate.ToString("MMMM") + "' as mmonth,";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "'" + tdMarketdate.ToString("MMMM") + "' as mmonthert,'" + tdMarketdate.ToString("yyyyMMdd") + "' as dmonthert,'" + tdMarketdate.ToString("MMMM") + "' as mert,'" + tdMarketdate.ToString("yyyyMMdd") + "' as dert,";
                        // Same firmcode tail as case 1. The market date integer is concatenated
                        // directly before the as keyword with no space between them.
                        lcSqlstatement = lcSqlstatement + "firmcode.firmcode as firmnumber,firmcode.custodian_id," + lnMarketdate + "as fdrmarketdate, firmcode.account_id";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "from secmkt secmkt";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ", ntc ntc";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",security security";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",firmcode firmcode";
                        // The where clause starts on its own line in this case, so the fragment
                        // that follows begins with its own line break instead of running onto the
                        // CASE test.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "where (CASE WHEN substr(security.security,1,1) = 'X' AND security.secgroup = '07' THEN 1 ELSE 0 END)!=1";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and security.firmnumber = '" + lcFirmnumber + "' and secmkt.firmnumber = '" + lcFirmnumber + "'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and security.firmnumber = secmkt.firmnumber  and secmkt.commodityfirmnumber='" + tcCommodityfirmnumber + "'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and secmkt.security = security.security  and security.effenddate > " + lnTransactiondate + "";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and security.secgroup nOt in ('03','04','05','06','07')";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and firmcode.firmnumber = '" + lcFirmnumber + "' and firmcode.owner_id = '00' and firmcode.account_id in('31','32','33')";
                        // nvl treats a null shorelimit as 0, so only rows with a real non-zero
                        // shorelimit remain. This test replaces the evaluated-price test used in
                        // case 1.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and nvl(secmkt.shorelimit,0)!=0";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and ntc.firmnumber = '" + lcFirmnumber + "'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and secmkt.effenddate = " + lnTransactiondate;
                        // Both secmkt.effenddate and ntc.transdate must equal the transaction date
                        // integer. As in case 1, ntc is not joined to the security code.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and ntc.transdate = " + lnTransactiondate;
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "And ntc.commodityfirmnumber = '" + tcCommodityfirmnumber + "' and ntc.ishareswithoutntc = 0 ";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and security.security not like 'FIL-UIT-PNDC%'";

                        if (tnIncludemarginaccount == 0)
                        {
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "and ntc.account_id <> '50'";
                        }
                        if (tnIncludecustodian == 0)
                        {
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "and firmcode.custodian_id not in ('00','90')";
                        }
                        // Same exclusions as case 1: the fixed contract and control number, HYP
                        // special products, and cash-in-lieu 'EX' rows, each with null values
                        // kept.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and nvl(ntc.contractnumber,'X') != '1232216522'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and nvl(ntc.CONTROLNUMBER,'X') != '1232216522'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and (case when substr(nvl(security.specialproduct,'X'),1,3) = 'HYP' THEN 0 ELSE 1 END) = 1";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and (CASE WHEN ntc.income_code = 'C' AND ntc.CASH_IN_LIEU_METHOD = 'EX' THEN 0 ELSE 1 END) = 1";
                        
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "order by security.secgroup,security.security";



                        #endregion
                        break;
                    case 3://Combination Method


                        #region Combination Method
                        // The combination shape is a union all of two halves. The first repeats
                        // case 1 with a non-zero evaluated price, and the second repeats case 2
                        // with a zero or null evaluated price. nvl(evaluatedprice,0) is != 0 in
                        // one half and = 0 in the other, so each secmkt row can feed only one
                        // half. Unlike case 1, the first half quotes and aliases fyear and
                        // transdate.
                        lcSqlstatement = string.Empty;
                        // The double dash starts an SQL line comment that ends at the next line
                        // break. Each fragment that follows a comment begins with
                        // Environment.NewLine; without it the following SQL would be swallowed
                        // into the comment.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "--Data below are those with evaluated price";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "select secmkt.firmnumber as nscc_principal";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ", secmkt.commodityfirmnumber as nscc_posting, ntc.usage_9f,security.security as trshare_number,security.issuedesc as issuedesc";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",'2900' as trshare_class,5 as MOT_class,security.secgroup as mtndcmv_group";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",security.adrexchratefor_divisor,security.adrexchratefor_multiplyer";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",'" + lcFirmnumber + "' as firmnumber,secmkt.postnumber,'" + loLdcommon.gnFinancialyear.ToString() + "' as fyear,'" + lnTransactiondate + "' as transdate,";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "'" + tdTransactiondate.ToString("MMMM") + "' as transmonth,'" + tdTransactiondate.ToString("yyyyMMdd") + "' as transdate,";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "'" + tdTransactiondate.ToString("MMMM") + "' as marketmonth,'" + tdTransactiondate.ToString("yyyyMMdd") + "' as marketdate,";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "0 as shareholder";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharedealer";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharesec";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharebnksec";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharefund";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as mkt_value";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",'" + tdMarketdate.ToString("MMMM") + "' as mmonth,";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "'" + tdMarketdate.ToString("MMMM") + "' as mmonthert,'" + tdMarketdate.ToString("yyyyMMdd") + "' as dmonthert,'" + tdMarketdate.ToString("MMMM") + "' as mert,'" + tdMarketdate.ToString("yyyyMMdd") + "' as dert,";
                        lcSqlstatement = lcSqlstatement + "firmcode.firmcode as firmnumber,firmcode.custodian_id," + lnMarketdate + " as fdrmarketdate, firmcode.account_id";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "from secmkt secmkt, ntc ntc , security security";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",firmcode firmcode";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "where (CASE WHEN substr(security.security,1,1) = 'X' AND security.secgroup = '07' THEN 1 ELSE 0 END)!=1";
                        // As in case 1, this fragment has no leading line break, so its "and"
                        // follows the CASE test directly.
                        lcSqlstatement = lcSqlstatement + "and security.firmnumber = '" + lcFirmnumber + "' and secmkt.firmnumber = '" + lcFirmnumber + "'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and security.firmnumber = secmkt.firmnumber  and secmkt.commodityfirmnumber='" + tcCommodityfirmnumber + "'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and secmkt.security = security.security  and security.effenddate > " + lnTransactiondate + "";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and security.secgroup nOt in ('03','04','05','06','07') and nvl(secmkt.evaluatedprice,0)!=0";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and firmcode.firmnumber = '" + lcFirmnumber + "' and firmcode.owner_id = '00' and firmcode.account_id in('31','32','33')";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and secmkt.effenddate = " + lnTransactiondate;
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and ntc.transdate = " + lnTransactiondate + "";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and ntc.firmnumber = '" + lcFirmnumber + "'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "And ntc.commodityfirmnumber = '" + tcCommodityfirmnumber + "' and ntc.ishareswithoutntc = 0 ";

                        // Only the evaluated-price half requires obvalue to be exactly zero. The
                        // zero-price half has no obvalue condition.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and secmkt.obvalue = 0";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and security.security not like 'FIL-UIT-PNDC%'";

                        if (tnIncludemarginaccount == 0)
                        {
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "and ntc.account_id <> '50'";
                        }
                        if (tnIncludecustodian == 0)
                        {
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "and firmcode.custodian_id not in ('00','90')";
                        }

                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and nvl(ntc.contractnumber,'X') != '1232216522'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and nvl(ntc.CONTROLNUMBER,'X') != '1232216522'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and (case when substr(nvl(security.specialproduct,'X'),1,3) = 'HYP' THEN 0 ELSE 1 END) = 1";

                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and (CASE WHEN ntc.income_code = 'C' AND ntc.CASH_IN_LIEU_METHOD = 'EX' THEN 0 ELSE 1 END) = 1";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "--Data below are those which evaluated price is zero";
                        // union all keeps duplicate rows. Both halves must list the same number of
                        // columns in the same order, and Oracle takes the result column names from
                        // the first half. A column added to one half must be added at the same
                        // position in the other.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "union all" + Environment.NewLine + "select ntc.firmnumber as nscc_principal";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ", ntc.commodityfirmnumber as nscc_posting, ntc.usage_9f";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",ntc.trshare_number as trshare_number";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ", security.issuedesc as issuedesc,'2900' as trshare_class";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ", 5 as MOT_class,security.secgroup as mtndcmv_group,security.adrexchratefor_divisor";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",security.adrexchratefor_multiplyer";
                        // This half ends the transdate fragment without a trailing comma, and the
                        // next fragment supplies the leading comma instead.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",'" + lcFirmnumber + "' as firmnumber,secmkt.postnumber,'" + loLdcommon.gnFinancialyear.ToString() + "' as fyear,'" + lnTransactiondate + "' as transdate";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",'" + tdTransactiondate.ToString("MMMM") + "' as transmonth,'" + tdTransactiondate.ToString("yyyyMMdd") + "' as transdate,";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "'" + tdTransactiondate.ToString("MMMM") + "' as marketmonth,'" + tdTransactiondate.ToString("yyyyMMdd") + "' as marketdate,";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "0 as shareholder";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharedealer";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharesec";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharebnksec";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as sharefund";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",0 as mkt_value";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",'" + tdMarketdate.ToString("MMMM") + "' as mmonth,";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "'" + tdMarketdate.ToString("MMMM") + "' as mmonthert,'" + tdMarketdate.ToString("yyyyMMdd") + "' as dmonthert,'" + tdMarketdate.ToString("MMMM") + "' as mert,'" + tdMarketdate.ToString("yyyyMMdd") + "' as dert,";
                        lcSqlstatement = lcSqlstatement + "firmcode.firmcode as firmnumber,firmcode.custodian_id," + lnMarketdate + "as fdrmarketdate,firmcode.account_id";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "from secmkt secmkt";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ", ntc ntc";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ", security security";
                        // This is an SQL comment, so commodity_member stays out of the from list.
                        // The next fragment's line break ends the comment before ",firmcode
                        // firmcode".
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "--,commodity_member";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + ",firmcode firmcode";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "where (CASE WHEN substr(security.security,1,1) = 'X' AND security.secgroup = '07' THEN 1 ELSE 0 END)!=1";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and security.firmnumber = '" + lcFirmnumber + "' and secmkt.firmnumber = '" + lcFirmnumber + "'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and security.firmnumber = secmkt.firmnumber  and secmkt.commodityfirmnumber='" + tcCommodityfirmnumber + "'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and secmkt.security = security.security  and security.effenddate > " + lnTransactiondate + "";
                        // Rows whose evaluated price is zero or null land here. They must still
                        // have a non-zero shorelimit, which is checked a few fragments further
                        // down.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and security.secgroup nOt in ('03','04','05','06','07') and nvl(secmkt.evaluatedprice,0)=0";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and firmcode.firmnumber = '" + lcFirmnumber + "' and firmcode.owner_id = '00' and firmcode.account_id in('31','32','33')";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and nvl(secmkt.shorelimit,0)!=0";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and secmkt.effenddate = " + lnTransactiondate;
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and ntc.firmnumber = '" + lcFirmnumber + "'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and ntc.transdate = " + lnTransactiondate;
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "And ntc.commodityfirmnumber = '" + tcCommodityfirmnumber + "' and ntc.ishareswithoutntc = 0 ";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and security.security not like 'FIL-UIT-PNDC%'";

                        if (tnIncludemarginaccount == 0)
                        {
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "and ntc.account_id <> '50'";
                        }
                        if (tnIncludecustodian == 0)
                        {
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "and firmcode.custodian_id not in ('00','90')";
                        }
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and nvl(ntc.contractnumber,'X') != '1232216522'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and nvl(ntc.CONTROLNUMBER,'X') != '1232216522'";
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and (case when substr(nvl(security.specialproduct,'X'),1,3) = 'HYP' THEN 0 ELSE 1 END) = 1";


                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "and (CASE WHEN ntc.income_code = 'C' AND ntc.CASH_IN_LIEU_METHOD = 'EX' THEN 0 ELSE 1 END) = 1";
                        // Orders by column position because the statement is a union. Rows sort by
                        // column 4 (trshare_number), then column 2 (nscc_posting) descending, then
                        // column 1 (nscc_principal). Inserting a column before the fourth changes
                        // the sort. For example, all rows of security A come before security B,
                        // and within A the highest posting number comes first.
                        lcSqlstatement = lcSqlstatement + Environment.NewLine + "order by 4,2 desc,1";

                        #endregion

                        break;
                    case 4://BNV


                        #region BNV
                        // BNV has two sources. When a saved run exists, the saved fdrinfo rows are
                        // read back. Otherwise rows are built from ubsnotify and NTC transactions.
                        // tnGrossDebtorsCreditors then chooses between account 33 alone and
                        // accounts 31 to 33 plus saved fdrinfo positions.
                        lcSqlstatement = "";
                        // Check if there are earlier runs for the date
                        if (lbNorecord == false)
                        {
                            // Rereads the saved rows column by column and takes only the two ADR
                            // ratio columns from security. Security is joined on firm and on
                            // trshare_number equal to the security code, so a saved row with no
                            // matching security row is left out.
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "select fdrinfo.nscc_principal";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ", fdrinfo.nscc_posting,fdrinfo.usage_9f, fdrinfo.trshare_number,fdrinfo.issuedesc";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.trshare_class,fdrinfo.MOT_class, fdrinfo.mtndcmv_group,security.adrexchratefor_divisor,security.adrexchratefor_multiplyer";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.firmnumber,fdrinfo.postnumber,fdrinfo.fyear,fdrinfo.transdate";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.transmonth,fdrinfo.transdate";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.marketmonth,fdrinfo.marketdate";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.shareholder";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.sharedealer";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.sharesec";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.sharebnksec";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.sharefund";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.mkt_value";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.marketmonth";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.marketdate";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.mert";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.dert,fdrinfo.firmcode";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.custodian_id,fdrinfo.fdrmarketdate,fdrinfo.account_id ";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "FROM FDRINFO fdrinfo ";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",SECURITY security ";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "where fdrinfo.firmnumber = '" + lcFirmnumber + "' ";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND FDRINFO.FIRMNUMBER = SECURITY.FIRMNUMBER AND FDRINFO.TRSHARE_NUMBER = SECURITY.SECURITY";
                            // A flag of 0 keeps only rows with dg_fdr '01' and depositary 'I'. Any
                            // other value returns every saved row of the firm that has a matching
                            // security.
                            if (tnIncludefdrandepi == 0)
                            {
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "and FDRINFO.DG_FDR = '01' AND FDRINFO.FDR_DEPOSITARY = 'I' ";
                            }                           
                        }
                        else
                        {
                            // A value of 0 limits firmcode to account 33 and reads transactions
                            // only. Any other value takes accounts 31 to 33 and appends saved
                            // fdrinfo positions through a second union.
                            if (tnGrossDebtorsCreditors == 0)
                            {
                                // The outer select returns 21 columns in a fixed order, which the
                                // fdrinfo union in the gross branch must match by position.
                                // TR_NUMBER is blanked for commodity members with custodian '99'.
                                // Oracle treats the empty string literal as null, so those rows
                                // get a null TR_NUMBER.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "SELECT COMMODITY_MEMBER.COMMODITYFIRMNUMBER as nscc_posting,COMMODITY_MEMBER.CURRENCY_CODE,FIRMCODE.FIRMCODE as DTC_PAR,FIRMCODE.CUSTODIAN_ID,CASE WHEN COMMODITY_MEMBER.CUSTODIANID = '99' THEN '' ELSE COMMODITY_MEMBER.CUSTODIANID END AS TR_NUMBER,FIRMCODE.ACCOUNT_ID, NTC.USAGE_9F, NTC.NSCC_CONTROL, NTC.AUDIT_NUMBER,NTC.INCOME_CODE,NTC.TRANSCODE, NTC.ENTRY_TYPE,NTC.TAX_CODE,NSCC.ACTION_CODE,NTC.FIRMNUMBER AS NSCC_PRINCIPAL,NTC.TRSHARE_CLASS,NTC.TRSHARE_NUMBER AS SECURITY,NO_OF_SHARES, SETTLE_AMT, GROSS_AMT, NET_AMT FROM ";
                                // The firmcode inline view replaces custodian_id and dtc_par with
                                // 0. The later condition nvl(NTC.custodian_id,0) =
                                // firmcode.custodian_id therefore passes only for transaction rows
                                // whose custodian id is null or equal to zero.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "(SELECT FIRMCODE as FIRMCODE,0 AS CUSTODIAN_ID,0 AS DTC_PAR,ACCOUNT_ID,OWNER_ID,FIRMNUMBER FROM FIRMCODE ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "WHERE FIRMNUMBER = '" + lcFirmnumber + "' AND ACCOUNT_ID in('33')) FIRMCODE, ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "COMMODITY_MEMBER, ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "( ";
                                // The ubsnotify half of the inline view NTC lists its columns in a
                                // fixed order, with ENTRY_TYPE forced to 0 and TAX_CODE forced to
                                // '0'. Because this half comes first, its column names name the
                                // inline view, so the outer references such as NTC.NSCC_CONTROL
                                // resolve to these columns.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "SELECT FIRMNUMBER,NSCC_PRINCIPAL, NSCC_POSTING,0 AS ENTRY_TYPE,NSCC_CONTROL,USAGE_9F,ORIGCONTROL_NUMBER,INACTIVE,AUDIT_NUMBER, TRANSCODE,INCOME_CODE,'0' AS TAX_CODE,ACTION_CODE,DEPOSIT_DATE,DTC_PAR,SETTLE_DATE,TRANS_DATE, POST_DATE, TRSHARE_CLASS,TRSHARE_NUMBER, ISSUEDESC,NO_OF_SHARES,OWN_SHARES,LENT_SHARES, BORROW_SHARES,EXPOSURE_AMT, COLLATERAL_AMT,MARGINRESERVE_SHARES, ISSUERFIRMNO,NTC_COMMENT,CHG_USER,CHG_DATE,RESERVE1,RESERVE2,RESERVE3,RESERVE4, RESERVE5,CASHREPLACEMENT,EC_FLAG,UNDERLYING_SHARES,FMV_FXCONVERSION,FX_RATE,ORIG_TRANSCODE,DELIVERING_AGENT,PARITY_UNIT, GROSS_AMT,COMMISSION,STATE_TAX,SETTLE_AMT, FED_TAX,NET_AMT,REPO_RATE,NEW_GROSS_AMT,NEW_NET_AMT,NSCC_REF_NUMBER, CUSTODIAN_ID,SOURCE_ACCOUNT_ID,SOURCE_PDR_CODE,SOURCE_PDR_ID, PDR_CODE,PDR_ID,CLAIM_ADJ_REASON_CODE,DTC_ADJUSTED_INCOME,TRADE_RISK_BASE_RATE,TRADE_MARGIN_RATE,EXTENDED_FIRM_NO,EXTENDED_OWNER_ID,EXTENDED_ACCT_ID,RECORD_SEQUENCE,DEMAT_ACCOUNT_NUMBER,PROXYCARD,PROXYVOTE, CUSTODIAN_ACCOUNT_ID,CUSTODIAN_SAFEKEEPING_ACCOUNT,POINTOUT_ENTITY,FDR_DEPOSITARY,DG_FDR,SOURCE_TRANSCODE,MATURITY_DATE, TIPS_INFLATION_FACTOR,TIPS_PRINCIPAL_AMOUNT,SUPERSEDES_CONTROLN,COMMODITYFIRMNUMBER,ACCOUNT_ID,ACCOUNTOWNER_ID FROM ubsnotify ";
                                // Commodity firm '02424' is excluded. inactive != '1' also drops
                                // rows whose inactive value is null, because the comparison is
                                // unknown for null.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "WHERE firmnumber = '" + lcFirmnumber + "'  and commodityfirmnumber != '02424' ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND inactive != '1'";
                                // TRANS_DATE must equal midnight of the transaction date. A
                                // ubsnotify row stamped with a later time that day does not match.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND TRANS_DATE = to_date('" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','dd-mon-yyyy')";
                                // Drops income code 'C' rows with the listed dividend transcodes.
                                // A null income code makes the WHEN unknown, so ELSE 1 keeps the
                                // row.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN INCOME_CODE = 'C' AND TRANSCODE in('CDVP','CDVR','PIVP','PIVR','RCPC') THEN 0 ELSE 1 END)=1";
                                // Drops income code 'C' rows whose transcode is LINS and whose
                                // comment is exactly 'EX'. A null comment keeps the row.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN INCOME_CODE = 'C' AND TRANSCODE in('LINS') AND NTC_COMMENT = 'EX' THEN 0 ELSE 1 END)=1";
                                // The CASE gives 0 for action D with LDVR, or for action J with
                                // PIVR, CDVR or RCPC, and gives 1 otherwise. NOT (x = 0) keeps
                                // only rows where x is 1, so those pairs are dropped and rows with
                                // a null action code stay.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NOT (CASE WHEN ACTION_CODE = 'D' AND TRANSCODE IN('LDVR') THEN 0  WHEN ACTION_CODE = 'J' AND TRANSCODE IN('PIVR','CDVR','RCPC') THEN 0 ELSE 1 END)= 0";
                                // Drops income code 'I' rows with LDVP or LDVR. Because NOT sits
                                // inside the WHEN, a null income code with LDVP or LDVR makes the
                                // test unknown, the CASE falls to ELSE 0, and that row is dropped
                                // too. A null income code with any other transcode is kept.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN NOT (INCOME_CODE = 'I' AND TRANSCODE IN ('LDVP','LDVR')) THEN 1 ELSE 0 END)=1";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN NOT (INCOME_CODE in('C','I','L') AND nvl(ntc_comment,'X') IN ('ZERO','NOHWTX','TX52','TX843','TX16')) THEN 1 ELSE 0 END) = 1";
                                // The NTC table half must match the ubsnotify half column for
                                // column. CONTROLNUMBER and ORIGCONTROLNUMBER sit where ubsnotify
                                // has NSCC_CONTROL and ORIGCONTROL_NUMBER, so they are read under
                                // those first-half names.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "UNION ALL select a.FIRMNUMBER,a.NSCC_PRINCIPAL, a.NSCC_POSTING,a.ENTRY_TYPE,a.CONTROLNUMBER,a.USAGE_9F, a.ORIGCONTROLNUMBER,a.INACTIVE,a.AUDIT_NUMBER,a.TRANSCODE,a.INCOME_CODE,TAX_CODE,a.ACTION_CODE,a.DEPOSIT_DATE, a.DTC_PAR,a.SETTLE_DATE,a.TRANS_DATE,a.POST_DATE,a.TRSHARE_CLASS,a.TRSHARE_NUMBER, ";
                                // This half has no cash replacement, EC flag, FX conversion or FX
                                // rate values, so those positions are 0. The original transcode
                                // simply repeats TRANSCODE.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "a.ISSUEDESC,a.NO_OF_SHARES,a.OWN_SHARES,a.LENT_SHARES,a.BORROW_SHARES,a.EXPOSURE_AMT, a.COLLATERAL_AMT,a.MARGINRESERVE_SHARES,a.ISSUERFIRMNO,a.NTC_COMMENT,a.CHG_USER,a.CHG_DATE,a.RESERVE1,a.RESERVE2, a.RESERVE3,a.RESERVE4,a.RESERVE5,0 as CASHREPLACEMENT,0 as EC_FLAG,a.UNDERLYING_SHARES,0 as FMV_FXCONVERSION,0 as FX_RATE,a.TRANSCODE as ORIG_TRANSCODE,a.DELIVERING_AGENT, a.PARITY_UNIT,a.GROSS_AMT,a.COMMISSION,a.STATE_TAX,a.SETTLE_AMT,a.FED_TAX,a.NET_AMT,a.REPO_RATE, a.NEW_GROSS_AMT,a.NEW_NET_AMT,a.NSCC_REF_NUMBER,a.CUSTODIAN_ID,a.SOURCE_ACCOUNT_ID, a.SOURCE_PDR_CODE,a.SOURCE_PDR_ID,a.PDR_CODE,a.PDR_ID,a.CLAIM_ADJ_REASON_CODE,a.DTC_ADJUSTED_INCOME, a.TRADE_RISK_BASE_RATE,a.TRADE_MARGIN_RATE,a.EXTENDED_FIRM_NO,a.EXTENDED_OWNER_ID,a.EXTENDED_ACCT_ID, a.RECORD_SEQUENCE,a.DEMAT_ACCOUNT_NUMBER,a.PROXYCARD,a.PROXYVOTE,a.CUSTODIAN_ACCOUNT_ID, a.CUSTODIAN_SAFEKEEPING_ACCOUNT,a.POINTOUT_ENTITY,a.FDR_DEPOSITARY,a.DG_FDR,a.SOURCE_TRANSCODE, a.MATURITY_DATE,a.TIPS_INFLATION_FACTOR,a.TIPS_PRINCIPAL_AMOUNT,a.SUPERSEDES_CONTROLNUMBER,a.COMMODITYFIRMNUMBER,a.ACCOUNT_ID,a.ACCOUNTOWNER_ID ";

                                // A flag of 1 adds the NTC_AGENT = '0' condition. Any other value
                                // builds the same filters without it, in a different order. Both
                                // branches close the inline view and start the outer where clause.
                                if (tnExcludedvptrades == 1)
                                {
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "FROM NTC a where NTC_AGENT = '0'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "and a.firmnumber='" + lcFirmnumber + "'";
                                    // Keeps only rows with a zero TRNAMT and a non-zero share
                                    // count. A null share count is treated as 0 and dropped.
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "and a.TRNAMT = 0 ";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "and NVL(a.NO_OF_SHARES,0) <> 0 ";
                                    // Oracle's MMDDYYYY mask and the .NET format MMddyyyy both
                                    // give a two-digit month, a two-digit day and a four-digit
                                    // year, so the two texts match for the same calendar day.
                                    // Comparing text also ignores the time of day, unlike the
                                    // to_date equality in the ubsnotify half.
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND to_char(a.TRANS_DATE,'MMDDYYYY') = '" + tdTransactiondate.ToString("MMddyyyy") + "'";
                                    // Drops rows whose tax code is neither '0' nor 'A' and whose
                                    // comment starts with TX9400. A null tax code makes the not-in
                                    // test unknown, so the CASE gives 0 and the row is kept.
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NOT(case when a.tax_code not in('0','A') and substr(nvl(a.ntc_comment,'X'),1,6) = 'TX9400' THEN 1 ELSE 0 END) = 1";
                                    // Drops rows marked 'Y' in CPB_MODEL. A null value becomes 'X'
                                    // and is kept.
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND nvl(a.CPB_MODEL,'X') != 'Y'";
                                    // The closing parenthesis ends the union inline view named
                                    // NTC. NSCCNOT joins as NSCC, and the outer where clause
                                    // begins with the commodity member's firm.
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + ") NTC, NSCCNOT NSCC WHERE COMMODITY_MEMBER.FIRMNUMBER = ";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "'" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER = '" + tcCommodityfirmnumber + "'";
                                    // The commodity firm must equal the caller's value and also
                                    // differ from '02424'. If the caller passes '02424', the two
                                    // conditions contradict each other and the query returns no
                                    // rows.
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER != '02424'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = '" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.FIRMNUMBER = COMMODITY_MEMBER.FIRMNUMBER";
                                    // The literal 00 is the number zero, so a null custodian id on
                                    // the transaction row is matched against a commodity member
                                    // custodian of zero.
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NVL(NTC.CUSTODIAN_ID,00) = COMMODITY_MEMBER.CUSTODIANID";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.COMMODITYFIRMNUMBER = COMMODITY_MEMBER.COMMODITYFIRMNUMBER";
                                }
                                else
                                {
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "FROM NTC a WHERE TRNAMT = 0 and NVL(NO_OF_SHARES,0) <> 0 ";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND to_char(a.TRANS_DATE,'MMDDYYYY') = '" + tdTransactiondate.ToString("MMddyyyy") + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NOT(case when a.tax_code not in('0','A') and substr(nvl(a.ntc_comment,'X'),1,6) = 'TX9400' THEN 1 ELSE 0 END) = 1";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND nvl(a.CPB_MODEL,'X') != 'Y'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " and a.firmnumber='" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " ) NTC,NSCCNOT NSCC";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " WHERE COMMODITY_MEMBER.FIRMNUMBER = '" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER = '" + tcCommodityfirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER != '02424'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = '" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.FIRMNUMBER = COMMODITY_MEMBER.FIRMNUMBER";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " and NVL(NTC.CUSTODIAN_ID,00) = COMMODITY_MEMBER.CUSTODIANID";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.COMMODITYFIRMNUMBER = COMMODITY_MEMBER.COMMODITYFIRMNUMBER";
                                }
                                // This tail is shared by both branches. It joins firmcode on
                                // account, on owner (null treated as 0) and on custodian. It joins
                                // NSCCNOT on firm and on NSCC_CONTROL equal to NSCCCONTROLNUMBER.
                                // ACTION_CODE in the output therefore comes from NSCCNOT, not from
                                // the transaction rows.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND FIRMCODE.FIRMNUMBER = '" + lcFirmnumber + "'";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = FIRMCODE.FIRMNUMBER";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.account_id = firmcode.account_id and nvl(NTC.accountowner_id,0) = firmcode.owner_id  and nvl(NTC.custodian_id,0) = firmcode.custodian_id";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = NSCC.FIRMNUMBER AND NTC.NSCC_CONTROL = NSCC.NSCCCONTROLNUMBER";
                                
                            }
                            else
                            {
                                // The gross variant repeats the account-33 query with accounts 31,
                                // 32 and 33 allowed. It then appends saved fdrinfo positions
                                // through a second union all.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "SELECT COMMODITY_MEMBER.COMMODITYFIRMNUMBER as nscc_posting,COMMODITY_MEMBER.CURRENCY_CODE,FIRMCODE.FIRMCODE as DTC_PAR,FIRMCODE.CUSTODIAN_ID,CASE WHEN COMMODITY_MEMBER.CUSTODIANID = '99' THEN '' ELSE COMMODITY_MEMBER.CUSTODIANID END AS TR_NUMBER,FIRMCODE.ACCOUNT_ID, NTC.USAGE_9F, NTC.NSCC_CONTROL, NTC.AUDIT_NUMBER,NTC.INCOME_CODE,NTC.TRANSCODE, NTC.ENTRY_TYPE,NTC.TAX_CODE,NSCC.ACTION_CODE,NTC.FIRMNUMBER AS NSCC_PRINCIPAL,NTC.TRSHARE_CLASS,NTC.TRSHARE_NUMBER AS SECURITY,NO_OF_SHARES, SETTLE_AMT, GROSS_AMT, NET_AMT FROM ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "(SELECT FIRMCODE as FIRMCODE,0 AS CUSTODIAN_ID,0 AS DTC_PAR,ACCOUNT_ID,OWNER_ID,FIRMNUMBER FROM FIRMCODE ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "WHERE FIRMNUMBER = '" + lcFirmnumber + "' AND ACCOUNT_ID in('31','32','33')) FIRMCODE, ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "COMMODITY_MEMBER, ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "( ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "SELECT FIRMNUMBER,NSCC_PRINCIPAL, NSCC_POSTING,0 AS ENTRY_TYPE,NSCC_CONTROL,USAGE_9F,ORIGCONTROL_NUMBER,INACTIVE,AUDIT_NUMBER, TRANSCODE,INCOME_CODE,'0' AS TAX_CODE,ACTION_CODE,DEPOSIT_DATE,DTC_PAR,SETTLE_DATE,TRANS_DATE, POST_DATE, TRSHARE_CLASS,TRSHARE_NUMBER, ISSUEDESC,NO_OF_SHARES,OWN_SHARES,LENT_SHARES, BORROW_SHARES,EXPOSURE_AMT, COLLATERAL_AMT,MARGINRESERVE_SHARES, ISSUERFIRMNO,NTC_COMMENT,CHG_USER,CHG_DATE,RESERVE1,RESERVE2,RESERVE3,RESERVE4, RESERVE5,CASHREPLACEMENT,EC_FLAG,UNDERLYING_SHARES,FMV_FXCONVERSION,FX_RATE,ORIG_TRANSCODE,DELIVERING_AGENT,PARITY_UNIT, GROSS_AMT,COMMISSION,STATE_TAX,SETTLE_AMT, FED_TAX,NET_AMT,REPO_RATE,NEW_GROSS_AMT,NEW_NET_AMT,NSCC_REF_NUMBER, CUSTODIAN_ID,SOURCE_ACCOUNT_ID,SOURCE_PDR_CODE,SOURCE_PDR_ID, PDR_CODE,PDR_ID,CLAIM_ADJ_REASON_CODE,DTC_ADJUSTED_INCOME,TRADE_RISK_BASE_RATE,TRADE_MARGIN_RATE,EXTENDED_FIRM_NO,EXTENDED_OWNER_ID,EXTENDED_ACCT_ID,RECORD_SEQUENCE,DEMAT_ACCOUNT_NUMBER,PROXYCARD,PROXYVOTE, CUSTODIAN_ACCOUNT_ID,CUSTODIAN_SAFEKEEPING_ACCOUNT,POINTOUT_ENTITY,FDR_DEPOSITARY,DG_FDR,SOURCE_TRANSCODE,MATURITY_DATE, TIPS_INFLATION_FACTOR,TIPS_PRINCIPAL_AMOUNT,SUPERSEDES_CONTROLN,COMMODITYFIRMNUMBER,ACCOUNT_ID,ACCOUNTOWNER_ID FROM ubsnotify ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "WHERE firmnumber = '" + lcFirmnumber + "'  and commodityfirmnumber != '02424' ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND inactive != '1'";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND TRANS_DATE = to_date('" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','dd-mon-yyyy')";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN INCOME_CODE = 'C' AND TRANSCODE in('CDVP','CDVR','PIVP','PIVR','RCPC') THEN 0 ELSE 1 END)=1";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN INCOME_CODE = 'C' AND TRANSCODE in('LINS') AND NTC_COMMENT = 'EX' THEN 0 ELSE 1 END)=1";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NOT (CASE WHEN ACTION_CODE = 'D' AND TRANSCODE IN('LDVR') THEN 0  WHEN ACTION_CODE = 'J' AND TRANSCODE IN('PIVR','CDVR','RCPC') THEN 0 ELSE 1 END)= 0";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN NOT (INCOME_CODE = 'I' AND TRANSCODE IN ('LDVP','LDVR')) THEN 1 ELSE 0 END)=1";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN NOT (INCOME_CODE in('C','I','L') AND nvl(ntc_comment,'X') IN ('ZERO','NOHWTX','TX52','TX843','TX16')) THEN 1 ELSE 0 END) = 1";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "UNION ALL select a.FIRMNUMBER,a.NSCC_PRINCIPAL, a.NSCC_POSTING,a.ENTRY_TYPE,a.CONTROLNUMBER,a.USAGE_9F, a.ORIGCONTROLNUMBER,a.INACTIVE,a.AUDIT_NUMBER,a.TRANSCODE,a.INCOME_CODE,TAX_CODE,a.ACTION_CODE,a.DEPOSIT_DATE, a.DTC_PAR,a.SETTLE_DATE,a.TRANS_DATE,a.POST_DATE,a.TRSHARE_CLASS,a.TRSHARE_NUMBER, ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "a.ISSUEDESC,a.NO_OF_SHARES,a.OWN_SHARES,a.LENT_SHARES,a.BORROW_SHARES,a.EXPOSURE_AMT, a.COLLATERAL_AMT,a.MARGINRESERVE_SHARES,a.ISSUERFIRMNO,a.NTC_COMMENT,a.CHG_USER,a.CHG_DATE,a.RESERVE1,a.RESERVE2, a.RESERVE3,a.RESERVE4,a.RESERVE5,0 as CASHREPLACEMENT,0 as EC_FLAG,a.UNDERLYING_SHARES,0 as FMV_FXCONVERSION,0 as FX_RATE,a.TRANSCODE as ORIG_TRANSCODE,a.DELIVERING_AGENT, a.PARITY_UNIT,a.GROSS_AMT,a.COMMISSION,a.STATE_TAX,a.SETTLE_AMT,a.FED_TAX,a.NET_AMT,a.REPO_RATE, a.NEW_GROSS_AMT,a.NEW_NET_AMT,a.NSCC_REF_NUMBER,a.CUSTODIAN_ID,a.SOURCE_ACCOUNT_ID, a.SOURCE_PDR_CODE,a.SOURCE_PDR_ID,a.PDR_CODE,a.PDR_ID,a.CLAIM_ADJ_REASON_CODE,a.DTC_ADJUSTED_INCOME, a.TRADE_RISK_BASE_RATE,a.TRADE_MARGIN_RATE,a.EXTENDED_FIRM_NO,a.EXTENDED_OWNER_ID,a.EXTENDED_ACCT_ID, a.RECORD_SEQUENCE,a.DEMAT_ACCOUNT_NUMBER,a.PROXYCARD,a.PROXYVOTE,a.CUSTODIAN_ACCOUNT_ID, a.CUSTODIAN_SAFEKEEPING_ACCOUNT,a.POINTOUT_ENTITY,a.FDR_DEPOSITARY,a.DG_FDR,a.SOURCE_TRANSCODE, a.MATURITY_DATE,a.TIPS_INFLATION_FACTOR,a.TIPS_PRINCIPAL_AMOUNT,a.SUPERSEDES_CONTROLNUMBER,a.COMMODITYFIRMNUMBER,a.ACCOUNT_ID,a.ACCOUNTOWNER_ID ";
                                
                                // Same choice as in the account-33 branch: a flag of 1 adds
                                // NTC_AGENT = '0', and any other value omits it.
                                if (tnExcludedvptrades == 1)
                                {
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "FROM NTC a where NTC_AGENT = '0'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "and a.firmnumber='" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "and a.TRNAMT = 0 ";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "and NVL(a.NO_OF_SHARES,0) <> 0 ";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND to_char(a.TRANS_DATE,'MMDDYYYY') = '" + tdTransactiondate.ToString("MMddyyyy") + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NOT(case when a.tax_code not in('0','A') and substr(nvl(a.ntc_comment,'X'),1,6) = 'TX9400' THEN 1 ELSE 0 END) = 1";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND nvl(a.CPB_MODEL,'X') != 'Y'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + ") NTC, NSCCNOT NSCC WHERE COMMODITY_MEMBER.FIRMNUMBER = ";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "'" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER = '" + tcCommodityfirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER != '02424'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = '" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.FIRMNUMBER = COMMODITY_MEMBER.FIRMNUMBER";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NVL(NTC.CUSTODIAN_ID,00) = COMMODITY_MEMBER.CUSTODIANID";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.COMMODITYFIRMNUMBER = COMMODITY_MEMBER.COMMODITYFIRMNUMBER";
                                }
                                else
                                {
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "FROM NTC a WHERE TRNAMT = 0 and NVL(NO_OF_SHARES,0) <> 0 ";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND to_char(a.TRANS_DATE,'MMDDYYYY') = '" + tdTransactiondate.ToString("MMddyyyy") + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NOT(case when a.tax_code not in('0','A') and substr(nvl(a.ntc_comment,'X'),1,6) = 'TX9400' THEN 1 ELSE 0 END) = 1";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND nvl(a.CPB_MODEL,'X') != 'Y'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " and a.firmnumber='" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " ) NTC,NSCCNOT NSCC";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " WHERE COMMODITY_MEMBER.FIRMNUMBER = '" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER = '" + tcCommodityfirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER != '02424'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = '" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.FIRMNUMBER = COMMODITY_MEMBER.FIRMNUMBER";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " and NVL(NTC.CUSTODIAN_ID,00) = COMMODITY_MEMBER.CUSTODIANID";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.COMMODITYFIRMNUMBER = COMMODITY_MEMBER.COMMODITYFIRMNUMBER";
                                }
                                // Same firmcode and NSCCNOT joins as the account-33 branch. They
                                // end the transaction half before the fdrinfo union.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND FIRMCODE.FIRMNUMBER = '" + lcFirmnumber + "'";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = FIRMCODE.FIRMNUMBER";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.account_id = firmcode.account_id and nvl(NTC.accountowner_id,0) = firmcode.owner_id  and nvl(NTC.custodian_id,0) = firmcode.custodian_id";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = NSCC.FIRMNUMBER AND NTC.NSCC_CONTROL = NSCC.NSCCCONTROLNUMBER";
                               

                                // The appended fdrinfo half supplies 21 columns to match the
                                // transaction select by position. Columns that fdrinfo has no
                                // value for are null: currency, TR_NUMBER, control, audit, income,
                                // transcode, entry type, tax and action code.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "union all ";
                                // The share count position gets the sum of the five share columns,
                                // and a null in any of them makes the whole sum null. For example,
                                // 100, 0, 50, 0 and 0 give 150. The settle amount is null, and the
                                // gross and net positions both receive MKT_VALUE.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "SELECT F.NSCC_POSTING,NULL,F.FIRMCODE,F.CUSTODIAN_ID,NULL,F.ACCOUNT_ID,F.USAGE_9F,NULL,NULL,NULL,NULL,NULL,NULL,NULL,F.NSCC_PRINCIPAL,F.TRSHARE_CLASS,F.TRSHARE_NUMBER,F.SHAREHOLDER+F.SHAREDEALER+F.SHARESEC+F.SHAREBNKSEC+F.SHAREFUND,NULL,F.MKT_VALUE,F.MKT_VALUE FROM (SELECT FDRINFO.NSCC_PRINCIPAL";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ", FDRINFO.NSCC_POSTING,FDRINFO.USAGE_9F, FDRINFO.TRSHARE_NUMBER,FDRINFO.ISSUEDESC";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.TRSHARE_CLASS,FDRINFO.MOT_CLASS, FDRINFO.MTNDCMV_GROUP ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",SECURITY.ADREXCHRATEFOR_DIVISOR,SECURITY.ADREXCHRATEFOR_MULTIPLYER";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.FIRMNUMBER,FDRINFO.POSTNUMBER,FDRINFO.FYEAR,FDRINFO.TRANSDATE";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.TRANSMONTH,FDRINFO.TRANSDATE";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.MARKETMONTH,FDRINFO.MARKETDATE";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.SHAREHOLDER";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.SHAREDEALER";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.SHARESEC";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.SHAREBNKSEC";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.SHAREFUND";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.MKT_VALUE";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.MARKETMONTH";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.MARKETDATE";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.MERT";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.DERT,FDRINFO.FIRMCODE";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.CUSTODIAN_ID,FDRINFO.FDRMARKETDATE,FDRINFO.ACCOUNT_ID ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "FROM FDRINFO FDRINFO ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",SECURITY SECURITY ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "where FDRINFO.firmnumber = '" + lcFirmnumber + "' ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND FDRINFO.FIRMNUMBER = SECURITY.FIRMNUMBER AND FDRINFO.TRSHARE_NUMBER = SECURITY.SECURITY";
                                // Here the flag gates only dg_fdr '01'. Depositary 'I' and
                                // accounts 31 to 33 are always required, unlike the saved-run
                                // reread, where the flag gates both dg_fdr and depositary.
                                if (tnIncludefdrandepi == 0)
                                {
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "and DG_FDR = '01' ";
                                }
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND FDR_DEPOSITARY = 'I'";
                                // This closes the inline view F, which is filtered by firm,
                                // depositary, account and, optionally, dg_fdr.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND ACCOUNT_ID in('31','32','33')) F";
                            }
                        }
                        

                        #endregion
                        break;
                    case 5://BNV DAILY


                        #region BNV DAILY

                        // BNV daily has the same structure and column order as case 4. The
                        // difference is that the transaction-based paths take every row with a
                        // transaction date on or before the given day, not only that day. The
                        // saved-run path is the same as in case 4.
                        lcSqlstatement = "";
                        // Check if there are earlier runs for the date
                        if (lbNorecord == false)
                        {
                            // The saved-run reread is the same as case 4 and is controlled by the
                            // same tnIncludefdrandepi test.
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "select fdrinfo.nscc_principal";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ", fdrinfo.nscc_posting,fdrinfo.usage_9f,fdrinfo.trshare_number,fdrinfo.issuedesc";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.trshare_class,fdrinfo.MOT_class,fdrinfo.mtndcmv_group,security.adrexchratefor_divisor,security.adrexchratefor_multiplyer";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.firmnumber,fdrinfo.postnumber,fdrinfo.fyear,fdrinfo.transdate";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.transmonth,fdrinfo.transdate";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.marketmonth,fdrinfo.marketdate";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.shareholder";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.sharedealer";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.sharesec";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.sharebnksec";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.sharefund";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.mkt_value";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.marketmonth";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.marketdate";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.mert";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.dert,fdrinfo.firmcode";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",fdrinfo.custodian_id,fdrinfo.fdrmarketdate,fdrinfo.account_id ";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "FROM FDRINFO fdrinfo ";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + ",SECURITY security ";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "where fdrinfo.firmnumber = '" + lcFirmnumber + "' ";
                            lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND FDRINFO.FIRMNUMBER = SECURITY.FIRMNUMBER AND FDRINFO.TRSHARE_NUMBER = SECURITY.SECURITY";
                            if (tnIncludefdrandepi == 0)
                            {
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "and FDRINFO.DG_FDR = '01' AND FDRINFO.FDR_DEPOSITARY = 'I' ";
                            }
                            
                        }
                        else
                        {
                            if (tnGrossDebtorsCreditors == 0)
                            {
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "SELECT COMMODITY_MEMBER.COMMODITYFIRMNUMBER as nscc_posting,COMMODITY_MEMBER.CURRENCY_CODE,FIRMCODE.FIRMCODE as DTC_PAR,FIRMCODE.CUSTODIAN_ID,CASE WHEN COMMODITY_MEMBER.CUSTODIANID = '99' THEN '' ELSE COMMODITY_MEMBER.CUSTODIANID END AS TR_NUMBER,FIRMCODE.ACCOUNT_ID, NTC.USAGE_9F, NTC.NSCC_CONTROL, NTC.AUDIT_NUMBER,NTC.INCOME_CODE,NTC.TRANSCODE, NTC.ENTRY_TYPE,NTC.TAX_CODE,NSCC.ACTION_CODE,NTC.FIRMNUMBER AS NSCC_PRINCIPAL,NTC.TRSHARE_CLASS,NTC.TRSHARE_NUMBER AS SECURITY,NO_OF_SHARES, SETTLE_AMT, GROSS_AMT, NET_AMT FROM ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "(SELECT FIRMCODE as FIRMCODE,0 AS CUSTODIAN_ID,0 AS DTC_PAR,ACCOUNT_ID,OWNER_ID,FIRMNUMBER FROM FIRMCODE ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "WHERE FIRMNUMBER = '" + lcFirmnumber + "' AND ACCOUNT_ID in('33')) FIRMCODE, ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "COMMODITY_MEMBER, ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "( ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "SELECT FIRMNUMBER,NSCC_PRINCIPAL, NSCC_POSTING,0 AS ENTRY_TYPE,NSCC_CONTROL,USAGE_9F,ORIGCONTROL_NUMBER,INACTIVE,AUDIT_NUMBER, TRANSCODE,INCOME_CODE,'0' AS TAX_CODE,ACTION_CODE,DEPOSIT_DATE,DTC_PAR,SETTLE_DATE,TRANS_DATE, POST_DATE, TRSHARE_CLASS,TRSHARE_NUMBER, ISSUEDESC,NO_OF_SHARES,OWN_SHARES,LENT_SHARES, BORROW_SHARES,EXPOSURE_AMT, COLLATERAL_AMT,MARGINRESERVE_SHARES, ISSUERFIRMNO,NTC_COMMENT,CHG_USER,CHG_DATE,RESERVE1,RESERVE2,RESERVE3,RESERVE4, RESERVE5,CASHREPLACEMENT,EC_FLAG,UNDERLYING_SHARES,FMV_FXCONVERSION,FX_RATE,ORIG_TRANSCODE,DELIVERING_AGENT,PARITY_UNIT, GROSS_AMT,COMMISSION,STATE_TAX,SETTLE_AMT, FED_TAX,NET_AMT,REPO_RATE,NEW_GROSS_AMT,NEW_NET_AMT,NSCC_REF_NUMBER, CUSTODIAN_ID,SOURCE_ACCOUNT_ID,SOURCE_PDR_CODE,SOURCE_PDR_ID, PDR_CODE,PDR_ID,CLAIM_ADJ_REASON_CODE,DTC_ADJUSTED_INCOME,TRADE_RISK_BASE_RATE,TRADE_MARGIN_RATE,EXTENDED_FIRM_NO,EXTENDED_OWNER_ID,EXTENDED_ACCT_ID,RECORD_SEQUENCE,DEMAT_ACCOUNT_NUMBER,PROXYCARD,PROXYVOTE, CUSTODIAN_ACCOUNT_ID,CUSTODIAN_SAFEKEEPING_ACCOUNT,POINTOUT_ENTITY,FDR_DEPOSITARY,DG_FDR,SOURCE_TRANSCODE,MATURITY_DATE, TIPS_INFLATION_FACTOR,TIPS_PRINCIPAL_AMOUNT,SUPERSEDES_CONTROLN,COMMODITYFIRMNUMBER,ACCOUNT_ID,ACCOUNTOWNER_ID FROM ubsnotify ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "WHERE firmnumber = '" + lcFirmnumber + "'  and commodityfirmnumber != '02424' ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND inactive != '1'";
                                // The <= against midnight of the transaction date takes all
                                // earlier days in full. On the given day itself it takes only rows
                                // stamped at midnight.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND TRANS_DATE <= to_date('" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','dd-mon-yyyy')";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN INCOME_CODE = 'C' AND TRANSCODE in('CDVP','CDVR','PIVP','PIVR','RCPC') THEN 0 ELSE 1 END)=1";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN INCOME_CODE = 'C' AND TRANSCODE in('LINS') AND NTC_COMMENT = 'EX' THEN 0 ELSE 1 END)=1";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NOT (CASE WHEN ACTION_CODE = 'D' AND TRANSCODE IN('LDVR') THEN 0  WHEN ACTION_CODE = 'J' AND TRANSCODE IN('PIVR','CDVR','RCPC') THEN 0 ELSE 1 END)= 0";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN NOT (INCOME_CODE = 'I' AND TRANSCODE IN ('LDVP','LDVR')) THEN 1 ELSE 0 END)=1";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN NOT (INCOME_CODE in('C','I','L') AND nvl(ntc_comment,'X') IN ('ZERO','NOHWTX','TX52','TX843','TX16')) THEN 1 ELSE 0 END) = 1";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "UNION ALL select a.FIRMNUMBER,a.NSCC_PRINCIPAL, a.NSCC_POSTING,a.ENTRY_TYPE,a.CONTROLNUMBER,a.USAGE_9F, a.ORIGCONTROLNUMBER,a.INACTIVE,a.AUDIT_NUMBER,a.TRANSCODE,a.INCOME_CODE,TAX_CODE,a.ACTION_CODE,a.DEPOSIT_DATE, a.DTC_PAR,a.SETTLE_DATE,a.TRANS_DATE,a.POST_DATE,a.TRSHARE_CLASS,a.TRSHARE_NUMBER, ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "a.ISSUEDESC,a.NO_OF_SHARES,a.OWN_SHARES,a.LENT_SHARES,a.BORROW_SHARES,a.EXPOSURE_AMT, a.COLLATERAL_AMT,a.MARGINRESERVE_SHARES,a.ISSUERFIRMNO,a.NTC_COMMENT,a.CHG_USER,a.CHG_DATE,a.RESERVE1,a.RESERVE2, a.RESERVE3,a.RESERVE4,a.RESERVE5,0 as CASHREPLACEMENT,0 as EC_FLAG,a.UNDERLYING_SHARES,0 as FMV_FXCONVERSION,0 as FX_RATE,a.TRANSCODE as ORIG_TRANSCODE,a.DELIVERING_AGENT, a.PARITY_UNIT,a.GROSS_AMT,a.COMMISSION,a.STATE_TAX,a.SETTLE_AMT,a.FED_TAX,a.NET_AMT,a.REPO_RATE, a.NEW_GROSS_AMT,a.NEW_NET_AMT,a.NSCC_REF_NUMBER,a.CUSTODIAN_ID,a.SOURCE_ACCOUNT_ID, a.SOURCE_PDR_CODE,a.SOURCE_PDR_ID,a.PDR_CODE,a.PDR_ID,a.CLAIM_ADJ_REASON_CODE,a.DTC_ADJUSTED_INCOME, a.TRADE_RISK_BASE_RATE,a.TRADE_MARGIN_RATE,a.EXTENDED_FIRM_NO,a.EXTENDED_OWNER_ID,a.EXTENDED_ACCT_ID, a.RECORD_SEQUENCE,a.DEMAT_ACCOUNT_NUMBER,a.PROXYCARD,a.PROXYVOTE,a.CUSTODIAN_ACCOUNT_ID, a.CUSTODIAN_SAFEKEEPING_ACCOUNT,a.POINTOUT_ENTITY,a.FDR_DEPOSITARY,a.DG_FDR,a.SOURCE_TRANSCODE, a.MATURITY_DATE,a.TIPS_INFLATION_FACTOR,a.TIPS_PRINCIPAL_AMOUNT,a.SUPERSEDES_CONTROLNUMBER,a.COMMODITYFIRMNUMBER,a.ACCOUNT_ID,a.ACCOUNTOWNER_ID ";
                                if (tnExcludedvptrades == 1)
                                {
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "FROM NTC a where NTC_AGENT = '0'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "and a.firmnumber='" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "and a.TRNAMT = 0 ";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "and NVL(a.NO_OF_SHARES,0) <> 0 ";
                                    // The NTC half here compares TRANS_DATE with to_date using <=,
                                    // instead of the day-only text comparison used in case 4.
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND a.TRANS_DATE <= to_date('" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','dd-mon-yyyy')";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NOT(case when a.tax_code not in('0','A') and substr(nvl(a.ntc_comment,'X'),1,6) = 'TX9400' THEN 1 ELSE 0 END) = 1";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND nvl(a.CPB_MODEL,'X') != 'Y'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + ") NTC, NSCCNOT NSCC WHERE COMMODITY_MEMBER.FIRMNUMBER = ";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "'" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER = '" + tcCommodityfirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER != '02424'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = '" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.FIRMNUMBER = COMMODITY_MEMBER.FIRMNUMBER";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NVL(NTC.CUSTODIAN_ID,00) = COMMODITY_MEMBER.CUSTODIANID";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.COMMODITYFIRMNUMBER = COMMODITY_MEMBER.COMMODITYFIRMNUMBER";
                                }
                                else
                                {
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "FROM NTC a WHERE TRNAMT = 0 and NVL(NO_OF_SHARES,0) <> 0 ";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND a.TRANS_DATE <= to_date('" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','dd-mon-yyyy')";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NOT(case when a.tax_code not in('0','A') and substr(nvl(a.ntc_comment,'X'),1,6) = 'TX9400' THEN 1 ELSE 0 END) = 1";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND nvl(a.CPB_MODEL,'X') != 'Y'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " and a.firmnumber='" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " ) NTC,NSCCNOT NSCC";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " WHERE COMMODITY_MEMBER.FIRMNUMBER = '" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER = '" + tcCommodityfirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER != '02424'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = '" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.FIRMNUMBER = COMMODITY_MEMBER.FIRMNUMBER";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " and NVL(NTC.CUSTODIAN_ID,00) = COMMODITY_MEMBER.CUSTODIANID";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.COMMODITYFIRMNUMBER = COMMODITY_MEMBER.COMMODITYFIRMNUMBER";
                                }
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND FIRMCODE.FIRMNUMBER = '" + lcFirmnumber + "'";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = FIRMCODE.FIRMNUMBER";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.account_id = firmcode.account_id and nvl(NTC.accountowner_id,0) = firmcode.owner_id  and nvl(NTC.custodian_id,0) = firmcode.custodian_id";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = NSCC.FIRMNUMBER AND NTC.NSCC_CONTROL = NSCC.NSCCCONTROLNUMBER";
                                
                            }
                            else
                            {
                                // The gross daily variant allows accounts 31, 32 and 33 and
                                // appends the same fdrinfo positions as the gross branch of case
                                // 4.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "SELECT COMMODITY_MEMBER.COMMODITYFIRMNUMBER as nscc_posting,COMMODITY_MEMBER.CURRENCY_CODE,FIRMCODE.FIRMCODE as DTC_PAR,FIRMCODE.CUSTODIAN_ID,CASE WHEN COMMODITY_MEMBER.CUSTODIANID = '99' THEN '' ELSE COMMODITY_MEMBER.CUSTODIANID END AS TR_NUMBER,FIRMCODE.ACCOUNT_ID, NTC.USAGE_9F, NTC.NSCC_CONTROL, NTC.AUDIT_NUMBER,NTC.INCOME_CODE,NTC.TRANSCODE, NTC.ENTRY_TYPE,NTC.TAX_CODE,NSCC.ACTION_CODE,NTC.FIRMNUMBER AS NSCC_PRINCIPAL,NTC.TRSHARE_CLASS,NTC.TRSHARE_NUMBER AS SECURITY,NO_OF_SHARES, SETTLE_AMT, GROSS_AMT, NET_AMT FROM ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "(SELECT FIRMCODE as FIRMCODE,0 AS CUSTODIAN_ID,0 AS DTC_PAR,ACCOUNT_ID,OWNER_ID,FIRMNUMBER FROM FIRMCODE ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "WHERE FIRMNUMBER = '" + lcFirmnumber + "' AND ACCOUNT_ID in('31','32','33')) FIRMCODE, ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "COMMODITY_MEMBER, ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "( ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "SELECT FIRMNUMBER,NSCC_PRINCIPAL, NSCC_POSTING,0 AS ENTRY_TYPE,NSCC_CONTROL,USAGE_9F,ORIGCONTROL_NUMBER,INACTIVE,AUDIT_NUMBER, TRANSCODE,INCOME_CODE,'0' AS TAX_CODE,ACTION_CODE,DEPOSIT_DATE,DTC_PAR,SETTLE_DATE,TRANS_DATE, POST_DATE, TRSHARE_CLASS,TRSHARE_NUMBER, ISSUEDESC,NO_OF_SHARES,OWN_SHARES,LENT_SHARES, BORROW_SHARES,EXPOSURE_AMT, COLLATERAL_AMT,MARGINRESERVE_SHARES, ISSUERFIRMNO,NTC_COMMENT,CHG_USER,CHG_DATE,RESERVE1,RESERVE2,RESERVE3,RESERVE4, RESERVE5,CASHREPLACEMENT,EC_FLAG,UNDERLYING_SHARES,FMV_FXCONVERSION,FX_RATE,ORIG_TRANSCODE,DELIVERING_AGENT,PARITY_UNIT, GROSS_AMT,COMMISSION,STATE_TAX,SETTLE_AMT, FED_TAX,NET_AMT,REPO_RATE,NEW_GROSS_AMT,NEW_NET_AMT,NSCC_REF_NUMBER, CUSTODIAN_ID,SOURCE_ACCOUNT_ID,SOURCE_PDR_CODE,SOURCE_PDR_ID, PDR_CODE,PDR_ID,CLAIM_ADJ_REASON_CODE,DTC_ADJUSTED_INCOME,TRADE_RISK_BASE_RATE,TRADE_MARGIN_RATE,EXTENDED_FIRM_NO,EXTENDED_OWNER_ID,EXTENDED_ACCT_ID,RECORD_SEQUENCE,DEMAT_ACCOUNT_NUMBER,PROXYCARD,PROXYVOTE, CUSTODIAN_ACCOUNT_ID,CUSTODIAN_SAFEKEEPING_ACCOUNT,POINTOUT_ENTITY,FDR_DEPOSITARY,DG_FDR,SOURCE_TRANSCODE,MATURITY_DATE, TIPS_INFLATION_FACTOR,TIPS_PRINCIPAL_AMOUNT,SUPERSEDES_CONTROLN,COMMODITYFIRMNUMBER,ACCOUNT_ID,ACCOUNTOWNER_ID FROM ubsnotify ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "WHERE firmnumber = '" + lcFirmnumber + "'  and commodityfirmnumber != '02424' ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND inactive != '1'";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND TRANS_DATE <= to_date('" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','dd-mon-yyyy')";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN INCOME_CODE = 'C' AND TRANSCODE in('CDVP','CDVR','PIVP','PIVR','RCPC') THEN 0 ELSE 1 END)=1";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN INCOME_CODE = 'C' AND TRANSCODE in('LINS') AND NTC_COMMENT = 'EX' THEN 0 ELSE 1 END)=1";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NOT (CASE WHEN ACTION_CODE = 'D' AND TRANSCODE IN('LDVR') THEN 0  WHEN ACTION_CODE = 'J' AND TRANSCODE IN('PIVR','CDVR','RCPC') THEN 0 ELSE 1 END)= 0";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN NOT (INCOME_CODE = 'I' AND TRANSCODE IN ('LDVP','LDVR')) THEN 1 ELSE 0 END)=1";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND (CASE WHEN NOT (INCOME_CODE in('C','I','L') AND nvl(ntc_comment,'X') IN ('ZERO','NOHWTX','TX52','TX843','TX16')) THEN 1 ELSE 0 END) = 1";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "UNION ALL select a.FIRMNUMBER,a.NSCC_PRINCIPAL, a.NSCC_POSTING,a.ENTRY_TYPE,a.CONTROLNUMBER,a.USAGE_9F, a.ORIGCONTROLNUMBER,a.INACTIVE,a.AUDIT_NUMBER,a.TRANSCODE,a.INCOME_CODE,TAX_CODE,a.ACTION_CODE,a.DEPOSIT_DATE, a.DTC_PAR,a.SETTLE_DATE,a.TRANS_DATE,a.POST_DATE,a.TRSHARE_CLASS,a.TRSHARE_NUMBER, ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "a.ISSUEDESC,a.NO_OF_SHARES,a.OWN_SHARES,a.LENT_SHARES,a.BORROW_SHARES,a.EXPOSURE_AMT, a.COLLATERAL_AMT,a.MARGINRESERVE_SHARES,a.ISSUERFIRMNO,a.NTC_COMMENT,a.CHG_USER,a.CHG_DATE,a.RESERVE1,a.RESERVE2, a.RESERVE3,a.RESERVE4,a.RESERVE5,0 as CASHREPLACEMENT,0 as EC_FLAG,a.UNDERLYING_SHARES,0 as FMV_FXCONVERSION,0 as FX_RATE,a.TRANSCODE as ORIG_TRANSCODE,a.DELIVERING_AGENT, a.PARITY_UNIT,a.GROSS_AMT,a.COMMISSION,a.STATE_TAX,a.SETTLE_AMT,a.FED_TAX,a.NET_AMT,a.REPO_RATE, a.NEW_GROSS_AMT,a.NEW_NET_AMT,a.NSCC_REF_NUMBER,a.CUSTODIAN_ID,a.SOURCE_ACCOUNT_ID, a.SOURCE_PDR_CODE,a.SOURCE_PDR_ID,a.PDR_CODE,a.PDR_ID,a.CLAIM_ADJ_REASON_CODE,a.DTC_ADJUSTED_INCOME, a.TRADE_RISK_BASE_RATE,a.TRADE_MARGIN_RATE,a.EXTENDED_FIRM_NO,a.EXTENDED_OWNER_ID,a.EXTENDED_ACCT_ID, a.RECORD_SEQUENCE,a.DEMAT_ACCOUNT_NUMBER,a.PROXYCARD,a.PROXYVOTE,a.CUSTODIAN_ACCOUNT_ID, a.CUSTODIAN_SAFEKEEPING_ACCOUNT,a.POINTOUT_ENTITY,a.FDR_DEPOSITARY,a.DG_FDR,a.SOURCE_TRANSCODE, a.MATURITY_DATE,a.TIPS_INFLATION_FACTOR,a.TIPS_PRINCIPAL_AMOUNT,a.SUPERSEDES_CONTROLNUMBER,a.COMMODITYFIRMNUMBER,a.ACCOUNT_ID,a.ACCOUNTOWNER_ID  ";
                                
                                if (tnExcludedvptrades == 1)
                                {
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "FROM NTC a where NTC_AGENT = '0'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "and a.firmnumber='" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "and a.TRNAMT = 0 ";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "and NVL(a.NO_OF_SHARES,0) <> 0 ";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND a.TRANS_DATE <= to_date('" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','dd-mon-yyyy')";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NOT(case when a.tax_code not in('0','A') and substr(nvl(a.ntc_comment,'X'),1,6) = 'TX9400' THEN 1 ELSE 0 END) = 1";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND nvl(a.CPB_MODEL,'X') != 'Y'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + ") NTC, NSCCNOT NSCC WHERE COMMODITY_MEMBER.FIRMNUMBER = ";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "'" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER = '" + tcCommodityfirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER != '02424'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = '" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.FIRMNUMBER = COMMODITY_MEMBER.FIRMNUMBER";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NVL(NTC.CUSTODIAN_ID,00) = COMMODITY_MEMBER.CUSTODIANID";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.COMMODITYFIRMNUMBER = COMMODITY_MEMBER.COMMODITYFIRMNUMBER";
                                }
                                else
                                {
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "FROM NTC a WHERE TRNAMT = 0 and NVL(NO_OF_SHARES,0) <> 0 ";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND a.TRANS_DATE <= to_date('" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','dd-mon-yyyy')";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NOT(case when a.tax_code not in('0','A') and substr(nvl(a.ntc_comment,'X'),1,6) = 'TX9400' THEN 1 ELSE 0 END) = 1";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND nvl(a.CPB_MODEL,'X') != 'Y'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " and a.firmnumber='" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " ) NTC,NSCCNOT NSCC";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " WHERE COMMODITY_MEMBER.FIRMNUMBER = '" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER = '" + tcCommodityfirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND COMMODITY_MEMBER.COMMODITYFIRMNUMBER != '02424'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = '" + lcFirmnumber + "'";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.FIRMNUMBER = COMMODITY_MEMBER.FIRMNUMBER";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " and NVL(NTC.CUSTODIAN_ID,00) = COMMODITY_MEMBER.CUSTODIANID";
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + " AND NTC.COMMODITYFIRMNUMBER = COMMODITY_MEMBER.COMMODITYFIRMNUMBER";
                                }
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND FIRMCODE.FIRMNUMBER = '" + lcFirmnumber + "'";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = FIRMCODE.FIRMNUMBER";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.account_id = firmcode.account_id and nvl(NTC.accountowner_id,0) = firmcode.owner_id  and nvl(NTC.custodian_id,0) = firmcode.custodian_id";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND NTC.FIRMNUMBER = NSCC.FIRMNUMBER AND NTC.NSCC_CONTROL = NSCC.NSCCCONTROLNUMBER";
                               


                                lcSqlstatement = lcSqlstatement + Environment.NewLine + " union all ";
                                // The fdrinfo union here is identical to case 4 and supplies 21
                                // columns by position. The share sum and the MKT_VALUE amounts are
                                // derived the same way.
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "SELECT F.NSCC_POSTING,NULL,F.FIRMCODE,F.CUSTODIAN_ID,NULL,F.ACCOUNT_ID,F.USAGE_9F,NULL,NULL,NULL,NULL,NULL,NULL,NULL,F.NSCC_PRINCIPAL,F.TRSHARE_CLASS,F.TRSHARE_NUMBER,F.SHAREHOLDER+F.SHAREDEALER+F.SHARESEC+F.SHAREBNKSEC+F.SHAREFUND,NULL,F.MKT_VALUE,F.MKT_VALUE FROM (SELECT FDRINFO.NSCC_PRINCIPAL";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ", FDRINFO.NSCC_POSTING,FDRINFO.USAGE_9F, FDRINFO.TRSHARE_NUMBER,FDRINFO.ISSUEDESC";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.TRSHARE_CLASS,FDRINFO.MOT_CLASS, FDRINFO.MTNDCMV_GROUP ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",SECURITY.ADREXCHRATEFOR_DIVISOR,SECURITY.ADREXCHRATEFOR_MULTIPLYER";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.FIRMNUMBER,FDRINFO.POSTNUMBER,FDRINFO.FYEAR,FDRINFO.TRANSDATE";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.TRANSMONTH,FDRINFO.TRANSDATE";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.MARKETMONTH,FDRINFO.MARKETDATE";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.SHAREHOLDER";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.SHAREDEALER";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.SHARESEC";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.SHAREBNKSEC";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.SHAREFUND";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.MKT_VALUE";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.MARKETMONTH";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.MARKETDATE";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.MERT";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.DERT,FDRINFO.FIRMCODE";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",FDRINFO.CUSTODIAN_ID,FDRINFO.FDRMARKETDATE,FDRINFO.ACCOUNT_ID ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "FROM FDRINFO FDRINFO ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + ",SECURITY SECURITY ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "where FDRINFO.firmnumber = '" + lcFirmnumber + "' ";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND FDRINFO.FIRMNUMBER = SECURITY.FIRMNUMBER AND FDRINFO.TRSHARE_NUMBER = SECURITY.SECURITY";
                                // A flag of 0 adds dg_fdr '01'. Depositary 'I' and the three
                                // accounts are always required.
                                if (tnIncludefdrandepi == 0)
                                {
                                    lcSqlstatement = lcSqlstatement + Environment.NewLine + "and DG_FDR = '01' ";
                                }
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND FDR_DEPOSITARY = 'I'";
                                lcSqlstatement = lcSqlstatement + Environment.NewLine + "AND ACCOUNT_ID in('31','32','33')) F";
                            }
                        }
                       

                        #endregion
                        break;
                    default:
                        break;
                }

                // All cases meet here, including default with an empty statement. The field is
                // reassigned to a new adapter bound to the same open connection.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
             
                DataTable loDataTableResult = new DataTable();
                // Fill leaves an already open connection open. That is why the connection is
                // closed explicitly below rather than by the adapter.
                loLdcommon.moDataadapter.Fill(loDataTableResult);

                // Closes the connection once the rows are read. The finally block still disposes
                // it and clears gcConn.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Clearing the statement here means that the error log would receive no SQL text
                // if a later step failed.
                lcSqlstatement = null;

                // Only the probe table is disposed. The result table is returned and belongs to
                // the caller from here on.
                loDataTable?.Dispose();
                loDataTable = null;
                return loDataTableResult;

            }
            catch (Exception loEx)
            {
                // Stays empty when the stack trace holds no C:\ path, and the message then ends
                // with an empty source.
                string lcRetval = string.Empty;

                // In the verbatim-free C# literal each backslash is doubled twice, so the regex
                // matches the three characters C, colon and backslash. The inner test uses the
                // path only when the match is not at position 0.
                if (Regex.IsMatch(loEx.StackTrace, "[C][:][\\\\]"))
                {
                    if (Regex.Match(loEx.StackTrace, "[C][:][\\\\]").Index > 0)
                    {
                        // Cuts the trace from six characters after the first C:\, skipping the
                        // drive prefix and the next three characters. For example, with C:\ at
                        // index 40 the text kept starts at index 46.
                        lcRetval = Convert.ToString(loEx.StackTrace.Substring(loEx.StackTrace.IndexOf("C:\\", 0) + 6));
                    }
                }
                
                // Combines the exception message, the current method's name and the trimmed trace.
                // GetCurrentMethod returns this method, so the name is CashequivalentSummary, and
                // no separator is placed before "Source :".
                loLdcommon.gcErrormessage = "Error occured.Reason: " + loEx.Message
                 + Environment.NewLine + "Method :" + System.Reflection.MethodBase.GetCurrentMethod().Name + "Source :" + lcRetval;
                // Logs the method name, the full stack trace, the composed message, the unescaped
                // firm number, the value "1" and the statement text at the moment of failure. The
                // statement may be partly built if the failure happened while it was being
                // assembled.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loEx.StackTrace, loLdcommon.gcErrormessage
                 , loLdcommon.gcFirmnumber, "1", lcSqlstatement);

                // Closes the connection if the failure left it open. The finally block then
                // disposes it.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // Returning null on a failure tells the caller to read gcErrormessage. A
                // successful empty query returns an empty table instead.
                return null;
            }
            finally
            {
                // Runs after every return, including both early exits and the catch block. Because
                // the adapter and connection are disposed and their fields set to null, loLdcommon
                // needs a new open connection before any further database call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}

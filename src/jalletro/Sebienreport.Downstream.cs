/*
 * Runs one Oracle query that returns, for a firm, the fund performance-fee rows whose asset value
 * plus required return is still above the valued start-of-period holdings, and hands them back as
 * a DataTable. It first checks that the shared connection on loLdcommon is open and that a 64-bit
 * OS runs a 64-bit process. It then builds the SQL from three CTEs: a (positions in a date
 * window), ctet (fee detail per fund), and CTE (ctet plus two lookups). All inputs are bound by
 * name. The finally block always disposes the connection and adapter held on loLdcommon and nulls
 * them, so loLdcommon needs a new connection before any later query.
 */
using System;
using BLL;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using System.Reflection;

namespace jalletro
{
    public partial class Sebienreport : BllDisposable
    {
        /// <summary>
        /// Returns null when the connection is not open, when the process architecture check fails,
        /// or when anything throws; the reason is then in loLdcommon.gcErrormessage. On success the
        /// table holds one row per surviving fee row and position pair, with a computed
        /// VALUE_START_PERIOD column.
        /// </summary>
        public DataTable Downstream(Ldcommon.ldclasslibrary loLdcommon, DateTime tdTransactiondate, DateTime tdFinancedate, DateTime tdPreviousallocdate,
        int tnIncludemarginaccount)
        {

            // Declared outside the try so the catch block can pass the full SQL text to the error
            // log.
            string lcSQLCmd = string.Empty;
            DataTable loTable = new DataTable();

            try {

#region process architecture
                // The early return still runs the finally block, which disposes gcConn and sets it
                // to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                    {

                    loLdcommon.gcErrormessage = "Server not connected" + System.Environment.NewLine + "Please contact your system" + System.Environment.NewLine + "administrator" ;
                   
                    return null;
                    }

                // Only a 32-bit process on a 64-bit OS is rejected; on a 32-bit OS the inner check
                // is skipped.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Please change your Application pool's settings" + System.Environment.NewLine + "to use a 32 bit operating system";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }

#endregion process architecture



#region SQL Command

                DateTime ldtransactiondate = tdTransactiondate;
                DateTime ldfinancedate = tdFinancedate;

                DateTime ldpreviousallocdate = tdPreviousallocdate;

                lcSQLCmd = string.Empty;
		// CTE a holds position-history rows for the firm whose balance date lies between the
		// previous allocation date and the transaction date, inclusive, and whose net shares are
		// nonzero.
		lcSQLCmd += @"With a as ( ";
		lcSQLCmd += @"SELECT fund_position_id,";
		lcSQLCmd += @"           balance_date,";
		lcSQLCmd += @"           c.scripcode";
		lcSQLCmd += @"    FROM adv.tbl_portfolio_position_history a";
		
		lcSQLCmd += @"    LEFT OUTER JOIN adv.tbl_HY_ACCOUNTCHEQUE b";
		lcSQLCmd += @"   ON a.HY_ACCOUNTCHEQUENO = b.HY_ACCOUNTCHEQUENO";
		lcSQLCmd += @"   AND a.financialyear = b.FINANCIALYEAR";
		lcSQLCmd += @"   AND b.FIRMNUMBER = :FIRMNUMBER7294";
		lcSQLCmd += @"   AND b.BRANCH_ID = '00001'                    ";
		
		// In the derived table d, a header row whose firm number equals the bound firm uses its
		// own cash account as the broker code; any other row uses the mapped code from
		// tbl_broker_cashaccount, which is null when no mapping row exists.
		lcSQLCmd += @"   LEFT OUTER JOIN ";
		lcSQLCmd += @"   (SELECT h.cashaccount,";
		lcSQLCmd += @"           h.financialyear,";
		lcSQLCmd += @"           CASE WHEN h.FIRMNUMBER = :FIRMNUMBER8031 THEN h.cashaccount ELSE g.BROKERACCCODE END BROKERACCCODE";
		lcSQLCmd += @"    FROM ADV.DPA_PORTFOLIO_HEADER h";
		lcSQLCmd += @"    LEFT OUTER JOIN ADV.tbl_broker_cashaccount g";
		lcSQLCmd += @"    ON g.firmnumber = h.firmnumber";
		lcSQLCmd += @"    AND g.branch_id = h.branch_id";
		lcSQLCmd += @"    AND g.PORTFOLIONO = h.cashaccount";
		lcSQLCmd += @"  )d";
		// Matches on d's broker code, or on b.BROKER_ACCNO when d's code is null.
		lcSQLCmd += @"   ON a.CASHACCOUNT = CASE WHEN d.BROKERACCCODE IS NULL THEN b.BROKER_ACCNO ELSE d.BROKERACCCODE END";
		lcSQLCmd += @"   AND a.FINANCIALYEAR = D.FINANCIALYEAR";
		lcSQLCmd += @"   AND a.FIRMNUMBER = :FIRMNUMBER5013";
		lcSQLCmd += @"   AND a.BRANCH_ID = '00001'";
		// c must match a.CASHACCOUNT on both PORTFOLIONO and BROKERACCCODE; with no such row,
		// scripcode is null.
		lcSQLCmd += @"    LEFT OUTER JOIN ADV.TBL_broker_cashaccount c";
		lcSQLCmd += @"    ON c.PORTFOLIONO = a.CASHACCOUNT";
		lcSQLCmd += @"   AND c.FIRMNUMBER = :FIRMNUMBER7740";
		lcSQLCmd += @"   AND c.BROKERACCCODE = a.CASHACCOUNT ";
		lcSQLCmd += @"    WHERE a.FIRMNUMBER = :FIRMNUMBER7              ";
		lcSQLCmd += @"   AND a.BALANCE_DATE BETWEEN ";
		lcSQLCmd += @"   TO_DATE(:NDUMMYDATE4,'DD/MM/YYYY') AND TO_DATE(:NDUMMYDATE3,'DD/MM/YYYY')     ";
		lcSQLCmd += @"   AND a.NET_SHARES <> 0";
		// When neither d nor b matched, the CASE yields null, and IN (NULL) is never true, so
		// positions with no matching year in either join are dropped.
		lcSQLCmd += @"      AND a.FINANCIALYEAR IN (CASE WHEN D.FINANCIALYEAR IS NULL THEN B.FINANCIALYEAR ELSE d.FINANCIALYEAR END)        )";

		lcSQLCmd += @", ctet as (     SELECT TO_CHAR(a.fundid) FUNDID,";
		lcSQLCmd += @"                       fundcode,";
		lcSQLCmd += @"                       title,      ";
		// Remaps investment type codes: '1' stays '1', '2' becomes '3', '7' becomes '2', and any
		// other value passes through. The CTE filter keeps types 1 and 3, so input 2 is kept as 3,
		// input 7 is dropped as 2, and an unmapped input 3 is also kept.
		lcSQLCmd += @"       DECODE(INVESTMENTTYPE, ";
		lcSQLCmd += @"       '1','1',";
		lcSQLCmd += @"        '2','3',";
		lcSQLCmd += @"        '7','2',";
		lcSQLCmd += @"        INVESTMENTTYPE) fundtype,";
		lcSQLCmd += @"       cost_of_investment,";
		lcSQLCmd += @"        a.period_id,";
		lcSQLCmd += @"        b.Finyear,               ";
		lcSQLCmd += @"                       b.start_date,";
		lcSQLCmd += @"                                              b.end_date,";
		lcSQLCmd += @"                       c.financed_cost_of_investment,";
		lcSQLCmd += @"                       c.qualifying,";
		lcSQLCmd += @"                       c.hurdle_rate,           ";
		lcSQLCmd += @"                       c.actual_weight,";
		lcSQLCmd += @"                       c.whole_rule,"; 
		lcSQLCmd += @"                       c.calendar_rule,";
		lcSQLCmd += @"                       c.high_prior_yr_cost,";
		lcSQLCmd += @"                       c.weight,";
		lcSQLCmd += @"                       c.fund_management_performance_fees_id,";
		lcSQLCmd += @"                       c.asset_value,";
		lcSQLCmd += @"                       c.return_needed,";
		lcSQLCmd += @"                       c.mgmt_fees_perf,";
		lcSQLCmd += @"                       c.min_max,";
		lcSQLCmd += @"                       c.charge_rule,";
		lcSQLCmd += @"                       c.perf_fee_comp,";
		lcSQLCmd += @"                       c.customer,";
		lcSQLCmd += @"                       c.inception_rule,";
		lcSQLCmd += @"                       c.SDL_TAX,";
		lcSQLCmd += @"                       c.FEE_RULE,";
		lcSQLCmd += @"                       c.IGNORE_SEC_SWITCH_TAX,";
		lcSQLCmd += @"                       d.customer_margin_type_id,";
		lcSQLCmd += @"                       d.守機,";
		lcSQLCmd += @"                       d.scrip,";
		lcSQLCmd += @"                       d.violation_type,";
		lcSQLCmd += @"                       d.contract_effect_date,";
		lcSQLCmd += @"                       d.customer_custom_days_id       ";
		       
		lcSQLCmd += @"                FROM ADV.tbl_fund_full_detail a";
		// Left join, so a fund with no period row keeps its row with null Finyear and dates; the
		// financial-year filter below then decides whether it survives.
		lcSQLCmd += @"                LEFT OUTER JOIN BTBL_PERIOD_DEF B";
		lcSQLCmd += @"                ON A.PERIOD_ID = B.PERIOD_ID";
		// Inner join: a fund with no fee row for the same period is dropped.
		lcSQLCmd += @"                INNER JOIN ADV.tbl_fund_management_performance_fees c";
		lcSQLCmd += @"                  ON a.fundid = c.fund_id";
		lcSQLCmd += @"                   AND c.period_id = a.PERIOD_ID";
		// Picks the margin-type row with the latest contract_effect_date on or before the
		// transaction date; with none, all d columns are null. Two rows sharing that latest date
		// give two result rows for the fund.
		lcSQLCmd += @"                LEFT OUTER JOIN ADV.tbl_customer_margin_types d";
		lcSQLCmd += @"                   ON A.FUNDID = D.CUSTOMER_ID";
		lcSQLCmd += @"                  AND d.contract_effect_date = (SELECT MAX(contract_effect_date)";
		lcSQLCmd += @"                                                  FROM ADV.tbl_customer_margin_types";
		lcSQLCmd += @"                                                 WHERE CUSTOMER_ID = a.fundid";
		lcSQLCmd += @"                                                   AND contract_effect_date <= TO_DATE(:TDTRANSACTIONDATE1,'DD/MM/YYYY'))";

		lcSQLCmd += @"                WHERE a.firmnumber = :FIRMNUMBER";
		// The start month must equal the transaction month shifted back by charge_rule months when
		// the fee row's mgmt_fees_perf is 1, and by none otherwise. With a transaction in month M,
		// a charge_rule of 3 needs start month M-3, while a null charge_rule becomes -1 and needs
		// M+1.
		lcSQLCmd += @"                  AND TO_CHAR(a.start_date,'yyyymm') = TO_CHAR (ADD_MONTHS(TO_DATE(:TDTRANSACTIONDATE,'DD/MM/YYYY'),-1 * DECODE(c.mgmt_fees_perf,1,nvl(charge_rule,-1),0)),'yyyymm')";
		// A bound year of 0 compares FINYEAR with itself. A null FINYEAR becomes 9999 IN (NULL),
		// which is never true, so rows with no period row are dropped. Any other bound year must
		// equal FINYEAR, or 9999 when FINYEAR is null.
		lcSQLCmd += @"                  AND nvl(b.FINYEAR,9999) IN (CASE WHEN :NFINANCIALYEAR = 0 THEN B.FINYEAR ELSE :NFINANCIALYEAR END)";
		lcSQLCmd += @"                  AND a.mgmt_fees_perf = 1";
		lcSQLCmd += @"                       )";
		lcSQLCmd += @",";



		// Adds two scalar subqueries. Each must return at most one row, or Oracle raises a
		// single-row subquery error, which the catch block turns into a null result. Neither
		// filters on a ctet column, so each yields the same value on every row.
		lcSQLCmd += @"CTE as (SELECT FUNDID FUNDID, FUNDCODE, TITLE,";
		lcSQLCmd += @"                       FUNDTYPE,";
		lcSQLCmd += @"                       cost_of_investment,";
		lcSQLCmd += @"   (SELECT CHARGING_FEE_DAILY";
		lcSQLCmd += @"          FROM ADV.TBL_ASSET_MANAGEMENT_FEE b";
		lcSQLCmd += @"          WHERE b.FIRMNUMBER = :FIRMNUMBER2450";
		// A fee rule with no expiry date is treated as open until 01/01/2100 for the
		// effective-date test.
		lcSQLCmd += @"           AND TO_DATE(:DDTRANSACTIONDATE,'DD/MM/YYYY') BETWEEN EFFECTdATE      AND NVL(EXPIRYDATE,TO_DATE('01012100','DDMMYYYY'))";
		lcSQLCmd += @"           AND B.BRANCHID = :nBRANCHID1499";
		// NDUMMYID7 is bound to the integer 1, so the ID list is in effect 1, 1, 5, 7.
		lcSQLCmd += @"           AND ASSET_MAN_FEE_ID IN (1,:NDUMMYID7,5,7)            ) CHARGING_FEE_DAILY,";

		lcSQLCmd += @"(SELECT DAILY_PRICING_LEVEL_ID";
		lcSQLCmd += @"       FROM ADV.TBL_DAILY_PRICING_LEVEL E, ADV.TBL_BRANCH_ACCOUNT D";
		lcSQLCmd += @"       WHERE FIRMNUMBER = :FIRMNUMBER156";
		lcSQLCmd += @"        AND E.BRANCH_ID = :NBRANCH_ID32";
		lcSQLCmd += @"        AND D.STOCK_EX_TYPE = E.STOCK_EX_TYPE";
		lcSQLCmd += @"        AND D.SEGMENT_ID = E.SEGMENT_ID";
		lcSQLCmd += @"        AND SELLONLY = :NDUMMYID6";
		lcSQLCmd += @"        AND BROKER_ACCNO = :CBROKERACCCODE                                       ) DAILY_PRICING_LEVEL_ID, ";
		lcSQLCmd += @"                       qualifying,";
		lcSQLCmd += @"                       hurdle_rate,           ";
		lcSQLCmd += @"                       actual_weight,";
		lcSQLCmd += @"                       whole_rule,"; 
		lcSQLCmd += @"                       calendar_rule,";
		lcSQLCmd += @"                       high_prior_yr_cost,";
		lcSQLCmd += @"                       weight,";
		lcSQLCmd += @"                       fund_management_performance_fees_id,";
		lcSQLCmd += @"                       asset_value,";
		lcSQLCmd += @"                       return_needed,";
		lcSQLCmd += @"                       mgmt_fees_perf,";
		lcSQLCmd += @"                       min_max,";
		lcSQLCmd += @"                       charge_rule,";
		lcSQLCmd += @"                       perf_fee_comp,";
		lcSQLCmd += @"                       customer,";
		lcSQLCmd += @"                       inception_rule,";
		lcSQLCmd += @"                       SDL_TAX,";
		lcSQLCmd += @"                       FEE_RULE,";
		lcSQLCmd += @"                       IGNORE_SEC_SWITCH_TAX,";
		lcSQLCmd += @"                       customer_margin_type_id,";
		lcSQLCmd += @"                       守機,";
		lcSQLCmd += @"                       scrip,";
		lcSQLCmd += @"                       violation_type,";
		lcSQLCmd += @"                       contract_effect_date,";
		lcSQLCmd += @"                       customer_custom_days_id";

		lcSQLCmd += @"                FROM ctet";
		lcSQLCmd += @"                WHERE FUNDTYPE IN (1, 3))";
		       
		// VALUE_START_PERIOD is asset_value + return_needed minus the held market value times
		// cost_of_investment, and NVL makes a missing valuation count as 0. For example, asset
		// 1000, return 50, summed value 200 and cost 2 give 1050 - 400 = 650.
		lcSQLCmd += @"SELECT a.asset_value + a.return_needed -";


		// Sums closing price times net shares over quotation rows joined to the price view on
		// firm, branch, account, date, year and security. It is correlated to the outer position
		// through p.fund_position_id.
		lcSQLCmd += @"       NVL((SELECT SUM(V.CLPRICE * N.NET_SHARES)";
		lcSQLCmd += @"          FROM ADV.TBL_INVESTOR_NAV_QUOTATION N, v_stock_price_security_level V,";
		// For each broker account and financial year, the inline view takes the latest balance
		// date on or after the finance date that has nonzero shares. The year is negated here and
		// negated again in the join, so a year of 24 is stored as -24 and compared as 24.
		lcSQLCmd += @" (SELECT balance_date valuedate,b.minbroker_accno minbroker_accno,b.minfirmnumber minfirmnumber from (";
		lcSQLCmd += @"		SELECT MAX(balance_date) balance_date,";
		lcSQLCmd += @"           broker_accno minbroker_accno,";
		lcSQLCmd += @"           financialyear * -1 minfirmnumber";
		lcSQLCmd += @"  FROM adv.tbl_investor_account_nav_limit";
		lcSQLCmd += @" WHERE NET_SHARES <> 0";
		lcSQLCmd += @"  AND firmnumber = :FIRMNUMBER54";
		lcSQLCmd += @"  AND branch_id = '00001'";
		lcSQLCmd += @"   AND balance_date >= (TO_DATE(:TDFINANCEDATE1,'DD/MM/YYYY'))";
		lcSQLCmd += @" GROUP BY broker_accno,";
		lcSQLCmd += @"           financialyear * -1";
		lcSQLCmd += @" ) b ";
		lcSQLCmd += @" )  a";
		lcSQLCmd += @"		 WHERE N.firmnumber = :FIRMNUMBER54";
		lcSQLCmd += @"         AND N.broker_accno = a.minbroker_accno  ";
		lcSQLCmd += @"            AND N.BALANCE_DATE = a.valuedate";
		lcSQLCmd += @"            AND N.FINANCIALYEAR = a.minfirmnumber * -1";
		lcSQLCmd += @"            AND V.firmnumber = N.firmnumber";
		lcSQLCmd += @"            AND V.branch_id = N.branch_id";
		lcSQLCmd += @"            AND V.broker_accno = N.BROKER_ACCNO";
		lcSQLCmd += @"            AND V.BALANCE_DATE = N.BALANCE_DATE";
		lcSQLCmd += @"            AND V.FINANCIALYEAR = N.FINANCIALYEAR";
		lcSQLCmd += @"            AND V.SECURITYCODE = N.SECURITYCODE";
		lcSQLCmd += @"            AND N.SECURITYCODE <> '000001'";
		// This closing parenthesis ends the subquery, so a.cost_of_investment refers to the outer
		// CTE row and not to the inline view, which reuses the alias a.
		lcSQLCmd += @"            AND N.position_id = p.fund_position_id) * a.cost_of_investment";
		lcSQLCmd += @"      ,0)               VALUE_START_PERIOD";
		       
		lcSQLCmd += @",";
		lcSQLCmd += @"       a.asset_value                           asset_value,";
		lcSQLCmd += @"       a.return_needed                         return_needed,";
		lcSQLCmd += @"       a.cost_of_investment                    COST_OF_INVESTMENT";
		lcSQLCmd += @",";
		lcSQLCmd += @"       a.fundcode                              fundcode,";
		lcSQLCmd += @"       a.title                                 title,";
		lcSQLCmd += @"       a.FUNDTYPE                              fundtype";
		lcSQLCmd += @",";
		lcSQLCmd += @"       a.high_prior_yr_cost                    high_prior_yr_cost,";
		lcSQLCmd += @"       a.CHARGING_FEE_DAILY                    CHARGING_FEE_DAILY,";
		lcSQLCmd += @"       a.DAILY_PRICING_LEVEL_ID                DAILY_PRICING_LEVEL_ID,";
		lcSQLCmd += @"       a.qualifying                            qualifying,";
		lcSQLCmd += @"       a.hurdle_rate                           hurdle_rate,           ";
		lcSQLCmd += @"       a.actual_weight                         actual_weight,";
		lcSQLCmd += @"       a.whole_rule                            whole_rule,"; 
		lcSQLCmd += @"       a.calendar_rule                         calendar_rule,";
		lcSQLCmd += @"       a.weight                                weight,";
		lcSQLCmd += @"       a.fund_management_performance_fees_id   fund_management_performance_fees_id,";
		lcSQLCmd += @"       a.mgmt_fees_perf                        mgmt_fees_perf,";
		lcSQLCmd += @"       a.min_max                               min_max,";
		lcSQLCmd += @"       a.charge_rule                           charge_rule,";
		lcSQLCmd += @"       a.perf_fee_comp                         perf_fee_comp,";
		lcSQLCmd += @"       a.customer                              customer,";
		lcSQLCmd += @"       a.inception_rule                        inception_rule,";
		lcSQLCmd += @"       a.SDL_TAX                               SDL_TAX,";
		lcSQLCmd += @"       a.FEE_RULE                              FEE_RULE,";
		lcSQLCmd += @"       a.IGNORE_SEC_SWITCH_TAX                 IGNORE_SEC_SWITCH_TAX,";
		lcSQLCmd += @"       a.customer_margin_type_id               customer_margin_type_id,";
		lcSQLCmd += @"       a.守機                       守機,";
		lcSQLCmd += @"       a.scrip                                 scrip,";
		lcSQLCmd += @"       a.violation_type                        violation_type,";
		lcSQLCmd += @"       a.contract_effect_date                  contract_effect_date,";
		lcSQLCmd += @"       a.customer_custom_days_id               customer_custom_days_id";
		lcSQLCmd += @"";
		// Comma join with no join condition: every CTE fee row is paired with every row of CTE a.
		// Unquoted identifiers are case-insensitive, so A names that first CTE. The pair is linked
		// only through the correlated subqueries on p.fund_position_id.
		lcSQLCmd += @"  FROM CTE a, A p";
		lcSQLCmd += @"";
		// Repeats the VALUE_START_PERIOD expression. Its extra firm checks are bound to the same
		// firm number, so only rows whose VALUE_START_PERIOD is greater than zero are returned;
		// zero and negative rows are dropped.
		lcSQLCmd += @" WHERE (a.asset_value + a.return_needed) - NVL((SELECT SUM(V.CLPRICE * N.NET_SHARES)";

		
		lcSQLCmd += @"          FROM ADV.TBL_INVESTOR_NAV_QUOTATION N, v_stock_price_security_level V,";
		lcSQLCmd += @" (SELECT balance_date valuedate,b.minbroker_accno minbroker_accno,b.minfirmnumber minfirmnumber from (";
		lcSQLCmd += @"		SELECT MAX(balance_date) balance_date,";
		lcSQLCmd += @"           broker_accno minbroker_accno,";
		lcSQLCmd += @"           financialyear * -1 minfirmnumber";
		lcSQLCmd += @"  FROM adv.tbl_investor_account_nav_limit";
		lcSQLCmd += @" WHERE NET_SHARES <> 0";
		lcSQLCmd += @"  AND firmnumber = :FIRMNUMBER66";
		lcSQLCmd += @"   AND balance_date >= (TO_DATE(:TDFINANCEDATE,'DD/MM/YYYY'))";
		lcSQLCmd += @"  AND branch_id = '00001'";
		lcSQLCmd += @" GROUP BY broker_accno,";
		lcSQLCmd += @"           financialyear * -1";
		lcSQLCmd += @" ) b ";
		lcSQLCmd += @" )  a";

		lcSQLCmd += @"         WHERE N.firmnumber = :FIRMNUMBER66";
		lcSQLCmd += @"         AND N.broker_accno = a.minbroker_accno ";
		lcSQLCmd += @"        AND N.BALANCE_DATE = a.valuedate ";
		lcSQLCmd += @"            AND N.FINANCIALYEAR = a.minfirmnumber * -1";
		lcSQLCmd += @"            AND N.firmnumber = :FIRMNUMBER36";
		lcSQLCmd += @"            AND N.position_id = p.fund_position_id";
		lcSQLCmd += @"            AND V.firmnumber = N.firmnumber";
		lcSQLCmd += @"            AND V.branch_id = N.branch_id";
		lcSQLCmd += @"            AND V.broker_accno = N.BROKER_ACCNO";
		lcSQLCmd += @"            AND V.BALANCE_DATE = N.BALANCE_DATE";
		lcSQLCmd += @"            AND V.FINANCIALYEAR = N.FINANCIALYEAR";
		lcSQLCmd += @"            AND V.SECURITYCODE = N.SECURITYCODE";
		lcSQLCmd += @"            AND N.SECURITYCODE <> '000001'";
		lcSQLCmd += @") * a.cost_of_investment,";
		lcSQLCmd += @"0";
		lcSQLCmd += @")>0";


#endregion SQL Command
                #region "Execution of Command"

                using OracleCommand loCommand = new OracleCommand(lcSQLCmd, loLdcommon.gcConn);
                // Binding by name lets FIRMNUMBER54, FIRMNUMBER66, NFINANCIALYEAR and the other
                // names used more than once in the SQL share one parameter each. Positional
                // binding would instead assign the values in list order to placeholders in text
                // order.
                loCommand.BindByName = true;
                loCommand.Parameters.Add("FIRMNUMBER", loLdcommon.gcFirmnumber);
                loCommand.Parameters.Add("FIRMNUMBER7", loLdcommon.gcFirmnumber);
                loCommand.Parameters.Add("FIRMNUMBER36", loLdcommon.gcFirmnumber);
                loCommand.Parameters.Add("FIRMNUMBER54", loLdcommon.gcFirmnumber);
                loCommand.Parameters.Add("FIRMNUMBER66", loLdcommon.gcFirmnumber);
                loCommand.Parameters.Add("FIRMNUMBER156", loLdcommon.gcFirmnumber);
                loCommand.Parameters.Add("FIRMNUMBER2450", loLdcommon.gcFirmnumber);
                loCommand.Parameters.Add("FIRMNUMBER5013", loLdcommon.gcFirmnumber);
                loCommand.Parameters.Add("FIRMNUMBER7294", loLdcommon.gcFirmnumber);
                loCommand.Parameters.Add("FIRMNUMBER7740", loLdcommon.gcFirmnumber);
                loCommand.Parameters.Add("FIRMNUMBER8031", loLdcommon.gcFirmnumber);
                // Each date is sent as a dd/MM/yyyy string, matching the 'DD/MM/YYYY' masks given
                // to TO_DATE in the SQL.
                loCommand.Parameters.Add("TDFINANCEDATE", ldfinancedate.ToString("dd/MM/yyyy"));
                loCommand.Parameters.Add("TDFINANCEDATE1", ldfinancedate.ToString("dd/MM/yyyy"));
                loCommand.Parameters.Add("TDTRANSACTIONDATE", ldtransactiondate.ToString("dd/MM/yyyy"));
                loCommand.Parameters.Add("TDTRANSACTIONDATE1", ldtransactiondate.ToString("dd/MM/yyyy"));
                loCommand.Parameters.Add("DDTRANSACTIONDATE", ldtransactiondate.ToString("dd/MM/yyyy"));
                // NDUMMYDATE4, the previous allocation date, is the lower bound and NDUMMYDATE3,
                // the transaction date, is the upper bound of the position window in CTE a.
                loCommand.Parameters.Add("NDUMMYDATE3", ldtransactiondate.ToString("dd/MM/yyyy"));
                loCommand.Parameters.Add("NDUMMYDATE4", ldpreviousallocdate.ToString("dd/MM/yyyy"));
                // The same value fills both NFINANCIALYEAR placeholders; 0 disables the year
                // match, with the null-year caveat noted in the SQL.
                loCommand.Parameters.Add("NFINANCIALYEAR", loLdcommon.gnFinancialyear);
                loCommand.Parameters.Add("NDUMMYID7", 000001);
                // The cast is needed because a constant 0 converts implicitly to any enum, so
                // without it Add would pick the OracleDbType overload instead of binding the value
                // 0.
                loCommand.Parameters.Add("NDUMMYID6", (object)0);
                loCommand.Parameters.Add("NBRANCH_ID32", "00001");
                loCommand.Parameters.Add("nBRANCHID1499", "00001");
                loCommand.Parameters.Add("CBROKERACCCODE", "03000097");

                // The adapter is stored on loLdcommon so the finally block can dispose it on every
                // path. Fill leaves an already-open connection open, hence the explicit close
                // below.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loTable);

                lcSQLCmd = null;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return loTable;

                #endregion execution
            }
            catch (Exception ex)
            {
                string lcStacktrace = string.Empty;

                // The trimmed stack text is used only when "now get" occurs after the first
                // character. It is then taken from just past the first "Method"; if "Method" is
                // absent, IndexOf gives -1, so the text starts at index 5.
                if (Regex.IsMatch(ex.StackTrace, "now get"))
                {
                    if (Regex.Match(ex.StackTrace, "now get").Index > 0)
                    {
                        lcStacktrace = ex.StackTrace.Substring(ex.StackTrace.IndexOf("Method", 0) + 6);
                    }
                }
                // GetCurrentMethod().Name gives this method's own name, Downstream, for both the
                // message and the log entry.
                loLdcommon.gcErrormessage = "Error occured:" + ex.Message + System.Environment.NewLine + "Method:" + MethodBase.GetCurrentMethod().Name + " StackTrace:" + lcStacktrace;
                // lcSQLCmd still holds the full query here, because it is cleared only after a
                // successful Fill.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage
                   , loLdcommon.gcFirmnumber, "000001", lcSQLCmd);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return null;
            }
            finally
            {
                // Runs after every return, including the early ones, so gcConn is always disposed
                // and nulled; the caller must assign a new connection before the next call.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

        }

    }
}

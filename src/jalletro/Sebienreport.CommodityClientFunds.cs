/*
 * Builds one large Oracle query over a firm's client balances as of a transaction date, runs it on
 * the caller's connection and returns the rows as a DataTable. The public method first checks its
 * preconditions, then turns the session's branch and hierarchy settings into WHERE fragments and
 * reads one flag row from sqlaccess. It then concatenates four SELECT blocks, plus a fifth when
 * pool stock is requested, joined by UNION or UNION ALL, and fills the table through the adapter
 * held on the ldclasslibrary object. Status or error text is left in gcErrormessage, and the
 * connection and adapter are disposed and cleared on every exit.
 */
using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

using Ldcommon;
using BLL;
using Oracle.ManagedDataAccess.Client;


namespace jalletro
{
    public partial class Sebienreport : BllDisposable
    {
        /// <summary>
        /// Returns the combined client rows ordered by client number and commodity code, or null
        /// with gcErrormessage set when a precondition fails or any exception is thrown. The caller
        /// must pass an open connection in loLdcommon.gcConn. The finally block disposes that
        /// connection and sets it to null whatever the outcome, so a second call needs a new
        /// connection assigned first. The integer flags are compared with 1 (or 0 and 2 for
        /// tnRecomade and tnReconciledbalanceonly), and their values are written straight into the
        /// SQL text.
        /// </summary>
        public DataTable CommodityClientFunds(DateTime tdTransactiondate, ldclasslibrary loLdcommon, int tnIncludemarginaccount, int tnReconciledbalanceonly, int tnIncludebenmarginaccount, DateTime tdMarketdate, string tcOperation, int tnRecomade, int tnCheckSegmentactivation, string tcReportingexchangecode, int tnIncludecashcollateral, int tnExcludecustodian, int tnIncludebentopoolstk, DateTime tdBentopoolstartdate, DateTime tdBentopoolenddate, int tnOnlyUccRegistered)
        {

            // Declared outside the try so the catch block can pass whatever SQL was built so far
            // to the error log.
            string lcSqlcommand = string.Empty;


            try
            {
                // A null gcConn throws here and lands in the catch block rather than returning
                // this message.
                if(loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Please open database connection first!";                    
                    return null;
                }

                // Rejects only a 32-bit process running on a 64-bit OS; on a 32-bit OS both flags
                // are false and the check passes.
                if((Environment.Is64BitOperatingSystem) && (Environment.Is64BitProcess == false))
                {
                    loLdcommon.gcErrormessage = "You must run this function using 64 bit, recompile!";

                    if(loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                // A null tcOperation throws on Trim and is handled by the catch block, so only
                // blank or whitespace text reaches this message.
                if(string.IsNullOrEmpty(tcOperation.Trim()))
                {
                    loLdcommon.gcErrormessage = "Reporting operation code empty, can not proceed, please correct.";

                    if(loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                string lcBranchcode = string.Empty;
                string lcSegmentcode = string.Empty;
                // Escaped once here and embedded in almost every block below, inside single
                // quotes.
                string lcFirmnumber = SqlText(loLdcommon.gcFirmnumber);

                //create where clause for branch, in case of head office
                if(loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if(loLdcommon.gcBranchid != "F000")
                    {
                        if(loLdcommon.gnSubho == 1)
                        {
                            // With sub-branches enabled, the codes in gaSubbranchho become an IN
                            // list that stops at the first blank entry. For {"B1","B2",""} the
                            // first pass adds 'B1' and a comma because "B2" is not blank, and the
                            // second pass adds 'B2' and closes with "))" because the next entry is
                            // blank, giving " Where (branchno IN( 'B1','B2')) ".
                            lcBranchcode = " Where (branchno IN( ";
                            int lnCtr;
                            for(lnCtr = 0; lnCtr <= (loLdcommon.gaSubbranchho.Length - 1); lnCtr++)
                            {
                                lcBranchcode = lcBranchcode + "'" + SqlText(loLdcommon.gaSubbranchho[lnCtr]) + "'";
                                if(lnCtr + 1 <= (loLdcommon.gaSubbranchho.Length - 1))
                                {
                                    if(loLdcommon.gaSubbranchho[lnCtr + 1].Trim() != string.Empty)
                                    {
                                        lcBranchcode = lcBranchcode + ",";
                                    }
                                    else
                                    {
                                        lcBranchcode = lcBranchcode + ")) ";
                                        break;
                                    }
                                }
                                else lcBranchcode = lcBranchcode + ")) ";
                            }


                            // Only one hierarchy column is used for all the codes in
                            // gaSubbranchcode, chosen in the order family, subfamily, dealer,
                            // curdealer, teamleader, introducer. Note that this order differs from
                            // the order of the flags tested here. The final else is reached only
                            // when gnRelationshipfilter alone is set, because at least one flag
                            // must be 1 to enter this block.
                            if(loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                int lnCtras;
                                lcSegmentcode = lcSegmentcode + " and ( ";

                                // Produces " and ( (b.family= 'X') or (b.family= 'Y')) ". It uses
                                // the same stop-at-first-blank rule as the branch list, with each
                                // code wrapped in its own parentheses.
                                for(lnCtras = 0; lnCtras <= (loLdcommon.gaSubbranchcode.Length - 1); lnCtras++)
                                {
                                    if(loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcSegmentcode = lcSegmentcode + " (b.family= '" + SqlText(loLdcommon.gaSubbranchcode[lnCtras]) + "'";
                                    }
                                    else if(loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcSegmentcode = lcSegmentcode + " (b.subfamily= '" + SqlText(loLdcommon.gaSubbranchcode[lnCtras]) + "'";
                                    }
                                    else if(loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcSegmentcode = lcSegmentcode + " (b.dealer= '" + SqlText(loLdcommon.gaSubbranchcode[lnCtras]) + "'";
                                    }
                                    else if(loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcSegmentcode = lcSegmentcode + " (b.curdealer= '" + SqlText(loLdcommon.gaSubbranchcode[lnCtras]) + "'";
                                    }
                                    else if(loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcSegmentcode = lcSegmentcode + " (b.teamleader= '" + SqlText(loLdcommon.gaSubbranchcode[lnCtras]) + "'";
                                    }
                                    else if(loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcSegmentcode = lcSegmentcode + " (b.introducer= '" + SqlText(loLdcommon.gaSubbranchcode[lnCtras]) + "'";
                                    }
                                    else
                                    {
                                        lcSegmentcode = lcSegmentcode + " (b.relationshipcode= '" + SqlText(loLdcommon.gaSubbranchcode[lnCtras]) + "'";
                                    }


                                    if(lnCtras + 1 <= (loLdcommon.gaSubbranchcode.Length - 1))
                                    {
                                        if(loLdcommon.gaSubbranchcode[lnCtras + 1].Trim() != string.Empty)
                                        {
                                            lcSegmentcode = lcSegmentcode + ") or ";
                                        }
                                        else
                                        {
                                            lcSegmentcode = lcSegmentcode + ")) ";
                                            break;
                                        }
                                    }
                                    else lcSegmentcode = lcSegmentcode + ")) ";
                                }
                            }

                        }
                        else
                        {
                            // A head-office user without sub-branches is limited to the single
                            // gcBranchcode. A branch id not starting with "H" leaves both
                            // fragments empty, so the account subqueries below return every
                            // account. An empty gcBranchid throws in Substring and ends in the
                            // catch block.
                            lcBranchcode = " where branchno= '" + SqlText(loLdcommon.gcBranchcode) + "'";
                        }
                    }
                }

                //set operation criteria select condition
                string lcOperationcondition = " where d.operation in (" + "'" + SqlText(tcOperation).Replace(",", "','") + "')";

                DataTable loDt = new DataTable();
                DataTable loUcc = new DataTable();

                // The result only decides the UCC rules further down: the count of rows matters,
                // not the ucc value itself.
                lcSqlcommand = " select ucc ";
                lcSqlcommand = lcSqlcommand + " from sqlaccess ";
                lcSqlcommand = lcSqlcommand + " where procedid = 1 ";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loUcc);

                // True when sqlaccess has no row with procedid 1. In that case the UCC filters
                // below accept any non-negative uccregistered value and skip the exists check.
                bool lbUccactivation = loUcc.Rows.Count == 0;

                int lnUccregistered;

                //create query for data retrieving
                lcSqlcommand = string.Empty;
                // First block: per operation, account and commodity, it sums share quantities from
                // ms_cs_bulk_share for drf rows whose operation matches tcOperation. In the CASE,
                // a branch not starting with 'F' counts only positive net quantity, so in 10 and
                // out 15 gives 0. An 'F' branch counts the signed net (-5 here) only when pridat
                // matches the firm number, and otherwise 0.
                lcSqlcommand = lcSqlcommand + "select omn.operation as bposransactiontype, a.branchno as branchnumber, a.firmnumber as firmnumber, a.accountno as clientnumber, c.client_name as clientname, c.firm as rfirmcode, c.nric_no as nricno, c.status as clientstatus, a.commoditycode, c.stampdutyexempted_id as etbgrant, share_cl.sharecode, " + " sum(decode(upper(d.reference), 'MARGINAMT', case when a.branchno not like 'F%' THEN ( CASE WHEN (a.qty_in - a.qty_out) > 0 THEN (a.qty_in - a.qty_out) ELSE 0 END ) else (case when pridat like '" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + " then qty_in - qty_out else 0 end) end,0 )) + sum(decode(upper(d.reference), 'MARGINSRG', case when a.branchno not like 'F%' THEN ( CASE WHEN (a.qty_in - a.qty_out) > 0 THEN (a.qty_in - a.qty_out) ELSE 0 END ) else (case when pridat like '" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + " then qty_in - qty_out else 0 end) end,0 )) as securitiessubjected5626, sum(a.qty_in - a.qty_out) as buylimit, " + " sum(decode(upper(d.reference), 'COLLATERAL', case when a.branchno not like 'F%' THEN ( CASE WHEN (qty_in - qty_out) > 0 THEN (qty_in - qty_out) ELSE 0 END ) else (case when pridat like '" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + " then qty_in - qty_out else 0 end) end,0 )) + sum(decode(upper(d.reference), 'COLLATERALSRG', case when a.branchno not like 'F%' THEN ( CASE WHEN (qty_in - qty_out) > 0 THEN (qty_in - qty_out) ELSE 0 END ) else (case when pridat like '" + lcFirmnumber + "'";
                // The freezing column adds the signed net quantity for MARGIN and MARGINSRG
                // references without clamping to zero. The literal rate and vou columns are
                // repeated in every block so the UNION columns line up. Every block must keep the
                // same 21 columns in the same order.
                lcSqlcommand = lcSqlcommand + " then qty_in - qty_out else 0 end) end,0 )) as securitiescollateral6283, " + " sum(decode(upper(d.reference), 'MARGIN', qty_in - qty_out, 'MARGINSRG', qty_in - qty_out, 0)) as securitiesfreezing6282 " + " ,'FX APPLICABLE BALANCE SHARE' as rate7298,'PERIODIC REPORT' as rate7299, '6434' as vou6434, '6436' as vou6436, '6438' as vou6438, '6440' as vou6440 " + " from ms_cs_bulk_share@testdbdrl a, (select * from drf@testdbdrl d " + lcOperationcondition + ") d, ";
                // share_cl joins each account's distinct non-zero commodity codes with commas in
                // sorted order, or '-' when LISTAGG yields null. The b subquery drops rows whose
                // group1 is 'MARGIN A/C' unless tnIncludemarginaccount is 1.
                lcSqlcommand = lcSqlcommand + " omntype omn, trade@testdbdrl c, " + " (select firmnumber,accountno, COALESCE(LISTAGG(SHARECODE,',') WITHIN GROUP (ORDER BY SHARECODE),'-') SHARECODE from (select distinct firmnumber,accountno, commoditycode as sharecode from ms_cs_bulk_share@testdbdrl where qty_in - qty_out<>0 and branchno<>'F100' and commoditycode not in ('ESPEC','MYR','BUSD')) group by firmnumber,accountno ) share_cl, " + " (select * from bo@testdbdrl where (" + tnIncludemarginaccount.ToString() + "=1 or upper(group1)<>'MARGIN A/C')";
                lcSqlcommand = lcSqlcommand + " and firmnumber='" + lcFirmnumber + "'";
                // The (+) outer join keeps share rows for accounts with no share_cl entry, leaving
                // sharecode null for them. The financial year comes from the session object.
                lcSqlcommand = lcSqlcommand + ") b where a.accountno=b.accountno and a.accountno=c.accountno and a.firmnumber=c.firmnumber and a.firmnumber=d.firmnumber and a.accountno=d.accountno and a.firmnumber=omn.firmnumber and d.operation = omn.omntypecode " + " and a.accountno=share_cl.accountno(+) and a.firmnumber=share_cl.firmnumber(+) and a.datatype='B' and c.financialyear = " + loLdcommon.gnFinancialyear.ToString() + " ";
                // The invariant culture keeps English month abbreviations whatever the thread
                // culture is, matching the DD/MON/YYYY mask. Every date in the query is formatted
                // the same way.
                lcSqlcommand = lcSqlcommand + " and trunc(d.transactiondate) <= to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";

                // Combined with the b subquery: when neither tnIncludemarginaccount nor
                // tnIncludebenmarginaccount is 1, group1 must both differ from and equal 'MARGIN
                // A/C', so this block returns no rows.
                if(tnIncludebenmarginaccount != 1)
                {
                    lcSqlcommand = lcSqlcommand + " and b.group1 in ('MARGIN A/C')";
                }

                lcSqlcommand = lcSqlcommand + " and d.reference in ('RECOMARGIN','RECOMARGINSRG','RECOCOLLATERAL') ";
                // These two predicates work together. tnRecomade 1 keeps field2 'MAKE', and 2
                // keeps 'MADE'. Any other value requires both words at once, which no row
                // satisfies.
                lcSqlcommand = lcSqlcommand + " and (" + tnRecomade.ToString() + "=1 or upper(d.field2)='MADE') ";
                lcSqlcommand = lcSqlcommand + " and (" + tnRecomade.ToString() + "=2 or upper(d.field2)='MAKE') ";
                // For example, 1 keeps only operation types flagged '1' and also drops drf rows
                // whose statusmatch is 'P'. 0 keeps types flagged '0' or null and ignores
                // statusmatch.
                lcSqlcommand = lcSqlcommand + " and nvl(omn.reconciledbalanceonly,'0')='" + tnReconciledbalanceonly.ToString() + "' and ('" + tnReconciledbalanceonly.ToString() + "'='0' or nvl(d.statusmatch,'X')<>'P') ";
                // fnIsvaliddrlrates is a database function. A row passes unless it returns 'Y', or
                // always passes when the operation type has includeratevalidation 0. The same
                // predicate recurs in each later block.
                lcSqlcommand = lcSqlcommand + " and (locallibrary.fnIsvaliddrlrates(d.rate1,d.rate2,d.rate3,d.rate4,d.rate5,d.rate6,d.field5,d.field6,d.field7,d.field8,d.field9,d.id)<>'Y' or (omn.includeratevalidation=0)) ";
                lcSqlcommand = lcSqlcommand + " and a.firmnumber='" + lcFirmnumber + "'";
                // Accounts with the prefixes D11, S11 or ZBC and branch F100 are excluded. The
                // branch and hierarchy fragments are applied only through this account subquery on
                // trade.
                lcSqlcommand = lcSqlcommand + " and a.qty_in - a.qty_out<>0 and a.branchno<>'F100' and upper(substr(a.accountno,1,3)) not in ('D11','S11','ZBC') " + " and a.accountno in (select accountno from trade@testdbdrl ";
                lcSqlcommand = lcSqlcommand + " " + lcBranchcode + " " + lcSegmentcode;
                // Second block: UNION (which also removes duplicates) adds zero-valued rows with
                // sharecode '-' for accounts that have reconciliation drf rows but no non-zero
                // share holding outside ESPEC, MYR and BUSD.
                lcSqlcommand = lcSqlcommand + ") group by omn.operation, a.branchno, a.firmnumber, a.accountno, c.client_name, c.nric_no, c.firm, c.status, a.commoditycode, c.stampdutyexempted_id, share_cl.sharecode " + " union select distinct omn.operation as bposransactiontype, a.branchno as branchnumber, a.firmnumber as firmnumber, a.accountno as clientnumber, c.client_name as clientname, c.firm as rfirmcode, c.nric_no as nricno, c.status as clientstatus, a.commoditycode, c.stampdutyexempted_id as etbgrant, '-' as sharecode, 0 as securitiessubjected5626, 0 as buylimit, 0 as securitiescollateral6283, 0 as securitiesfreezing6282 " + " ,'FX APPLICABLE BALANCE SHARE' as rate7298,'PERIODIC REPORT' as rate7299, '6434' as vou6434, '6436' as vou6436, '6438' as vou6438, '6440' as vou6440 " + " from ms_cs_bulk_share@testdbdrl a, (select * from bo@testdbdrl where firmnumber='" + lcFirmnumber + "'";
                // Here tnIncludebenmarginaccount widens rather than narrows: with 1 every bo row
                // qualifies, otherwise only 'MARGIN A/C' accounts do.
                lcSqlcommand = lcSqlcommand + ") b, trade@testdbdrl c, drf@testdbdrl d, omntype omn " + " where a.accountno=b.accountno and a.accountno=c.accountno and a.firmnumber=c.firmnumber and a.firmnumber=d.firmnumber and a.accountno=d.accountno and a.firmnumber=omn.firmnumber and d.operation = omn.omntypecode and a.datatype='B' " + " and not exists (select s.accountno from ms_cs_bulk_share@testdbdrl s where s.firmnumber=a.firmnumber and s.accountno=a.accountno and s.qty_in - s.qty_out<>0 and s.branchno<>'F100' and s.commoditycode not in ('ESPEC','MYR','BUSD')) " + " and (" + tnIncludebenmarginaccount.ToString() + "=1 or b.group1 in ('MARGIN A/C')) ";
                lcSqlcommand = lcSqlcommand + " and d.reference in ('RECOMARGIN','RECOMARGINSRG','RECOCOLLATERAL') and a.qty_in - a.qty_out<>0 and a.branchno<>'F100' " + " and a.firmnumber='" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + " and trunc(d.transactiondate) <= to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                // The replace qualifies the column for the c alias, turning " where branchno= 'X'"
                // into " where c.branchno= 'X'". The hierarchy fragment is not added in this
                // block.
                lcSqlcommand = lcSqlcommand + " and upper(substr(a.accountno,1,3)) not in ('D11','S11','ZBC') " + " and a.accountno in (select c.accountno from trade@testdbdrl c " + lcBranchcode.Replace("branchno", "c.branchno");
                // omn.marginenablerev=1 limits this block, and the later ones, to operation types
                // that have that flag set.
                lcSqlcommand = lcSqlcommand + ") " + " and omn.marginenablerev=1 " + " and (locallibrary.fnIsvaliddrlrates(d.rate1,d.rate2,d.rate3,d.rate4,d.rate5,d.rate6,d.field5,d.field6,d.field7,d.field8,d.field9,d.id)<>'Y' or (omn.includeratevalidation=0)) ";

                // Optional third block, kept with UNION ALL so duplicate rows are not removed. It
                // sums pool stock that was moved out of an account under a MARGIN receipt type
                // with a delivered courier status and a trade date inside the given pool range.
                if(tnIncludebentopoolstk == 1)
                {
                    // For operation MT with reference MARGIN or MARGINSRG, distributed units are
                    // added to the net quantity. In 100, out 40 and distributed 10 give 70; other
                    // operations add nothing.
                    lcSqlcommand = lcSqlcommand + " union all select omn.operation as bposransactiontype, a.branchno as branchnumber, a.firmnumber as firmnumber, a.accountno as clientnumber, c.client_name as clientname, c.firm as rfirmcode, c.nric_no as nricno, c.status as clientstatus, a.commoditycode, c.stampdutyexempted_id as etbgrant, '-' as sharecode, " + " sum(a.qty_in - a.qty_out + decode(upper(d.operation), 'MT', ( case when upper(d.reference) = 'MARGIN' OR UPPER(d.reference)='MARGINSRG' then distributedunits else 0 end),0) ) as securitiessubjected5626, 0 as buylimit, 0 as securitiescollateral6283, 0 as securitiesfreezing6282 " + " ,'FX APPLICABLE BALANCE SHARE' as rate7298,'PERIODIC REPORT' as rate7299, '6434' as vou6434, '6436' as vou6436, '6438' as vou6438, '6440' as vou6440 " + " from ms_cs_bulk_share@testdbdrl a, bo@testdbdrl b, trade@testdbdrl c, drf@testdbdrl d, udic_bentosstk@testdbdrl e, omntype omn " + " where a.firmnumber='" + lcFirmnumber + "'";
                    lcSqlcommand = lcSqlcommand + " and a.firmnumber=e.firmnumber and a.accountno=e.accountfrom and e.cs_code=a.commoditycode ";
                    // BETWEEN is inclusive, and to_date gives midnight, so a tradedate with a time
                    // later on the end day falls outside the range.
                    lcSqlcommand = lcSqlcommand + " and e.tradedate between to_date('" + tdBentopoolstartdate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY') ";
                    lcSqlcommand = lcSqlcommand + " and to_date('" + tdBentopoolenddate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY') ";
                    lcSqlcommand = lcSqlcommand + " and e.marginbenrcvtype='MARGIN' and nvl(trim(e.courierretstatus),'DLV') in ('DLV') and e.pridat is not null and e.returnref is not null " + " and a.accountno=b.accountno and a.accountno=c.accountno and a.firmnumber=c.firmnumber and a.firmnumber=d.firmnumber and a.accountno=d.accountno and a.firmnumber=omn.firmnumber and d.operation = omn.omntypecode and a.datatype='B' ";
                    // Besides the pool range, the pool row's pridat must also be on or before the
                    // report date.
                    lcSqlcommand = lcSqlcommand + " and trunc(e.pridat) <= to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY') ";
                    lcSqlcommand = lcSqlcommand + " and d.reference in ('RECOMARGIN','RECOMARGINSRG','RECOCOLLATERAL') " + " and a.qty_in - a.qty_out<>0 and a.branchno<>'F100' " + " and a.accountno in (select c.accountno from trade@testdbdrl c " + lcBranchcode.Replace("branchno", "c.branchno");
                    // Only this block groups by commodity without sharecode, because its sharecode
                    // is the literal '-'.
                    lcSqlcommand = lcSqlcommand + ") " + " and omn.marginenablerev=1 " + " and (locallibrary.fnIsvaliddrlrates(d.rate1,d.rate2,d.rate3,d.rate4,d.rate5,d.rate6,d.field5,d.field6,d.field7,d.field8,d.field9,d.id)<>'Y' or (omn.includeratevalidation=0)) " + " group by omn.operation, a.branchno, a.firmnumber, a.accountno, c.client_name, c.nric_no, c.firm, c.status, a.commoditycode, c.stampdutyexempted_id ";
                }

                // Fourth block: zero-valued rows with commodity '-' for accounts whose money
                // balance in ms_cs_bulk_money is non-zero and that have qualifying drf, bodrf and
                // procdate rows.
                lcSqlcommand = lcSqlcommand + " union select distinct omn.operation as bposransactiontype, a.branchno as branchnumber, a.firmnumber as firmnumber, a.accountno as clientnumber, c.client_name as clientname, c.firm as rfirmcode, c.nric_no as nricno, c.status as clientstatus, '-' as commoditycode, c.stampdutyexempted_id as etbgrant, '-' as sharecode, 0 as securitiessubjected5626, 0 as buylimit, 0 as securitiescollateral6283, 0 as securitiesfreezing6282 " + " ,'FX APPLICABLE BALANCE SHARE' as rate7298,'PERIODIC REPORT' as rate7299, '6434' as vou6434, '6436' as vou6436, '6438' as vou6438, '6440' as vou6440 " + " from ms_cs_bulk_money@testdbdrl a, client_details@testdbdrl b, trade@testdbdrl c, omntype omn, procdate@testdbdrl k, " + " (select * from drf@testdbdrl where firmnumber='" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + " and reference in ('RECOMARGIN','RECOMARGINSRG','RECOCOLLATERAL','RECOMONEY') ";
                // With tnExcludecustodian 1, accounts starting with FIR are dropped. Any other
                // value makes decode return '-', which always passes.
                lcSqlcommand = lcSqlcommand + " and decode(" + tnExcludecustodian.ToString() + ",1,upper(substr(accountno,1,3)),'-') not in ('FIR') ";
                lcSqlcommand = lcSqlcommand + " and trunc(transactiondate) <= to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                lcSqlcommand = lcSqlcommand + ") d, " + " (select * from bodrf@testdbdrl where firmnumber='" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + " and reference in ('RECOMARGIN','RECOMARGINSRG','RECOCOLLATERAL','RECOMONEY') ";
                lcSqlcommand = lcSqlcommand + " and decode(" + tnExcludecustodian.ToString() + ",1,upper(substr(accountno,1,3)),'-') not in ('FIR') ";

                // For example, when sqlaccess has rows, lnUccregistered is 1, so only bodrf rows
                // with uccregistered 1 or more are kept; with no rows the bound is 0.
                lnUccregistered = !lbUccactivation ? 1 : 0;
                lcSqlcommand = lcSqlcommand + " and nvl(uccregistered,0) >= " + lnUccregistered.ToString();
                lcSqlcommand = lcSqlcommand + " and trunc(transactiondate) <= to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                // The procdate table k is matched to the drf row by refno, and its procdate is
                // bounded by the market date further down.
                lcSqlcommand = lcSqlcommand + ") e " + " where a.accountno=b.accountno and a.accountno=c.accountno and a.firmnumber=c.firmnumber and a.firmnumber=d.firmnumber and a.accountno=d.accountno and d.firmnumber=e.firmnumber and d.refno=e.refno " + " and a.firmnumber=omn.firmnumber and d.operation = omn.omntypecode and d.firmnumber=k.firmnumber and d.refno=k.refno and a.datatype='B' ";
                lcSqlcommand = lcSqlcommand + " and a.firmnumber='" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + " and c.financialyear = d.financialyear ";
                lcSqlcommand = lcSqlcommand + " and trunc(d.transactiondate) <= to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                // Together with the bound above, this keeps drf dates in the 366 days ending on
                // the report date: later than T minus 366 and up to T.
                lcSqlcommand = lcSqlcommand + " and trunc(d.transactiondate) > to_date('" + tdTransactiondate.AddDays(-366d).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                lcSqlcommand = lcSqlcommand + " and a.qty_in - a.qty_out<>0 and a.branchno<>'F100' ";

                // Applied only when sqlaccess has rows: the account must also have a
                // UCC-registered drf row in the same 366-day window with a non-zero money balance.
                if(!lbUccactivation)
                {
                    lcSqlcommand = lcSqlcommand + " and exists (select a1.accountno from ms_cs_bulk_money@testdbdrl a1, drf@testdbdrl d1 " + " where a1.accountno=a.accountno and a1.firmnumber=d1.firmnumber and a1.accountno=d1.accountno and d1.uccregistered=1 ";
                    lcSqlcommand = lcSqlcommand + " and a1.firmnumber='" + lcFirmnumber + "'";
                    lcSqlcommand = lcSqlcommand + " and trunc(d1.transactiondate) <= to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                    lcSqlcommand = lcSqlcommand + " and trunc(d1.transactiondate) > to_date('" + tdTransactiondate.AddDays(-366d).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                    lcSqlcommand = lcSqlcommand + " and a1.qty_in - a1.qty_out<>0 and a1.branchno<>'F100') ";
                }

                // tbktime and audittime are read as YYYYMMDD from their first eight characters.
                // When either is null, the drf transaction date is used in its place.
                lcSqlcommand = lcSqlcommand + " and nvl(omn.reconciledbalanceonly,'0')='0' and d.premark is null and d.procd is not null " + " and nvl(to_date(substr(tbktime,1,8),'YYYYMMDD'),trunc(d.transactiondate)) <= to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY') ";
                lcSqlcommand = lcSqlcommand + " and d.courierretstatus not in ('RTO') " + " and nvl(to_date(substr(audittime,1,8),'YYYYMMDD'),trunc(d.transactiondate)) <= to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY') ";
                // The there table excludes accounts whose validuntil is before the day after the
                // report date, meaning on or before the report date at any time of day.
                lcSqlcommand = lcSqlcommand + " and nvl(d.reference,'NOTHING') <> 'MARGINAMT' and omn.marginenablerev=1 " + " and d.accountno not in (select accountno from there@testdbdrl where firmnumber='" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + " and validuntil < to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')+1) ";
                lcSqlcommand = lcSqlcommand + " and (locallibrary.fnIsvaliddrlrates(d.rate1,d.rate2,d.rate3,d.rate4,d.rate5,d.rate6,d.field5,d.field6,d.field7,d.field8,d.field9,d.id)<>'Y' or (omn.includeratevalidation=0)) " + " and upper(substr(a.accountno,1,3)) not in ('D11','S11','ZBC') ";
                // This is the only bound that uses tdMarketdate instead of tdTransactiondate.
                lcSqlcommand = lcSqlcommand + " and trunc(k.procdate) <= to_date('" + tdMarketdate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                // "SHARE" is quoted as an identifier. Operation types marked 'S' there are left
                // out of this block and the next one.
                lcSqlcommand = lcSqlcommand + " and d.operation not in (select omntypecode from omntype@testdbdrl where \"SHARE\"='S' and firmnumber='" + lcFirmnumber + "'";
                // Fifth block: per account it sums the database function amtblock_hold over
                // processed drf rows and negates the total, so a sum of 250 becomes -250 in
                // securitiessubjected5626.
                lcSqlcommand = lcSqlcommand + ") " + " union select distinct omn.operation as bposransactiontype, d.branchno as branchnumber, d.firmnumber as firmnumber, d.accountno as clientnumber, c.client_name as clientname, c.firm as rfirmcode, c.nric_no as nricno, c.status as clientstatus, '-' as commoditycode, c.stampdutyexempted_id as etbgrant, '-' as sharecode, " + " (0 - sum(amtblock_hold(d.operation,d.reference,d.amtblock,d.procd,d.amountdue,d.commission,d.field1))) as securitiessubjected5626, 0 as buylimit, 0 as securitiescollateral6283, 0 as securitiesfreezing6282 " + " ,'FX APPLICABLE BALANCE SHARE' as rate7298,'PERIODIC REPORT' as rate7299, '6434' as vou6434, '6436' as vou6436, '6438' as vou6438, '6440' as vou6440 " + " from (select * from drf@testdbdrl where firmnumber='" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + " and procd is not null " + " and trunc(transactiondate) <= to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                lcSqlcommand = lcSqlcommand + " and trunc(nvl(procd,transactiondate)) <= to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                // Cash collateral references are kept only when tnIncludecashcollateral is 1.
                lcSqlcommand = lcSqlcommand + ") d, trade@testdbdrl c, omntype omn " + " where d.accountno=c.accountno and d.firmnumber=c.firmnumber and d.firmnumber=omn.firmnumber and d.operation = omn.omntypecode " + " and (" + tnIncludecashcollateral.ToString() + "=1 or upper(nvl(d.reference,'NOTHING')) not in ('COLLATERAL','COLLATERALSRG')) ";
                lcSqlcommand = lcSqlcommand + " and nvl(d.reference,'NOTHING') <> 'MARGINAMT' and omn.marginenablerev=1 and d.premark is null " + " and d.accountno in (select accountno from bodrf@testdbdrl where firmnumber='" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + " and trunc(transactiondate) <= to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                // Drops drf references that bodrf marks as pending ('P'), counting only bodrf rows
                // dated up to the report date.
                lcSqlcommand = lcSqlcommand + ") " + " and d.refno not in (select refno from bodrf@testdbdrl where nvl(statusmatch,'X')='P' " + " and firmnumber='" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + " and trunc(transactiondate) <= to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";

                lnUccregistered = !lbUccactivation ? 1 : 0;
                lcSqlcommand = lcSqlcommand + ") and nvl(d.uccregistered,0) >= " + lnUccregistered.ToString();
                lcSqlcommand = lcSqlcommand + " and d.courierretstatus not in ('RTO') " + " and d.operation not in (select omntypecode from omntype@testdbdrl where \"SHARE\"='S' and firmnumber='" + lcFirmnumber + "'";
                // Comparing with T+1 on the truncated date has the same effect as
                // trunc(transactiondate) <= T.
                lcSqlcommand = lcSqlcommand + ") and trunc(d.transactiondate) < to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')+1";
                lcSqlcommand = lcSqlcommand + " and nvl(omn.reconciledbalanceonly,'0')='0' " + " and (locallibrary.fnIsvaliddrlrates(d.rate1,d.rate2,d.rate3,d.rate4,d.rate5,d.rate6,d.field5,d.field6,d.field7,d.field8,d.field9,d.id)<>'Y' or (omn.includeratevalidation=0)) " + " and d.branchno<>'F100' and upper(substr(d.accountno,1,3)) not in ('D11','S11','ZBC') ";
                // The approval date, read from the first eleven characters as DD/MON/YYYY, must
                // not be after the report date. A null approval time falls back to the transaction
                // date.
                lcSqlcommand = lcSqlcommand + " and (to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')-nvl(to_date(substr(d.operationapprovaltime,1,11),'DD/MON/YYYY'),trunc(d.transactiondate))) >= 0 ";
                lcSqlcommand = lcSqlcommand + " and d.accountno in (select accountno from client_details@testdbdrl where firmnumber='" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + ") " + " and d.accountno in (select accountno from trade@testdbdrl where firmnumber='" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + ") ";

                // Appended at the end of the text, so this filter and the UCC filter below apply
                // only to the fifth block.
                if(tnCheckSegmentactivation == 1)
                {
                    lcSqlcommand = lcSqlcommand + " and exists (select s.accountno from segmentactivation@testdbdrl s where s.firmnumber=d.firmnumber and s.accountno=d.accountno and s.activated=1) ";
                    // Exchange code is escaped like every other string value that goes inside
                    // quotes.
                    lcSqlcommand = lcSqlcommand + " and d.exchangecode='" + SqlText(tcReportingexchangecode) + "'";
                }

                if(tnOnlyUccRegistered == 1)
                {
                    lcSqlcommand = lcSqlcommand + " and d.uccregistered=1 ";
                    lcSqlcommand = lcSqlcommand + " and c.uccregistered=1 ";
                }

                // The remaining exclusions use the there, bodrf and procdate tables, each limited
                // to the firm. The final ORDER BY sorts the whole union by the column aliases.
                lcSqlcommand = lcSqlcommand + " and d.financialyear = c.financialyear " + " and d.accountno not in (select accountno from there@testdbdrl where firmnumber='" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + " and procd is null) " + " and d.refno not in (select refno from bodrf@testdbdrl where firmnumber='" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + " and statusmatch='P') " + " and d.refno not in (select refno from procdate@testdbdrl where firmnumber='" + lcFirmnumber + "'";
                lcSqlcommand = lcSqlcommand + " and procdate is null) " + " group by omn.operation, d.branchno, d.firmnumber, d.accountno, c.client_name, c.nric_no, c.firm, c.status, c.stampdutyexempted_id " + " order by clientnumber, commoditycode ";

                // moDataadapter is shared through loLdcommon, so the adapter used for the
                // sqlaccess read is disposed before being replaced with the one for the main
                // query.
                loLdcommon.moDataadapter.SelectCommand.Dispose();
                loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDt);
                // This message is set before the connection is closed; the finally block still
                // runs after the return below.
                loLdcommon.gcErrormessage = "Successfully proccessed.";

                if(loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcSqlcommand = null;

                // loUcc is only needed for the flag, so it is disposed once the main query has
                // been filled.
                loUcc?.Dispose();
                loUcc = null;

                return loDt;

            }
            catch(Exception err)
            {
                // Stays 0 when the stack trace has no ":line N" text, as happens without debug
                // symbols.
                int lnLinenumber = 0;

                if(Regex.IsMatch(err.StackTrace, ":line [0-9]+"))
                {
                    if(Regex.Match(err.StackTrace, ":line [0-9]+").Index > 0)
                    {
                        // Substring(6) skips the six characters of ":line " to leave the number.
                        // Only the first match in the trace is used.
                        lnLinenumber = Convert.ToInt32(Regex.Match(err.StackTrace, ":line [0-9]+").Value.Substring(6));
                    }
                }

                // GetCurrentMethod yields this method's name for the message.
                loLdcommon.gcErrormessage = "Error found  : " + err.Message + System.Environment.NewLine + "Source  : " + MethodBase.GetCurrentMethod().Name + " Line No:" + lnLinenumber.ToString();

                if(loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The logged SQL is the text built up to the point of failure, so it may be cut
                // short.
                loLdcommon.WriteToErrorLog("CommodityClientFund", err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlcommand);
                return null;
            }
            finally
            {
                // This runs after both the returns and the catch block. It disposes and nulls the
                // shared adapter and connection, so loLdcommon never keeps either after this
                // method ends.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a SQL string literal, so O'Neil
        /// becomes O''Neil. A null value returns null, which concatenates as empty text.
        /// </summary>
        private static string SqlText(string tcValue)
        {
            return tcValue?.Replace("'", "''");
        }

    }
}

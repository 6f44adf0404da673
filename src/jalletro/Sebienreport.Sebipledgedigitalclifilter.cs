/*
 * Builds the table for a digital pledge file from two Oracle queries over the transaction, party,
 * client, bank, DP and txn master tables, using the connection held in loLdcommon. The first query
 * picks transactions with confirm status 0, settlement number '0' and a nonzero stamped-buy ratio,
 * ordered by scrip code. The second query returns rows that have a matching entry in the exchange
 * circular table, and its column list also sets the layout of the result. A loop then appends one
 * extra row for each distinct scrip code from the first result and records whether a per-scrip
 * .dat file exists in a dated folder. Branch and client-range filters are built once as SQL
 * fragments and appended to the queries. Failures set loLdcommon.gcErrormessage and return null,
 * and the finally block disposes and clears the shared adapter and connection on every path.
 */
using System;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.Text.RegularExpressions;
using System.Reflection;
using System.IO;
using LdAddon;

namespace jalletro
{
    public partial class Sebienreport : BLL.BllDisposable
    {
        /// <summary>
        /// Get Pledge DP For Digital CLI File
        /// </summary>
        /// <param name="tdTransactiondate"></param>
        /// <param name="loLdcommon"></param>
        /// <param name="tnIncludemarginaccount"></param>
        /// <param name="tnReconciledbalanceonly"></param>
        /// <param name="tnIncludebenmarginaccount"></param>
        /// <param name="tdMarketdate"></param>
        /// <param name="tcClientfilter"></param>
        /// <param name="tcStartclientcode"></param>
        /// <param name="tcEndclientcode"></param>
        /// <param name="tcStartclientname"></param>
        /// <param name="tcEndclientname"></param>
        /// <param name="tcDigitalprovider"></param>
        /// <param name="tcFilepath"></param>
        /// <param name="loLdAddon"></param>
        /// <param name="tdSpandate"></param>
        /// <param name="tnRecomade"></param>
        /// <param name="tnIgnoreeconfirm"></param>
        /// <param name="tnDaytodaypledge"></param>
        /// <param name="tdBentopoolstartdate"></param>
        /// <param name="tdBentopoolenddate"></param>
        /// <param name="tnSegmentactivation"></param>
        /// <param name="tcOperation"></param>
        /// <param name="tdFuturedate"></param>
        /// <param name="tnIncludebentopoolstk"></param>
        /// <param name="tnEntireClientDetails"></param>
        /// <param name="tnExcludesebiexceptional"></param>
        /// <returns></returns>
        public DataTable Sebipledgedigitalclifilter(DateTime tdTransactiondate, Ldcommon.ldclasslibrary loLdcommon, int tnIncludemarginaccount, int tnReconciledbalanceonly, int tnIncludebenmarginaccount, DateTime tdMarketdate, string tcClientfilter, string tcStartclientcode, string tcEndclientcode, string tcStartclientname, string tcEndclientname, string tcDigitalprovider, string tcFilepath, LdAddon.ldclasslibrary loLdAddon, DateTime tdSpandate, int tnRecomade, int tnIgnoreeconfirm,int tnDaytodaypledge, DateTime tdBentopoolstartdate, DateTime tdBentopoolenddate, int tnSegmentactivation, string tcOperation, DateTime tdFuturedate, int tnEntireClientDetails, int tnExcludesebiexceptional, int tnFutureflag, DateTime tdHoldingdate, int tnIncludebentopoolstk)
        {
            // Declared outside the try so the catch block can pass the last SQL text to
            // WriteToErrorLog. It stays null if the failure happens before the first query string
            // is started.
            string lcSqlstatement = null;
            string lcClientsubbroker;
            string lcClientsubbroker1;
            string lcClientfilter;
            string lcFirmclientfilter;
            string lcAccountfilter;
            string lcBeneficiaryfilter;
            DataTable loDatatable, loDatatable1, loDatatable2;
            string lcClientcode;
            try
            {
 

                #region Check the Database Connection
                // Requires a connection that is already open, because nothing here opens one. Even
                // on this early return the finally block disposes the connection and sets
                // loLdcommon.gcConn to null, so the caller must supply a new connection before
                // calling again.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "CONNECTION ERROR";
                    return null;
                }
                #endregion

                #region Check for 64bit library
                // A 32-bit process on a 64-bit OS gets an error message and a null return before
                // any SQL runs. On a 32-bit OS this check is skipped.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Incompatible library. Contact Technical Support.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }
                #endregion

                #region Generic Filter for Invisible Branch

                // Both fragments start empty, so when the branch id does not select a sub-branch,
                // no extra condition is appended to the queries.
                lcClientsubbroker = string.Empty;
                lcClientsubbroker1 = string.Empty;
                // Only branch ids that begin with S and are longer than the bare S get a
                // sub-broker restriction. Substring(0, 1) needs at least one character, so an
                // empty branch id raises an exception that ends in the catch block.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "S")
                {
                    if (loLdcommon.gcBranchid != "S")
                    {
                        // With gnSubho equal to 1, the filter lists the sub-broker codes from
                        // gaSubbranchho and may add a second OR group. Otherwise the else branch
                        // limits the query to the single code in gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            lcClientsubbroker = " AND (cli_ppa.ssb_cli_subbrokercode IN ( ";
                            // Builds the IN list one entry at a time and adds a comma only when
                            // the next entry is non-blank. A blank entry ends the list early, so
                            // any entries after it are ignored. Example: { "A1", "B2", "" } gives
                            // IN ( 'A1' , 'B2' ) ), and the closing brackets are added when the
                            // blank third entry is found.
                            for (int lnbranchcodeind = 0; lnbranchcodeind <= loLdcommon.gaSubbranchho.Length - 1; lnbranchcodeind++)
                            {
                                lcClientsubbroker = lcClientsubbroker + " '" + loLdcommon.gaSubbranchho[lnbranchcodeind] + "' ";
                                // The brackets are closed in one of two places: before a blank
                                // next entry, or at the last array entry in the else branch.
                                if (lnbranchcodeind + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[lnbranchcodeind + 1].Trim() != string.Empty)
                                        lcClientsubbroker = lcClientsubbroker + ",";
                                    else
                                    {
                                        lcClientsubbroker = lcClientsubbroker + " ) ) ";
                                        break;
                                    }
                                }
                                else lcClientsubbroker = lcClientsubbroker + " ) ) ";
                            }
                            // Setting any one of these seven flags turns on a second group over
                            // gaSubbranchcode, joined with OR. This group is appended after the IN
                            // list.
                            if ((loLdcommon.gnFamilyfilter == 1) || (loLdcommon.gnSubFamilyfilter == 1) || (loLdcommon.gnDealerfilter == 1) || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                lcClientsubbroker1 = lcClientsubbroker1 + " AND ( ";
                                for (int lnbranchcodeind = 0; lnbranchcodeind <= loLdcommon.gaSubbranchcode.Length - 1; lnbranchcodeind++)
                                {
                                    // The column compared is chosen by the first flag set, in this
                                    // order: family, sub-family, dealer, current dealer, team
                                    // leader, introducer. Every other case compares the broker
                                    // code, including the case where only the relationship flag is
                                    // set. The same column is used for every entry of the array.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcClientsubbroker1 = lcClientsubbroker1 + " cli_ppa.ssb_cli_familycode = '" + loLdcommon.gaSubbranchcode[lnbranchcodeind] + "' ";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcClientsubbroker1 = lcClientsubbroker1 + " cli_ppa.ssb_cli_subfamilycode = '" + loLdcommon.gaSubbranchcode[lnbranchcodeind] + "' ";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcClientsubbroker1 = lcClientsubbroker1 + " cli_ppa.ssb_cli_dealer = '" + loLdcommon.gaSubbranchcode[lnbranchcodeind] + "' ";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcClientsubbroker1 = lcClientsubbroker1 + " cli_ppa.ssb_cli_curdealer = '" + loLdcommon.gaSubbranchcode[lnbranchcodeind] + "' ";
                                    }                                    
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcClientsubbroker1 = lcClientsubbroker1 + " cli_ppa.ssb_cli_teamleader = '" + loLdcommon.gaSubbranchcode[lnbranchcodeind] + "' ";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcClientsubbroker1 = lcClientsubbroker1 + " cli_ppa.ssb_cli_relatemgrcode = '" + loLdcommon.gaSubbranchcode[lnbranchcodeind] + "' ";
                                    }
                                    else
                                    {
                                        lcClientsubbroker1 = lcClientsubbroker1 + " cli_ppa.ssb_cli_brokercode = '" + loLdcommon.gaSubbranchcode[lnbranchcodeind] + "' ";
                                    }
                                    // Uses the same stopping rule as the IN list: ' OR ' joins
                                    // non-blank entries, and a blank next entry closes the group.
                                    // Example: { "D1", "D2" } with the dealer flag gives AND (
                                    // cli_ppa.ssb_cli_dealer = 'D1' OR cli_ppa.ssb_cli_dealer =
                                    // 'D2' ).
                                    if (lnbranchcodeind + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnbranchcodeind + 1].Trim() != string.Empty)
                                            lcClientsubbroker1 = lcClientsubbroker1 + " OR ";
                                        else
                                        {
                                            lcClientsubbroker1 = lcClientsubbroker1 + " ) ";
                                            break;
                                        }
                                    }
                                    else lcClientsubbroker1 = lcClientsubbroker1 + " ) ";
                                }
                            }
                        }
                        else
                            lcClientsubbroker = " AND (cli_ppa.ssb_cli_subbrokercode IN ( '" + loLdcommon.gcBranchcode + "' ) ) ";
                    }
                }
                #endregion

                lcFirmclientfilter = " AND cmp_txn.StampedbuyRatio <> 0 AND trx_txn.cti_trx_trxtypecode " + tcOperation.Replace("VARYING_PLACE_VARIABLE", "'PRF','CPF'") + " ";
                lcClientfilter = string.Empty;
                lcAccountfilter = string.Empty;
                lcBeneficiaryfilter = string.Empty;
                // Inputstringsplitter turns a non-empty client filter string into SQL. The numeric
                // argument depends on tnDaytodaypledge, matching the query form chosen below.
                if (!string.IsNullOrEmpty(tcClientfilter))
                {
                    if(tnDaytodaypledge == 0)
                        lcClientfilter = loLdcommon.Inputstringsplitter(tcClientfilter, 26);
                    else
                        lcClientfilter = loLdcommon.Inputstringsplitter(tcClientfilter, 39);

                    lcAccountfilter = loLdcommon.Inputstringsplitter(tcClientfilter, 25);
                    lcBeneficiaryfilter = loLdcommon.Inputstringsplitter(tcClientfilter, 24);
                }
                // The code range applies only when both ends are given, so a start code without an
                // end code adds nothing. The range is appended after the Inputstringsplitter
                // output, so rows must satisfy both.
                if (!string.IsNullOrEmpty(tcStartclientcode))
                {
                    if (!string.IsNullOrEmpty(tcEndclientcode))
                    {
                        // Doubles single quotes so that a code such as O'K becomes O''K inside the
                        // SQL literal.
                        tcStartclientcode = tcStartclientcode.Replace("'", "''");
                        tcEndclientcode = tcEndclientcode.Replace("'", "''");
                        // Standard mode compares the range against BeneficiaryNo and day-to-day
                        // mode against ClientNo. Both columns come from cli_mst, which both
                        // queries join.
                        if (tnDaytodaypledge == 0)
                            lcClientfilter = lcClientfilter + " AND cli_mst.BeneficiaryNo >= '" + tcStartclientcode + "'" + " AND cli_mst.BeneficiaryNo <= '" + tcEndclientcode + "'";
                        else
                            lcClientfilter = lcClientfilter + " AND cli_mst.ClientNo >= '" + tcStartclientcode + "'" + " AND cli_mst.ClientNo <= '" + tcEndclientcode + "'";

                        lcAccountfilter = lcAccountfilter + " AND act_mst.ClientCode >= '" + tcStartclientcode + "'" + " AND act_mst.ClientCode <= '" + tcEndclientcode + "'";
                        lcBeneficiaryfilter = lcBeneficiaryfilter + " AND q.ben_clicode >= '" + tcStartclientcode + "'" + " AND q.ben_clicode <= '" + tcEndclientcode + "'";
                    }
                }
                loDatatable1 = new DataTable();
                lcSqlstatement = string.Empty;
               
                // tnDaytodaypledge chooses between two forms of the first query. Both return the
                // same column names (BeneficiaryNo, ClientNo, cti_txn_scripcode, quantity,
                // sequence, alias, type, number, DPID, DP name, StampedBuyQty), so the ORDER BY
                // and the row loop below work with either form.
                if (tnDaytodaypledge == 0)
                {
                    // qty is the traded quantity minus the sum of ALC credits for the same alias,
                    // client type, client, scrip, settlement and financial year. NVL turns the
                    // case with no ALC rows into 0. StampedBuyQty is StampedbuyRatio times that
                    // net figure, rounded. Example: traded 100, ALC credits of 30 and 20, and a
                    // ratio of 0.5 give qty 50 and StampedBuyQty 25.
                    lcSqlstatement = lcSqlstatement + " SELECT DISTINCT cli_mst.BeneficiaryNo,   cli_mst.ClientNo, cmp_txn.cti_txn_scripcode, (cmp_txn.cti_txn_tradedquantity - NVL((SELECT SUM(alc_txn.cti_alc_credit) FROM cidb_trx_trxfile alc_txn WHERE alc_txn.cti_alc_myalias = cmp_txn.cti_txn_myalias AND alc_txn.cti_alc_clienttypeid = cmp_txn.cti_txn_clienttypeid AND alc_txn.cti_alc_clientcode = cmp_txn.cti_txn_clientcode AND alc_txn.cti_alc_scripcode = cmp_txn.cti_txn_scripcode AND alc_txn.cti_alc_financialyear = " + loLdcommon.gnFinancialyear.ToString() + " AND alc_txn.cti_alc_settlementno = cmp_txn.cti_txn_settlementno AND alc_txn.cti_alc_settlementtype = cmp_txn.cti_txn_settlementtype AND alc_txn.cti_alc_trxtypecode = 'ALC'),0)) qty, cmp_txn.cti_txn_sequenceno, cmp_txn.cti_txn_myalias, cmp_txn.cti_txn_trxtypecode, cmp_txn.cti_txn_trxno ,dp_mst.dpm_DPCode DPID,dp_mst.dpm_DPName,round(cmp_txn.StampedbuyRatio * (cmp_txn.cti_txn_tradedquantity - NVL((SELECT SUM(alc_txn.cti_alc_credit) FROM cidb_trx_trxfile alc_txn WHERE alc_txn.cti_alc_myalias = cmp_txn.cti_txn_myalias AND alc_txn.cti_alc_clienttypeid = cmp_txn.cti_txn_clienttypeid AND alc_txn.cti_alc_clientcode = cmp_txn.cti_txn_clientcode AND alc_txn.cti_alc_scripcode = cmp_txn.cti_txn_scripcode AND alc_txn.cti_alc_financialyear = " + loLdcommon.gnFinancialyear.ToString() + " AND alc_txn.cti_alc_settlementno = cmp_txn.cti_txn_settlementno AND alc_txn.cti_alc_settlementtype = cmp_txn.cti_txn_settlementtype AND alc_txn.cti_alc_trxtypecode = 'ALC'),0))) StampedBuyQty ";
                    // With tnExcludesebiexceptional equal to 1, each row also gets confirmeddps.
                    // This is a count of DPS master records for the same client and scrip with
                    // upload status SUCCESSFUL, status C and record status of at least 0.
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + " ,(SELECT COUNT(dps_mst.cti_dps_serialno)from cidb_trn_dpstmst dps_mst where dps_mst.cti_dps_clientcode = cmp_txn.cti_txn_clientcode and dps_mst.cti_dps_scripcode = cmp_txn.cti_txn_scripcode  and ";
                        lcSqlstatement = lcSqlstatement + " dps_mst.cti_dps_bouploadstatus = 'SUCCESSFUL' and dps_mst.cti_dps_status = 'C' and dps_mst.cti_dps_recordstatus >= 0) confirmeddps";
                    }
                    // The bank join matches the transaction's client only through its holder party
                    // row (holder indicator H, settlement '0'). The scalar subquery on the left of
                    // the comparison must return at most one row, or Oracle raises a run-time
                    // error.
                    lcSqlstatement = lcSqlstatement + "  FROM cidb_trx_trxfile cmp_txn INNER JOIN cidb_trn_ptyinfo ben_ppa ON cmp_txn.cti_txn_clienttypeid = ben_ppa.cti_pty_clienttypeid AND cmp_txn.cti_txn_clientcode = ben_ppa.cti_pty_clientcode INNER JOIN cidb_trn_clients act_mst ON act_mst.ClientType = cmp_txn.cti_txn_clienttypeid AND ben_ppa.cti_pty_holderclientcode = act_mst.ClientCode INNER JOIN cidb_trn_bankinf bnk_mst ON (cmp_txn.cti_txn_ClientTypeId, cmp_txn.cti_txn_ClientCode) = (SELECT beneficiary.cti_pty_clienttypeid, beneficiary.cti_pty_clientcode FROM cidb_trn_ptyinfo beneficiary WHERE beneficiary.cti_pty_holderclientcode = cmp_txn.cti_txn_ClientCode AND beneficiary.cti_pty_clienttypeid = cmp_txn.cti_txn_ClientTypeId AND beneficiary.cti_pty_holderind = 'H' AND beneficiary.cti_pty_settlementno = '0') AND cmp_txn.cti_txn_ClientCode = bnk_mst.cti_pbk_clientcode AND cmp_txn.cti_txn_ClientTypeId = bnk_mst.cti_pbk_clienttypeid AND bnk_mst.cti_pbk_recordstatus = 'V' AND bnk_mst.cti_pbk_settlementno = '0' inner join CIDB_TRN_DPMAST dp_mst on dp_mst.DPM_DPCode = bnk_mst.cti_pbk_DPId INNER JOIN cidb_trn_clients cli_mst ON ben_ppa.cti_pty_holderclienttypeid = cli_mst.clienttype AND ben_ppa.cti_pty_holderclientcode = cli_mst.clientcode INNER JOIN cidb_trn_ptyinfo cli_ppa ON cli_mst.ClientType = cli_ppa.cti_pty_clienttypeid AND cli_mst.ClientCode = cli_ppa.cti_pty_clientcode LEFT JOIN cidb_mst_mcshmst mcsh_mst ON bnk_mst.cti_pbk_dpid = mcsh_mst.cti_mcw_dpid AND bnk_mst.cti_pbk_dptypecode = mcsh_mst.cti_mcw_dptypecode AND bnk_mst.cti_pbk_beneficiaryaccno = mcsh_mst.cti_mcw_benaccno AND MCW_FinYear = " + loLdcommon.gnFinancialyear.ToString() + " ";
                    // The txn master key is the DP id joined to the beneficiary account number
                    // when the provider is CDSL, and to the client id for any other provider
                    // value.
                    if (tcDigitalprovider == "CDSL")
                        lcSqlstatement = lcSqlstatement + "  left join CIDB_mst_txnmstr  txn_txnmstr on txn_txnmstr.ID =  mcsh_mst.cti_mcw_dpid || '' || mcsh_mst.cti_mcw_BeneficiaryAccno";
                    else
                        lcSqlstatement = lcSqlstatement + "  left join CIDB_mst_txnmstr  txn_txnmstr on txn_txnmstr.ID =  mcsh_mst.cti_mcw_dpid || '' || mcsh_mst.cti_mcw_clientid";

                    // Every date bound uses the transaction date formatted as dd-MMM-yyyy with the
                    // invariant culture. Because txn_txnmstr is left-joined, rows with no matching
                    // master record drop out here: the open-date test is not true for NULL. A
                    // client passes the deactivation check when its deactivation date equals the
                    // fixed literal or is later than the transaction date, and its deactivation
                    // indicator is not 1.
                    lcSqlstatement = lcSqlstatement + "  WHERE txn_txnmstr.cti_dpd_benaccountopendate <= '" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' AND cmp_txn.cti_trx_dptrxno <> '0' AND act_mst.dateasclient <= '" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' AND (act_mst.dateofdeactivation = '01-JAN-1900' OR act_mst.dateofdeactivation > '" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "') AND act_mst.deactivationind <> 1 AND cmp_txn.cti_txn_txndate <= '" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' " + lcClientfilter + "  AND cmp_txn.cti_txn_trxtypecode NOT IN ('BA', 'SA') AND cmp_txn.cti_txn_billflag = 1 AND cmp_txn.cti_txn_settlementno = '0' AND cmp_txn.cti_txn_confirmstatus = 0 AND cmp_txn.StampedbuyRatio <> 0 ";
                    // The branch fragments go last, after the fixed conditions, so each one starts
                    // with AND.
                    lcSqlstatement = lcSqlstatement + lcClientsubbroker + lcClientsubbroker1;
                }
                else
                {
                    // The day-to-day form reads the cti_trx_ columns and renames them to the
                    // cti_txn_ names used in the rest of the method. cti_trx_clientcode is
                    // returned as BeneficiaryNo. Qty and StampedBuyQty are derived the same way as
                    // in the standard form.
                    lcSqlstatement = lcSqlstatement + "  select DISTINCT cli_mst.ClientNo,cti_trx_clientcode BeneficiaryNo,cmp_txn.cti_trx_scripcode cti_txn_scripcode,(cmp_txn.cti_trx_quantity - NVL((SELECT SUM(alc_txn.cti_alc_credit) FROM cidb_trx_trxfile alc_txn WHERE alc_txn.cti_alc_myalias = cmp_txn.cti_trx_myalias AND alc_txn.cti_alc_clienttypeid = cmp_txn.cti_trx_clienttypeid AND alc_txn.cti_alc_clientcode = cmp_txn.cti_trx_clientcode AND alc_txn.cti_alc_scripcode = cmp_txn.cti_trx_scripcode AND alc_txn.cti_alc_financialyear = " + loLdcommon.gnFinancialyear.ToString() + " AND alc_txn.cti_alc_settlementno = cmp_txn.cti_trx_settlementno AND alc_txn.cti_alc_settlementtype = cmp_txn.cti_trx_settlementtype AND alc_txn.cti_alc_trxtypecode = 'ALC'),0)) Qty, cmp_txn.cti_trx_sequenceno cti_txn_sequenceno, cmp_txn.cti_trx_myalias cti_txn_myalias, cmp_txn.cti_trx_trxtypecode cti_txn_trxtypecode, cmp_txn.cti_trx_trxno cti_txn_trxno,dp_mst.dpm_DPCode DPID,dp_mst.dpm_DPName,round(cmp_txn.StampedbuyRatio * (cmp_txn.cti_trx_quantity - NVL((SELECT SUM(alc_txn.cti_alc_credit) FROM cidb_trx_trxfile alc_txn WHERE alc_txn.cti_alc_myalias = cmp_txn.cti_trx_myalias AND alc_txn.cti_alc_clienttypeid = cmp_txn.cti_trx_clienttypeid AND alc_txn.cti_alc_clientcode = cmp_txn.cti_trx_clientcode AND alc_txn.cti_alc_scripcode = cmp_txn.cti_trx_scripcode AND alc_txn.cti_alc_financialyear = " + loLdcommon.gnFinancialyear.ToString() + " AND alc_txn.cti_alc_settlementno = cmp_txn.cti_trx_settlementno AND alc_txn.cti_alc_settlementtype = cmp_txn.cti_trx_settlementtype AND alc_txn.cti_alc_trxtypecode = 'ALC'),0))) StampedBuyQty ";
                    if (tnExcludesebiexceptional == 1)
                    {
                        lcSqlstatement = lcSqlstatement + " ,(SELECT COUNT(dps_mst.cti_dps_serialno)from cidb_trn_dpstmst dps_mst where dps_mst.cti_dps_clientcode = cmp_txn.cti_trx_clientcode and dps_mst.cti_dps_scripcode = cmp_txn.cti_trx_scripcode  and ";
                        lcSqlstatement = lcSqlstatement + " dps_mst.cti_dps_bouploadstatus = 'SUCCESSFUL' and dps_mst.cti_dps_status = 'C' and dps_mst.cti_dps_recordstatus >= 0) confirmeddps";
                    }
                    // In this form cli_mst is joined directly on the transaction's own client
                    // instead of through the holder party row, and there is no act_mst join.
                    lcSqlstatement = lcSqlstatement + " FROM cidb_trx_trxfile cmp_txn INNER JOIN cidb_trn_ptyinfo ben_ppa ON cmp_txn.cti_trx_clienttypeid = ben_ppa.cti_pty_clienttypeid AND cmp_txn.cti_trx_clientcode = ben_ppa.cti_pty_clientcode inner join cidb_trn_clients cli_mst on cli_mst.clienttype = cmp_txn.cti_trx_clienttypeid and cmp_txn.cti_trx_clientcode = cli_mst.clientcode INNER JOIN cidb_trn_ptyinfo cli_ppa ON cli_mst.ClientType = cli_ppa.cti_pty_clienttypeid AND cli_mst.ClientCode = cli_ppa.cti_pty_clientcode INNER JOIN cidb_trn_bankinf bnk_mst ON (cmp_txn.cti_trx_ClientTypeId, cmp_txn.cti_trx_ClientCode) = (SELECT beneficiary.cti_pty_clienttypeid, beneficiary.cti_pty_clientcode FROM cidb_trn_ptyinfo beneficiary WHERE beneficiary.cti_pty_holderclientcode = cmp_txn.cti_trx_ClientCode AND beneficiary.cti_pty_clienttypeid = cmp_txn.cti_trx_ClientTypeId AND beneficiary.cti_pty_holderind = 'H' AND beneficiary.cti_pty_settlementno = '0') AND cti_trx_clientcode = cti_pbk_clientcode AND cti_trx_clienttypeid = cti_pbk_clienttypeid AND bnk_mst.cti_pbk_recordstatus = 'V' inner join CIDB_TRN_DPMAST dp_mst on dp_mst.DPM_DPCode = bnk_mst.cti_pbk_DPid  LEFT JOIN cidb_mst_mcshmst mcsh_mst ON bnk_mst.cti_pbk_dpid = mcsh_mst.cti_mcw_dpid AND bnk_mst.cti_pbk_dptypecode = mcsh_mst.cti_mcw_dptypecode AND bnk_mst.cti_pbk_beneficiaryaccno = mcsh_mst.cti_mcw_benaccno AND MCW_FinYear = " + loLdcommon.gnFinancialyear.ToString() + " ";
                    if (tcDigitalprovider == "CDSL")
                        lcSqlstatement = lcSqlstatement + "  left join CIDB_mst_txnmstr  txn_txnmstr on txn_txnmstr.ID =  mcsh_mst.cti_mcw_dpid || '' || mcsh_mst.cti_mcw_BeneficiaryAccno";
                    else
                        lcSqlstatement = lcSqlstatement + "  left join CIDB_mst_txnmstr  txn_txnmstr on txn_txnmstr.ID =  mcsh_mst.cti_mcw_dpid || '' || mcsh_mst.cti_mcw_clientid";

                    // A client passes when its active date equals the fixed literal or falls on or
                    // before the transaction date, and one of these holds: status is ACTIVE with a
                    // non-null closure status other than 2, or status is not ACTIVE with a closure
                    // status other than 2 or null. A NULL status passes neither test.
                    lcSqlstatement = lcSqlstatement + " WHERE txn_txnmstr.cti_dpd_benaccountopendate <= '" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' AND (cli_mst.clientactivedate = '01-JAN-1900' OR cli_mst.clientactivedate <= '" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "') and ((cli_mst.closurestatus <> 2 and cli_mst.closurestatus is not null) and (cli_mst.status = 'ACTIVE') or (cli_mst.closurestatus <> 2 or cli_mst.closurestatus is null) and (cli_mst.status <> 'ACTIVE') ) AND cmp_txn.cti_trx_txndate <= '" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'" + lcClientfilter + " AND cmp_txn.cti_trx_settlementno = '0' AND cmp_txn.cti_trx_confirmstatus = 0 AND cmp_txn.StampedbuyRatio <> 0 ";
                    lcSqlstatement = lcSqlstatement + lcClientsubbroker + lcClientsubbroker1;
                }
                // Sorting by scrip code is what lets the loop below spot a new scrip by comparing
                // only with the row it last added.
                lcSqlstatement = lcSqlstatement + " ORDER BY cti_txn_scripcode";

                // The adapter is stored on loLdcommon so that the finally block can dispose it on
                // any exit. The second query's adapter replaces it later.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                loDatatable = new DataTable();
                loLdcommon.moDataadapter.Fill(loDatatable);
                // An empty first result ends the method with "No Records." and a null return,
                // before the second query runs. The connection is closed here and disposed in
                // finally.
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Records.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    loDatatable?.Dispose();
                    loDatatable = null;
                    loDatatable1?.Dispose();
                    loDatatable1 = null;
                    return null;
                }

                // loDatatable2 receives the second query's rows. Its column list also sets the
                // schema that the loop writes added rows into, so every column the loop assigns
                // must appear in this SELECT.
                loDatatable2 = new DataTable();
                lcSqlstatement = string.Empty;
                // The firm number and financial year are written into the SQL as literal values,
                // so every returned row has the same T_ID and FINYEAR.
                lcSqlstatement = lcSqlstatement + "  SELECT 'Y' aa, '" + loLdcommon.gcFirmnumber + "' T_ID, '" + loLdcommon.gcFinancialyear + "' FINYEAR, ";
                lcSqlstatement = lcSqlstatement + "  dp_mst.dpm_dpcode, ";
                lcSqlstatement = lcSqlstatement + "  dp_mst.cti_dpd_dptypecode, ";              
                lcSqlstatement = lcSqlstatement + "  ben_ppa.CTI_PTY_CLIENTTYPEID, ";
                lcSqlstatement = lcSqlstatement + "  cli_ppa.CTI_PTY_WORKERTYPECODE, ";
                lcSqlstatement = lcSqlstatement + "  mcsh_mst.cti_mcw_beneficiaryaccno, ";            
                lcSqlstatement = lcSqlstatement + "  '' cti_dpm_boid, ";
                // Several columns are selected as constant values (cti_dpm_boid, CLI_CONFIRMEDDPS,
                // passfile, flagpass). This makes sure the columns exist for the loop to fill on
                // the rows it adds.
                lcSqlstatement = lcSqlstatement + "  cmp_txn.cti_txn_myalias CLI_ISIN, cmp_txn.cti_txn_tradedquantity CLI_QTY, dp_mst.dpm_dpcode CLI_DPID, mcsh_mst.cti_mcw_beneficiaryaccno CLI_BENACCNO, mcsh_mst.cti_mcw_clientid CLI_CLIENTID, 0 CLI_CONFIRMEDDPS, '' passfile, cmp_txn.cti_txn_trxtypecode, cmp_txn.cti_txn_trxno, cmp_txn.cti_txn_sequenceno, cmp_txn.cti_txn_myalias, cmp_txn.StampedbuyRatio, '' flagpass, ";
                lcSqlstatement = lcSqlstatement + "  mcsh_mst.cti_mcw_clientid, ";              
                lcSqlstatement = lcSqlstatement + "  txn_txnmstr.cti_dpd_benaccountopendate, ";
                // The signature subquery returns at most one saved signature (ROWNUM <= 1). It
                // must match the bank row's DP type, DP id, client, client type, worker type and
                // beneficiary account, with request number 0, status A, record status V and send
                // flag YES. If nothing matches it yields NULL.
                lcSqlstatement = lcSqlstatement + "  (SELECT dsi_mst.cti_dtb_savedsignature signature";
                lcSqlstatement = lcSqlstatement + " FROM cidb_trn_digitalsign dsi_mst";
                lcSqlstatement = lcSqlstatement + "  WHERE dsi_mst.cti_dtb_dptypecode = bnk_mst.cti_pbk_dptypecode";
                lcSqlstatement = lcSqlstatement + "  AND dsi_mst.cti_dtb_dpid        = bnk_mst.cti_pbk_dpid";
                lcSqlstatement = lcSqlstatement + "   AND dsi_mst.cti_dtb_clientcode  = bnk_mst.cti_pbk_clientcode";
                lcSqlstatement = lcSqlstatement + "    AND dsi_mst.cti_dtb_clienttypeid= bnk_mst.cti_pbk_clienttypeid";
                lcSqlstatement = lcSqlstatement + "    AND dsi_mst.cti_dtb_workertypecode= bnk_mst.cti_pbk_workertypecode";
                lcSqlstatement = lcSqlstatement + "    AND dsi_mst.cti_dtb_beneficiaryaccno= bnk_mst.cti_pbk_beneficiaryaccno";
                lcSqlstatement = lcSqlstatement + "    AND dsi_mst.cti_dtb_requestnumber   = 0";
                lcSqlstatement = lcSqlstatement + "  and dsi_mst.cti_dtb_status          = 'A'";
                lcSqlstatement = lcSqlstatement + "  and dsi_mst.cti_dtb_recordstatus    = 'V'";
                lcSqlstatement = lcSqlstatement + "  and dsi_mst.cti_dtb_sendtoda        = 'YES'  AND ROWNUM     <= 1 ) signature";
                lcSqlstatement = lcSqlstatement + "  FROM cidb_trx_trxfile cmp_txn";
                lcSqlstatement = lcSqlstatement + "  INNER JOIN cidb_trn_ptyinfo ben_ppa";
                lcSqlstatement = lcSqlstatement + "  ON cmp_txn.cti_txn_clienttypeid = ben_ppa.cti_pty_clienttypeid";
                lcSqlstatement = lcSqlstatement + "   AND cmp_txn.cti_txn_clientcode = ben_ppa.cti_pty_clientcode";
                lcSqlstatement = lcSqlstatement + "  INNER JOIN cidb_trn_clients act_mst";
                lcSqlstatement = lcSqlstatement + "   ON act_mst.clienttype = cmp_txn.cti_txn_clienttypeid";
                lcSqlstatement = lcSqlstatement + "  AND ben_ppa.cti_pty_holderclientcode = act_mst.clientcode";
                lcSqlstatement = lcSqlstatement + " inner join CIDB_TRN_PTYINFO pt";
                lcSqlstatement = lcSqlstatement + "  on act_mst.clienttype = pt.CTI_PTY_CLIENTTYPEID";
                lcSqlstatement = lcSqlstatement + "  and act_mst.clientcode = pt.CTI_PTY_CLIENTCODE";
                lcSqlstatement = lcSqlstatement + "  INNER JOIN cidb_trn_bankinf bnk_mst";
                // Unlike the first query, the holder-party subquery here is correlated on act_mst
                // instead of the transaction's own client columns. The bank row is also matched on
                // act_mst's client code and type.
                lcSqlstatement = lcSqlstatement + "  ON (cmp_txn.cti_txn_ClientTypeId, cmp_txn.cti_txn_ClientCode) =";
                lcSqlstatement = lcSqlstatement + "  ( SELECT beneficiary.cti_pty_clienttypeid,";
                lcSqlstatement = lcSqlstatement + "    beneficiary.cti_pty_clientcode";
                lcSqlstatement = lcSqlstatement + "  FROM cidb_trn_ptyinfo beneficiary";
                lcSqlstatement = lcSqlstatement + "  WHERE beneficiary.cti_pty_holderclientcode = act_mst.clientcode";
                lcSqlstatement = lcSqlstatement + "  AND beneficiary.cti_pty_clienttypeid       = act_mst.clienttype";
                lcSqlstatement = lcSqlstatement + "  AND beneficiary.cti_pty_holderind           = 'H'";
                lcSqlstatement = lcSqlstatement + "  AND beneficiary.cti_pty_settlementno        = '0'";
                lcSqlstatement = lcSqlstatement + "  ) AND act_mst.clientcode         = bnk_mst.cti_pbk_clientcode AND act_mst.clienttype          = bnk_mst.cti_pbk_clienttypeid AND bnk_mst.cti_pbk_recordstatus    = 'V' AND bnk_mst.cti_pbk_settlementno     = '0'";
                lcSqlstatement = lcSqlstatement + " inner join CIDB_TRN_DPMAST dp_mst on dp_mst.DPM_DPCode = bnk_mst.cti_pbk_DPid "; 
                lcSqlstatement = lcSqlstatement + "  LEFT JOIN cidb_mst_mcshmst mcsh_mst ON bnk_mst.cti_pbk_dpid = mcsh_mst.cti_mcw_dpid AND bnk_mst.cti_pbk_dptypecode = mcsh_mst.cti_mcw_dptypecode AND bnk_mst.cti_pbk_beneficiaryaccno = mcsh_mst.cti_mcw_benaccno AND MCW_FinYear = '" + loLdcommon.gnFinancialyear + "'";
                lcSqlstatement = lcSqlstatement + "  inner join cidb_trn_clients cli_mst on cli_mst.clienttype = ben_ppa.cti_pty_holderclienttypeid and ben_ppa.cti_pty_holderclientcode = cli_mst.clientcode";
                lcSqlstatement = lcSqlstatement + "  INNER JOIN cidb_trn_ptyinfo cli_ppa ON cli_mst.ClientType = cli_ppa.cti_pty_clienttypeid AND cli_mst.ClientCode = cli_ppa.cti_pty_clientcode";
                lcSqlstatement = lcSqlstatement + "  left join CIDB_MST_BBOMST bbo on bbo.IS_Id = pt.CTI_PTY_BBOCODE";
                // The txn master key here starts from dp_mst.dpm_dpcode. The second part follows
                // the same CDSL or other-provider choice as the first query.
                lcSqlstatement = lcSqlstatement + "  left join CIDB_mst_txnmstr txn_txnmstr on txn_txnmstr.ID =  dp_mst.dpm_dpcode || '' || " + (tcDigitalprovider == "CDSL" ? "mcsh_mst.cti_mcw_BeneficiaryAccno" : "mcsh_mst.cti_mcw_clientid");
                // BROKERID <> 0 also removes rows where the left-joined master is missing, because
                // NULL fails the comparison.
                lcSqlstatement = lcSqlstatement + "  WHERE txn_txnmstr.BROKERID <> 0";
                // A row is kept only when the exchange circular table has an entry with the same
                // clearing broker, ISIN, DP code and the master's ci_dpd_prefbenaccnoc value. That
                // entry must also have settlement type NO, a transaction type of BA or SA, and a
                // validity window that contains the transaction date.
                lcSqlstatement = lcSqlstatement + " and exists (select 1 From CIDB_MST_EXCCIRCULAR where exc_SettlementType = 'NO' and ExcClearingBroker = txn_txnmstr.BROKERID and exc_isin = cmp_txn.cti_txn_myalias and exc_trxtypecode in ('BA','SA') and exc_DPCode = dp_mst.dpm_dpcode and exc_BenAccNo = txn_txnmstr.ci_dpd_prefbenaccnoc and '" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' between exc_Validfrom and exc_validto)";
                lcSqlstatement = lcSqlstatement + " and mcsh_mst.CTI_MCW_CLIENTBO = 'CLIENT'";
                // The same client-range and branch fragments used in the first query are appended
                // here, so both results are limited to the same clients.
                lcSqlstatement = lcSqlstatement + " AND act_mst.deactivationind <> 1  AND cmp_txn.cti_txn_txndate <= '" + tdTransactiondate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' " + lcClientfilter + " AND cmp_txn.StampedbuyRatio <> 0 AND cmp_txn.cti_txn_trxtypecode NOT IN ('BA', 'SA') AND cmp_txn.cti_txn_billflag = 1 AND cmp_txn.cti_txn_settlementno = '0' AND cmp_txn.cti_txn_confirmstatus = 0 " + lcClientsubbroker + lcClientsubbroker1;


                // Fill adds rows to the existing loDatatable2. An empty result leaves the columns
                // in place with no rows, and the loop below still adds its rows.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable2);

                // lcClientcode holds the scrip code of the last row added and starts empty.
                lcClientcode = string.Empty;
                for (int lnclientcode = 0; lnclientcode <= loDatatable.Rows.Count - 1; lnclientcode++)
                {
                    string lcScripbarcode = string.Empty;

                    // Path.Join adds a separator only between tcFilepath and the rest; the date
                    // folder and the file name are joined by a literal backslash. Example:
                    // tcFilepath C:\out and scrip X1 give C:\out\yyyyMMdd-folder\X1.dat. The path
                    // is built for every row but used only when a row is added.
                    lcScripbarcode = Path.Join(tcFilepath, tdTransactiondate.ToString("yyyyMMdd") + @"\" + System.Convert.ToString(loDatatable.Rows[lnclientcode]["cti_txn_scripcode"]).Trim() + ".dat");

                    // Because rows are sorted by scrip code, this adds one row for each run of
                    // equal codes, using the first row of the run. Example: scrips A, A, B add two
                    // rows: one from the first A row and one from B. An empty scrip code leaves
                    // lcClientcode empty, so the next row is added as well.
                    if (string.IsNullOrEmpty(lcClientcode) || !lcClientcode.Equals(loDatatable.Rows[lnclientcode]["cti_txn_scripcode"]))
                    {
                        // NewRow takes loDatatable2's schema. DataTable matches column names
                        // without regard to case when they are unique, which is how t_id finds
                        // T_ID from the query.
                        DataRow loDatarows = loDatatable2.NewRow();
                        loDatarows["t_id"] = loLdcommon.gcFirmnumber;
                        loDatarows["finyear"] = loLdcommon.gcFinancialyear;
                        loDatarows["CLI_ISIN"] = loDatatable.Rows[lnclientcode]["cti_txn_scripcode"];
                        // QTY finds the qty or Qty column of either first-query form through the
                        // same case-insensitive lookup. It gives the net quantity after ALC
                        // credits for the first row of the run.
                        loDatarows["CLI_QTY"] = loDatatable.Rows[lnclientcode]["QTY"];
                        // Added rows get a DP id of eight zero characters, the transaction date in
                        // CLI_BENACCNO and a blank client id, instead of the account details that
                        // second-query rows carry.
                        loDatarows["CLI_DPID"] = "00000000";
                        loDatarows["CLI_BENACCNO"] = tdTransactiondate;
                        loDatarows["CLI_CLIENTID"] = "";
                        loDatarows["CLI_CONFIRMEDDPS"] = 0;
                        loDatarows["passfile"] = lcScripbarcode;
                        loDatarows["cti_pty_workertypecode"] = "";
                        loDatarows["cti_txn_trxtypecode"] = loDatatable.Rows[lnclientcode]["cti_txn_trxtypecode"];
                        loDatarows["cti_txn_trxno"] = loDatatable.Rows[lnclientcode]["cti_txn_trxno"];
                        loDatarows["cti_txn_sequenceno"] = loDatatable.Rows[lnclientcode]["cti_txn_sequenceno"];
                        loDatarows["cti_txn_myalias"] = loDatatable.Rows[lnclientcode]["cti_txn_myalias"];
                        // On added rows, StampedbuyRatio holds the StampedBuyQty value from the
                        // first query. Rows from the second query hold the ratio column itself.
                        loDatarows["StampedbuyRatio"] = loDatatable.Rows[lnclientcode]["StampedBuyQty"];

                        // flagpass records whether the per-scrip .dat file exists at the time of
                        // the call. File.Exists returns false instead of throwing when the folder
                        // is missing or the path cannot be read.
                        if (File.Exists(lcScripbarcode))
                            loDatarows["flagpass"] = "YES";
                        else
                            loDatarows["flagpass"] = "NO";

                        // Added rows come after all rows returned by the second query.
                        loDatatable2.Rows.Add(loDatarows);
                        // Stores the untrimmed code for the next comparison, while the file name
                        // above uses the trimmed code.
                        lcClientcode = System.Convert.ToString(loDatatable.Rows[lnclientcode]["cti_txn_scripcode"]);
                    }
                }

                // On success the connection is closed here; the finally block then disposes it and
                // sets gcConn to null.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                lcSqlstatement = null;
                loDatatable1?.Dispose();
                loDatatable1 = null;
                loDatatable?.Dispose();
                loDatatable = null;

                // DefaultView.ToTable() copies the rows into a new DataTable. This method sets no
                // sort or row filter on the view, so the copy keeps the second query's rows
                // followed by the added rows.
                return loDatatable2.DefaultView.ToTable();

            }
            catch (Exception err)
            {
                // Starts empty, so the message carries no location when the stack trace has no
                // source file and line information.
                string lcErrormessage = string.Empty;
                // Looks for a stack frame of the form "at ... in file.cs:line N". The second
                // pattern then captures only the file path and line number that follow " in ".
                if (Regex.IsMatch(err.StackTrace, @"(at .+) in .+\.cs:line \d+"))
                {
                    // The frame match must not start at the very first character of the trace text
                    // before the location is taken.
                    if (Regex.Match(err.StackTrace, @"(at .+) in .+\.cs:line \d+").Index > 0)
                    {
                        lcErrormessage = Regex.Match(err.StackTrace, @" in (.+\.cs:line \d+)").Groups[1].Value;
                    }
                }

                // Combines the exception text, this method's name and the captured location, and
                // replaces any earlier value of gcErrormessage.
                loLdcommon.gcErrormessage = "ERROR NO:" + err.Message + System.Environment.NewLine + "Method NAME:" +
                MethodBase.GetCurrentMethod().Name + " at " + lcErrormessage;

                // The last SQL text built is logged with the error, so when Fill throws, the log
                // shows which query was running.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, err.StackTrace,
                    loLdcommon.gcErrormessage, "", "LSC", lcSqlstatement);

                // The caller sees only a null return and must read gcErrormessage to tell a
                // failure apart from the other null returns above.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                return null;
            }
            finally
            {
                // Runs after every return above, including the early ones. The shared adapter and
                // the caller's connection are therefore disposed, and both references on
                // loLdcommon are null once the method ends.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}

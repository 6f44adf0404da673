-- jalletro: the tables, views and functions the reports read, in PostgreSQL's dialect (the stand-in for the Oracle schema).
-- Loaded afresh by db/start after stubs/Oracle.ManagedDataAccess/oracle.sql.

-- Common: file statistics recorded by Ldcommon.ldclasslibrary.setUserImportFilesstat
CREATE TABLE userimportfilesstat (statid integer PRIMARY KEY, firmnumber varchar(20), userid varchar(30), processdate timestamp, filetype varchar(20),
  filename varchar(500), separator varchar(5), qualifier varchar(5), headerrows integer, totalrecords bigint, processedrecords bigint, filesize bigint,
  filedate timestamp, errorrecords integer, totalamount numeric);
CREATE SEQUENCE userimportfilesstat_seq;

-- JalletroLedgerbalance
CREATE TABLE sd_flttx (firmnumber varchar(20), accountid varchar(20), symbol varchar(20), sugtquantity numeric, sdsalquantity numeric);
CREATE TABLE ac_codetx (accountid varchar(20), cliname varchar(100), dealer_team varchar(20), faid varchar(20), plcode varchar(20), activestatus integer, branchid varchar(20),
  family varchar(20), subfamily varchar(20), dealer varchar(20), curdealer varchar(20), teamleader varchar(20), introducer varchar(20), relationshipcode varchar(20), firmnumber varchar(20));
CREATE TABLE glsymbole (symbol varchar(20), symbolid varchar(20), decimalpoint integer, class varchar(10));
CREATE TABLE fa_codetx (faid varchar(20), faname varchar(100));
CREATE TABLE ms_bondane (symbol varchar(20), floatstatus varchar(5));
CREATE TABLE sd_pricetx (symbol varchar(20), financialyear integer, pricedate date);
CREATE TABLE pldetail (plcode varchar(20), activestatus integer, plstype varchar(5));
CREATE TABLE em_rmaecl (firmnumber varchar(20), accountid varchar(20), symbolid varchar(20), sugtquantity numeric);
CREATE TABLE glcommodity (symbolid varchar(20), symbol varchar(20), descrip varchar(100), decimalpoint integer);

-- Common: the firm's setup rows read by Ldcommon.ldclasslibrary.getsetupparameters(setupmode, setuptype)
CREATE TABLE setupparameters (firmnumber varchar(20), setupmode integer, setuptype integer, top_dirname varchar(100));

-- ExportCashequivalent
CREATE TABLE tradereportingheader (sebi_fileheader varchar(200), intl_fileidentification varchar(50));
CREATE FUNCTION fn_tradereportingheader() RETURNS TABLE (sebi_fileheader varchar, intl_fileidentification varchar) LANGUAGE sql STABLE
  AS 'SELECT sebi_fileheader, intl_fileidentification FROM tradereportingheader';
-- Oracle calls it as TABLE(FN_TRADEREPORTINGHEADER), without parentheses; the stand-in leaves FROM FN_TRADEREPORTINGHEADER: this view answers that name.
CREATE VIEW fn_tradereportingheader AS SELECT * FROM fn_tradereportingheader();
CREATE SCHEMA integration;
CREATE TABLE integration.datafileformat (ctmid varchar(20), financialyear varchar(9), exchangecode varchar(10), interfacetype integer,
  bfformatcashequity varchar(30), ffformatcashequity varchar(30), directory varchar(200), tmbfcashequityfilename varchar(100), tmffcashequityfilename varchar(100),
  recordtypebfcashequity varchar(10), recordtypeffcashequity varchar(10));
CREATE FUNCTION integration.fn_datafileformatindex() RETURNS TABLE (ctmid varchar, financialyear varchar, exchangecode varchar, interfacetype integer,
  bfformatcashequity varchar, ffformatcashequity varchar, directory varchar, tmbfcashequityfilename varchar, tmffcashequityfilename varchar,
  recordtypebfcashequity varchar, recordtypeffcashequity varchar) LANGUAGE sql STABLE
  AS 'SELECT ctmid, financialyear, exchangecode, interfacetype, bfformatcashequity, ffformatcashequity, directory, tmbfcashequityfilename,
    tmffcashequityfilename, recordtypebfcashequity, recordtypeffcashequity FROM integration.datafileformat ORDER BY ctmid, financialyear, interfacetype';

-- ExportCommodityclientfunds
CREATE TABLE pk_reconciliations (firmnumber varchar(20), exchangecode varchar(10), i_type varchar(2));
CREATE TABLE slfinancialheader (trxkey integer, firmnumber varchar(20), financialyear varchar(9), exchangecode varchar(10));
CREATE TABLE slsessionheader (financialheaderkey integer, division_code varchar(10), session_startdate timestamp);
-- Downstream
CREATE SCHEMA adv;
CREATE TABLE adv.tbl_portfolio_position_history (fund_position_id integer, balance_date date, hy_accountchequeno varchar(20), financialyear integer,
  cashaccount varchar(20), firmnumber varchar(20), branch_id varchar(10), net_shares numeric);
CREATE TABLE adv.tbl_hy_accountcheque (hy_accountchequeno varchar(20), financialyear integer, firmnumber varchar(20), branch_id varchar(10), broker_accno varchar(20));
CREATE TABLE adv.dpa_portfolio_header (cashaccount varchar(20), financialyear integer, firmnumber varchar(20), branch_id varchar(10));
CREATE TABLE adv.tbl_broker_cashaccount (firmnumber varchar(20), branch_id varchar(10), portfoliono varchar(20), brokeracccode varchar(20), scripcode varchar(20));
CREATE TABLE adv.tbl_fund_full_detail (fundid integer, fundcode varchar(20), title varchar(100), investmenttype integer, cost_of_investment numeric,
  period_id integer, firmnumber varchar(20), start_date date, mgmt_fees_perf integer);
CREATE TABLE btbl_period_def (period_id integer, finyear integer, start_date date, end_date date);
CREATE TABLE adv.tbl_fund_management_performance_fees (fund_management_performance_fees_id integer, fund_id integer, period_id integer,
  financed_cost_of_investment numeric, qualifying numeric, hurdle_rate numeric, actual_weight numeric, whole_rule integer, calendar_rule integer,
  high_prior_yr_cost numeric, weight numeric, asset_value numeric, return_needed numeric, mgmt_fees_perf integer, min_max integer, charge_rule integer,
  perf_fee_comp integer, customer varchar(20), inception_rule integer, sdl_tax integer, fee_rule integer, ignore_sec_switch_tax integer);
CREATE TABLE adv.tbl_customer_margin_types (customer_margin_type_id integer, customer_id integer, 守機 varchar(20), scrip varchar(20), violation_type integer,
  contract_effect_date date, customer_custom_days_id integer);
CREATE TABLE adv.tbl_asset_management_fee (asset_man_fee_id integer, firmnumber varchar(20), branchid varchar(10), effectdate date, expirydate date, charging_fee_daily numeric);
CREATE TABLE adv.tbl_daily_pricing_level (daily_pricing_level_id integer, branch_id varchar(10), stock_ex_type varchar(10), segment_id varchar(10));
CREATE TABLE adv.tbl_branch_account (firmnumber varchar(20), broker_accno varchar(20), stock_ex_type varchar(10), segment_id varchar(10), sellonly integer);
CREATE TABLE adv.tbl_investor_nav_quotation (position_id integer, firmnumber varchar(20), branch_id varchar(10), broker_accno varchar(20), balance_date date,
  financialyear integer, securitycode varchar(20), net_shares numeric, clprice numeric);
CREATE TABLE adv.tbl_investor_account_nav_limit (firmnumber varchar(20), branch_id varchar(10), broker_accno varchar(20), balance_date date, financialyear integer,
  net_shares numeric);
-- the close price of each security on a NAV date, one row a security
CREATE VIEW v_stock_price_security_level AS SELECT firmnumber, branch_id, broker_accno, balance_date, financialyear, securitycode, MAX(clprice) clprice
  FROM adv.tbl_investor_nav_quotation GROUP BY firmnumber, branch_id, broker_accno, balance_date, financialyear, securitycode;
-- CashequivalentSummary
CREATE TABLE fdrinfo (firmnumber varchar(20), dg_fdr varchar(2), prev_security varchar(20), cumulative_id varchar(20), lastsavedate date, nscc_principal varchar(20),
  nscc_posting varchar(20), usage_9f varchar(10), trshare_number varchar(20), issuedesc varchar(100), trshare_class varchar(10), mot_class integer, mtndcmv_group varchar(10),
  postnumber varchar(20), fyear varchar(10), transdate varchar(10), transmonth varchar(20), marketmonth varchar(20), marketdate varchar(10), shareholder numeric,
  sharedealer numeric, sharesec numeric, sharebnksec numeric, sharefund numeric, mkt_value numeric, mert varchar(20), dert varchar(10), firmcode varchar(20),
  custodian_id numeric, fdrmarketdate integer, account_id varchar(10), fdr_depositary varchar(2));
CREATE TABLE secmkt (firmnumber varchar(20), commodityfirmnumber varchar(20), postnumber varchar(20), security varchar(20), evaluatedprice numeric, effenddate integer,
  obvalue numeric, shorelimit numeric);
CREATE TABLE security (firmnumber varchar(20), security varchar(20), issuedesc varchar(100), secgroup varchar(10), adrexchratefor_divisor numeric,
  adrexchratefor_multiplyer numeric, effenddate integer, specialproduct varchar(20));
CREATE TABLE firmcode (firmnumber varchar(20), firmcode varchar(20), custodian_id numeric, account_id varchar(10), owner_id varchar(10));
CREATE TABLE commodity_member (firmnumber varchar(20), commodityfirmnumber varchar(20), currency_code varchar(10), custodianid varchar(10));
CREATE TABLE nsccnot (firmnumber varchar(20), nscccontrolnumber varchar(20), action_code varchar(2));
CREATE TABLE ubsnotify (firmnumber varchar(20), commodityfirmnumber varchar(20), account_id varchar(10), accountowner_id numeric, nscc_principal varchar(20),
  nscc_posting varchar(20), nscc_control varchar(20), usage_9f varchar(10), origcontrol_number varchar(20), inactive varchar(1), audit_number varchar(20), transcode varchar(10),
  income_code varchar(2), action_code varchar(2), deposit_date date, dtc_par varchar(20), settle_date date, trans_date date, post_date date, trshare_class varchar(10),
  trshare_number varchar(20), issuedesc varchar(100), no_of_shares numeric, own_shares numeric, lent_shares numeric, borrow_shares numeric, exposure_amt numeric,
  collateral_amt numeric, marginreserve_shares numeric, issuerfirmno varchar(20), ntc_comment varchar(100), chg_user varchar(30), chg_date date, reserve1 varchar(50),
  reserve2 varchar(50), reserve3 varchar(50), reserve4 varchar(50), reserve5 varchar(50), cashreplacement numeric, ec_flag numeric, underlying_shares numeric,
  fmv_fxconversion numeric, fx_rate numeric, orig_transcode varchar(10), delivering_agent varchar(20), parity_unit numeric, gross_amt numeric, commission numeric,
  state_tax numeric, settle_amt numeric, fed_tax numeric, net_amt numeric, repo_rate numeric, new_gross_amt numeric, new_net_amt numeric, nscc_ref_number varchar(20),
  custodian_id numeric, source_account_id varchar(10), source_pdr_code varchar(10), source_pdr_id varchar(20), pdr_code varchar(10), pdr_id varchar(20),
  claim_adj_reason_code varchar(10), dtc_adjusted_income numeric, trade_risk_base_rate numeric, trade_margin_rate numeric, extended_firm_no varchar(20),
  extended_owner_id varchar(10), extended_acct_id varchar(10), record_sequence numeric, demat_account_number varchar(30), proxycard varchar(10), proxyvote varchar(10),
  custodian_account_id varchar(20), custodian_safekeeping_account varchar(30), pointout_entity varchar(20), fdr_depositary varchar(2), dg_fdr varchar(2),
  source_transcode varchar(10), maturity_date date, tips_inflation_factor numeric, tips_principal_amount numeric, supersedes_controln varchar(20));
CREATE TABLE ntc (firmnumber varchar(20), commodityfirmnumber varchar(20), account_id varchar(10), accountowner_id numeric, transdate integer, ishareswithoutntc integer,
  contractnumber varchar(20), controlnumber varchar(20), cash_in_lieu_method varchar(10), ntc_agent varchar(10), trnamt numeric, cpb_model varchar(1), tax_code varchar(2),
  entry_type numeric, origcontrolnumber varchar(20), supersedes_controlnumber varchar(20), nscc_principal varchar(20), nscc_posting varchar(20), usage_9f varchar(10),
  inactive varchar(1), audit_number varchar(20), transcode varchar(10), income_code varchar(2), action_code varchar(2), deposit_date date, dtc_par varchar(20),
  settle_date date, trans_date date, post_date date, trshare_class varchar(10), trshare_number varchar(20), issuedesc varchar(100), no_of_shares numeric, own_shares numeric,
  lent_shares numeric, borrow_shares numeric, exposure_amt numeric, collateral_amt numeric, marginreserve_shares numeric, issuerfirmno varchar(20), ntc_comment varchar(100),
  chg_user varchar(30), chg_date date, reserve1 varchar(50), reserve2 varchar(50), reserve3 varchar(50), reserve4 varchar(50), reserve5 varchar(50), underlying_shares numeric,
  delivering_agent varchar(20), parity_unit numeric, gross_amt numeric, commission numeric, state_tax numeric, settle_amt numeric, fed_tax numeric, net_amt numeric,
  repo_rate numeric, new_gross_amt numeric, new_net_amt numeric, nscc_ref_number varchar(20), custodian_id numeric, source_account_id varchar(10), source_pdr_code varchar(10),
  source_pdr_id varchar(20), pdr_code varchar(10), pdr_id varchar(20), claim_adj_reason_code varchar(10), dtc_adjusted_income numeric, trade_risk_base_rate numeric,
  trade_margin_rate numeric, extended_firm_no varchar(20), extended_owner_id varchar(10), extended_acct_id varchar(10), record_sequence numeric, demat_account_number varchar(30),
  proxycard varchar(10), proxyvote varchar(10), custodian_account_id varchar(20), custodian_safekeeping_account varchar(30), pointout_entity varchar(20), fdr_depositary varchar(2),
  dg_fdr varchar(2), source_transcode varchar(10), maturity_date date, tips_inflation_factor numeric, tips_principal_amount numeric);
-- DebtorCreditorLedgerbalance
CREATE TABLE ac_ledgertx (firmnumber varchar(20), financialyear integer, accountid varchar(20), voucherno varchar(20), voucherdate date,
  vouchertype varchar(5), drcr varchar(1), amount numeric, cancelflag integer, postflag integer);
CREATE TABLE ac_billtx (firmnumber varchar(20), accountid varchar(20), billno varchar(20), billdate integer, paydate integer, drcr varchar(1),
  billamount numeric, cancelflag integer);
CREATE TABLE ac_clientbal (firmnumber varchar(20), accountid varchar(20), drcr varchar(1), amount numeric);
-- SebiBankPledge_unpledge
CREATE TABLE bankpledge_request (firmnumber varchar(20), requestno varchar(20), lineno integer, accountid varchar(20), isin varchar(12), trantype varchar(10),
  quantity numeric, requestdate date, approvaldate date, exchangepledge integer, bankcode varchar(20), enterby varchar(30), remarks varchar(100), status varchar(1));
CREATE TABLE bankpledge_account (firmnumber varchar(20), accountid varchar(20), depository varchar(4), dpid varchar(16), beneficiaryaccno varchar(16), recordstatus varchar(1));
CREATE TABLE pledgebank (firmnumber varchar(20), bankcode varchar(20), bankname varchar(100), dpid varchar(16), clientid varchar(16));
CREATE TABLE isin_master (isin varchar(12), isinname varchar(100));
CREATE TABLE isin_closeprice (isin varchar(12), exchangecode varchar(10), pricedate date, closeprice numeric);

-- SebiBankPledge_unpledge_export
CREATE TABLE slipbook (litemnorm varchar(20), lsliptype varchar(20), lbookno varchar(20), lserialid integer, lserialno integer, p2_rcdcnt integer);
CREATE TABLE xbs (svpcl_dpid varchar(16));

-- SebiClientPledgeexport
CREATE TABLE client1 (party_code varchar(20), firm_n varchar(20));
CREATE TABLE firms (firmnumber varchar(20), seg_fin_year varchar(10), segmentcode varchar(10), exchangecode varchar(10));
CREATE TABLE charges_sheet_n (seg_fin_year varchar(10), firmnumber varchar(20), exchangecode varchar(10), intcode varchar(10), instpayoutid varchar(20));
CREATE TABLE institution (instpayoutid varchar(20), instname varchar(100));
CREATE TABLE ac_step_rev_log (steptypecode varchar(20), seg_fin_year varchar(10), last_n integer, step_n integer, create_by varchar(30), create_dt timestamp, modify_dt timestamp);
-- Agtsdigitalclifilter
CREATE TABLE customer_selection (customer_code varchar(20), custom_subbroker varchar(20), net_quantity numeric(18,3), transaction_type varchar(5),
  exchange_shortname varchar(20), book_shortname varchar(20), settlement_no numeric(10), firm_number varchar(5), transaction_date date,
  series_code varchar(10), scrip_code varchar(20));
CREATE TABLE scrips_selected (exchange_shortname varchar(20), book_shortname varchar(20), settlement_no numeric(10), transaction_date date,
  series_code varchar(10), scrip_code varchar(20), firm_number varchar(5));
CREATE TABLE client_nonintegrated (client_code varchar(20), client_name varchar(75), dealer_code varchar(20), dealer_name varchar(50),
  custom_subbroker varchar(20), pan_number varchar(15), net_quantity numeric(18,3), exchange_shortname varchar(20), book_shortname varchar(20),
  settlement_no numeric(10), firm_number varchar(5), transaction_type varchar(5), transaction_date date);
CREATE TABLE client_master (customer_code varchar(20), client_name varchar(75), dealer_code varchar(20), dealer_name varchar(50),
  custom_subbroker varchar(20), pan_number varchar(15), email_id varchar(100), incomeholder varchar(1), firm_number varchar(5), user_id varchar(30),
  digital_flag varchar(1));
CREATE TABLE branch_code_master (branch_code varchar(20), branch_name varchar(100), encoded_key varchar(32), firm_number varchar(5), entity_id varchar(1),
  finyear varchar(6));
CREATE TABLE firm_master (firm_number varchar(5), firm_name varchar(100));

-- globalnetoutstandingposition
CREATE TABLE SCRIP3 (SEBIEXCSEG varchar(5), SETTNO varchar(10), SETTTYPE varchar(5), SETTLEMENTNO varchar(10), SETTLEMENTTYPE varchar(5), SETTLEMENTTYPETXT varchar(30),
  FIRMNO varchar(5), CURRENCY varchar(5), PRODUCT varchar(20), INSTRUMENT varchar(20), SERIES varchar(5), PARTYCODE varchar(20), QUANTITYBOUGHT numeric,
  QUANTITYSOLD numeric, RTOT numeric, STOT numeric, FINVALUE numeric, FINEXCHSEGBRANCH varchar(10), BOOKTYPE varchar(2), TRADEDATE date, BRANCHCD varchar(10));
CREATE TABLE SCRIP2 (SEBIEXCSEG varchar(5), SETTNO varchar(10), SETTTYPE varchar(5), SETTLEMENTNO varchar(10), SETTLEMENTTYPE varchar(5), SETTLEMENTTYPETXT varchar(30),
  FIRMNO varchar(5), CURRENCY varchar(5), PRODUCTCODE varchar(2), INSTRUMENT varchar(20), SERIES varchar(5), PARTYCODE varchar(20), QUANTITYBOUGHT numeric,
  QUANTITYSOLD numeric, RTOT numeric, STOT numeric, FINVALUE numeric, FINEXCHSEGBRANCH varchar(10), BOOKTYPE varchar(2), TRADEDATE date, BRANCHCD varchar(10),
  OPTIONTYPE varchar(2), STRIKEPRICE numeric, EXPIRYDATE date, DELTARATE numeric, NOTIONALRATE numeric, PAYOUTOBLIGATION numeric, RATEBOUGHT numeric,
  QUANTITYBOUGHTF numeric, CONTRATE numeric, AUCTIONTAG varchar(2));
CREATE TABLE SCRIP1 (SEBIEXCSEG varchar(5), SETTNO varchar(10), SETTTYPE varchar(5), SETTLEMENTNO varchar(10), SETTLEMENTTYPE varchar(5), SETTLEMENTTYPETXT varchar(30),
  FIRMNO varchar(5), CURRENCY varchar(5), PRODUCT varchar(20), PRODUCTCODE varchar(2), INSTRUMENT varchar(20), SYMBOL varchar(20), SERIES varchar(5),
  PARTYCODE varchar(20), BFQTY numeric, BFAMT numeric, FINEXCHSEGBRANCH varchar(10), FINYEAR varchar(6), BOOKTYPE varchar(2), BFPOSITION varchar(10),
  TRADEDATE date, OPTIONTYPE varchar(2), STRIKEPRICE numeric, EXPIRYDATE date, DELTARATE numeric);
CREATE TABLE PARAM (PARTYCODE varchar(20), SCRIP_CD varchar(20), BRCD varchar(10), HOCLIENTCODE varchar(20), PRCD varchar(10), CLIENT_TYPE varchar(5), FIRMNO varchar(5));
CREATE TABLE CUSTODIAN (PARTYCODE varchar(20), FIRMNO varchar(5));
CREATE TABLE CLIENT (CL_CODE varchar(20), PARTY_NAME varchar(75), PAN varchar(15), EBICLIENT varchar(2), CLIENTROWSTATUS varchar(2), STATUS varchar(2),
  FAMILYHEAD varchar(20), BRANCH_CD varchar(10), PARTYTYPE varchar(30), NONEMAIL varchar(1), EMAILID varchar(100), USERID varchar(30),
  clientcode varchar(20), clientname varchar(100), penno varchar(10), party_code varchar(20));
CREATE TABLE OSBAL (EXCHANGE varchar(5), OSCUSTCD varchar(5), FIRMNO varchar(5), INSTRUMENT varchar(20), SYMBOL varchar(20), SERIES varchar(5), PARTYCODE varchar(20),
  CUSTODIANCODE varchar(20), BRANCHCD varchar(10), DR varchar(2), TOTQTY numeric, DUEQTY numeric, AMT numeric, PRODUCT varchar(10), FIFOIPLAPPL varchar(1),
  OPTIONTYPE varchar(2), EXERCISEPRICE numeric, EXPIRYDATE date, TRADEDATE date);
CREATE TABLE NEWPOSITION (EXCSEG varchar(5), FIRMNO varchar(5), PRODUCT varchar(2), INSTRUMENT varchar(20), SERIES varchar(5), BRCD varchar(10), ACTIVEBFSTATUS varchar(1),
  TOTBOUGHT numeric, TOTSOLD numeric, DEBIT numeric, CREDIT numeric, BFAMT numeric, CUSTODIAN varchar(20), BFPOSITION varchar(10));
CREATE TABLE SUB_BROKER (BRANCHCD varchar(10), USERID varchar(30), BROKER varchar(5));
CREATE TABLE SAUDA (BRANCHCD varchar(10), BROKER varchar(5));
-- CommodityClientFunds (tables reached through the database link @testdbdrl, which the stand-in maps to this database)
CREATE TABLE sqlaccess (procedid integer, ucc varchar(20));
CREATE TABLE omntype (firmnumber varchar(20), omntypecode varchar(20), operation varchar(20), "SHARE" varchar(1), reconciledbalanceonly varchar(1),
  includeratevalidation integer, marginenablerev integer);
CREATE TABLE ms_cs_bulk_share (firmnumber varchar(20), accountno varchar(20), branchno varchar(20), commoditycode varchar(20), datatype varchar(1),
  qty_in numeric, qty_out numeric, pridat varchar(20));
CREATE TABLE ms_cs_bulk_money (firmnumber varchar(20), accountno varchar(20), branchno varchar(20), datatype varchar(1), qty_in numeric, qty_out numeric,
  commoditycode varchar(20));
CREATE TABLE drf (id numeric, firmnumber varchar(20), accountno varchar(20), branchno varchar(20), refno varchar(20), operation varchar(20), reference varchar(30),
  financialyear integer, transactiondate timestamp, transactiontime varchar(8), operationapprovaltime varchar(20), procd timestamp, premark varchar(20),
  statusmatch varchar(1), courierretstatus varchar(10), uccregistered integer, exchangecode varchar(10), amtblock numeric, amountdue numeric, commission numeric,
  field1 varchar(30), field2 varchar(30), field5 varchar(30), field6 varchar(30), field7 varchar(30), field8 varchar(30), field9 varchar(30),
  rate1 numeric, rate2 numeric, rate3 numeric, rate4 numeric, rate5 numeric, rate6 numeric, instclient integer, daytodaypledge integer);
CREATE TABLE bodrf (firmnumber varchar(20), accountno varchar(20), refno varchar(20), reference varchar(30), transactiondate timestamp, statusmatch varchar(1),
  uccregistered integer, tbktime varchar(20), audittime varchar(20), branchno varchar(20), operation varchar(20), instclient integer);
CREATE TABLE bo (firmnumber varchar(20), accountno varchar(20), group1 varchar(30), family varchar(20), subfamily varchar(20), dealer varchar(20), curdealer varchar(20),
  teamleader varchar(20), introducer varchar(20), relationshipcode varchar(20));
CREATE TABLE trade (firmnumber varchar(20), accountno varchar(20), branchno varchar(20), financialyear integer, client_name varchar(100), firm varchar(20),
  nric_no varchar(30), status varchar(10), stampdutyexempted_id varchar(20), uccregistered integer);
CREATE TABLE client_details (firmnumber varchar(20), accountno varchar(20));
CREATE TABLE procdate (firmnumber varchar(20), refno varchar(20), procdate timestamp);
CREATE TABLE there (firmnumber varchar(20), accountno varchar(20), validuntil timestamp, procd timestamp);
CREATE TABLE segmentactivation (firmnumber varchar(20), accountno varchar(20), activated integer);
CREATE TABLE udic_bentosstk (firmnumber varchar(20), accountfrom varchar(20), cs_code varchar(20), tradedate timestamp, marginbenrcvtype varchar(20),
  courierretstatus varchar(10), pridat timestamp, returnref varchar(20), distributedunits numeric);
CREATE SCHEMA IF NOT EXISTS locallibrary;
-- 'Y' when a deposit/withdrawal request's rates are valid: it has an id, at least one of its six rates is above zero, none is negative,
-- and each rate basis it names (field5..field9) is a number.
CREATE FUNCTION locallibrary.fnisvaliddrlrates(p_rate1 numeric, p_rate2 numeric, p_rate3 numeric, p_rate4 numeric, p_rate5 numeric, p_rate6 numeric,
  p_field5 varchar, p_field6 varchar, p_field7 varchar, p_field8 varchar, p_field9 varchar, p_id numeric) RETURNS varchar LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE
  lnRate numeric;
  lcField varchar;
BEGIN
  IF p_id IS NULL OR GREATEST(p_rate1, p_rate2, p_rate3, p_rate4, p_rate5, p_rate6) IS NULL OR GREATEST(p_rate1, p_rate2, p_rate3, p_rate4, p_rate5, p_rate6) <= 0 THEN
    RETURN 'N';
  END IF;
  FOREACH lnRate IN ARRAY ARRAY[p_rate1, p_rate2, p_rate3, p_rate4, p_rate5, p_rate6] LOOP
    IF lnRate < 0 THEN RETURN 'N'; END IF;
  END LOOP;
  FOREACH lcField IN ARRAY ARRAY[p_field5, p_field6, p_field7, p_field8, p_field9] LOOP
    IF coalesce(trim(lcField), '') <> '' AND trim(lcField) !~ '^-?[0-9]+(\.[0-9]+)?$' THEN RETURN 'N'; END IF;
  END LOOP;
  RETURN 'Y';
END $$;
-- The money a processed request keeps on hold: nothing once released (field1 'RELEASED'), for a margin amount or a margin transfer ('MT');
-- the blocked amount when one was blocked; else, once processed, the amount due with its commission.
CREATE FUNCTION amtblock_hold(p_operation varchar, p_reference varchar, p_amtblock numeric, p_procd timestamp, p_amountdue numeric, p_commission numeric,
  p_field1 varchar) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE
    WHEN upper(coalesce(p_field1, '')) = 'RELEASED' OR upper(coalesce(p_reference, '')) = 'MARGINAMT' OR upper(coalesce(p_operation, '')) = 'MT' THEN 0
    WHEN coalesce(p_amtblock, 0) <> 0 THEN p_amtblock
    WHEN p_procd IS NOT NULL THEN coalesce(p_amountdue, 0) + coalesce(p_commission, 0)
    ELSE 0 END
$$;

-- BseClientFunds: reads the CommodityClientFunds tables above and the client master ac_codetx (JalletroLedgerbalance), with the columns it adds
-- in place: ac_codetx.firmnumber, ms_cs_bulk_money.commoditycode, drf.instclient/daytodaypledge, bodrf.branchno/operation/instclient.
-- Sebipledgedigitalclifilter
CREATE TABLE cidb_trx_trxfile (cti_txn_myalias varchar(20), cti_txn_clienttypeid varchar(10), cti_txn_clientcode varchar(20), cti_txn_scripcode varchar(20),
  cti_txn_tradedquantity numeric, cti_txn_settlementno varchar(20), cti_txn_settlementtype varchar(10), cti_txn_sequenceno integer, cti_txn_trxtypecode varchar(10),
  cti_txn_trxno varchar(20), cti_txn_txndate date, cti_txn_billflag integer, cti_txn_confirmstatus integer, stampedbuyratio numeric,
  cti_trx_myalias varchar(20), cti_trx_clienttypeid varchar(10), cti_trx_clientcode varchar(20), cti_trx_scripcode varchar(20), cti_trx_quantity numeric,
  cti_trx_settlementno varchar(20), cti_trx_settlementtype varchar(10), cti_trx_sequenceno integer, cti_trx_trxtypecode varchar(10), cti_trx_trxno varchar(20),
  cti_trx_txndate date, cti_trx_confirmstatus integer, cti_trx_dptrxno varchar(20),
  cti_alc_credit numeric, cti_alc_myalias varchar(20), cti_alc_clienttypeid varchar(10), cti_alc_clientcode varchar(20), cti_alc_scripcode varchar(20),
  cti_alc_financialyear integer, cti_alc_settlementno varchar(20), cti_alc_settlementtype varchar(10), cti_alc_trxtypecode varchar(10));
CREATE TABLE cidb_trn_ptyinfo (cti_pty_clienttypeid varchar(10), cti_pty_clientcode varchar(20), cti_pty_holderclientcode varchar(20), cti_pty_holderclienttypeid varchar(10),
  cti_pty_holderind varchar(1), cti_pty_settlementno varchar(20), cti_pty_workertypecode varchar(10), cti_pty_bbocode varchar(20),
  ssb_cli_subbrokercode varchar(20), ssb_cli_familycode varchar(20), ssb_cli_subfamilycode varchar(20), ssb_cli_dealer varchar(20), ssb_cli_curdealer varchar(20),
  ssb_cli_teamleader varchar(20), ssb_cli_relatemgrcode varchar(20), ssb_cli_brokercode varchar(20), branchho varchar(20));
CREATE TABLE cidb_trn_clients (clienttype varchar(10), clientcode varchar(20), beneficiaryno varchar(20), clientno varchar(20), dateasclient date, dateofdeactivation date,
  clientactivedate date, closurestatus integer, status varchar(10), deactivationind integer, client_name varchar(100));
CREATE TABLE cidb_trn_bankinf (cti_pbk_clienttypeid varchar(10), cti_pbk_clientcode varchar(20), cti_pbk_recordstatus varchar(1), cti_pbk_settlementno varchar(20),
  cti_pbk_dpid varchar(20), cti_pbk_dptypecode varchar(10), cti_pbk_beneficiaryaccno varchar(20), cti_pbk_workertypecode varchar(10));
CREATE TABLE cidb_trn_dpmast (dpm_dpcode varchar(20), dpm_dpname varchar(100), cti_dpd_dptypecode varchar(10));
CREATE TABLE cidb_mst_mcshmst (cti_mcw_dpid varchar(20), cti_mcw_dptypecode varchar(10), cti_mcw_benaccno varchar(20), mcw_finyear integer,
  cti_mcw_beneficiaryaccno varchar(20), cti_mcw_clientid varchar(20), cti_mcw_clientbo varchar(10));
CREATE TABLE cidb_mst_txnmstr (id varchar(40), cti_dpd_benaccountopendate date, brokerid integer, ci_dpd_prefbenaccnoc varchar(20));
CREATE TABLE cidb_trn_dpstmst (cti_dps_serialno integer, cti_dps_clientcode varchar(20), cti_dps_scripcode varchar(20), cti_dps_bouploadstatus varchar(20),
  cti_dps_status varchar(1), cti_dps_recordstatus integer);
CREATE TABLE cidb_trn_digitalsign (cti_dtb_savedsignature text, cti_dtb_dptypecode varchar(10), cti_dtb_dpid varchar(20), cti_dtb_clientcode varchar(20),
  cti_dtb_clienttypeid varchar(10), cti_dtb_workertypecode varchar(10), cti_dtb_beneficiaryaccno varchar(20), cti_dtb_requestnumber integer, cti_dtb_status varchar(1),
  cti_dtb_recordstatus varchar(1), cti_dtb_sendtoda varchar(3));
CREATE TABLE cidb_mst_bbomst (is_id varchar(20));
CREATE TABLE cidb_mst_exccircular (exc_settlementtype varchar(10), excclearingbroker integer, exc_isin varchar(20), exc_trxtypecode varchar(10), exc_dpcode varchar(20),
  exc_benaccno varchar(20), exc_validfrom date, exc_validto date);

-- ClientPledgereport (also reads cidb_trn_clients, cidb_trn_ptyinfo, cidb_trn_bankinf, cidb_trn_dpmast, cidb_mst_mcshmst, cidb_trn_digitalsign,
-- cidb_trn_dpstmst and cidb_mst_exccircular above)
CREATE TABLE cidb_trn_pledgemst (firmnumber varchar(20), financialyear integer, pledge_refno varchar(20), party_code varchar(20), pledgee_acct_code varchar(20),
  holdingcode varchar(5), isin varchar(20), pledgeqty numeric, pledgedate date, closuredate date, dpid varchar(20), pledgee_boid varchar(20), accounttype varchar(10),
  status varchar(1), econfirm integer, segment varchar(10), branchho varchar(20), clienttype varchar(10), exportflag integer);
CREATE TABLE cidb_trn_cliholding (firmnumber varchar(20), financialyear integer, client_code varchar(20), isin varchar(20), holdqty numeric, accounttype varchar(10), holddate date);
CREATE TABLE cidb_trn_pledgerecon (firmnumber varchar(20), refno varchar(20), accountno varchar(20), isin varchar(20), qty numeric, holdingcode varchar(5), dpid varchar(20),
  pledgee_boid varchar(20), segment varchar(10), transactiondate date, reference varchar(30), field2 varchar(30), statusmatch varchar(1));
CREATE TABLE cidb_mst_holdingtype (firmnumber varchar(20), holdingcode varchar(5), description varchar(100), status varchar(1), exportenabled integer,
  reconciledbalanceonly varchar(1), marginenablerev integer, "SHARE" varchar(1), operation varchar(20), includeratevalidation integer, omntypecode varchar(20));
CREATE TABLE cidb_mst_isinmst (isin varchar(20), scripname varchar(100), isinstatus varchar(10), isintype varchar(5), firmnumber varchar(20), listingdate date,
  delistdate date, haircut numeric);
CREATE TABLE cidb_trn_bentopool (firmnumber varchar(20), accountfrom varchar(20), isin varchar(20), qty numeric, tradedate date, pridat date, returnref varchar(20),
  courierretstatus varchar(5), marginbenrcvtype varchar(10));
CREATE TABLE cidb_trn_segmentactivation (firmnumber varchar(20), clientcode varchar(20), segment varchar(10), activated integer);
CREATE TABLE cidb_mst_firmdetails (firmnumber varchar(20), finyear varchar(10), firmcode varchar(20), firmname varchar(100), status varchar(10), procdate date);

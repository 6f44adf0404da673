-- jalletro: the tables, views and functions the reports read, in PostgreSQL's dialect (the stand-in for the Oracle schema).
-- Loaded afresh by db/start after stubs/Oracle.ManagedDataAccess/oracle.sql.

-- Common: file statistics recorded by Ldcommon.ldclasslibrary.setUserImportFilesstat
CREATE TABLE userimportfilesstat (statid integer PRIMARY KEY, firmnumber varchar(20), userid varchar(30), processdate timestamp, filetype varchar(20),
  filename varchar(500), separator varchar(5), qualifier varchar(5), headerrows integer, totalrecords bigint, processedrecords bigint, filesize bigint,
  filedate timestamp, errorrecords integer, totalamount numeric);

-- JalletroLedgerbalance
CREATE TABLE sd_flttx (firmnumber varchar(20), accountid varchar(20), symbol varchar(20), sugtquantity numeric, sdsalquantity numeric);
CREATE TABLE ac_codetx (accountid varchar(20), cliname varchar(100), dealer_team varchar(20), faid varchar(20), plcode varchar(20), activestatus integer, branchid varchar(20),
  family varchar(20), subfamily varchar(20), dealer varchar(20), curdealer varchar(20), teamleader varchar(20), introducer varchar(20), relationshipcode varchar(20));
CREATE TABLE glsymbole (symbol varchar(20), symbolid varchar(20), decimalpoint integer, class varchar(10));
CREATE TABLE fa_codetx (faid varchar(20), faname varchar(100));
CREATE TABLE ms_bondane (symbol varchar(20), floatstatus varchar(5));
CREATE TABLE sd_pricetx (symbol varchar(20), financialyear integer, pricedate date);
CREATE TABLE pldetail (plcode varchar(20), activestatus integer, plstype varchar(5));
CREATE TABLE em_rmaecl (firmnumber varchar(20), accountid varchar(20), symbolid varchar(20), sugtquantity numeric);
CREATE TABLE glcommodity (symbolid varchar(20), symbol varchar(20), descrip varchar(100), decimalpoint integer);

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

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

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
  ssb_cli_teamleader varchar(20), ssb_cli_relatemgrcode varchar(20), ssb_cli_brokercode varchar(20));
CREATE TABLE cidb_trn_clients (clienttype varchar(10), clientcode varchar(20), beneficiaryno varchar(20), clientno varchar(20), dateasclient date, dateofdeactivation date,
  clientactivedate date, closurestatus integer, status varchar(10), deactivationind integer);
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

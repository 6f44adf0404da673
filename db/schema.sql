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
-- The ben-to-pool part and the day-to-day refno check name BseClientFunds's tables (its texts are shared): defined as CommodityClientFunds defines them.
CREATE TABLE IF NOT EXISTS omntype (firmnumber varchar(20), omntypecode varchar(20), operation varchar(20), "SHARE" varchar(1), reconciledbalanceonly varchar(1),
  includeratevalidation integer, marginenablerev integer);
CREATE TABLE IF NOT EXISTS ms_cs_bulk_share (firmnumber varchar(20), accountno varchar(20), branchno varchar(20), commoditycode varchar(20), datatype varchar(1),
  qty_in numeric, qty_out numeric, pridat varchar(20));
CREATE TABLE IF NOT EXISTS bodrf (firmnumber varchar(20), accountno varchar(20), refno varchar(20), reference varchar(30), transactiondate timestamp, statusmatch varchar(1),
  uccregistered integer, tbktime varchar(20), audittime varchar(20), branchno varchar(20), operation varchar(20), instclient integer);
CREATE TABLE IF NOT EXISTS trade (firmnumber varchar(20), accountno varchar(20), branchno varchar(20), financialyear integer, client_name varchar(100), firm varchar(20),
  nric_no varchar(30), status varchar(10), stampdutyexempted_id varchar(20), uccregistered integer);
CREATE TABLE IF NOT EXISTS udic_bentosstk (firmnumber varchar(20), accountfrom varchar(20), cs_code varchar(20), tradedate timestamp, marginbenrcvtype varchar(20),
  courierretstatus varchar(10), pridat timestamp, returnref varchar(20), distributedunits numeric);

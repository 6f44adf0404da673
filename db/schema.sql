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
CREATE TABLE client (clientcode varchar(20), clientname varchar(100), penno varchar(10), party_code varchar(20));
CREATE TABLE client1 (party_code varchar(20), firm_n varchar(20));
CREATE TABLE firms (firmnumber varchar(20), seg_fin_year varchar(10), segmentcode varchar(10), exchangecode varchar(10));
CREATE TABLE charges_sheet_n (seg_fin_year varchar(10), firmnumber varchar(20), exchangecode varchar(10), intcode varchar(10), instpayoutid varchar(20));
CREATE TABLE institution (instpayoutid varchar(20), instname varchar(100));
CREATE TABLE ac_step_rev_log (steptypecode varchar(20), seg_fin_year varchar(10), last_n integer, step_n integer, create_by varchar(30), create_dt timestamp, modify_dt timestamp);

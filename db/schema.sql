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
  FAMILYHEAD varchar(20), BRANCH_CD varchar(10), PARTYTYPE varchar(30), NONEMAIL varchar(1), EMAILID varchar(100), USERID varchar(30));
CREATE TABLE OSBAL (EXCHANGE varchar(5), OSCUSTCD varchar(5), FIRMNO varchar(5), INSTRUMENT varchar(20), SYMBOL varchar(20), SERIES varchar(5), PARTYCODE varchar(20),
  CUSTODIANCODE varchar(20), BRANCHCD varchar(10), DR varchar(2), TOTQTY numeric, DUEQTY numeric, AMT numeric, PRODUCT varchar(10), FIFOIPLAPPL varchar(1),
  OPTIONTYPE varchar(2), EXERCISEPRICE numeric, EXPIRYDATE date, TRADEDATE date);
CREATE TABLE NEWPOSITION (EXCSEG varchar(5), FIRMNO varchar(5), PRODUCT varchar(2), INSTRUMENT varchar(20), SERIES varchar(5), BRCD varchar(10), ACTIVEBFSTATUS varchar(1),
  TOTBOUGHT numeric, TOTSOLD numeric, DEBIT numeric, CREDIT numeric, BFAMT numeric, CUSTODIAN varchar(20), BFPOSITION varchar(10));
CREATE TABLE SUB_BROKER (BRANCHCD varchar(10), USERID varchar(30), BROKER varchar(5));
CREATE TABLE SAUDA (BRANCHCD varchar(10), BROKER varchar(5));

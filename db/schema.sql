-- jalletro: the tables, views and functions the reports read, in PostgreSQL's dialect (the stand-in for the Oracle schema).
-- Loaded afresh by db/start after stubs/Oracle.ManagedDataAccess/oracle.sql.

-- Common: file statistics recorded by Ldcommon.ldclasslibrary.setUserImportFilesstat
CREATE TABLE userimportfilesstat (statid integer PRIMARY KEY, firmnumber varchar(20), userid varchar(30), processdate timestamp, filetype varchar(20),
  filename varchar(500), separator varchar(5), qualifier varchar(5), headerrows integer, totalrecords bigint, processedrecords bigint, filesize bigint,
  filedate timestamp, errorrecords integer, totalamount numeric);

-- JalletroLedgerbalance
CREATE TABLE sd_flttx (firmnumber varchar(20), accountid varchar(20), symbol varchar(20), sugtquantity numeric, sdsalquantity numeric);
CREATE TABLE ac_codetx (accountid varchar(20), cliname varchar(100), dealer_team varchar(20), faid varchar(20), plcode varchar(20), activestatus integer, branchid varchar(20),
  family varchar(20), subfamily varchar(20), dealer varchar(20), curdealer varchar(20), teamleader varchar(20), introducer varchar(20), relationshipcode varchar(20),
  firmnumber varchar(20));
CREATE TABLE glsymbole (symbol varchar(20), symbolid varchar(20), decimalpoint integer, class varchar(10));
CREATE TABLE fa_codetx (faid varchar(20), faname varchar(100));
CREATE TABLE ms_bondane (symbol varchar(20), floatstatus varchar(5));
CREATE TABLE sd_pricetx (symbol varchar(20), financialyear integer, pricedate date);
CREATE TABLE pldetail (plcode varchar(20), activestatus integer, plstype varchar(5));
CREATE TABLE em_rmaecl (firmnumber varchar(20), accountid varchar(20), symbolid varchar(20), sugtquantity numeric);
CREATE TABLE glcommodity (symbolid varchar(20), symbol varchar(20), descrip varchar(100), decimalpoint integer);

-- DebtorCreditorLedgerbalance
CREATE TABLE ac_ledgertx (firmnumber varchar(20), financialyear integer, accountid varchar(20), voucherno varchar(20), voucherdate date,
  vouchertype varchar(5), drcr varchar(1), amount numeric, cancelflag integer, postflag integer);
CREATE TABLE ac_billtx (firmnumber varchar(20), accountid varchar(20), billno varchar(20), billdate integer, paydate integer, drcr varchar(1),
  billamount numeric, cancelflag integer);
CREATE TABLE ac_clientbal (firmnumber varchar(20), accountid varchar(20), drcr varchar(1), amount numeric);

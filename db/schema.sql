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

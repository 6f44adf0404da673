-- jalletro: the tables, views and functions the reports read, in PostgreSQL's dialect (the stand-in for the Oracle schema).
-- Loaded afresh by db/start after stubs/Oracle.ManagedDataAccess/oracle.sql.

-- Common: file statistics recorded by Ldcommon.ldclasslibrary.setUserImportFilesstat
CREATE TABLE userimportfilesstat (statid integer PRIMARY KEY, firmnumber varchar(20), userid varchar(30), processdate timestamp, filetype varchar(20),
  filename varchar(500), separator varchar(5), qualifier varchar(5), headerrows integer, totalrecords bigint, processedrecords bigint, filesize bigint,
  filedate timestamp, errorrecords integer, totalamount numeric);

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

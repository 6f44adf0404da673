-- Part of the Oracle stand-in: Oracle built-ins that PostgreSQL lacks after ora2pg's conversion. Loaded before db/schema.sql.
CREATE FUNCTION to_date(timestamptz, text) RETURNS date LANGUAGE sql IMMUTABLE AS 'SELECT $1::date';
CREATE FUNCTION to_date(timestamp, text) RETURNS date LANGUAGE sql IMMUTABLE AS 'SELECT $1::date';
CREATE FUNCTION to_date(date, text) RETURNS date LANGUAGE sql IMMUTABLE AS 'SELECT $1';
-- CommodityClientFunds: Oracle's date minus date is a number of days; after ora2pg a date minus a truncated date is an interval compared with 0.
CREATE FUNCTION oracle_interval_ge_days(interval, numeric) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT extract(epoch FROM $1) / 86400 >= $2';
CREATE OPERATOR >= (LEFTARG = interval, RIGHTARG = numeric, FUNCTION = oracle_interval_ge_days);

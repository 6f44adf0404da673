-- Part of the Oracle stand-in: Oracle built-ins that PostgreSQL lacks after ora2pg's conversion. Loaded before db/schema.sql.
CREATE FUNCTION to_date(timestamptz, text) RETURNS date LANGUAGE sql IMMUTABLE AS 'SELECT $1::date';
CREATE FUNCTION to_date(timestamp, text) RETURNS date LANGUAGE sql IMMUTABLE AS 'SELECT $1::date';
CREATE FUNCTION to_date(date, text) RETURNS date LANGUAGE sql IMMUTABLE AS 'SELECT $1';
-- CashequivalentSummary (NVL(NTC.CUSTODIAN_ID,00) = COMMODITY_MEMBER.CUSTODIANID): Oracle compares a number with a string by converting the string to a number.
CREATE FUNCTION ora_numeric_eq_text(numeric, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = $2::numeric';
CREATE OPERATOR = (LEFTARG = numeric, RIGHTARG = text, FUNCTION = ora_numeric_eq_text);
-- globalnetoutstandingposition: Oracle compares a character column with a number by converting the column (SCRIP3.SETTNO >= 5).
CREATE FUNCTION ora_eq(text, numeric) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1::numeric = $2';
CREATE FUNCTION ora_ge(text, numeric) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1::numeric >= $2';
CREATE FUNCTION ora_le(text, numeric) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1::numeric <= $2';
CREATE OPERATOR = (LEFTARG = text, RIGHTARG = numeric, FUNCTION = ora_eq);
CREATE OPERATOR >= (LEFTARG = text, RIGHTARG = numeric, FUNCTION = ora_ge);
CREATE OPERATOR <= (LEFTARG = text, RIGHTARG = numeric, FUNCTION = ora_le);
-- CommodityClientFunds: Oracle's date minus date is a number of days; after ora2pg a date minus a truncated date is an interval compared with 0.
CREATE FUNCTION oracle_interval_ge_days(interval, numeric) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT extract(epoch FROM $1) / 86400 >= $2';
CREATE OPERATOR >= (LEFTARG = interval, RIGHTARG = numeric, FUNCTION = oracle_interval_ge_days);

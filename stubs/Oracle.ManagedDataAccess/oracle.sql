-- Part of the Oracle stand-in: Oracle built-ins that PostgreSQL lacks after ora2pg's conversion. Loaded before db/schema.sql.
CREATE FUNCTION to_date(timestamptz, text) RETURNS date LANGUAGE sql IMMUTABLE AS 'SELECT $1::date';
CREATE FUNCTION to_date(timestamp, text) RETURNS date LANGUAGE sql IMMUTABLE AS 'SELECT $1::date';
CREATE FUNCTION to_date(date, text) RETURNS date LANGUAGE sql IMMUTABLE AS 'SELECT $1';

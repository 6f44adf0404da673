using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    /// <summary>The login's globals and the open connection that the host hands to every report, with the common helpers.</summary>
    public class ldclasslibrary
    {
        /// <summary>
        /// Agtsdigitalclifilter disposes this connection and sets it to null on every exit, so any
        /// later call sees null here.
        /// </summary>
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter;
        public string gcErrormessage = string.Empty;
        public string gcFirmnumber = string.Empty;
        public string gcFinancialyear = string.Empty;
        public int gnFinancialyear;
        public string gcBranchid = string.Empty;
        public string gcBranchcode = string.Empty;
        public string gcUserid = string.Empty;
        public string gcLoginipaddress = string.Empty;
        public int gnSubho;
        public int gnIndividuallogin;
        public string[] gaSubbranchho = new string[0];
        public string[] gaSubbranchcode = new string[0];
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnCurDealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;
        private static readonly string mcErrorlogfile = Path.Combine(AppContext.BaseDirectory, "ErrorLog.txt");

        /// <summary>Appends one entry to the error log file.</summary>
        public void WriteToErrorLog(string tcSource, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcUser, string tcSql)
        {
            // Each entry is a header line of time, source, firm and user, then the message, stack
            // trace and SQL, closed by 60 dashes. The file is created if missing, and a failed
            // write throws to the caller.
            File.AppendAllText(mcErrorlogfile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + tcSource + " | " + tcFirmnumber + " | " + tcUser + Environment.NewLine
                + tcMessage + Environment.NewLine + tcStacktrace + Environment.NewLine + tcSql + Environment.NewLine + new string('-', 60) + Environment.NewLine);
        }

        // The column each client-filter mode stands for, in the queries that use it.
        private static readonly Dictionary<int, string> moFiltercolumns = new Dictionary<int, string>
        {
            { 24, "CLIENT_CODE" },
            { 25, "CM1.PARTY_CODE" },
            { 26, "cli_mst.BeneficiaryNo" },
            { 39, "cli_mst.ClientNo" },
            { 1, "client_master.customer_code" },
            { 2, "customer_selection.customer_code" },
            { 8, "client_nonintegrated.client_code" },
        };

        /// <summary>Turns a comma-separated list into " AND column IN ('a','b')" for the column of the mode, or "".</summary>
        public string Inputstringsplitter(string tcInput, int tnMode)
        {
            // Example: " a, b ,,c'd" with mode 1 gives " AND client_master.customer_code IN
            // ('a','b','c''d')". Null or blank input, or a mode missing from the map, gives "".
            string lcValues = Quotedlist((tcInput ?? string.Empty).Split(','));
            if (lcValues == string.Empty || !moFiltercolumns.ContainsKey(tnMode))
            {
                return string.Empty;
            }
            return " AND " + moFiltercolumns[tnMode] + " IN (" + lcValues + ")";
        }

        // The non-blank values, trimmed, as SQL literals: 'a','b' (or "" when there is none).
        private static string Quotedlist(IEnumerable<string> taValues)
        {
            var loValues = new List<string>();
            foreach (string lcValue in taValues)
            {
                if (!string.IsNullOrWhiteSpace(lcValue))
                {
                    loValues.Add("'" + lcValue.Trim().Replace("'", "''") + "'");
                }
            }
            return string.Join(",", loValues);
        }

        // A second argument of Loginoperatorfilter that names a relation instead of a column: how the table's clients are found in it
        // ({0} the table filtered, {1} the login's codes).
        private static readonly Dictionary<string, string> moLoginrelations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "PARAM", "{0}.CL_CODE IN (SELECT PARAM.PARTYCODE FROM PARAM WHERE PARAM.BRCD IN ({1}))" },
        };

        /// <summary>The login's sub-broker/branch restriction on tcTable as " AND ..." (mode 1), or "" for a head-office login (no branch code).
        /// tcColumn is the table's sub-broker column, or a relation holding the client's branch; tlSubho takes a sub-HO login's branches.</summary>
        public string Loginoperatorfilter(string tcTable, string tcColumn, int tnMode, bool tlSubho)
        {
            // A sub-HO login asked with tlSubho uses its sub-branch list, with null counting as
            // empty. Any other login uses its single branch code. Blank codes are dropped, so a
            // login with no branch code gets no filter.
            string lcCodes = Quotedlist(tlSubho && gnSubho == 1 ? gaSubbranchho ?? new string[0] : new[] { gcBranchcode });
            // Modes other than 1 give no filter.
            if (tnMode != 1 || lcCodes == string.Empty)
            {
                return string.Empty;
            }
            // Example: branch B1 on client_master gives " AND client_master.custom_subbroker IN
            // ('B1')". With "PARAM" in any case it gives " AND client_master.CL_CODE IN (SELECT
            // PARAM.PARTYCODE FROM PARAM WHERE PARAM.BRCD IN ('B1'))".
            return " AND " + (moLoginrelations.TryGetValue(tcColumn, out string lcRelation)
                ? string.Format(lcRelation, tcTable, lcCodes)
                : tcTable + "." + tcColumn + " IN (" + lcCodes + ")");
        }

        /// <summary>A derivative position's quantity in units: the contract value over the rate for futures and options, rounded to 3 places.
        /// Cash products (EQUITY, SPOT, CM) and rows without a rate keep their quantity.</summary>
        public double Qtytounitconversion(double tnQuantity, string tcExchangesegment, string tcProduct, double tnRate, string tcSegment)
        {
            // The product is trimmed and compared in upper case, so " futures" also converts.
            switch ((tcProduct ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "FUTURES":
                case "OPTIONS":
                case "INTERESTRATEFUTURE":
                    // A zero rate keeps the quantity instead of dividing by zero. Example: 500
                    // over rate 25 gives 20, and 100 over 3 gives 33.333.
                    return tnRate == 0 ? tnQuantity : Math.Round(tnQuantity / tnRate, 3);
                default:
                    return tnQuantity;
            }
        }

        /// <summary>Records the figures of an imported or exported file; returns the id of the record.</summary>
        public int setUserImportFilesstat(DateTime tdProcessdate, string tcFiletype, string tcFilename, string tcSeparator, string tcQualifier, int tnHeaderrows,
            long tnTotalrecords, long tnProcessedrecords, long tnFilesize, DateTime tdFiledate, int tnErrorrecords, double tnTotalamount)
        {
            // The id is taken from the sequence first so that it can be both inserted and
            // returned. The same command is then reused for the insert. Nothing is caught here, so
            // database errors reach the caller.
            using var loCommand = new OracleCommand("SELECT userimportfilesstat_seq.NEXTVAL FROM dual", gcConn);
            int lnStatid = Convert.ToInt32(loCommand.ExecuteScalar());
            loCommand.CommandText = "INSERT INTO userimportfilesstat (statid, firmnumber, userid, processdate, filetype, filename, separator, qualifier, headerrows, "
                + "totalrecords, processedrecords, filesize, filedate, errorrecords, totalamount) VALUES (:statid, :firmnumber, :userid, :processdate, :filetype, "
                + ":filename, :separator, :qualifier, :headerrows, :totalrecords, :processedrecords, :filesize, :filedate, :errorrecords, :totalamount)";
            loCommand.BindByName = true;
            loCommand.Parameters.Add("statid", lnStatid);
            loCommand.Parameters.Add("firmnumber", gcFirmnumber);
            loCommand.Parameters.Add("userid", gcUserid);
            loCommand.Parameters.Add("processdate", tdProcessdate);
            loCommand.Parameters.Add("filetype", tcFiletype);
            loCommand.Parameters.Add("filename", tcFilename);
            loCommand.Parameters.Add("separator", tcSeparator);
            loCommand.Parameters.Add("qualifier", tcQualifier);
            loCommand.Parameters.Add("headerrows", tnHeaderrows);
            loCommand.Parameters.Add("totalrecords", tnTotalrecords);
            loCommand.Parameters.Add("processedrecords", tnProcessedrecords);
            loCommand.Parameters.Add("filesize", tnFilesize);
            loCommand.Parameters.Add("filedate", tdFiledate);
            loCommand.Parameters.Add("errorrecords", tnErrorrecords);
            loCommand.Parameters.Add("totalamount", tnTotalamount);
            loCommand.ExecuteNonQuery();
            return lnStatid;
        }

        /// <summary>Reads the setup row of the firm for a setup mode and type (TOP_DIRNAME etc.); gcErrormessage starts "OK" on success.</summary>
        public DataTable getsetupparameters(int tnSetupmode, int tnSetuptype)
        {
            try
            {
                var loSetup = new DataTable();
                using var loAdapter = new OracleDataAdapter("SELECT * FROM setupparameters WHERE firmnumber = :firmnumber AND setupmode = :setupmode AND setuptype = :setuptype", gcConn);
                loAdapter.SelectCommand.BindByName = true;
                loAdapter.SelectCommand.Parameters.Add("firmnumber", gcFirmnumber);
                loAdapter.SelectCommand.Parameters.Add("setupmode", tnSetupmode);
                loAdapter.SelectCommand.Parameters.Add("setuptype", tnSetuptype);
                loAdapter.Fill(loSetup);
                // No matching row still returns the empty table rather than null, with a message
                // other than "OK", so callers test the message. Null means the query itself
                // failed.
                gcErrormessage = loSetup.Rows.Count == 0 ? "Setup parameters not available for firm " + gcFirmnumber + " (" + tnSetupmode + "," + tnSetuptype + ")" : "OK";
                return loSetup;
            }
            catch (Exception ex)
            {
                gcErrormessage = "Error in getsetupparameters : " + ex.Message;
                return null;
            }
        }
    }
}

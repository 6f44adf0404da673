using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace LdAddon
{
    /// <summary>The add-on helpers the host hands to the export reports: the slip books that number the depository files.</summary>
    public class ldclasslibrary
    {
        /// <summary>Reads the slip book of a slip type: for "NSDL_TPIN" the TPIN step row of the financial year (ac_step_rev_log),
        /// otherwise the firm's SLIPBOOK rows of that type, first book first. Sets gcErrormessage to "0-..." on success, "1-..." on failure (returns null).</summary>
        public DataTable getslipbook(int tnBookmode, int tnNoofslips, string tcBranchcode, string tcSliptype, string tcBookno, Ldcommon.ldclasslibrary loLdcommon)
        {
            string lcSql = string.Empty;
            try
            {
                // A null or closed connection returns null without throwing, so that case never
                // reaches the error log.
                if (loLdcommon.gcConn == null || loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "1-Connection not open";
                    return null;
                }
                using var loCommand = new OracleCommand(null, loLdcommon.gcConn) { BindByName = true };
                // NSDL_TPIN reads by financial year and the other types read by firm. Both bind
                // :sliptype at 36, and BindByName lets the parameters be added in any order.
                if (tcSliptype == "NSDL_TPIN")
                {
                    lcSql = "SELECT last_n, step_n, create_by, create_dt, modify_dt, steptypecode, seg_fin_year FROM ac_step_rev_log "
                        + "WHERE steptypecode = :sliptype AND seg_fin_year = :finyear";
                    loCommand.Parameters.Add("finyear", loLdcommon.gcFinancialyear);
                }
                else
                {
                    lcSql = "SELECT LSERIALNO, P2_RCDCNT, LSERIALID, LSLIPTYPE, LBOOKNO FROM SLIPBOOK "
                        + "WHERE LITEMNORM = :firmnumber AND LSLIPTYPE = :sliptype ORDER BY LBOOKNO, LSERIALID";
                    loCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                }
                loCommand.Parameters.Add("sliptype", tcSliptype);
                loCommand.CommandText = lcSql;
                var ldtSlipbook = new DataTable();
                using (var loAdapter = new OracleDataAdapter(loCommand))
                {
                    loAdapter.Fill(ldtSlipbook);
                }
                // An empty result still counts as success, for example "0-0 slip book row(s) of
                // X".
                loLdcommon.gcErrormessage = "0-" + ldtSlipbook.Rows.Count + " slip book row(s) of " + tcSliptype;
                return ldtSlipbook;
            }
            catch (Exception ex)
            {
                loLdcommon.gcErrormessage = "1-" + ex.Message;
                // The user id and the login IP address are logged joined, as one user field.
                loLdcommon.WriteToErrorLog("getslipbook()", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
        }
    }
}

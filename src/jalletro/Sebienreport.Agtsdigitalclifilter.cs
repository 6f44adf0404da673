/*
 * Builds and runs an Oracle query that lists clients for a digital document run, then turns each
 * client into a row that carries the expected PDF path and whether that file exists. The method
 * first checks the shared connection and the process bitness. It then assembles SQL fragments for
 * branch, exchange, book type, settlement, firm, date and client filters, and picks one of two
 * query shapes by the absolute angle selection. The query result is copied row by row into a table
 * whose column types come from a schema-only query. Connection and adapter live on the passed
 * loLdcommon object, and the finally block disposes both and sets them to null; failures are
 * reported through gcErrormessage and a null return.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using BLL;
using System.Reflection;


namespace jalletro
{

public partial class Sebienreport : BllDisposable
{
    public DataTable Agtsdigitalclifilter(int tnEntireexchange, String tcExchangecode, int tnEntirebooktype, 
    String tcBooktypecode, int tnStartsettlement, int tnEndSettlement, DateTime tdStartdate, DateTime tdEnddate, 
    int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid, String tcBackend, String tcMainstring, String tcSubstring, 
    int tnIgnoreexchange, String tchavingfilter, String tcTransactiontype, bool tlIgnorebroughtforward, String tcClientfilter, 
    int tnIgnoreExtra, int tnMarkethistory, DateTime tdMarketdate, String tcFirmfilter, Ldcommon.ldclasslibrary loLdcommon, 
    String tcProductfilter, String tcScripfilter, LdAddon.ldclasslibrary loLdAddon, int tnNonemailclientonly, String tcStartclientcode,
    String tcEndclientcode, String tcStartclientname, String tcEndclientname, String tcMainfilter, String tcDigitalprovider, 
    String tcFilepath)
    {
        // Declared outside the try so the catch block can log whatever SQL text had been built
        // when the error occurred.
        string lcCommandline = string.Empty;
        try		
        {
            // The connection must already be open when this is called; nothing here opens it. An
            // early return still passes through the finally block, which disposes the connection.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Unable to establish connection.";
                return null;
            }
            // On a 64-bit OS the process must also be 64-bit. On a 32-bit OS no bitness check
            // applies.
            if (Environment.Is64BitOperatingSystem == true)
            {
                if(Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Application not compatible. Contact service provider.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open){loLdcommon.gcConn.Close();}
                    return null;
                }
            }

            // These stay empty unless the login branch id starts with "H" and is not exactly "HO".
            // Filter 1 targets the main query's alias and filter 2 targets client_nonintegrated.
            // An empty branch id makes Substring throw, and the catch block handles it.
            string lcBranchfilter1 = "";
            string lcBranchfilter2 = "";
            if (loLdcommon.gcBranchid.Substring(0,1) == "H")
            {
                if (loLdcommon.gcBranchid != "HO")
                {
                    if(loLdcommon.gnSubho==1)
                    {
                        // Up to 75 sub-branches, or an individual login, get an explicit OR chain
                        // of sub-broker matches. Larger sets fall back to a subquery keyed on firm
                        // number and user id.
                        if(loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                        {
                            lcBranchfilter1 = " and (";
                            lcBranchfilter2 = " and (";
                            // Trace with angle 1 and sub-branches ["A","B",""]: i=0 adds A and
                            // sees "B" next, so appends " or ". i=1 adds B and sees a blank next,
                            // so closes with ") " and stops. The result is " and ( ... in ('A') or
                            // ... in ('B')) ". A blank entry therefore ends the list early.
                            for(int i=0;i<=loLdcommon.gaSubbranchho.Length-1;i++)
                            {
                                if(tnAngleselection == 1)
                                {
                                    lcBranchfilter1 = lcBranchfilter1 + " client_master.custom_subbroker in ('" + loLdcommon.gaSubbranchho[i] + "')\n";
                                }
                                else if(tnAngleselection == 2 || tnAngleselection == 3)
                                {
                                    lcBranchfilter1 = lcBranchfilter1 + " customer_selection.custom_subbroker in ('" + loLdcommon.gaSubbranchho[i] + "')\n";
                                }
                                lcBranchfilter2 = lcBranchfilter2 + " client_nonintegrated.custom_subbroker in ('" + loLdcommon.gaSubbranchho[i] + "')\n";
                                
                                // When i is the last index there is no next entry, so the
                                // parentheses close without a break and the loop ends naturally.
                                if(i+1 <= loLdcommon.gaSubbranchho.Length-1)
                                {
                                    if(loLdcommon.gaSubbranchho[i+1].Trim() != string.Empty)
                                    {
                                        lcBranchfilter1 = lcBranchfilter1 + " or ";
                                        lcBranchfilter2 = lcBranchfilter2 + " or ";
                                    }   
                                    else 
                                    {
                                        lcBranchfilter1 = lcBranchfilter1 + ") ";
                                        lcBranchfilter2 = lcBranchfilter2 + ") ";
                                        break;
                                    }                                  
                                }
                                else
                                {
                                    lcBranchfilter1 = lcBranchfilter1 + ") ";
                                    lcBranchfilter2 = lcBranchfilter2 + ") ";
                                }
                            }
                        }
                        else
                        {
                            // The subquery form restricts clients by the login's firm number and
                            // user id instead of listing each sub-branch.
                            if(tnAngleselection == 1)
                            {
                                lcBranchfilter1 = " and client_master.customer_code in (select customer_code from client_master where ";
                                lcBranchfilter1 = lcBranchfilter1 + "custom_subbroker in ('" + loLdcommon.gcFirmnumber + "') and user_id in ('" + loLdcommon.gcUserid + "')\n";
                                lcBranchfilter1 = lcBranchfilter1 + ") ";
                            }
                            else if(tnAngleselection == 2 || tnAngleselection == 3)
                            {
                                lcBranchfilter1 = " and customer_selection.customer_code in (select customer_code from client_master where ";
                                lcBranchfilter1 = lcBranchfilter1 + "custom_subbroker in ('" + loLdcommon.gcFirmnumber + "') and user_id in ('" + loLdcommon.gcUserid + "')\n";
                                lcBranchfilter1 = lcBranchfilter1 + ") ";
                            }
                            lcBranchfilter2 = " and client_nonintegrated.client_code in (select customer_code from client_master where ";
                            lcBranchfilter2 = lcBranchfilter2 + "custom_subbroker in ('" + loLdcommon.gcFirmnumber + "') and user_id in ('" + loLdcommon.gcUserid + "')\n";
                            lcBranchfilter2 = lcBranchfilter2 + ") ";
                        }
                    }
                    else 
                    {
                        // Without sub-HO access the branch filter is a single match on the login's
                        // own branch code.
                        if(tnAngleselection == 1)
                        {
                            lcBranchfilter1 = " and client_master.custom_subbroker in ('" + loLdcommon.gcBranchcode + "')\n";
                        }
                        else if(tnAngleselection == 2 || tnAngleselection == 3)
                        {
                            lcBranchfilter1 = " and customer_selection.custom_subbroker in ('" + loLdcommon.gcBranchcode + "')\n";
                        }
                        lcBranchfilter2 = " and client_nonintegrated.custom_subbroker in ('" + loLdcommon.gcBranchcode + "')\n";
                    }                    
                }
            }
            string lcExcludefilter1 = string.Empty;
            string lcExtraselected = string.Empty;
            string lcExcludefilter2 = string.Empty;
            String lcMainalias = null;
            String lcExtraalias = null;
            // The absolute value selects aliases and the switch case, so a negative selection
            // behaves like its positive counterpart here. The branch filter and file path steps
            // test the raw value. For values outside 1 to 3 the aliases stay null and no query
            // text is built.
            int lnAngle = System.Math.Abs(tnAngleselection);
            if (lnAngle == 1)
            {
                // Angle 1 filters on customer_selection, while angles 2 and 3 filter on
                // scrips_selected. Both use client_nonintegrated for the union part.
                lcMainalias = "customer_selection";
                lcExtraalias = "client_nonintegrated";
            }
            else if (lnAngle == 2 || lnAngle == 3)
            {
                lcMainalias = "scrips_selected";
                lcExtraalias = "client_nonintegrated";
            }
            // The embedded quote pair makes this expand to ('O','C') once wrapped in the outer
            // quotes of the incomeholder clause.
            string lcEntityfilter = "O','C";
            // Collects bind name/value pairs from each Bindlist call. Every entry is added as a
            // named parameter just before the query runs.
            Dictionary<string, string> loBinds = new Dictionary<string, string>();
    
            // Applied only when tnEntireexchange is 0. The codes arrive as one string joined by
            // "','", so "NSE','BSE" splits into two values. The surrounding text opens and closes
            // an OR chain whose connector is the third argument.
            String lcExchangefilter1 = ((tnEntireexchange == 0) 
                     ?" and (" + lcMainalias + ".exchange_shortname in (" + 
                     Bindlist(tcExchangecode.Split("','"), "exchangecode", ") or " + lcMainalias + ".exchange_shortname in (", loBinds) 
                     + ")) "
                     : "");
            String lcExchangefilter2 = ((tnEntireexchange == 0) 
                     ?" and (" + lcExtraalias + ".exchange_shortname in (" + 
                     Bindlist(tcExchangecode.Split("','"), "exchangecode", ") or " + lcExtraalias + ".exchange_shortname in (", loBinds) 
                     + ")) "
                     : "");          
            // Book type narrowing needs both the whole-exchange and whole-book-type flags to be 0.
            // Choosing all exchanges therefore also ignores book type.
            String lcBooktypefilter1 = (((tnEntireexchange == 0 && tnEntirebooktype == 0)) 
                     ?" and (" + lcMainalias + ".book_shortname in (" + 
                     Bindlist(tcBooktypecode.Split("','"), "booktypecode", ") or " + lcMainalias + ".book_shortname in (", loBinds) 
                     + ")) "
                     : "");
            String lcBooktypefilter2 = (((tnEntireexchange == 0 && tnEntirebooktype == 0)) 
                     ?" and (" + lcExtraalias + ".book_shortname in (" + 
                     Bindlist(tcBooktypecode.Split("','"), "booktypecode", ") or " + lcExtraalias + ".book_shortname in (", loBinds) 
                     + ")) "
                     : "");
            String lcSettlementfilter1 = "";
            String lcSettlementfilter2 = "";
            // Settlement numbers are inlined as integers and skipped when either bound is 0. Equal
            // bounds give an equality test. Otherwise the range is inclusive, so 10 and 12 produce
            // settlement_no >= 10 and <= 12.
            if (tnEntireexchange == 0 && tnStartsettlement != 0 && tnEndSettlement != 0)
            {
                if (tnStartsettlement == tnEndSettlement)
                {
                    lcSettlementfilter1 = " and " + lcMainalias + ".settlement_no = " + tnStartsettlement.ToString() + " ";
                    lcSettlementfilter2 = " and " + lcExtraalias + ".settlement_no = " + tnStartsettlement.ToString() + " ";
                }
                else
                {
                    lcSettlementfilter1 = " and " + lcMainalias + ".settlement_no >= " + tnStartsettlement.ToString() + " and " + lcMainalias + ".settlement_no <= " + tnEndSettlement.ToString() + " ";
                    lcSettlementfilter2 = " and " + lcExtraalias + ".settlement_no >= " + tnStartsettlement.ToString() + " and " + lcExtraalias + ".settlement_no <= " + tnEndSettlement.ToString() + " ";
                }
            }
            // With tnIgnorefirmnumber 0 only the login firm is used. Otherwise the firms listed in
            // tcFirmfilter are OR-chained through Bindlist, like the exchange filter.
            String lcFirmfilter1 = (tnIgnorefirmnumber == 0 
                     ?" and " + lcMainalias + ".firm_number in ('" + loLdcommon.gcFirmnumber + "') "
                     :" and (" + lcMainalias + ".firm_number in (" + Bindlist(tcFirmfilter.Split("','"), "firmfilter", ") or " + lcMainalias + ".firm_number in (", loBinds) + ")) ");
            String lcFirmfilter2 = (tnIgnorefirmnumber == 0 
                     ?" and " + lcExtraalias + ".firm_number in ('" + loLdcommon.gcFirmnumber + "') "
                     :" and (" + lcExtraalias + ".firm_number in (" + Bindlist(tcFirmfilter.Split("','"), "firmfilter", ") or " + lcExtraalias + ".firm_number in (", loBinds) + ")) ");
            String lcTransactionDatefilter1 = "";
            string lcTransactionDatefilter2 = "";
            // Dates are written as dd-MMM-yyyy with invariant culture, so month abbreviations are
            // English regardless of machine locale. Equal dates give a single match; otherwise the
            // range includes both ends.
            if(tdStartdate == tdEnddate)
            {
                lcTransactionDatefilter1 = " and " + lcMainalias + ".transaction_date in ('" + tdStartdate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "') ";
                lcTransactionDatefilter2 = " and " + lcExtraalias + ".transaction_date in ('" + tdStartdate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "') ";
            }
            else 
            {
                lcTransactionDatefilter1 = " and " + lcMainalias + ".transaction_date >= ('" + tdStartdate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "') and " + lcMainalias + ".transaction_date <= ('" + tdEnddate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "') ";
                lcTransactionDatefilter2 = " and " + lcExtraalias + ".transaction_date >= ('" + tdStartdate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "') and " + lcExtraalias + ".transaction_date <= ('" + tdEnddate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "') ";
            }
            String lcCustomercode1 = string.Empty;
            String lcCustomerorig1 = string.Empty;
            String lcCustomername1 = string.Empty;
            string lcCustomercode2 = string.Empty;
            string lcCustomerorig2 = string.Empty;
            String lcCustomername2 = string.Empty;
            // Inputstringsplitter is called with selectors 1, 2 and 8. Angle 1 applies the first
            // piece to the main query, angles 2 and 3 apply the second, and both apply the third
            // to the union part. The *2 variables are never assigned, so they add nothing.
            if (!string.IsNullOrEmpty(tcClientfilter))
            {
                lcCustomercode1 = loLdcommon.Inputstringsplitter(tcClientfilter,1);
                lcCustomerorig1 = loLdcommon.Inputstringsplitter(tcClientfilter,2);
                lcCustomername1 = loLdcommon.Inputstringsplitter(tcClientfilter,8);
            }
            // These six transaction types are excluded in angle 1, split over two not-in clauses
            // of three codes each.
            String lcExcludetype1 = "BF";
            String lcExcludetype2 = "CF";
            String lcExcludetype3 = "AU";
            String lcExcludetype4 = "CL";
            String lcExcludetype5 = "OB";
            String lcExcludetype6 = "OS";
            DataTable loDatatable = new DataTable();
            switch (lnAngle)
            {
                case 1:
                    lcExcludefilter1 = " and customer_selection.transaction_type not in ('" + lcExcludetype1 + "','" + lcExcludetype2 + "','" + lcExcludetype3 + "')\n";
                    lcExcludefilter1 = lcExcludefilter1 + " and customer_selection.transaction_type not in ('" + lcExcludetype4 + "','" + lcExcludetype5 + "','" + lcExcludetype6 + "')\n";
                    lcExcludefilter2 = " and client_nonintegrated.transaction_type not in ('" + lcExcludetype1 + "','" + lcExcludetype2 + "','" + lcExcludetype3 + "')\n";
                    lcExcludefilter2 = lcExcludefilter2 + " and client_nonintegrated.transaction_type not in ('" + lcExcludetype4 + "','" + lcExcludetype5 + "','" + lcExcludetype6 + "')\n";
                    lcExtraselected = "";
                    // Unless tnIgnoreExtra is set, a UNION adds clients from client_nonintegrated
                    // with positive net quantity. The join to client_master supplies their email.
                    // UNION also drops rows duplicated between the two halves.
                    if(tnIgnoreExtra == 0)
                    {
                        lcExtraselected = " union select client_nonintegrated.client_code client_code,client_nonintegrated.client_name client_name,";
                        lcExtraselected = lcExtraselected + "client_nonintegrated.dealer_code dealer_code,client_nonintegrated.dealer_name dealer_name,";
                        lcExtraselected = lcExtraselected + "client_nonintegrated.custom_subbroker custom_subbroker,client_nonintegrated.pan_number pan_number,";
                        lcExtraselected = lcExtraselected + "client_master.email_id email_id from client_nonintegrated ";
                        lcExtraselected = lcExtraselected + "inner join client_master on(client_master.customer_code = client_nonintegrated.client_code) ";
                        lcExtraselected = lcExtraselected + "where client_nonintegrated.net_quantity > 0 " + lcExchangefilter2;
                        lcExtraselected = lcExtraselected + lcBooktypefilter2 + lcSettlementfilter2 + lcFirmfilter2 + lcBranchfilter2 + lcExcludefilter2;
                        lcExtraselected = lcExtraselected + tcMainstring + tcSubstring + lcTransactionDatefilter2 + lcCustomername1 + lcCustomername2 + " ";
                        lcExtraselected = lcExtraselected + "and client_nonintegrated.firm_number = client_master.firm_number ";
                        lcExtraselected = lcExtraselected + " " + loLdcommon.Loginoperatorfilter("client_master","custom_subbroker",1,true);
                        // The name range is added only when both bounds are non-empty. That same
                        // condition governs adding the bind parameters later, so placeholders and
                        // parameters stay in step.
                        if(!string.IsNullOrEmpty(tcStartclientname))
                        {
                            if(!string.IsNullOrEmpty(tcEndclientname))
                            {
                                lcExtraselected = lcExtraselected + " and (client_master.client_name >= :startclientname)\n";
                                lcExtraselected = lcExtraselected + " and (client_master.client_name <= :endclientname)\n";
                            }
                        }
                        if(!string.IsNullOrEmpty(tcStartclientcode))
                        {
                            if(!string.IsNullOrEmpty(tcEndclientcode))
                            {
                                lcExtraselected = lcExtraselected + " and (client_nonintegrated.client_code >= :startclientcode)\n";
                                lcExtraselected = lcExtraselected + " and (client_nonintegrated.client_code <= :endclientcode)\n";
                            }
                        }
                        // tcMainstring, tcSubstring and tcMainfilter are appended verbatim. Each
                        // must be empty or a complete clause that begins with its own connector,
                        // such as " and ...".
                        lcExtraselected = lcExtraselected + " " + tcMainfilter;
                    }
                    // Opens the clientlist CTE. Angle 1 lists distinct clients from
                    // customer_selection whose client_master row has incomeholder O or C and the
                    // same sub-broker, with positive net quantity.
                    lcCommandline = lcCommandline + "with clientlist as (select distinct client_master.customer_code client_code,client_master.client_name client_name,";
                    lcCommandline = lcCommandline + "client_master.dealer_code dealer_code,client_master.dealer_name dealer_name,client_master.custom_subbroker custom_subbroker,";
                    lcCommandline = lcCommandline + "client_master.pan_number pan_number,client_master.email_id email_id from customer_selection ";
                    lcCommandline = lcCommandline + "inner join client_master on(customer_selection.customer_code = client_master.customer_code ";
                    lcCommandline = lcCommandline + "and client_master.incomeholder in ('" + lcEntityfilter + "')\n";
                    lcCommandline = lcCommandline + "and client_master.custom_subbroker = customer_selection.custom_subbroker) where customer_selection.net_quantity > 0 ";
                    lcCommandline = lcCommandline + lcExcludefilter1 + lcExchangefilter1;
                    lcCommandline = lcCommandline + lcBooktypefilter1 + lcSettlementfilter1 + lcFirmfilter1 + lcBranchfilter1;
                    lcCommandline = lcCommandline + tcMainstring + tcSubstring + lcTransactionDatefilter1 + lcCustomercode1 + lcCustomercode2 + " ";
                    lcCommandline = lcCommandline + "and client_master.firm_number = customer_selection.firm_number ";
                    if(!string.IsNullOrEmpty(tcStartclientname))
                    {
                        if(!string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcCommandline = lcCommandline + " and (client_master.client_name >= :startclientname)\n";
                            lcCommandline = lcCommandline + " and (client_master.client_name <= :endclientname)\n";
                        }
                    }
                    if(!string.IsNullOrEmpty(tcStartclientcode))
                    {
                        if(!string.IsNullOrEmpty(tcEndclientcode))
                        {
                            lcCommandline = lcCommandline + " and (client_master.customer_code >= :startclientcode)\n";
                            lcCommandline = lcCommandline + " and (client_master.customer_code <= :endclientcode)\n";
                        }
                    }
                    lcCommandline = lcCommandline + " " + tcMainfilter;
                    lcCommandline = lcCommandline + " " + loLdcommon.Loginoperatorfilter("client_master","custom_subbroker",1,true);
                    lcCommandline = lcCommandline + "\n";
                    // The optional UNION goes inside the CTE parentheses, which are closed by the
                    // final select below.
                    lcCommandline = lcCommandline + lcExtraselected;
                    break;
                case 2:
                case 3:
                {
                    // coalesce treats a null digital_flag as "1", so clients with no flag set are
                    // included along with those flagged "1".
                    string lcFlag = "1";
                    string lcFlagfilter = " in (select customer_code from client_master where coalesce(digital_flag,'" + lcFlag + "') = '" + lcFlag + "') ";
                    string lcFlagcolumn = "customer_selection.customer_code";
                    // Unlike angle 1, this union part keeps any non-zero net quantity, negative
                    // included. It applies no transaction-type exclusion because lcExcludefilter2
                    // is still empty here.
                    lcExtraselected = "";
                    if(tnIgnoreExtra == 0)
                    {
                        lcExtraselected = " union select client_nonintegrated.client_code client_code,client_nonintegrated.client_name client_name,";
                        lcExtraselected = lcExtraselected + "client_nonintegrated.dealer_code dealer_code,client_nonintegrated.dealer_name dealer_name,";
                        lcExtraselected = lcExtraselected + "client_nonintegrated.custom_subbroker custom_subbroker,client_nonintegrated.pan_number pan_number,";
                        lcExtraselected = lcExtraselected + "client_master.email_id email_id from client_nonintegrated ";
                        lcExtraselected = lcExtraselected + "inner join client_master on(client_master.customer_code = client_nonintegrated.client_code) ";
                        lcExtraselected = lcExtraselected + "where client_nonintegrated.net_quantity <> 0 " + lcExchangefilter2;
                        lcExtraselected = lcExtraselected + lcBooktypefilter2 + lcSettlementfilter2 + lcFirmfilter2 + lcBranchfilter2 + lcExcludefilter2;
                        lcExtraselected = lcExtraselected + tcMainstring + tcSubstring + lcTransactionDatefilter2 + lcCustomername1 + lcCustomername2 + " ";
                        lcExtraselected = lcExtraselected + "and client_nonintegrated.firm_number = client_master.firm_number ";
                        lcExtraselected = lcExtraselected + " " + loLdcommon.Loginoperatorfilter("client_master","custom_subbroker",1,true);
                        if(!string.IsNullOrEmpty(tcStartclientname) && !string.IsNullOrEmpty(tcEndclientname))
                        {
                            lcExtraselected = lcExtraselected + " and (client_master.client_name >= :startclientname)\n";
                            lcExtraselected = lcExtraselected + " and (client_master.client_name <= :endclientname)\n";
                        }
                        if(!string.IsNullOrEmpty(tcStartclientcode))
                        {
                            if(!string.IsNullOrEmpty(tcEndclientcode))
                            {
                                lcExtraselected = lcExtraselected + " and (client_nonintegrated.client_code >= :startclientcode)\n";
                                lcExtraselected = lcExtraselected + " and (client_nonintegrated.client_code <= :endclientcode)\n";
                            }
                        }
                    }
                    // For angles 2 and 3 a client qualifies only if a customer_selection row
                    // matches a scrips_selected row on exchange, book, settlement, date, series
                    // and scrip. The date, exchange and similar filters test the scrips_selected
                    // side.
                    lcCommandline = lcCommandline + "with clientlist as (select distinct client_master.customer_code client_code,client_master.client_name client_name,";
                    lcCommandline = lcCommandline + "client_master.dealer_code dealer_code,client_master.dealer_name dealer_name,client_master.custom_subbroker custom_subbroker,";
                    lcCommandline = lcCommandline + "client_master.pan_number pan_number,client_master.email_id email_id from customer_selection ";
                    lcCommandline = lcCommandline + "inner join scrips_selected on(customer_selection.exchange_shortname = scrips_selected.exchange_shortname and ";
                    lcCommandline = lcCommandline + "customer_selection.book_shortname = scrips_selected.book_shortname and customer_selection.settlement_no = scrips_selected.settlement_no ";
                    lcCommandline = lcCommandline + "and customer_selection.transaction_date = scrips_selected.transaction_date and customer_selection.series_code = scrips_selected.series_code ";
                    lcCommandline = lcCommandline + "and customer_selection.scrip_code = scrips_selected.scrip_code) ";
                    lcCommandline = lcCommandline + "inner join client_master on(customer_selection.customer_code = client_master.customer_code) where customer_selection.net_quantity > 0 ";
                    lcCommandline = lcCommandline + " " + loLdcommon.Loginoperatorfilter("client_master","custom_subbroker",1,true);
                    // Produces "and customer_selection.customer_code in (select ... digital_flag
                    // ...)", limiting the main half to digitally flagged clients.
                    lcCommandline = lcCommandline + " and " + lcFlagcolumn + lcFlagfilter;
                    lcCommandline = lcCommandline + lcExchangefilter1 + lcBooktypefilter1 + lcSettlementfilter1 + lcFirmfilter1 + lcBranchfilter1;
                    lcCommandline = lcCommandline + tcMainstring + tcSubstring + lcTransactionDatefilter1 + lcCustomerorig1 + lcCustomerorig2 + " ";
                    if(!string.IsNullOrEmpty(tcStartclientname) && !string.IsNullOrEmpty(tcEndclientname))
                    {
                        lcCommandline = lcCommandline + " and (client_master.client_name >= :startclientname)\n";
                        lcCommandline = lcCommandline + " and (client_master.client_name <= :endclientname)\n";                
                    }
                    if(!string.IsNullOrEmpty(tcStartclientcode))
                    {
                        if(!string.IsNullOrEmpty(tcEndclientcode))
                        {
                            lcCommandline = lcCommandline + " and (customer_selection.customer_code >= :startclientcode)\n";
                            lcCommandline = lcCommandline + " and (customer_selection.customer_code <= :endclientcode)\n";
                        }
                    }       
                    lcCommandline = lcCommandline + " " + tcMainfilter;
                    lcCommandline = lcCommandline + lcExtraselected;
                    break;
                }
            }
            // Closes the CTE and attaches branch details. The branch row must belong to the login
            // firm, have entity O or C, and come from that firm's highest finyear. When no branch
            // row matches, the branch name falls back to the firm name.
            if (lnAngle >= 1 && lnAngle <= 3)
            {
                lcCommandline = lcCommandline + ") select clientlist.client_code CLIENT_CODE,clientlist.client_name CLIENT_NAME,clientlist.dealer_code DEALER_CODE,";
                lcCommandline = lcCommandline + "clientlist.dealer_name DEALER_NAME,clientlist.custom_subbroker CUSTOM_SUBBROKER,clientlist.pan_number PAN_NUMBER,";
                lcCommandline = lcCommandline + "coalesce(branch_code_master.branch_name,firm_master.firm_name) BRANCHNAME,branch_code_master.encoded_key ENCODED_KEY from clientlist ";
                lcCommandline = lcCommandline + "left join branch_code_master on(branch_code_master.branch_code = clientlist.custom_subbroker and branch_code_master.firm_number in ('" + loLdcommon.gcFirmnumber + "')\n";
                lcCommandline = lcCommandline + "and branch_code_master.entity_id in ('O','C') ";
                lcCommandline = lcCommandline + "and branch_code_master.finyear in (select max(finyear) from branch_code_master where firm_number in ('" + loLdcommon.gcFirmnumber + "')\n)) ";
                lcCommandline = lcCommandline + "left join firm_master on(firm_master.firm_number in ('" + loLdcommon.gcFirmnumber + "')\n) ";
                // Only clients whose sub-broker is a branch code of the login firm survive,
                // whatever the left join found.
                lcCommandline = lcCommandline + "where clientlist.custom_subbroker in (select branch_code from branch_code_master where firm_number in ('" + loLdcommon.gcFirmnumber + "')\n) ";
                // A value of 0 makes this clause true for every row. Any other value keeps only
                // clients whose email is null or a single space; Oracle treats empty strings as
                // null, so those count too.
                lcCommandline = lcCommandline + "and (" + tnNonemailclientonly.ToString() + " = 0 or coalesce(clientlist.email_id,' ') = ' ') ";
                lcCommandline = lcCommandline + "order by clientlist.client_code";
            }
            OracleDataAdapter loAdapter = new OracleDataAdapter(lcCommandline,loLdcommon.gcConn);
            // Matches parameters by their :name placeholders rather than by position. The client
            // range placeholders appear in both halves of the union and still bind from one
            // parameter each.
            loAdapter.SelectCommand.BindByName = true;
            if(!string.IsNullOrEmpty(tcStartclientname) && !string.IsNullOrEmpty(tcEndclientname))
            {
                loAdapter.SelectCommand.Parameters.Add(new OracleParameter("startclientname", tcStartclientname));
                loAdapter.SelectCommand.Parameters.Add(new OracleParameter("endclientname", tcEndclientname));
            }
            if(!string.IsNullOrEmpty(tcStartclientcode) && !string.IsNullOrEmpty(tcEndclientcode))
            {
                loAdapter.SelectCommand.Parameters.Add(new OracleParameter("startclientcode", tcStartclientcode));
                loAdapter.SelectCommand.Parameters.Add(new OracleParameter("endclientcode", tcEndclientcode));
            }
            // Adds every bind collected by Bindlist calls for exchange, book type and firm lists.
            foreach (KeyValuePair<string, string> loBind in loBinds) loAdapter.SelectCommand.Parameters.Add(new OracleParameter(loBind.Key, loBind.Value));
            // The adapter is kept on the shared object so the finally block can dispose it on
            // every path.
            loLdcommon.moDataadapter = loAdapter;
            loLdcommon.moDataadapter.Fill(loDatatable);

            // An empty result is reported through gcErrormessage and a null return, not an empty
            // table.
            if(loDatatable.Rows.Count == 0)
            {
                loLdcommon.gcErrormessage = "No data available for selection";
                if (loLdcommon.gcConn.State == ConnectionState.Open){loLdcommon.gcConn.Close();}
                loDatatable.Dispose();
                loDatatable = null;
                return null;
            }
            
            
            // Building the final table with Oracle casts fixes column types and lengths; "where 1
            // = 2" returns no rows, so Fill creates only the schema.
            DataTable finaldatatable = new DataTable();
            lcCommandline = "select cast(null as varchar2(5)) firm_number,cast(null as varchar2(6)) finyear,";
            lcCommandline = lcCommandline + "cast(null as varchar2(20)) client_code,cast(null as varchar2(75)) client_name,";
            lcCommandline = lcCommandline + "cast(null as date) transaction_date,cast(null as date) as_on,";
            lcCommandline = lcCommandline + "cast(null as varchar2(10)) settlement_no,cast(null as varchar2(20)) scrip_code,";
            lcCommandline = lcCommandline + "cast(null as number(18,3)) net_quantity,cast(null as varchar2(4000)) filepath,";
            lcCommandline = lcCommandline + "cast(null as varchar2(20)) exchange_shortname,cast(null as varchar2(20)) book_type,";
            lcCommandline = lcCommandline + "cast(null as varchar2(20)) dealer_code,cast(null as varchar2(50)) dealer_name,";
            lcCommandline = lcCommandline + "cast(null as varchar2(20)) custom_subbroker,cast(null as number(5,0)) release_panallotted,";
            lcCommandline = lcCommandline + "cast(null as varchar2(15)) pan_number,cast(null as varchar2(100)) branchname,";
            lcCommandline = lcCommandline + "cast(null as varchar2(32)) encoded_key,cast(null as varchar2(255)) file_exist ";
            lcCommandline = lcCommandline + "from dual where 1 = 2";
            // The first adapter is disposed before the shared field is replaced, since only the
            // latest adapter is reachable from the finally block.
            loLdcommon.moDataadapter.SelectCommand.Dispose();
            loLdcommon.moDataadapter.Dispose();
            loLdcommon.moDataadapter = new OracleDataAdapter(lcCommandline,loLdcommon.gcConn);
            loLdcommon.moDataadapter.Fill(finaldatatable);
            for (var i = 0; i <= loDatatable.Rows.Count-1; i++)
            {
                // The path is the client code, trimmed, plus ".pdf" inside tcFilepath, so code "
                // A123 " under folder F becomes F/A123.pdf.
                string filepath = string.Empty;
                if(tnAngleselection == 1)
                {
                    filepath = Path.Combine(tcFilepath, Convert.ToString(loDatatable.Rows[i]["CLIENT_CODE"]).Trim()+".pdf");
                }
                else
                {
                    filepath = Path.Combine(tcFilepath, Convert.ToString(loDatatable.Rows[i]["CLIENT_CODE"]).Trim()+".pdf");
                }
                DataRow loNewrow = finaldatatable.NewRow();
                // Firm and financial year come from the login context. The date range fills
                // transaction_date and as_on, and the per-scrip fields are fixed blanks or zeros
                // because the query is per client.
                loNewrow["firm_number"] = loLdcommon.gcFirmnumber;
                loNewrow["finyear"] = loLdcommon.gcFinancialyear;
                loNewrow["client_code"] = loDatatable.Rows[i]["CLIENT_CODE"];
                loNewrow["client_name"] = loDatatable.Rows[i]["CLIENT_NAME"];
                loNewrow["transaction_date"] = tdStartdate; 
                loNewrow["as_on"] = tdEnddate;
                loNewrow["settlement_no"] = ""; 
                loNewrow["scrip_code"] = ""; 
                loNewrow["net_quantity"] = 0; 
                loNewrow["filepath"] = filepath;
                loNewrow["exchange_shortname"] = ""; 
                loNewrow["book_type"] = ""; 
                loNewrow["dealer_code"] = loDatatable.Rows[i]["dealer_code"]; 
                loNewrow["dealer_name"] = loDatatable.Rows[i]["DEALER_NAME"]; 
                loNewrow["custom_subbroker"] = loDatatable.Rows[i]["custom_subbroker"]; 
                loNewrow["release_panallotted"] = 0;
                loNewrow["pan_number"] = loDatatable.Rows[i]["PAN_NUMBER"];
                loNewrow["branchname"] = loDatatable.Rows[i]["BRANCHNAME"];
                loNewrow["encoded_key"] = loDatatable.Rows[i]["encoded_key"];
                // file_exist is "1" or "0", checked at build time, so a PDF created afterwards is
                // not reflected in the returned row.
                if(File.Exists(filepath))
                {
                    loNewrow["file_exist"] = "1";
                }
                else
                {
                    loNewrow["file_exist"] = "0";
                }
                finaldatatable.Rows.Add(loNewrow);
            }
            lcCommandline = null;
            loDatatable?.Dispose(); 
            loDatatable = null;
            if (loLdcommon.gcConn.State == ConnectionState.Open){loLdcommon.gcConn.Close();}
            // ToTable on the default view returns a separate copy; with no sort or filter set,
            // rows keep client code order.
            return finaldatatable.DefaultView.ToTable();
        }
        catch (Exception loError)
        {
            string lcLinenumber = string.Empty;
            if(Regex.IsMatch(loError.StackTrace,"line \\d+" ))
            {
                if(Regex.Match(loError.StackTrace,"line \\d+").Index > 0)
                {
                    lcLinenumber = Regex.Match(loError.StackTrace,"line \\d+").Value.Substring(5);
                }
            }
            // The message shown to the caller combines the exception text, this method's name and
            // the line number. The full message, stack and SQL text are also written to the error
            // log.
            loLdcommon.gcErrormessage = "Error : " + loError.Message + System.Environment.NewLine+
                                        "Program : " + MethodBase.GetCurrentMethod().Name +System.Environment.NewLine+
                                        "Line no : " +lcLinenumber;                        
            loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name , loError.StackTrace , 
                                       loLdcommon.gcErrormessage,"","",lcCommandline );
            if (loLdcommon.gcConn.State == ConnectionState.Open){loLdcommon.gcConn.Close();}
            return null;
        }
        finally
        {
            // Runs on every exit, including early returns. The connection is disposed and nulled,
            // so the caller must assign a new open connection to gcConn before calling again.
            loLdcommon.moDataadapter?.Dispose();
            loLdcommon.moDataadapter = null;
            loLdcommon.gcConn.Dispose();
            loLdcommon.gcConn = null;
        }  
        
    }  

}
}

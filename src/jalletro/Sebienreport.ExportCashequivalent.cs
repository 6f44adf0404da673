/*
 * Produces up to six pipe-delimited text files for one transaction date from two XML record sets,
 * and writes each file on its own thread. ExportCashequivalent checks the connection, the process
 * bitness and both XML files, then reads the file header rows, the setup row and the data-file
 * formats for the firm and financial year. For each known format it names a file, writes the
 * header line and starts a worker that fills the file through writecashequivalentrecords. The
 * workers share the trade and summary tables, the layout flag and the error holder through
 * instance fields, which are set before any worker starts. The caller polls every five seconds
 * until the workers finish or one reports an error, joins every started worker, closes the writers
 * and returns "OK" or null, and every exit disposes the connection held by loLdcommon.
 */
using BLL;
using System;
using System.Data;
using System.IO;
using System.Threading;
using Ldcommon;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace jalletro
{
    public partial class Sebienreport : BllDisposable
    {
        /// <summary>
        /// Set by ExportCashequivalent just before the first worker starts and read by the workers:
        /// the trade and summary tables, the shared error holder and the layout flag. Because they
        /// are instance fields, they hold the values of the latest call on this object.
        /// </summary>
        private DataTable moTradedeal, moSummary; private ldclasslibrary moLdcommon; private int mnGrossDebtorsCreditors;
        /// <summary>
        /// Returns "OK" when no worker set an error, otherwise null with the reason in
        /// loLdcommon.gcErrormessage. tblFilename receives the database header rows followed by one
        /// row per created file, with only FILE_NAME set in those rows. It stays null if the method
        /// stops before the header query. loLdcommon.gcConn must be open on entry.
        /// </summary>
        public string ExportCashequivalent(ldclasslibrary loLdcommon, string tcFilepath, string tcXmlfilename, DateTime tdTransactiondate, out DataTable tblFilename, string tcXmlsummaryfilename, int tnOnlycommodityclients, string tcExchangeOperation, int tnGrossDebtorsCreditors)
        {
            // One writer per output file: each is opened on this thread, handed to its worker, and
            // closed here only after that worker has been joined.
            StreamWriter cashequivalentclients = null;
            StreamWriter positioncashequivalentclients = null; ;
            StreamWriter controlcashequivalentclients = null;
            StreamWriter processcashequivalentclients = null;
            StreamWriter matchtrade = null;
            StreamWriter matchdelivery = null;
            DataTable tblTradedeal = null;
            DataTable tblSummary = null;
            // Null until the matching FORMAT row is met; a null thread counts as finished in the
            // polling loop and is skipped by Joinstartedworkers.
            Thread TMFFcashequivalentclients = null;
            Thread TMFFfotpositionscashequivalentof = null;
            Thread TMTMcontrolcashequivalentclients = null;
            Thread TMTMprocesscashequivalentclients = null;
            Thread TMTMandTMCPmatchtrade = null;
            Thread TMDMandTMCPmatchdelivery = null;
            // Waits for every worker started so far, so that no writer is closed while one of them still writes.
            void Joinstartedworkers()
            {
                // The array is built at call time, so it holds the threads assigned so far, with
                // null for formats not yet reached.
                foreach (Thread loThread in new[] { TMFFcashequivalentclients, TMFFfotpositionscashequivalentof, TMTMcontrolcashequivalentclients, TMTMprocesscashequivalentclients, TMTMandTMCPmatchtrade, TMDMandTMCPmatchdelivery })
                {
                    // Join on a thread that was never started throws ThreadStateException, so only
                    // started threads are joined; joining a thread that has already stopped
                    // returns at once.
                    if (loThread != null && loThread.ThreadState != ThreadState.Unstarted) loThread.Join();
                }
            }

            // Assigned first so that the out parameter is null on every early return before the
            // header query.
            tblFilename = null;
            try
            {
                string lcFilepath = string.Empty;
                // A closed connection ends the call with null; the finally block still disposes
                // it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection closed";
                    return null;
                }

                // On a 64-bit OS a 32-bit process is refused with a message; on a 32-bit OS no
                // check is made.
                if (Environment.Is64BitOperatingSystem)
                {
                    //64-bit OS
                    if (!Environment.Is64BitProcess)
                    {
                        //32-bit process
                        loLdcommon.gcErrormessage = "Please build the application for x64";
                        // The connection is closed before each early return, and the finally block
                        // then disposes it and clears gcConn.
                        if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                        return null;
                    }


                }

                // The trade XML is loaded before the summary XML is checked, so a missing summary
                // file stops the call only after that load.
                if (!File.Exists(tcXmlfilename))
                {
                    loLdcommon.gcErrormessage = "XML record not found "+tcXmlfilename.Trim()+" : inovation translation failed";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                    return null;
                }

                tblTradedeal = new DataTable();
                // These rows feed the trade-based files: clients, process and match-trade.
                tblTradedeal.ReadXml(tcXmlfilename);

                if(!File.Exists(tcXmlsummaryfilename))
                {
                    loLdcommon.gcErrormessage = "XML record not found " + tcXmlsummaryfilename.Trim() + " : inovation translation failed";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                    return null;
                }

                tblSummary = new DataTable();
                // These rows feed the summary-based files: positions, control and match-delivery.
                tblSummary.ReadXml(tcXmlsummaryfilename);

                // A blank path sends the files to the user's temporary folder; any other value is
                // trimmed and used as the folder.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }

                tblFilename = new DataTable();
                // The rows of this table function become the first rows of the out table
                // tblFilename.
                string lcSqlstring = "SELECT SEBI_FILEHEADER,INTL_FILEIDENTIFICATION FROM TABLE(FN_TRADEREPORTINGHEADER)";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblFilename);
                // The command and the adapter are disposed here because moDataadapter is replaced
                // by a new adapter for the format query below.
                loLdcommon.moDataadapter.SelectCommand.Dispose();
                loLdcommon.moDataadapter.Dispose();
                // This column is added after the fill, so the database header rows carry no file
                // name, and each file row added below carries only FILE_NAME.
                tblFilename.Columns.Add("FILE_NAME", typeof(string));

                // Row 0, column TOP_DIRNAME, of this table is part of four of the file names
                // below. Success is reported through gcErrormessage beginning with "OK".
                DataTable tblSetupdata = loLdcommon.getsetupparameters(1, 5);
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    // The reason that getsetupparameters left in gcErrormessage is returned to the
                    // caller unchanged.
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                    return null;
                }

                DataTable tblDataformat = new DataTable();
                lcSqlstring = string.Empty;
                lcSqlstring = "SELECT INTERFACETYPE";
                // INTERFACETYPE 1 takes the BF columns and 2 the FF columns, so each row yields
                // FORMAT and DATAFILENAME for its own interface type.
                lcSqlstring += ",CASE WHEN INTERFACETYPE=1 THEN BFFORMATCASHEQUITY WHEN INTERFACETYPE=2 THEN FFFORMATCASHEQUITY  END FORMAT";
                lcSqlstring += ",DIRECTORY";
                lcSqlstring+= ",CASE WHEN INTERFACETYPE=1 THEN TMBFCASHEQUITYFILENAME WHEN INTERFACETYPE=2 THEN TMFFCASHEQUITYFILENAME END DATAFILENAME ";
                lcSqlstring += ",CASE WHEN INTERFACETYPE=1 THEN RECORDTYPEBFCASHEQUITY WHEN INTERFACETYPE=2 THEN RECORDTYPEFFCASHEQUITY END RECORDTYPE ";
                lcSqlstring += " FROM INTEGRATION.FN_DATAFILEFORMATINDEX() ";
                lcSqlstring = lcSqlstring + " WHERE FINANCIALYEAR = :FINANCIALYEAR ";
                lcSqlstring = lcSqlstring + " AND CTMID = :FIRMNUMBER ";
                lcSqlstring += " AND INTERFACETYPE IN (1,2) ";
                if (tnOnlycommodityclients == 1)
                {
                    // The bound value is compared as one string with the upper-cased exchange
                    // code, so tcExchangeOperation matches only as a single upper-case code.
                    lcSqlstring = lcSqlstring + " AND UPPER(EXCHANGECODE) IN (:EXCHANGEOPERATION) ";
                }
                // Type 1 rows come first, so their files are created and their workers started
                // before those of type 2.
                lcSqlstring += " ORDER BY INTERFACETYPE";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                // With BindByName the parameters match the :NAME placeholders by name, so the
                // order of the Add calls does not matter and EXCHANGEOPERATION can be added only
                // when the filter is used.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("FINANCIALYEAR", loLdcommon.gcFinancialyear));
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("FIRMNUMBER", loLdcommon.gcFirmnumber));
                if (tnOnlycommodityclients == 1)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("EXCHANGEOPERATION", tcExchangeOperation));
                }
                loLdcommon.moDataadapter.Fill(tblDataformat);

                // No format row means no file can be named, so the call stops before any writer is
                // opened.
                if (tblDataformat.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No data file setup avilable";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                    return null;
                }
                // This must run before the loop, because each worker reads these fields as soon as
                // it starts.
                moTradedeal = tblTradedeal; moSummary = tblSummary; moLdcommon = loLdcommon; mnGrossDebtorsCreditors = tnGrossDebtorsCreditors;

                for (int i = 0; i <= tblDataformat.Rows.Count - 1; i++)
                {
                    // FORMAT values without a case here create no file and start no worker.
                    switch (Convert.ToString(tblDataformat.Rows[i]["FORMAT"]).Trim())
                    {
                        case "TMFFSTTCLIENTDEB":
                            string lcClientfilename = string.Empty;
                            // Example: folder OUT, TOP_DIRNAME ABC and this format give OUT, a
                            // separator, ABC_TMFFSTTCLIENTDEB_, the six digits of yyMMdd and .txt.
                            // An empty setup table throws here and the call ends in the catch
                            // block.
                            lcClientfilename = lcFilepath + Path.DirectorySeparatorChar + Convert.ToString(tblSetupdata.Rows[0]["TOP_DIRNAME"]).Trim() + "_" + Convert.ToString(tblDataformat.Rows[i]["FORMAT"]).Trim()
                                + "_" + tdTransactiondate.ToString("yyMMdd") + ".txt";

                            DataRow row3 = tblFilename.NewRow();
                            row3["FILE_NAME"] = lcClientfilename;

                            // The file is listed in tblFilename before it is opened, so a failure
                            // while opening still leaves its name in the table.
                            tblFilename.Rows.Add(row3);

                            cashequivalentclients = new StreamWriter(lcClientfilename);

                            // The header is written on this thread before the worker starts, so it
                            // is the first line of the file. Its names must match the list built
                            // in writecashequivalentrecords: 31 names when the flag is 0 and 39
                            // otherwise.
                            if (tnGrossDebtorsCreditors == 0)
                            {
                                cashequivalentclients.WriteLine("ORDER_NUMBER|EXECUTION_BROKER|EXECUTION_BRANCH|TRANSACTION_DATE|EXECUTION_TIME_IN_EXCHANGE|EXPIRY_DATE|BUY_SELL_INDICATOR" +
                                "|CLOSE_OUT|EXERCISE|ASSIGNMET_OPEN_POSITION|SCHEME|INSTRUMENT_NAME|CONTRACT_EXPIRY_DATE|TRADE_NUMBER|CONTRACT_MULTIPLIER|CONTRACT_VALUE" +
                            "|PRICE|PREMIUM_VALUE|ORDER_PREMIUM_VALUE|PRINCIPAL_CLIENT_CODE|CLIENT_CODE|RESERVED_FILLER_1|RESERVED_FILLER_2|RESERVED_FILLER_3|RESERVED_FILLER_4|RESERVED_FILLER_5|RESERVED_FILLER_6|RESERVED_FILLER_7|RESERVED_FILLER_8|RESERVED_FILLER_9|RESERVED_FILLER_10");
                            }
                            else
                            {
                                cashequivalentclients.WriteLine("ORDER_NUMBER|EXECUTION_BROKER|EXECUTION_BRANCH|TRANSACTION_DATE|EXECUTION_TIME_IN_EXCHANGE|EXPIRY_DATE|BUY_SELL_INDICATOR" +
                                "|CLOSE_OUT|EXERCISE|ASSIGNMET_OPEN_POSITION|SCHEME|INSTRUMENT_NAME|CONTRACT_EXPIRY_DATE|TRADE_NUMBER|CONTRACT_MULTIPLIER|CONTRACT_VALUE" +
                             "|PRICE|PREMIUM_VALUE|ORDER_PREMIUM_VALUE|PRINCIPAL_CLIENT_CODE|CLIENT_CODE|PORTFOLIO|ACCOUNTPINNO|ACCOUNTINTERMEDIARYID|ACCOUNTINTERMEDIARYCPID|REFERENCETIME|EXCHANGEORDERID|EXEUCTIONBROKERTRADERID|BROKERORDERTIME|RESERVED_FILLER_1|RESERVED_FILLER_2|RESERVED_FILLER_3|RESERVED_FILLER_4|RESERVED_FILLER_5|RESERVED_FILLER_6|RESERVED_FILLER_7|RESERVED_FILLER_8|RESERVED_FILLER_9|RESERVED_FILLER_10");
                            }

                            // The delegate reads the captured variable cashequivalentclients when
                            // the worker runs. That variable is assigned above and cleared only
                            // after Joinstartedworkers, so the worker writes to this file.
                            TMFFcashequivalentclients = new Thread(delegate () { tmffclients(cashequivalentclients); }) { Name = "TMFFSTTCLIENTDEB" };

                            TMFFcashequivalentclients.Start();
                            break;
                        case "TMFFSTTFFPOSITIONDEB":
                            string lcPositionfilename = string.Empty;
                            lcPositionfilename = lcFilepath + Path.DirectorySeparatorChar + Convert.ToString(tblSetupdata.Rows[0]["TOP_DIRNAME"]).Trim() + "_" + Convert.ToString(tblDataformat.Rows[i]["FORMAT"]).Trim()
                                + "_" + tdTransactiondate.ToString("yyMMdd") + ".txt";

                            DataRow row4 = tblFilename.NewRow();
                            row4["FILE_NAME"] = lcPositionfilename;

                            tblFilename.Rows.Add(row4);

                            // The positions file follows the same sequence as the clients file,
                            // but tmffpositions fills it from the summary records.
                            positioncashequivalentclients = new StreamWriter(lcPositionfilename);

                            if (tnGrossDebtorsCreditors == 0)
                            {
                                positioncashequivalentclients.WriteLine("ORDER_NUMBER|EXECUTION_BROKER|EXECUTION_BRANCH|TRANSACTION_DATE|EXECUTION_TIME_IN_EXCHANGE|EXPIRY_DATE|BUY_SELL_INDICATOR" +
                                "|CLOSE_OUT|EXERCISE|ASSIGNMET_OPEN_POSITION|SCHEME|INSTRUMENT_NAME|CONTRACT_EXPIRY_DATE|TRADE_NUMBER|CONTRACT_MULTIPLIER|CONTRACT_VALUE" +
                                 "|PRICE|PREMIUM_VALUE|ORDER_PREMIUM_VALUE|PRINCIPAL_CLIENT_CODE|CLIENT_CODE|RESERVED_FILLER_1|RESERVED_FILLER_2|RESERVED_FILLER_3|RESERVED_FILLER_4|RESERVED_FILLER_5|RESERVED_FILLER_6|RESERVED_FILLER_7|RESERVED_FILLER_8|RESERVED_FILLER_9|RESERVED_FILLER_10");
                            }
                            else
                            {
                                positioncashequivalentclients.WriteLine("ORDER_NUMBER|EXECUTION_BROKER|EXECUTION_BRANCH|TRANSACTION_DATE|EXECUTION_TIME_IN_EXCHANGE|EXPIRY_DATE|BUY_SELL_INDICATOR" +
                                 "|CLOSE_OUT|EXERCISE|ASSIGNMET_OPEN_POSITION|SCHEME|INSTRUMENT_NAME|CONTRACT_EXPIRY_DATE|TRADE_NUMBER|CONTRACT_MULTIPLIER|CONTRACT_VALUE" +
                                 "|PRICE|PREMIUM_VALUE|ORDER_PREMIUM_VALUE|PRINCIPAL_CLIENT_CODE|CLIENT_CODE|PORTFOLIO|ACCOUNTPINNO|ACCOUNTINTERMEDIARYID|ACCOUNTINTERMEDIARYCPID|REFERENCETIME|EXCHANGEORDERID|EXEUCTIONBROKERTRADERID|BROKERORDERTIME|RESERVED_FILLER_1|RESERVED_FILLER_2|RESERVED_FILLER_3|RESERVED_FILLER_4|RESERVED_FILLER_5|RESERVED_FILLER_6|RESERVED_FILLER_7|RESERVED_FILLER_8|RESERVED_FILLER_9|RESERVED_FILLER_10");
                            }

                            TMFFfotpositionscashequivalentof = new Thread(delegate () { tmffpositions(positioncashequivalentclients); }) { Name = "TMFFSTTFFPOSITIONDEB" };

                            TMFFfotpositionscashequivalentof.Start();

                            break;
                        case "TMTMSTAFFTCLIENT":

                            string lcControlfilename = string.Empty;
                            lcControlfilename = lcFilepath + Path.DirectorySeparatorChar + Convert.ToString(tblSetupdata.Rows[0]["TOP_DIRNAME"]).Trim() + "_" + Convert.ToString(tblDataformat.Rows[i]["FORMAT"]).Trim()
                                + "_" + tdTransactiondate.ToString("yyMMdd") + ".txt";

                            DataRow row1 = tblFilename.NewRow();
                            row1["FILE_NAME"] = lcControlfilename;

                            tblFilename.Rows.Add(row1);

                            // The control file follows the same sequence; its worker, control,
                            // writes the summary records.
                            controlcashequivalentclients = new StreamWriter(lcControlfilename);

                            if (tnGrossDebtorsCreditors == 0)
                            {
                                controlcashequivalentclients.WriteLine("ORDER_NUMBER|EXECUTION_BROKER|EXECUTION_BRANCH|TRANSACTION_DATE|EXECUTION_TIME_IN_EXCHANGE|EXPIRY_DATE|BUY_SELL_INDICATOR" +
                                "|CLOSE_OUT|EXERCISE|ASSIGNMET_OPEN_POSITION|SCHEME|INSTRUMENT_NAME|CONTRACT_EXPIRY_DATE|TRADE_NUMBER|CONTRACT_MULTIPLIER|CONTRACT_VALUE" +
                                "|PRICE|PREMIUM_VALUE|ORDER_PREMIUM_VALUE|PRINCIPAL_CLIENT_CODE|CLIENT_CODE|RESERVED_FILLER_1|RESERVED_FILLER_2|RESERVED_FILLER_3|RESERVED_FILLER_4|RESERVED_FILLER_5|RESERVED_FILLER_6|RESERVED_FILLER_7|RESERVED_FILLER_8|RESERVED_FILLER_9|RESERVED_FILLER_10");
                            }
                            else
                            {
                                controlcashequivalentclients.WriteLine("ORDER_NUMBER|EXECUTION_BROKER|EXECUTION_BRANCH|TRANSACTION_DATE|EXECUTION_TIME_IN_EXCHANGE|EXPIRY_DATE|BUY_SELL_INDICATOR" +
                                "|CLOSE_OUT|EXERCISE|ASSIGNMET_OPEN_POSITION|SCHEME|INSTRUMENT_NAME|CONTRACT_EXPIRY_DATE|TRADE_NUMBER|CONTRACT_MULTIPLIER|CONTRACT_VALUE" +
                                "|PRICE|PREMIUM_VALUE|ORDER_PREMIUM_VALUE|PRINCIPAL_CLIENT_CODE|CLIENT_CODE|PORTFOLIO|ACCOUNTPINNO|ACCOUNTINTERMEDIARYID|ACCOUNTINTERMEDIARYCPID|REFERENCETIME|EXCHANGEORDERID|EXEUCTIONBROKERTRADERID|BROKERORDERTIME|RESERVED_FILLER_1|RESERVED_FILLER_2|RESERVED_FILLER_3|RESERVED_FILLER_4|RESERVED_FILLER_5|RESERVED_FILLER_6|RESERVED_FILLER_7|RESERVED_FILLER_8|RESERVED_FILLER_9|RESERVED_FILLER_10");
                            }

                            TMTMcontrolcashequivalentclients = new Thread(delegate () { control(controlcashequivalentclients); }) { Name = "TMTMSTAFFTCLIENT" };

                            TMTMcontrolcashequivalentclients.Start();

                            break;
                        case "TMTMSTAFFTPROCESSDEB":

                            string lcProcessfilename = string.Empty;
                            // Unlike the other files, this name comes from DATAFILENAME of the
                            // format row and does not use TOP_DIRNAME; DATAFILENAME XYZ gives
                            // XYZ_, the yyMMdd digits and .txt in the chosen folder.
                            lcProcessfilename = lcFilepath + Path.DirectorySeparatorChar + Convert.ToString(tblDataformat.Rows[i]["DATAFILENAME"]).Trim()
                                + "_" + tdTransactiondate.ToString("yyMMdd") + ".txt";

                            DataRow row2 = tblFilename.NewRow();
                            row2["FILE_NAME"] = lcProcessfilename;

                            tblFilename.Rows.Add(row2);

                            processcashequivalentclients = new StreamWriter(lcProcessfilename);

                            if (tnGrossDebtorsCreditors == 0)
                            {
                                processcashequivalentclients.WriteLine("ORDER_NUMBER|EXECUTION_BROKER|EXECUTION_BRANCH|TRANSACTION_DATE|EXECUTION_TIME_IN_EXCHANGE|EXPIRY_DATE|BUY_SELL_INDICATOR" +
                                "|CLOSE_OUT|EXERCISE|ASSIGNMET_OPEN_POSITION|SCHEME|INSTRUMENT_NAME|CONTRACT_EXPIRY_DATE|TRADE_NUMBER|CONTRACT_MULTIPLIER|CONTRACT_VALUE" +
                                "|PRICE|PREMIUM_VALUE|ORDER_PREMIUM_VALUE|PRINCIPAL_CLIENT_CODE|CLIENT_CODE|RESERVED_FILLER_1|RESERVED_FILLER_2|RESERVED_FILLER_3|RESERVED_FILLER_4|RESERVED_FILLER_5|RESERVED_FILLER_6|RESERVED_FILLER_7|RESERVED_FILLER_8|RESERVED_FILLER_9|RESERVED_FILLER_10");
                            }
                            else
                            {
                                processcashequivalentclients.WriteLine("ORDER_NUMBER|EXECUTION_BROKER|EXECUTION_BRANCH|TRANSACTION_DATE|EXECUTION_TIME_IN_EXCHANGE|EXPIRY_DATE|BUY_SELL_INDICATOR" +
                                "|CLOSE_OUT|EXERCISE|ASSIGNMET_OPEN_POSITION|SCHEME|INSTRUMENT_NAME|CONTRACT_EXPIRY_DATE|TRADE_NUMBER|CONTRACT_MULTIPLIER|CONTRACT_VALUE" +
                                "|PRICE|PREMIUM_VALUE|ORDER_PREMIUM_VALUE|PRINCIPAL_CLIENT_CODE|CLIENT_CODE|PORTFOLIO|ACCOUNTPINNO|ACCOUNTINTERMEDIARYID|ACCOUNTINTERMEDIARYCPID|REFERENCETIME|EXCHANGEORDERID|EXEUCTIONBROKERTRADERID|BROKERORDERTIME|RESERVED_FILLER_1|RESERVED_FILLER_2|RESERVED_FILLER_3|RESERVED_FILLER_4|RESERVED_FILLER_5|RESERVED_FILLER_6|RESERVED_FILLER_7|RESERVED_FILLER_8|RESERVED_FILLER_9|RESERVED_FILLER_10");
                            }

                            TMTMprocesscashequivalentclients = new Thread(delegate () { process(processcashequivalentclients); }) { Name = "TMTMSTAFFTPROCESSDEB" };

                            TMTMprocesscashequivalentclients.Start();

                            break;
                        case "TMTMTMCPMATCHTRADE":
                            string lcMatchtradefilename = string.Empty;
                            // The name is BNF_, TOP_DIRNAME and the date, without the format name.
                            lcMatchtradefilename = lcFilepath + Path.DirectorySeparatorChar + "BNF_" + Convert.ToString(tblSetupdata.Rows[0]["TOP_DIRNAME"]).Trim()
                                + "_" + tdTransactiondate.ToString("yyMMdd") + ".txt";

                            DataRow row5 = tblFilename.NewRow();
                            row5["FILE_NAME"] = lcMatchtradefilename;

                            tblFilename.Rows.Add(row5);

                            matchtrade = new StreamWriter(lcMatchtradefilename);

                            if (tnGrossDebtorsCreditors == 0)
                            {
                                matchtrade.WriteLine("ORDER_NUMBER|EXECUTION_BROKER|EXECUTION_BRANCH|TRANSACTION_DATE|EXECUTION_TIME_IN_EXCHANGE|EXPIRY_DATE|BUY_SELL_INDICATOR" +
                           "|CLOSE_OUT|EXERCISE|ASSIGNMET_OPEN_POSITION|SCHEME|INSTRUMENT_NAME|CONTRACT_EXPIRY_DATE|TRADE_NUMBER|CONTRACT_MULTIPLIER|CONTRACT_VALUE" +
                            "|PRICE|PREMIUM_VALUE|ORDER_PREMIUM_VALUE|PRINCIPAL_CLIENT_CODE|CLIENT_CODE|RESERVED_FILLER_1|RESERVED_FILLER_2|RESERVED_FILLER_3|RESERVED_FILLER_4|RESERVED_FILLER_5|RESERVED_FILLER_6|RESERVED_FILLER_7|RESERVED_FILLER_8|RESERVED_FILLER_9|RESERVED_FILLER_10");
                            }
                            else
                            {
                                matchtrade.WriteLine("ORDER_NUMBER|EXECUTION_BROKER|EXECUTION_BRANCH|TRANSACTION_DATE|EXECUTION_TIME_IN_EXCHANGE|EXPIRY_DATE|BUY_SELL_INDICATOR" +
                        "|CLOSE_OUT|EXERCISE|ASSIGNMET_OPEN_POSITION|SCHEME|INSTRUMENT_NAME|CONTRACT_EXPIRY_DATE|TRADE_NUMBER|CONTRACT_MULTIPLIER|CONTRACT_VALUE" +
                            "|PRICE|PREMIUM_VALUE|ORDER_PREMIUM_VALUE|PRINCIPAL_CLIENT_CODE|CLIENT_CODE|PORTFOLIO|ACCOUNTPINNO|ACCOUNTINTERMEDIARYID|ACCOUNTINTERMEDIARYCPID|REFERENCETIME|EXCHANGEORDERID|EXEUCTIONBROKERTRADERID|BROKERORDERTIME|RESERVED_FILLER_1|RESERVED_FILLER_2|RESERVED_FILLER_3|RESERVED_FILLER_4|RESERVED_FILLER_5|RESERVED_FILLER_6|RESERVED_FILLER_7|RESERVED_FILLER_8|RESERVED_FILLER_9|RESERVED_FILLER_10");
                            }

                            TMTMandTMCPmatchtrade = new Thread(delegate () { matchtradedata(matchtrade); }) { Name = "TMTMTMCPMATCHTRADE" };

                            TMTMandTMCPmatchtrade.Start();

                            break;
                        case "TMDMTMCPSTTFSTMATCH":
                            string lcMatchdeliveryfilename = string.Empty;
                            // The name is DSF_ and the date only, so this file does not depend on
                            // the setup table.
                            lcMatchdeliveryfilename = lcFilepath + Path.DirectorySeparatorChar + "DSF_" + tdTransactiondate.ToString("yyMMdd") + ".txt";

                            DataRow row6 = tblFilename.NewRow();
                            row6["FILE_NAME"] = lcMatchdeliveryfilename;

                            tblFilename.Rows.Add(row6);

                            matchdelivery = new StreamWriter(lcMatchdeliveryfilename);

                            if (tnGrossDebtorsCreditors == 0)
                            {
                                matchdelivery.WriteLine("ORDER_NUMBER|EXECUTION_BROKER|EXECUTION_BRANCH|TRANSACTION_DATE|EXECUTION_TIME_IN_EXCHANGE|EXPIRY_DATE|BUY_SELL_INDICATOR" +
                               "|CLOSE_OUT|EXERCISE|ASSIGNMET_OPEN_POSITION|SCHEME|INSTRUMENT_NAME|CONTRACT_EXPIRY_DATE|TRADE_NUMBER|CONTRACT_MULTIPLIER|CONTRACT_VALUE" +
                            "|PRICE|PREMIUM_VALUE|ORDER_PREMIUM_VALUE|PRINCIPAL_CLIENT_CODE|CLIENT_CODE|RESERVED_FILLER_1|RESERVED_FILLER_2|RESERVED_FILLER_3|RESERVED_FILLER_4|RESERVED_FILLER_5|RESERVED_FILLER_6|RESERVED_FILLER_7|RESERVED_FILLER_8|RESERVED_FILLER_9|RESERVED_FILLER_10");
                            }
                            else
                            {
                                matchdelivery.WriteLine("ORDER_NUMBER|EXECUTION_BROKER|EXECUTION_BRANCH|TRANSACTION_DATE|EXECUTION_TIME_IN_EXCHANGE|EXPIRY_DATE|BUY_SELL_INDICATOR" +
                        "|CLOSE_OUT|EXERCISE|ASSIGNMET_OPEN_POSITION|SCHEME|INSTRUMENT_NAME|CONTRACT_EXPIRY_DATE|TRADE_NUMBER|CONTRACT_MULTIPLIER|CONTRACT_VALUE" +
                            "|PRICE|PREMIUM_VALUE|ORDER_PREMIUM_VALUE|PRINCIPAL_CLIENT_CODE|CLIENT_CODE|PORTFOLIO|ACCOUNTPINNO|ACCOUNTINTERMEDIARYID|ACCOUNTINTERMEDIARYCPID|REFERENCETIME|EXCHANGEORDERID|EXEUCTIONBROKERTRADERID|BROKERORDERTIME|RESERVED_FILLER_1|RESERVED_FILLER_2|RESERVED_FILLER_3|RESERVED_FILLER_4|RESERVED_FILLER_5|RESERVED_FILLER_6|RESERVED_FILLER_7|RESERVED_FILLER_8|RESERVED_FILLER_9|RESERVED_FILLER_10");
                            }

                            TMDMandTMCPmatchdelivery = new Thread(delegate () { matchDeliverydata(matchdelivery); }) { Name = "TMDMTMCPSTTFSTMATCH" };

                            TMDMandTMCPmatchdelivery.Start();

                            break;

                    }
                }
                // The loop exits when each of the six thread variables is null, Stopped or
                // Unstarted, or when a worker has put a message not beginning with "OK" into
                // gcErrormessage. A running or blocked worker keeps the loop going, and a finish
                // is seen up to five seconds late because the check runs once per sleep.
                while (true)
                {
                    if (TMFFcashequivalentclients == null
                        || (TMFFcashequivalentclients != null && TMFFcashequivalentclients.ThreadState == ThreadState.Stopped)
                        || (TMFFcashequivalentclients != null && TMFFcashequivalentclients.ThreadState == ThreadState.Unstarted))
                    {
                        if (TMFFfotpositionscashequivalentof == null
                            || (TMFFfotpositionscashequivalentof?.ThreadState == ThreadState.Stopped)
                            || (TMFFfotpositionscashequivalentof != null && TMFFfotpositionscashequivalentof.ThreadState == ThreadState.Unstarted))
                        {
                            if (TMTMcontrolcashequivalentclients == null
                                || (TMTMcontrolcashequivalentclients?.ThreadState == ThreadState.Stopped)
                                || (TMTMcontrolcashequivalentclients != null && TMTMcontrolcashequivalentclients.ThreadState == ThreadState.Unstarted))
                            {
                                if (TMTMprocesscashequivalentclients == null
                                     || (TMTMprocesscashequivalentclients != null && TMTMprocesscashequivalentclients.ThreadState == ThreadState.Stopped)
                                     || (TMTMprocesscashequivalentclients != null && TMTMprocesscashequivalentclients.ThreadState == ThreadState.Unstarted))
                                {
                                    if (TMTMandTMCPmatchtrade == null
                                        || (TMTMandTMCPmatchtrade != null && TMTMandTMCPmatchtrade.ThreadState == ThreadState.Stopped)
                                        || (TMTMandTMCPmatchtrade?.ThreadState == ThreadState.Unstarted))
                                    {
                                        if (TMDMandTMCPmatchdelivery == null)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            if (TMDMandTMCPmatchdelivery != null && TMDMandTMCPmatchdelivery.ThreadState == ThreadState.Stopped)
                                            {
                                                break;
                                            }

                                            if (TMDMandTMCPmatchdelivery != null && TMDMandTMCPmatchdelivery.ThreadState == ThreadState.Unstarted)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Workers change gcErrormessage only on failure, so the "OK" message from
                    // getsetupparameters stays on success, and this break fires only after a
                    // worker error.
                    if (!string.IsNullOrEmpty(loLdcommon.gcErrormessage) && loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                    {
                        break;
                    }
                    Thread.Sleep(5000);
                }
                // a failed worker ends the polling while the others may still write: wait for every started worker before closing the writers
                Joinstartedworkers();

                // Close flushes each writer's buffer to its file. It runs only after
                // Joinstartedworkers, so no worker writes to a closed writer; writers never opened
                // are null and skipped.
                cashequivalentclients?.Close();
                positioncashequivalentclients?.Close();
                controlcashequivalentclients?.Close();
                processcashequivalentclients?.Close();
                matchtrade?.Close();
                matchdelivery?.Close();
               
                cashequivalentclients?.Dispose();
                positioncashequivalentclients?.Dispose();
                controlcashequivalentclients?.Dispose();
                processcashequivalentclients?.Dispose();
                matchtrade?.Dispose();
                matchdelivery?.Dispose();

                cashequivalentclients = null;
                positioncashequivalentclients = null;
                controlcashequivalentclients = null;
                processcashequivalentclients = null;
                matchtrade = null;
                matchdelivery = null;

                // The tables read by the workers through moTradedeal and moSummary are disposed
                // only after every worker has been joined.
                tblDataformat?.Dispose();
                tblSetupdata?.Dispose();
                tblTradedeal?.Dispose();
                tblSummary?.Dispose();

                tblDataformat = null;
                tblSetupdata = null;
                tblTradedeal = null;
                tblSummary = null;

                lcSqlstring = null;
              
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                tblSetupdata?.Dispose();
                tblSetupdata = null;

                tblTradedeal?.Dispose();
                tblTradedeal = null;

                tblSummary?.Dispose();
                tblSummary = null;

                tblDataformat?.Dispose();
                tblDataformat = null;

                // A worker error leaves the files closed with the lines written so far, but the
                // method returns null and keeps that error in gcErrormessage.
                return loLdcommon.gcErrormessage.StartsWith("OK") ? "OK" : null;
            }
            catch (Exception ex)
            {
                int lnnumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line (\d+)$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        lnnumber = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line (\d+)$").Groups[1].Value);
                    }
                }

                // the workers already started still write: wait for them before closing the writers
                Joinstartedworkers();

                // Writers are closed here as well, so that lines already buffered reach their
                // files.
                cashequivalentclients?.Close();
                positioncashequivalentclients?.Close();
                controlcashequivalentclients?.Close();
                processcashequivalentclients?.Close();
                matchtrade?.Close();
                matchdelivery?.Close();

                cashequivalentclients?.Dispose();
                positioncashequivalentclients?.Dispose();
                controlcashequivalentclients?.Dispose();
                processcashequivalentclients?.Dispose();
                matchtrade?.Dispose();
                matchdelivery?.Dispose();

                cashequivalentclients = null;
                positioncashequivalentclients = null;
                controlcashequivalentclients = null;
                processcashequivalentclients = null;
                matchtrade = null;
                matchdelivery = null;

                // This message does not start with "OK", so callers that test the prefix treat it
                // as a failure. GetCurrentMethod here names ExportCashequivalent.
                loLdcommon.gcErrormessage = "Function Error : " + ex.Message + Environment.NewLine + "Source Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " : Line No : " + lnnumber.ToString();
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, "");

                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                return null;
            }
            finally
            {
                // This block runs on every exit, early returns included. The adapter and the
                // caller's connection are disposed and cleared, so loLdcommon needs a new open
                // connection before this method is called again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        // The workers of ExportCashequivalent: the trade files take the trade records, the position, control and delivery files the summary
        // records, one line a record in the header's layout (the wider one when tnGrossDebtorsCreditors is not 0).
        private void tmffclients(StreamWriter toWriter) { writecashequivalentrecords(toWriter, moTradedeal, "tmffclients"); }
        private void tmffpositions(StreamWriter toWriter) { writecashequivalentrecords(toWriter, moSummary, "tmffpositions"); }
        private void control(StreamWriter toWriter) { writecashequivalentrecords(toWriter, moSummary, "control"); }
        private void process(StreamWriter toWriter) { writecashequivalentrecords(toWriter, moTradedeal, "process"); }
        private void matchtradedata(StreamWriter toWriter) { writecashequivalentrecords(toWriter, moTradedeal, "matchtradedata"); }
        private void matchDeliverydata(StreamWriter toWriter) { writecashequivalentrecords(toWriter, moSummary, "matchDeliverydata"); }

        /// <summary>
        /// Writes one pipe-joined line per row of toRecords, in the same column order as the
        /// header, taking each value by column name. On any exception it stops, keeps the lines
        /// already written, and records the error tagged with tcWorker, which ends the polling in
        /// ExportCashequivalent.
        /// </summary>
        private void writecashequivalentrecords(StreamWriter toWriter, DataTable toRecords, string tcWorker)
        {
            try
            {
                // mnGrossDebtorsCreditors chooses the same two layouts as the header: 21 data
                // names plus 10 fillers when it is 0, and 8 more names before the fillers
                // otherwise.
                string lcFields = "ORDER_NUMBER|EXECUTION_BROKER|EXECUTION_BRANCH|TRANSACTION_DATE|EXECUTION_TIME_IN_EXCHANGE|EXPIRY_DATE|BUY_SELL_INDICATOR"
                    + "|CLOSE_OUT|EXERCISE|ASSIGNMET_OPEN_POSITION|SCHEME|INSTRUMENT_NAME|CONTRACT_EXPIRY_DATE|TRADE_NUMBER|CONTRACT_MULTIPLIER|CONTRACT_VALUE"
                    + "|PRICE|PREMIUM_VALUE|ORDER_PREMIUM_VALUE|PRINCIPAL_CLIENT_CODE|CLIENT_CODE"
                    + (mnGrossDebtorsCreditors == 0 ? "" : "|PORTFOLIO|ACCOUNTPINNO|ACCOUNTINTERMEDIARYID|ACCOUNTINTERMEDIARYCPID|REFERENCETIME|EXCHANGEORDERID|EXEUCTIONBROKERTRADERID|BROKERORDERTIME")
                    + "|RESERVED_FILLER_1|RESERVED_FILLER_2|RESERVED_FILLER_3|RESERVED_FILLER_4|RESERVED_FILLER_5|RESERVED_FILLER_6|RESERVED_FILLER_7|RESERVED_FILLER_8|RESERVED_FILLER_9|RESERVED_FILLER_10";
                string[] laFields = lcFields.Split('|');
                foreach (DataRow loRow in toRecords.Rows)
                {
                    // Every line gets exactly one value per name, 31 or 39, so the field count
                    // never depends on which columns the XML held.
                    string[] laValues = new string[laFields.Length];
                    for (int i = 0; i < laFields.Length; i++)
                    {
                        // A name with no matching column gives null, which Convert.ToString turns
                        // into an empty string. For example, a row holding only ORDER_NUMBER A1 in
                        // the narrow layout becomes A1 followed by 30 empty fields.
                        object loValue = toRecords.Columns.Contains(laFields[i]) ? loRow[laFields[i]] : null;
                        // DateTime values are written as a two-digit day, an English three-letter
                        // month and a four-digit year joined by hyphens, whatever the thread
                        // culture. Other values are converted to text and trimmed, and DBNull
                        // gives an empty string.
                        laValues[i] = loValue is DateTime ldValue ? ldValue.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(loValue).Trim();
                    }
                    // Fillers and absent columns appear as empty fields between pipes, so every
                    // line keeps the header's width.
                    toWriter.WriteLine(string.Join("|", laValues));
                }
            }
            catch (Exception ex)
            {
                // When several workers fail, each overwrites the message, so only the last one
                // remains for the caller.
                moLdcommon.gcErrormessage = "Function Error : " + ex.Message + Environment.NewLine + "Source Method : " + tcWorker;
            }
        }
    }
}

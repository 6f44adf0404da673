using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace jalletro
{
    public partial class Sebienreport : BLL.BllDisposable
    {

        #region SebiBankPledge_unpledge
        public DataTable SebiBankPledge_unpledge(DateTime tdTransactiondate, DateTime tdMarketdate, Ldcommon.ldclasslibrary loLdcommon, int tnExchangepledge)
        {
            string lcSelstr = string.Empty;
            try
            {

                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Strings.SessionExpired();
                    return null;
                }

                if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = Strings.SoftwareIs32BitFailure();
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }

                string lccondstr7 = string.Empty;
                string lccondstr8 = string.Empty;
                if (loLdcommon.gcBranchid.Substring(0, 1) == Strings.VB6STARTCHAR3())
                {
                    if (loLdcommon.gcBranchid != Strings.VB6ENDCHAR_1())
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int chki = 1;
                            lccondstr7 = Strings.VB6STARTCHAR24_INCRUD();
                            for (chki = 0; chki <= loLdcommon.gaSubbranchho.Length - 1; chki++)
                            {
                                lccondstr7 = lccondstr7 + Strings.VB6STARTCHAR138797_INCRUD() + loLdcommon.gaSubbranchho[chki] + Strings.VB6ENDCHAR3();
                                if (chki + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[chki + 1].Trim() != string.Empty)
                                    {
                                        lccondstr7 += Strings.VB6ENDCHAR7();
                                    }
                                    else
                                    {
                                        lccondstr7 += Strings.VB6ENDCHAR11();
                                        break;
                                    }
                                }
                                else lccondstr7 += Strings.VB6ENDCHAR11();

                            }

                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                chki = 0;
                                lccondstr8 += Strings.VB6STARTCHAR24_INCRUD();
                                for (chki = 0; chki <= loLdcommon.gaSubbranchcode.Length - 1; chki++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {

                                        lccondstr8 = lccondstr8 + Strings.VB6STARTCHAR367_INCRUD() + loLdcommon.gaSubbranchcode[chki] + Strings.VB6ENDCHAR3();

                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {

                                        lccondstr8 = lccondstr8 + Strings.VB6STARTCHAR400_INCRUD() + loLdcommon.gaSubbranchcode[chki] + Strings.VB6ENDCHAR3();

                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {

                                        lccondstr8 = lccondstr8 + Strings.VB6STARTCHAR439_INCRUD() + loLdcommon.gaSubbranchcode[chki] + Strings.VB6ENDCHAR3();

                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {

                                        lccondstr8 = lccondstr8 + Strings.VB6STARTCHAR480_INCRUD() + loLdcommon.gaSubbranchcode[chki] + Strings.VB6ENDCHAR3();

                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lccondstr8 = lccondstr8 + Strings.VB6STARTCHAR529_INCRUD() + loLdcommon.gaSubbranchcode[chki] + Strings.VB6ENDCHAR3();

                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {

                                        lccondstr8 = lccondstr8 + Strings.VB6STARTCHAR572_INCRUD() + loLdcommon.gaSubbranchcode[chki] + Strings.VB6ENDCHAR3();

                                    }
                                    else
                                    {

                                        lccondstr8 = lccondstr8 + Strings.VB6STARTCHAR623_INCRUD() + loLdcommon.gaSubbranchcode[chki] + Strings.VB6ENDCHAR3();
                                    }

                                    if (chki + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[chki + 1].Trim() != string.Empty)
                                        {
                                            lccondstr8 += Strings.VB6ENDCHAR7();
                                        }
                                        else
                                        {
                                            lccondstr8 += Strings.VB6ENDCHAR11();
                                            break;
                                        }
                                    }
                                    else lccondstr8 += Strings.VB6ENDCHAR11();

                                }

                            }

                        }
                        else
                        {
                            lccondstr7 = Strings.VB6STARTCHAR138830_INCRUD() + loLdcommon.gcBranchcode + Strings.VB6ENDCHAR3();
                        }

                    }

                }
                DataTable tmplddata;
                tmplddata = new DataTable();
                lcSelstr = string.Empty;

                lcSelstr += Strings.VB6STARTCHAR138871_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR138918_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR139011_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR139124_INCRUD();
                lcSelstr = lcSelstr + Strings.VB6STARTCHAR139187_INCRUD() + loLdcommon.gcFirmnumber + Strings.VB6ENDCHAR3();
                lcSelstr += Strings.VB6STARTCHAR92183_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR139268_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR139343_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR139460_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR139577_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR139707_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR139839_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR139995_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR140110_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR140217_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR140338_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR140451_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR140560_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR140665_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR140772_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR140857_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR140888_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR141074_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR141242_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR141279_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR141320_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR140857_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR141379_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR141565_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR141242_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR141743_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR141778_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR141841_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR141916_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR142102_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR142264_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR141743_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR142299_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR142396_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR142582_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR136404_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR128947_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR142760_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR142857_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR142972_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR143091_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR143259_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR143437_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR143512_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR143656_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR96620_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR143796_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR143942_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR144082_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR144169_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR144327_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR144404_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR144519_INCRUD();
                lcSelstr = lcSelstr + Strings.VB6STARTCHAR144618_INCRUD() + tdMarketdate.ToString(Strings.VB6STARTCHAR2568_INCRUD(), System.Globalization.CultureInfo.InvariantCulture) +
                    Strings.VB6ENDCHAR2589();
                lcSelstr = lcSelstr + Strings.VB6STARTCHAR144709_INCRUD() + loLdcommon.gcFirmnumber + Strings.VB6ENDCHAR3();
                lcSelstr = lcSelstr + Strings.VB6STARTCHAR144806_INCRUD() + tdTransactiondate.ToString(Strings.VB6STARTCHAR2568_INCRUD(), System.Globalization.CultureInfo.InvariantCulture) +
                    Strings.VB6ENDCHAR2589();
                lcSelstr = lcSelstr + Strings.VB6STARTCHAR144915_INCRUD() + tnExchangepledge.ToString() +
                    Strings.VB6ENDCHAR1605();
                lcSelstr = lcSelstr + Strings.VB6ENDCHAR1605() + lccondstr7 + lccondstr8;
                lcSelstr += Strings.VB6ENDCHAR18395();
                lcSelstr += Strings.VB6STARTCHAR145000_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR145101_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR145196_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR145297_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR145402_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR145497_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR145594_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR145687_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR145784_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR145879_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR145976_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR146069_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR146164_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR146225_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR146278_INCRUD();
                lcSelstr += Strings.VB6STARTCHAR146305_INCRUD();
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSelstr, loLdcommon.gcConn);
                int intproccount = loLdcommon.moDataadapter.Fill(tmplddata);
                loLdcommon.gcErrormessage = Strings.EXCEPTIONOCCURRED7();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                lcSelstr = null;
                return tmplddata;
            }
            catch (Exception ex)
            {
                int line = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, Strings.VB6ENDCHAR58546()))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, Strings.VB6ENDCHAR58546()).Index > 0)
                    {
                        line = System.Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace,
                        Strings.VB6STARTCHAR11591_INCRUD() + "[0-9]+").Value.Substring(6));
                    }

                }

                loLdcommon.gcErrormessage = Strings.SAVINGSLOG17() + ex.Message + System.Environment.NewLine +
                    Strings.VB6STARTCHAR122496_INCRUD() + System.Reflection.MethodBase.GetCurrentMethod().Name +
                    Strings.VB6ENDCHAR79() + line.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                loLdcommon.WriteToErrorLog(Strings.VB6ENDCHAR60369(), ex.StackTrace, loLdcommon.gcErrormessage,
                  loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSelstr);

                return null;
            }
            finally
            {
                if (loLdcommon.moDataadapter != null) { loLdcommon.moDataadapter.Dispose(); }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        #endregion
    }

}

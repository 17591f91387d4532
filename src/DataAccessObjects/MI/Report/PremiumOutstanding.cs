/*
 * Builds the premium-outstanding report by composing Access SQL text from the caller's filters and
 * running it over one connection. ProcessReportData reads dates, flags and filter views from
 * ProcessParameters, copies each non-empty filter view into a temp table in the database named by
 * the TempDBPath setting, and joins those tables into the queries. The first query returns due
 * premiums from vwPolicyDetails, optionally unioned with rows from vwLicPolicyDetails. The second
 * returns premium schedule rows for the same period, and both tables are returned in one DataSet.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using Bralerio.Shared.Report;
using Bralerio.Shared.DataAccess;
using AppException = Bralerio.AppServices.Exception.Exception;
using System.Configuration;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;


namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
	/// <summary>
	/// Report processor for outstanding premiums; the work is done in ProcessReportData, which
	/// needs dataLibrary to be set.
	/// </summary>
	public class PremiumOutstanding : IProcessReportData
	{
        /// <summary>
        /// Helper that creates the temp filter tables; built at the start of each ProcessReportData
        /// call and set to null in its finally block.
        /// </summary>
        CommonLib commonLibAccessDAL;
        /// <summary>
        /// Data access object that supplies the connection and runs every query; stays null unless
        /// the DataLib constructor is used.
        /// </summary>
        Bralerio.Shared.DataAccess.DataLib dataLibrary = null;

        /// <summary>
        /// Leaves dataLibrary null, so ProcessReportData cannot run on an instance built this way
        /// until a DataLib is supplied.
        /// </summary>
        public PremiumOutstanding()
        {
        }

        public PremiumOutstanding(Bralerio.Shared.DataAccess.DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }

        /// <summary>
        /// Returns a DataSet with two tables, REPremOutstandingData and PremiumSchedule. It may
        /// also write ParagraphBefore and ParagraphAfter back into processParameters when
        /// Intimation is true.
        /// </summary>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet dsResult;
            DataTable dtPremOutstanding = null;			// Data Table to contain output data
            DataView dvAgent = null, dvBranch = null, dvSaleChannel = null, dvGroup = null, dvPolicyHolder = null, dvInsurer = null;
            
            // The temp-table names returned by CreateTempTable are stored here but the queries
            // below refer to the fixed table names instead.
            string strTempDBPath = "", strTmpSaleChnlTable = "", strTmpBranTable = "", strTmpGrouTable = "", strTmpInsuranceTable = "", strStDate = "", strEdDate = "", strPolicyStatusCodes="";
            bool	bShowLICData, bRecordOnlyPolicy, bLapsedPolicy;
            
            // sbSqlCondn, sbSqlCondnLIC and sbSqlCondn3 collect opening parentheses, while
            // sbSqlCondn2, sbSqlCondn1LIC and sbSqlCondn3LIC collect the matching joins, each
            // ending in ")". Access needs each extra join nested in its own parentheses, so every
            // filter adds one "(" and one closing join together.
            StringBuilder sbQuery = new StringBuilder();
            StringBuilder sbSqlCondn = new StringBuilder();
            StringBuilder sbSqlCondn2 = new StringBuilder();
            StringBuilder sbSqlCondn3 = new StringBuilder();
            StringBuilder sbSqlCondnLIC = new StringBuilder();
            StringBuilder sbSqlCondn3LIC = new StringBuilder();
            StringBuilder sbSqlCondn1LIC = new StringBuilder();
            
            string strAgentId = "";
            string strLicAgCd = "";

            // Open the connection
            IDbConnection openCon = null;
            try
            {
                #region InputParameters
                // Get the input Parameters
                commonLibAccessDAL = new CommonLib(dataLibrary);

                openCon = dataLibrary.GetConnection();

                strTempDBPath = System.Configuration.ConfigurationManager.AppSettings["TempDBPath"];
                
                // Dates are formatted as dd/MMM/yyyy because they are placed inside Access #...#
                // date literals in every query below.
                strStDate = Convert.ToDateTime(processParameters.Item("StartDate").Value).ToString("dd/MMM/yyyy");
                strEdDate = Convert.ToDateTime(processParameters.Item("EndDate").Value).ToString("dd/MMM/yyyy");
                bShowLICData = Convert.ToBoolean(processParameters.Item("ShowLicData").Value);
                bRecordOnlyPolicy = Convert.ToBoolean(processParameters.Item("RecordOnlyPolicy").Value);
                bLapsedPolicy = Convert.ToBoolean(processParameters.Item("LapsedPolicy").Value);

                dvAgent = (DataView)processParameters.Item("TempAgencyTable").Value;
                dvGroup = (DataView)processParameters.Item("TempCustomerGroupTable").Value;
                dvPolicyHolder = (DataView)processParameters.Item("TempPolicyHolderTable").Value;
                dvInsurer = (DataView)processParameters.Item("TempInsurerTable").Value;
                dvBranch = (DataView)processParameters.Item("TempBranchTable").Value;		// because branch and saleschannel might be used together (i.e. wildcard characters)
                dvSaleChannel = (DataView)processParameters.Item("TempSaleChnlTable").Value;
                #endregion
                DataTable dtIntiDetails;
                DataTable dtPremiumSchedule;


                // Intimation text is loaded only when the flag is set; if no row matches, the
                // paragraph parameters keep their current values.
                if (Convert.ToBoolean(processParameters.Item("Intimation").Value.ToString()))
                {
                    dtIntiDetails = dataLibrary.GetDataTable("Select Introduction,Conclusion From UXIntiMast Where Type = 'F' and IntiID = 2", CommandType.Text);
                    if (dtIntiDetails.Rows.Count > 0)
                    {
                        processParameters.Item("ParagraphBefore").Value = Convert.ToString(dtIntiDetails.Rows[0]["Introduction"]);
                        processParameters.Item("ParagraphAfter").Value = Convert.ToString(dtIntiDetails.Rows[0]["Conclusion"]);
                    }

                }

                // Agent rows are split by their Application column: "VMPro" rows give quoted text
                // codes, with apostrophes doubled, for the second query, and all other rows give
                // numeric ids for the first. For example, ids 12 and 40 with code A'1 give "12,40"
                // and "'A''1'" after the trailing commas are trimmed.
                if (dvAgent != null && dvAgent.Count > 0)
                {
                    for (int iLoopCnt = 0; iLoopCnt < dvAgent.Count; iLoopCnt++)
                    {
                        if (dvAgent[iLoopCnt].Row["Application"].ToString() == "VMPro")
                        {
                            strLicAgCd = strLicAgCd + "'" + dvAgent[iLoopCnt].Row[1].ToString().Replace("'", "''") + "',";
                        }
                        else
                        {
                            // Int64 with invariant culture keeps the id list as plain digits with
                            // no group separators.
                            strAgentId = strAgentId + Convert.ToInt64(dvAgent[iLoopCnt].Row[1]).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                        }
                    }
                    strLicAgCd = strLicAgCd.TrimEnd(',');
                    strAgentId = strAgentId.TrimEnd(',');
                }

                // If dvBranchName !=null store the Branch Name 
                if (dvBranch != null && dvBranch.Count > 0)
                {
                    // The same pattern repeats for each filter below: copy the view into a temp
                    // table keyed by LookUpID or GrouID, then add one parenthesis and one join for
                    // the main query and one for the schedule query.
                    strTmpBranTable = commonLibAccessDAL.CreateTempTable(openCon, "[" + strTempDBPath + "].TempSaleChnlBranch", dvBranch, "LookUpID");   // create temp table in database 
                    sbSqlCondn.Append("(");
                    sbSqlCondn2.Append(" INNER JOIN [" + strTempDBPath + "].TempSaleChnlBranch as TB ON B.BranID = TB.IDFld)");
                    sbSqlCondnLIC.Append("(");
                    sbSqlCondn1LIC.Append(" INNER JOIN [" + strTempDBPath + "].TempSaleChnlBranch as TB ON B.BranID = TB.IDFld)");
                    // The LIC union stays on only if it was requested and some branch row has
                    // LookUpID 1; any other set of rows turns it off.
                    if (bShowLICData)
                    {
                        for (int iCnt2 = 0; iCnt2 < dvBranch.Count; iCnt2++)
                        {
                            if (Convert.ToInt16(dvBranch[iCnt2].Row["LookUpID"]) == 1) //LookUpID = 1 => LIC Branch
                            {
                                bShowLICData = true;
                                break;
                            }
                            else
                            {
                                bShowLICData = false;
                            }
                        }
                    }
                }

                // If dvSaleChannel !=NULL Store the Sales Channel Desc.
                if (dvSaleChannel != null && dvSaleChannel.Count > 0)
                {
                    strTmpSaleChnlTable = commonLibAccessDAL.CreateTempTable(openCon, "[" + strTempDBPath + "].TempSalesChannel", dvSaleChannel, "LookUpID");   // create temp table in database 
                    sbSqlCondn.Append("(");
                    sbSqlCondn2.Append(" INNER JOIN [" + strTempDBPath + "].TempSalesChannel as TS ON S.SaleChanID = TS.IDFld)");
                    sbSqlCondnLIC.Append("(");
                    sbSqlCondn1LIC.Append(" INNER JOIN [" + strTempDBPath + "].TempSalesChannel as TS ON S.SaleChanID = TS.IDFld)");
                    // Because this check runs only while bShowLICData is still true, a filter
                    // above that turned it off cannot be turned back on here; each filter can only
                    // narrow the flag.
                    if (bShowLICData)             // LookUpID = 1 => LIC Branch 
                    {
                        for (int iCnt2 = 0; iCnt2 < dvSaleChannel.Count; iCnt2++)
                        {
                            if (Convert.ToInt16(dvSaleChannel[iCnt2].Row["LookUpID"]) == 1) //LookUpID = 1 => LIC Branch
                            {
                                bShowLICData = true;
                                break;
                            }
                            else
                            {
                                bShowLICData = false;
                            }
                        }
                    }
                }

                if (dvInsurer != null && dvInsurer.Count > 0)
                {
                    strTmpInsuranceTable = commonLibAccessDAL.CreateTempTable(openCon, "[" + strTempDBPath + "].TempInsurer", dvInsurer, "LookUpID");   // create temp table in database 
                    sbSqlCondn.Append("(");
                    sbSqlCondn2.Append(" INNER JOIN [" + strTempDBPath + "].TempInsurer as I ON V.InsuID = I.IDFld)");
                    sbSqlCondnLIC.Append("(");
                    sbSqlCondn1LIC.Append(" INNER JOIN [" + strTempDBPath + "].TempInsurer as I ON P.InsuID = I.IDFld)");
                    // Unlike branch and sales channel, the insurer filter treats LookUpID 0 as the
                    // value that keeps the union on.
                    if (bShowLICData)               // LookUpID = 0 => LIC Insurer 
                    {
                        for (int iCnt2 = 0; iCnt2 < dvInsurer.Count; iCnt2++)
                        {
                            if (Convert.ToInt16(dvInsurer[iCnt2].Row["LookUpID"]) == 0) //LookUpID = 0 => LIC Insurer
                            {
                                bShowLICData = true;
                                break;
                            }
                            else
                            {
                                bShowLICData = false;
                            }
                        }
                    }
                }

                // Group and policy holder filters also add joins against vwLicPolicyDetails, so
                // they are the only filters that reach the unioned query; branch, sales channel
                // and insurer do not.
                if (dvGroup != null && dvGroup.Count > 0)
                {
                    strTmpGrouTable = commonLibAccessDAL.CreateTempTable(openCon, "[" + strTempDBPath + "].TempGrouTable", dvGroup, "GrouID");  // create temp table in database 
                    sbSqlCondn.Append("(");
                    sbSqlCondn2.Append(" INNER JOIN [" + strTempDBPath + "].TempGrouTable as TG ON V.GrouId = TG.IDFld)");
                    sbSqlCondnLIC.Append("(");
                    sbSqlCondn1LIC.Append(" INNER JOIN [" + strTempDBPath + "].TempGrouTable as TG ON D.GrouId = TG.IDFld)");
                    sbSqlCondn3.Append("(");
                    sbSqlCondn3LIC.Append(" INNER JOIN [" + strTempDBPath + "].TempGrouTable as TG ON vwLicPolicyDetails.GrouId = TG.IDFld)");
                }

                if (dvPolicyHolder != null && dvPolicyHolder.Count > 0)
                {
                    // This reuses strTmpGrouTable for the customer temp table, replacing the group
                    // table name stored above.
                    strTmpGrouTable = commonLibAccessDAL.CreateTempTable(openCon, "[" + strTempDBPath + "].TempCustomer", dvPolicyHolder, "LookUpId");  // create temp table in database 
                    sbSqlCondn.Append("(");
                    sbSqlCondn2.Append(" INNER JOIN [" + strTempDBPath + "].TempCustomer as TP ON V.MembId = TP.IDFld)");
                    sbSqlCondnLIC.Append("(");
                    sbSqlCondn1LIC.Append(" INNER JOIN [" + strTempDBPath + "].TempCustomer as TP ON D.MembId = TP.IDFld)");
                    sbSqlCondn3.Append("(");
                    sbSqlCondn3LIC.Append(" INNER JOIN [" + strTempDBPath + "].TempCustomer as TP ON vwLicPolicyDetails.MembId = TP.IDFld)");
                }

                //******************get the results of stored procedure/SQLQuery into Output Table contained by Dataset
                sbQuery.Append("SELECT 'MI' as Application,V.poliKey, V.MembID,V.MembInde, V.InsuID,FUPDate AS DueDate,V.MembName,V.HeadDefaLandLine AS [DefaLandLine],");
                // Product joins the insurer and product short names with the Access & operator,
                // e.g. "ABC - Endowment".
                sbQuery.Append("V.HeadDefaMobi AS [DefaMobi],V.InsuShorName, V.InsuName,V.ProdShorName,(V.InsuShorName & ' - ' & V.ProdShorName) AS Product,V.PoliNumb,V.PaymMode AS Payment,V.InstPrem AS Premium,");
                sbQuery.Append("0 AS TotalPremium,V.TaxOnPrem,V.GrouId,V.GrouCode AS GroupCode,V.HeadName,V.CommDate,V.Term,V.PremTerm,V.BranShorName AS Branch,V.FUPDate AS AmtToBePaidBefore1,");
                sbQuery.Append("V.Membsalutation as [salutation],V.HeadSalutation,V.HeadFullName,V.HowToAddress AS HeadLastName,V.HeadGender,V.HeadAddr1 AS Addr1,V.HeadAddr2 as Addr2,");
                sbQuery.Append("V.HeadAddr3 AS [Addr3],V.HeadAddr4 AS [Addr4],V.HeadBusiEmai AS [BusiEmai],V.HeadSubAreaName AS [AreaName],V.HeadCity AS [City],V.HeadPinCode AS [PinCode],");
                // UnpaidPrems is fixed at 1 for each row and TotalPremium at 0; the query does not
                // compute them.
                sbQuery.Append("V.HeadSubAreaID AS [AreaID],V.HeadPAName, V.HeadPAMobi,V.MembPAName, V.MembPAMobi,V.MembDefaLandLine,V.MembDefaMobi,V.TaxBene,V.SumAssu,V.PremEndDate,V.AgenInit,1 as UnpaidPrems ,GrouName");
                // The two fixed parentheses close the sales channel and branch joins, and
                // sbSqlCondn adds one more "(" for each filter join appended from sbSqlCondn2.
                sbQuery.Append(" FROM ((" + sbSqlCondn + "vwPolicyDetails AS V INNER JOIN UCSaleChanMast AS S ON V.SaleChanId=S.SaleChanId)");
                sbQuery.Append(" INNER JOIN UCBranMast AS B ON S.BranID=B.BranID)");
                sbQuery.Append(sbSqlCondn2);

                // Each branch ends with "AND " or " WHERE " so the date condition can follow
                // directly. When only VMPro agent codes were chosen, "1=0" leaves this query empty
                // so those agents get only the unioned rows.
                if (strAgentId != "")
                {
                    sbQuery.Append(" WHERE V.AgenID IN (" + strAgentId + ") AND ");
                }
                else if (strAgentId == "" && strLicAgCd != "")
                {
                    sbQuery.Append(" WHERE 1=0 AND ");
                }
                else
                {
                    sbQuery.Append(" WHERE ");
                }

                // A row qualifies when the policy commenced by the end date and its follow-up date
                // lies in the start-to-end range and before PremEndDate.
                sbQuery.Append("V.CommDate<=#" + strEdDate + "# AND V.FupDate>=#" + strStDate + "# AND V.FupDate<=#" + strEdDate + "# AND V.FupDate < PremEndDate");
                // Status codes 3, 5, 6 and 7 are always excluded; 8 is added unless
                // RecordOnlyPolicy is set and 4 unless LapsedPolicy is set. With both flags false
                // the list is "3,5,6,7,8,4".
                strPolicyStatusCodes = "3,5,6,7";

                if (!bRecordOnlyPolicy)
                {
                    strPolicyStatusCodes = strPolicyStatusCodes + ",8";
                }
                if (!bLapsedPolicy)
                {
                    strPolicyStatusCodes = strPolicyStatusCodes + ",4";
                }
                sbQuery.Append(" AND V.PoliStatCode NOT IN (" + strPolicyStatusCodes + ")");
                // Rows with payment mode 'S' are left out of this query and of the unioned query.
                sbQuery.Append(" And V.PaymMode <> 'S'");
                // Union the results from LIC Database table
                if (bShowLICData)
                {
                    sbQuery.Append(" UNION ");
                    // This SELECT must list the same number of columns in the same order as the
                    // first one, because UNION pairs them by position. UNION without ALL also
                    // drops rows that are identical in every column.
                    sbQuery.Append("SELECT 'VMPro' as Application,poliKey, MembID,MembInde, InsuID,FUPDate AS DueDate,MembName,HeadDefaLandLine AS [DefaLandLine],");
                    sbQuery.Append("HeadDefaMobi AS [DefaMobi],InsuShorName, InsuName,ProdShorName, (InsuShorName & ' - ' & ProdShorName) AS Product,PoliNumb,PaymMode AS Payment,Premium,");
                    sbQuery.Append("0 AS TotalPremium,TaxOnPrem,GrouId,GrouCode AS GroupCode,HeadName,CommDate,Term,PremTerm,BranShorName AS Branch,FUPDate AS AmtToBePaidBefore1,");
                    sbQuery.Append("Membsalutation AS  [salutation],HeadSalutation,HeadFullName,HowToAddress AS HeadLastName,HeadGender,HeadAddr1 AS Addr1,HeadAddr2 AS Addr2,");
                    sbQuery.Append("HeadAddr3 AS [Addr3],HeadAddr4 AS [Addr4],HeadBusiEmai AS [BusiEmai],HeadSubAreaName AS [AreaName],HeadCity AS [City] ,HeadPinCode AS [PinCode],");
                    sbQuery.Append("HeadSubAreaID AS [AreaID],HeadPAName, HeadPAMobi,MembPAName, MembPAMobi,MembDefaLandLine,MembDefaMobi,TaxBene,SumAssu,PremEndDate,AgencyCd AS AgenInit,1 as UnpaidPrems ,GrouName ");
                    // sbSqlCondn3 holds only the parentheses added by the group and policy holder
                    // filters, matching the joins in sbSqlCondn3LIC.
                    sbQuery.Append(" FROM " + sbSqlCondn3 + "vwLicPolicyDetails " + sbSqlCondn3LIC);

                    // Mirrors the first WHERE: VMPro agent codes filter by AgencyCd, and numeric
                    // ids alone give "1=0" so only the first query returns rows for those agents.
                    if (strLicAgCd != "")
                    {
                        sbQuery.Append(" WHERE AgencyCd IN (" + strLicAgCd + ") AND ");
                    }
                    else if (bShowLICData && strAgentId != "" && strLicAgCd == "")
                    {
                        sbQuery.Append(" WHERE 1=0 AND ");
                    }
                    else
                    {
                        sbQuery.Append(" WHERE ");
                    }

                    sbQuery.Append(" CommDate<=#" + strEdDate + "# AND FupDate>=#" + strStDate + "# AND FupDate<=#" + strEdDate + "# AND FupDate < PremEndDate");
                    // The letter codes play the same role as the numeric list above: F, S, M and D
                    // are always excluded, R unless RecordOnlyPolicy is set, and L unless
                    // LapsedPolicy is set.
                    strPolicyStatusCodes = "'F','S','M','D'";
                    if (!bRecordOnlyPolicy)
                    {
                        strPolicyStatusCodes = strPolicyStatusCodes + ",'R'";
                    }
                    if (!bLapsedPolicy)
                    {
                        strPolicyStatusCodes = strPolicyStatusCodes + ",'L'";
                    }
                    sbQuery.Append(" And vwLicPolicyDetails.Status NOT IN (" + strPolicyStatusCodes + ")");
                    sbQuery.Append(" And vwLicPolicyDetails.PaymMode <> 'S'");
                }

                // Both queries run on openCon, the connection on which the temp filter tables were
                // created.
                dtPremOutstanding = dataLibrary.GetDataTable(openCon, sbQuery.ToString(), "REPremOutstandingData");
                dsResult = new DataSet("REPremOutstandingDataSet");
                dsResult.Tables.Add(dtPremOutstanding);

                //Build Query for PremiumSchedule

                sbQuery.Length = 0;
                sbQuery.Append("SELECT PS.PoliKey,PS.DueDate,PS.InstPrem");
                // Four fixed parentheses close the four fixed joins below, and sbSqlCondnLIC adds
                // one for each filter join in sbSqlCondn1LIC.
                sbQuery.Append(" FROM ((((" + sbSqlCondnLIC + "UXPoliPremSche PS INNER JOIN UXPolicy P ON PS.PoliKey=P.PoliKey)");
                sbQuery.Append(" INNER JOIN UCGrouDeta D ON D.MembId=P.MembId)");
                sbQuery.Append(" INNER JOIN UCSaleChanMast S ON S.SaleChanID=P.SaleChanID)");
                sbQuery.Append(" INNER JOIN UCBranMast B ON B.BranID=S.BranID)");
                sbQuery.Append(sbSqlCondn1LIC);
                // The schedule is limited by DueDate only, with no commencement, status or
                // payment-mode conditions.
                sbQuery.Append(" WHERE PS.DueDate>=#" + strStDate + "# AND PS.DueDate<=#" + strEdDate + "#");

                // Only the numeric agent ids filter the schedule; VMPro agent codes are not
                // applied here.
                if (strAgentId != "")
                {
                    sbQuery.Append(" AND P.AgenId IN (" + strAgentId + ")");
                }

                // PremiumSchedule rows can be matched to report rows through PoliKey.
                dtPremiumSchedule = dataLibrary.GetDataTable(openCon, sbQuery.ToString(), "PremiumSchedule");
                dsResult.Tables.Add(dtPremiumSchedule);
            }
            catch (OleDbException e)
            {
                // Handle data access exception
                throw (new AppException("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.PremiumOutstanding.ProcessReportData() " + e.Message, e));
            }
            catch (SystemException e)
            {
                // Pass the exception to a higher level
                throw (new AppException("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.PremiumOutstanding.ProcessReportData() " + e.Message, e));
            }
            finally
            {
                // Sets the helper and builders to null on success and on failure alike; the
                // connection and temp tables are left as they are.
                commonLibAccessDAL = null;
                dvAgent = null;
                dvBranch = null;
                dvSaleChannel = null;
                dvGroup = null;
                dvPolicyHolder = null;
                dvInsurer = null;

                sbQuery = null;
                sbSqlCondn = null;
                sbSqlCondn2 = null;
                sbSqlCondnLIC = null;
                sbSqlCondn1LIC = null;
                sbSqlCondn3 = null;
                sbSqlCondn3LIC = null;
            }
            // Reached only when the try block completes, because both handlers rethrow.
            return dsResult;
        }
	}
}

/*
 * Builds and runs one Access SQL query for either a policy register or a pending policies report,
 * chosen by the ReportType parameter, and returns the rows as the single table of a new DataSet.
 * Filter DataViews from the ProcessParameters are copied into temp tables through CommonLib and
 * joined into the FROM clause. Agency, date and pending conditions are gathered into one WHERE
 * string. The first SELECT reads vwPolicyDetails. A UNION adds rows from the LIC view picked by
 * ReportType, when the LIC flag survives the filter checks and the agency choice allows it. Errors
 * come back wrapped in the application's Exception type.
 */
namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    using System;
    using System.Data;
    using System.Configuration;
    using System.Data.OleDb;
    using Bralerio.Shared.DataAccess;
    using Bralerio.Shared.Report;
    using Bralerio.AppServices.Exception;

    /// <summary>
    /// PolicyRegister
    /// </summary>
    public class PolicyRegister : IProcessReportData
    {
        /// <summary>
        /// Values of the ReportType parameter. The enum is byte-backed, so the parameter must be
        /// boxed as this enum or as a byte; the unboxing cast in ProcessReportData throws
        /// InvalidCastException for a boxed int or any other type.
        /// </summary>
        private enum ReportType: byte { 
            PolicyRegister = 1,
            PendingPolicies = 2,        
        }
        /// <summary>
        /// CommonLib helper built anew at the start of each ProcessReportData call from
        /// dataLibrary, and set back to null in that call's finally block.
        /// </summary>
        private CommonLib commonLibAccessDAL;

        /// <summary>
        /// DataLibrary object
        /// </summary>
        private DataLib dataLibrary = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public PolicyRegister()
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataLib">dataLib</param>
        public PolicyRegister(DataLib dataLib)
        {
            // ProcessReportData takes its connection from this object and runs every query through
            // it, so an instance used for reporting needs this constructor; the parameterless one
            // leaves it null.
            this.dataLibrary = dataLib;
        }

        /// <summary>
        /// Process Report Data
        /// </summary>
        /// <param name="processParameters">Process Parameter Object</param>
        /// <returns>DataSet after report processing</returns>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            // Assigned only at the end of the try block; both catch blocks rethrow, so the return
            // after finally is reached only when the query has run.
            DataSet reportData;
            DataTable dtReportData = null;
            DataView dvBranch = null;
            DataView dvSalesChannel = null;
            DataView dvGroup = null;
            DataView dvPolicyHolder = null;
            DataView dvInsurer = null;
            DataView dvProduct = null;
            DataView dvAgency = null; 
            
            string startDate = "";
            string endDate = "";
            string strCustomerGroupTable = "";
            string strCustomerTable = "";
            string strBranchTable = "";
            string strSaleChnTable = "";
            string strInsurerTable = "";
            string strProductTable = "";
            string strTempDBPath = "";
            string condition = "";
            string strLicAgCd = "";
            string vmgCondition = "";
            string strTableRef = "";
            bool showLicData = false;
            ReportType eReportType;

            System.Text.StringBuilder sbSubQuery = new System.Text.StringBuilder();
            System.Text.StringBuilder sbLicSubQuery = new System.Text.StringBuilder();
            System.Text.StringBuilder sbLicSubJoin = new System.Text.StringBuilder();
            System.Text.StringBuilder sbSubJoin = new System.Text.StringBuilder();
            System.Text.StringBuilder sbBaseQuery = new System.Text.StringBuilder();
            IDbConnection con = null;

            try
            {
                this.commonLibAccessDAL = new CommonLib(this.dataLibrary);
                con = this.dataLibrary.GetConnection();
                strTempDBPath = ConfigurationManager.AppSettings["TempDBPath"];
                startDate = processParameters["StartDate"].Value.ToString();
                endDate = processParameters["EndDate"].Value.ToString();
                // Direct unboxing cast, so the value must be a boxed bool; text such as "True"
                // throws InvalidCastException, which is wrapped below.
                showLicData = (bool)processParameters["ShowLicData"].Value;
                eReportType = (ReportType)processParameters["ReportType"].Value;
                dvGroup = (DataView)processParameters["TempCustomerGroupTable"].Value;
                dvPolicyHolder = (DataView)processParameters["TempPolicyHolderTable"].Value;
                dvInsurer = (DataView)processParameters["TempInsurerTable"].Value;
                dvProduct = (DataView)processParameters["TempProductTable"].Value;
                dvBranch = (DataView)processParameters["TempBranchTable"].Value;
                dvSalesChannel = (DataView)processParameters["TempSaleChnlTable"].Value;
                dvAgency = (DataView)processParameters["TempAgencyTable"].Value;

                // Picks the LIC view used by the UNION and by the LIC filter joins; any other
                // ReportType value leaves strTableRef empty. This must run before the group and
                // policy holder blocks, which build their joins from strTableRef.
                if (eReportType == ReportType.PolicyRegister)
                {
                    strTableRef = "vwLicPolicyDetails";
                }
                else if (eReportType == ReportType.PendingPolicies)
                {
                    strTableRef = "vwLICProposalDetails";
                }

                // Splits the chosen agencies by the Application column. For "VMPro" rows, the
                // second column is added to strLicAgCd as a quoted string with single quotes
                // doubled; for other rows it is added to vmgCondition as an Int64 in invariant
                // culture. Rows ("VMPro", "B7") and ("X", 42) give "'B7'" and "42" once the
                // trailing commas are trimmed.
                if ((dvAgency != null) && (dvAgency.Count > 0))
                {
                    for (int i = 0; i < dvAgency.Count; i++)
                    {
                        if (dvAgency[i].Row["Application"].ToString() == "VMPro")
                        { strLicAgCd = strLicAgCd + "'" + dvAgency[i].Row[1].ToString().Replace("'", "''") + "',"; }
                        else
                        { vmgCondition = vmgCondition + Convert.ToInt64(dvAgency[i].Row[1]).ToString(System.Globalization.CultureInfo.InvariantCulture) + ","; }
                    }
                    strLicAgCd = strLicAgCd.TrimEnd(',');
                    vmgCondition = vmgCondition.TrimEnd(',');
                }

                #region "Filter Conditions"

                // Each filter follows one pattern. It copies the view into a temp table in the
                // TempDBPath database, opens one parenthesis in sbSubQuery and appends a join that
                // closes one in sbSubJoin. Access SQL needs these nested parentheses around
                // successive joins, so the two builders must grow in step.
                if ((dvBranch != null) && (dvBranch.Count > 0))
                {
                    strBranchTable = this.commonLibAccessDAL.CreateTempTable(con,
                                            "[" + strTempDBPath + "].TempSaleChnlBranch", dvBranch, "LookUpID");
                    sbSubQuery.Append("(");
                    sbSubJoin.Append(" INNER JOIN [" + strTempDBPath + "].TempSaleChnlBranch as TB ON B.BranID = TB.IDFld)");
                    // When LIC data is requested, the LIC rows stay in only if some selected
                    // branch has LookUpID 1. The loop ends true at the first match and false when
                    // none matches. Once any filter clears the flag, later checks are skipped.
                    if (showLicData == true)
                    {
                        for (int i = 0; i < dvBranch.Count; i++)
                        {
                            if (Convert.ToInt16(dvBranch[i].Row["LookUpID"]) == 1)
                            {
                                showLicData = true;
                                break;
                            }
                            else
                                showLicData = false;
                        }
                    }
                }

                if ((dvSalesChannel != null) && (dvSalesChannel.Count > 0))
                {
                    strSaleChnTable = this.commonLibAccessDAL.CreateTempTable(con,
                                        "[" + strTempDBPath + "].TempSalesChannel", dvSalesChannel, "LookUpID");
                    sbSubQuery.Append("(");
                    sbSubJoin.Append(" INNER JOIN [" + strTempDBPath + "].TempSalesChannel as TS ON S.SaleChanID = TS.IDFld)");
                    if (showLicData == true)
                    {
                        for (int i = 0; i < dvSalesChannel.Count; i++)
                        {
                            if (Convert.ToInt16(dvSalesChannel[i].Row["LookUpID"]) == 1)
                            {
                                showLicData = true;
                                break;
                            }
                            else
                                showLicData = false;
                        }
                    }
                }

                // Unlike the branch and sales channel checks, the insurer check keeps the LIC rows
                // only when some selected insurer has LookUpID 0.
                if ((dvInsurer != null) && (dvInsurer.Count > 0))
                {
                    strInsurerTable = this.commonLibAccessDAL.CreateTempTable(con,
                                                "[" + strTempDBPath + "].TempInsurer", dvInsurer, "LookUpID");
                    sbSubQuery.Append("(");
                    sbSubJoin.Append(" INNER JOIN [" + strTempDBPath + "].TempInsurer as TI ON V.InsuID = TI.IDFld)");
                    if (showLicData == true)
                    {
                        for (int i = 0; i < dvInsurer.Count; i++)
                        {
                            if (Convert.ToInt16(dvInsurer[i].Row["LookUpID"]) == 0)
                            {
                                showLicData = true;
                                break;
                            }
                            else
                                showLicData = false;
                        }
                    }
                }

                // The product join goes only into the first SELECT's builders, and choosing any
                // product always clears showLicData, so the LIC rows are dropped whenever a
                // product filter is set.
                if ((dvProduct != null) && (dvProduct.Count > 0))
                {
                    strProductTable = this.commonLibAccessDAL.CreateTempTable(con,
                                        "[" + strTempDBPath + "].TempProduct", dvProduct, "LookUpID");
                    sbSubQuery.Append("(");
                    sbSubJoin.Append(" INNER JOIN [" + strTempDBPath + "].TempProduct as TP ON V.ProdID = TP.IDFld)");
                    showLicData = false;
                }

                // Group and policy holder also filter the LIC SELECT. That SELECT gives its view
                // no alias, so its joins name the view in full, for example
                // "vwLicPolicyDetails.GrouId = G.IDFld".
                if ((dvGroup != null) && (dvGroup.Count > 0))
                {
                    strCustomerGroupTable = this.commonLibAccessDAL.CreateTempTable(con, "[" + strTempDBPath + "].TempGrouTable", dvGroup, "GrouID");
                    sbSubQuery.Append("(");
                    sbSubJoin.Append(" INNER JOIN [" + strTempDBPath + "].TempGrouTable as TG ON V.GrouId = TG.IDFld)");      
                    sbLicSubQuery.Append("(");
                    sbLicSubJoin.Append(" INNER JOIN [" + strTempDBPath + "].TempGrouTable as G ON " + strTableRef + ".GrouId = G.IDFld)");                
                }

                if ((dvPolicyHolder != null) && (dvPolicyHolder.Count > 0))
                {
                    strCustomerTable = this.commonLibAccessDAL.CreateTempTable(con, "[" + strTempDBPath + "].TempCustomer", dvPolicyHolder, "LookUpId");
                    sbSubQuery.Append("(");
                    sbSubJoin.Append(" INNER JOIN [" + strTempDBPath + "].TempCustomer as TC ON V.MembId = TC.IDFld)");
                    sbLicSubQuery.Append("(");
                    sbLicSubJoin.Append(" INNER JOIN [" + strTempDBPath + "].TempCustomer as C ON " + strTableRef + ".MembId = C.IDFld)");
                }               

                #endregion "Filter Conditions"

                // Dates are reformatted only when both are given; if either is empty, every date
                // condition is skipped. The dd/MMM/yyyy form puts a month name in the #...#
                // literals, so 5 March 2024 becomes 05/Mar/2024 under an English culture.
                if (startDate != "" && endDate != "")
                {
                    startDate = Convert.ToDateTime(startDate).ToString("dd/MMM/yyyy");
                    endDate = Convert.ToDateTime(endDate).ToString("dd/MMM/yyyy");
                } 
                
                // The first SELECT takes vwPolicyDetails joined to the sales channel and branch
                // masters, with the two fixed parentheses closing at those two joins. No WHERE is
                // added here, so the condition built below must begin with " Where".
                sbBaseQuery.Append("SELECT V.PoliKey,V.PoliNumb as PolicyNumber,V.Term,V.PremTerm,V.PaymMode as PayMode,V.BranShorName as BranchShortname,");
                sbBaseQuery.Append("V.MembID as MemberID,V.MembInde,V.InsuID as InsurerID,V.ProdID as ProductID,V.InsuShorName as InsurerShortName,");
                sbBaseQuery.Append("V.InsuName as InsurerName,(V.InsuShorName & ' - ' & V.ProdShorName) as ProductName,V.ProdShorName as ProductShortName,");
                sbBaseQuery.Append("V.CommDate,V.FUPDate,V.MatuDate as MaturityDate,V.SumAssu as SumAssured,V.PremEndDate,V.InstPrem as InstPremium,");
                sbBaseQuery.Append("V.TaxOnPrem as TaxOnPremium,V.GrouCode, V.GrouID,V.MembSalutation,V.MembName as MemberName,V.MembBirtDate,V.HeadBusiEmai as BusiEMail,");
                sbBaseQuery.Append("V.HeadAddr1 as Addr1,V.HeadAddr2 as Addr2,V.HeadAddr3 as Addr3,V.HeadAddr4 as Addr4,V.HeadCity as City,V.HeadPinCode as PinCode,");
                sbBaseQuery.Append("V.HeadDefaLandLine as DefaultLandline,V.HeadDefaMobi as DefaultMobile,V.HeadFullName as HeadName,V.HeadSubAreaName as Area,");
                sbBaseQuery.Append(" V.OwnAgen as OwnAgency,V.TaxBene,V.Nominee,V.AgenInit ,V.GrouName");
                sbBaseQuery.Append(" FROM " + sbSubQuery + "((vwPolicyDetails as V INNER JOIN UCSaleChanMast AS S ON V.SaleChanID = S.SaleChanID)");
                sbBaseQuery.Append(" INNER JOIN UCBranMast AS B ON S.BranID=B.BranID)");
                sbBaseQuery.Append(sbSubJoin);        
                
                // When only VMPro agencies were chosen, " Where 1=0" empties the first SELECT;
                // when any other agency was chosen, rows must have an AgenID in that list. With no
                // agencies, condition stays empty.
                if (vmgCondition == "" && strLicAgCd != "")
                {
                    condition = " Where 1=0";
                }
                if (vmgCondition != "")
                {
                    condition = " Where AgenID in (" + vmgCondition + ")";
                }

                // Each later piece checks whether condition is empty to choose between " Where"
                // and " And". For agency 42 and both dates, the result is " Where AgenID in (42)
                // And V.CommDate >= #...# And V.CommDate <= #...#".
                if (condition != "")
                {
                    if (startDate != "" && endDate != "")
                    {
                        condition = condition + " And V.CommDate >= #" + startDate + "# And V.CommDate <= #" + endDate + "#";
                    }
                }
                else
                {
                    if (startDate != "" && endDate != "")
                    {
                        condition = " Where V.CommDate >= #" + startDate + "# And V.CommDate <= #" + endDate + "#";
                    }
                }

                // The pending policies report keeps only rows with a null CompDate; this test goes
                // only into the first SELECT's condition.
                if (eReportType == ReportType.PendingPolicies)
                {
                    if (condition != "")
                    {
                        condition = condition + " And IsNull(V.CompDate)";
                    }
                    else
                    {
                        condition = " Where IsNull(V.CompDate)";
                    }
                }

                sbBaseQuery.Append(condition);

                // The LIC SELECT is added when LIC data is still wanted and either VMPro agencies
                // or no agencies at all were chosen. When only non-VMPro agencies were chosen, it
                // is left out entirely rather than guarded by 1=0.
                if (showLicData == true)
                {
                    if (strLicAgCd != "" || (strLicAgCd == "" && vmgCondition == ""))
                    {
                        // UNION matches columns by position, so this list must keep the same count
                        // and order as the first SELECT. OwnAgency is fixed at False for these
                        // rows, and UNION drops rows identical in every column.
                        sbBaseQuery.Append(" Union ");
                        sbBaseQuery.Append("SELECT PoliKey,PoliNumb as PolicyNumber,Term,PremTerm,PaymMode as PayMode,BranShorName as BranchShortname,");
                        sbBaseQuery.Append("MembID as MemberID,MembInde,InsuID as InsurerID,ProdID as ProductID,InsuShorName as InsurerShortName,InsuName as InsurerName,");
                        sbBaseQuery.Append("(InsuShorName & ' - ' & ProdShorName) as ProductName,ProdShorName as ProductShortName,CommDate,FUPDate,MatDate as MaturityDate,");
                        sbBaseQuery.Append("SumAssu as SumAssured,PremEndDate,Premium as InstPremium,TaxOnPrem as TaxOnPremium,");
                        sbBaseQuery.Append("GrouCode,GrouID,MembSalutation,MembName as MemberName,MembBirtDate,HeadBusiEmai as BusiEMail,HeadAddr1 as Addr1,HeadAddr2 as Addr2,");
                        sbBaseQuery.Append("HeadAddr3 as Addr3,HeadAddr4 as Addr4,HeadCity as City,HeadPinCode as PinCode,HeadDefaLandLine as DefaultLandline,");
                        sbBaseQuery.Append("HeadDefaMobi as DefaultMobile,HeadFullName,HeadSubAreaName as Area,False as OwnAgency,TaxBene,Nominee,AgencyCd ,GrouName ");
                        // There are no fixed joins here, so the parentheses in sbLicSubQuery are
                        // closed only by sbLicSubJoin. With both the group and holder filters set,
                        // the clause reads "((view INNER JOIN ...) INNER JOIN ...)"; with neither,
                        // it is just the view name.
                        sbBaseQuery.Append(" FROM " + sbLicSubQuery + strTableRef + sbLicSubJoin);
                        // With VMPro codes, the LIC rows are restricted to those codes and the
                        // date range is added with And. Without them, the date range alone, if
                        // given, forms the WHERE clause.
                        if (strLicAgCd != "")
                        {                            
                            sbBaseQuery.Append(" WHERE AgencyCd in (" + strLicAgCd + ")");

                            if (startDate != "" && endDate != "")
                            {
                                sbBaseQuery.Append(" And CommDate >= #" + startDate + "# And CommDate <= #" + endDate + "#");
                            }
                        }
                        else
                        {
                            if (startDate != "" && endDate != "")
                            {
                                sbBaseQuery.Append(" Where CommDate >= #" + startDate + "# And CommDate <= #" + endDate + "#");
                            }
                        }
                    }                    
                }
                // Runs the whole statement on the connection that the temp tables were created
                // through, and names the resulting table for the report.
                dtReportData = this.dataLibrary.GetDataTable(con, sbBaseQuery.ToString(), "REPolicyRegisterData");
                //Return the dataset
                reportData = new DataSet("REPolicyRegisterDataSet");
                reportData.Tables.Add(dtReportData);
            }
            catch (OleDbException ex)
            {
                // OleDbException derives from SystemException, so this catch must stay before the
                // next one. Both rethrow with the method's full name and the original message, and
                // keep the original exception as the inner one.
                throw new Bralerio.AppServices.Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.PolicyRegister.ProcessReportData() " + ex.Message, ex);
            }
            catch (SystemException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.PolicyRegister.ProcessReportData() " + ex.Message, ex);
            }
            finally
            {
                this.commonLibAccessDAL = null;
                dvBranch = null;
                dvSalesChannel = null;
                dvGroup = null;
                dvPolicyHolder = null;
                dvInsurer = null;
                dvProduct = null;
                sbBaseQuery = null;
                sbSubQuery = null;
                sbSubJoin = null;
                sbLicSubJoin = null;
                sbLicSubQuery = null;
            }
            return reportData;


        }
    }
}

/*
 * Builds the data set for the premium due report from the same Access database. ProcessReportData
 * reads the date range, the report type, the LIC and status-inclusion flags and six filter
 * DataViews; if asked, it first writes intimation paragraphs back into the parameters. Non-empty
 * filters are written to temp tables and joined into a Jet SQL SELECT over scheduled premiums in
 * UXPoliPremSche. This may be followed by a UNION with a SELECT over vwLicPolicyDetails, which has
 * no schedule table and derives due rows from commencement date, follow-up date and a month
 * pattern, using a rule chosen by ReportType. The statement runs once on the connection that
 * created the temp tables.
 */
using System;
using Bralerio.Shared.Report;
using Bralerio.Shared.DataAccess;
using System.Data;
using System.Configuration;
using Bralerio.AppServices.Exception;
using System.Text;
using System.Data.OleDb;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    public class PremiumDue : IProcessReportData
    {
        /// <summary>
        /// Created anew at the start of each call and set back to null in the finally block.
        /// </summary>
        private CommonLib commonLibAccessDAL;

        /// <summary>
        /// Stays null when the parameterless constructor is used, and ProcessReportData
        /// dereferences it at once, so the DataLib constructor is required to produce a report.
        /// </summary>
        private DataLib dataLibrary = null;

        /// <summary>
        /// Default constructor
        /// </summary>
        public PremiumDue()
        {
        }
        /// <summary>
        /// Constructor, which takes DataLib instance as parameter 
        /// </summary>
        /// <param name="dataLib">DataLib instance</param>
        public PremiumDue(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }

        /// <summary>
        /// Create datatable based on the report parameters.
        /// </summary>
        /// <param name="processParameters">Process Parameter Object</param>
        /// <returns></returns>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {

            // Assigned only on success; every catch rethrows, so the final return never sees it
            // unassigned.
            DataSet dataSet;
            DataTable dtTable = null;
            DataView dvGroup = null;
            DataView dvPolicyHolder = null;
            DataView dvInsurer = null;
            DataView dvBranch = null;
            DataView dvSaleChnl = null;
            DataView dvAgency = null;

            string startDate = "";
            string endDate = "";
            string reportType = "";
            string tempDBPath = "";
            string tempBranchTable = "";
            string tempSaleschnlTable = "";
            string tempInsuTable = "";
            string tempGroupTable = "";
            string tempMemberTable = "";
            bool showLicData = false;
            //  Code to handle Multiple Selection
            StringBuilder additionalParaFields = new StringBuilder();
            StringBuilder additionalParaTables = new StringBuilder();

            // Holds one "(" for each filter applied to the LIC SELECT, paired with the joins in
            // additionalParaTables1.
            StringBuilder additionalParaFields1 = new StringBuilder(); //for LIC
            StringBuilder additionalParaTables1 = new StringBuilder(); //for LIC

            // Holds the LIC-only due rule; it is filled only when ReportType is DueWise or
            // OutstandingWise.
            StringBuilder conditionalClause = new StringBuilder();
            StringBuilder strSqlCmd = new StringBuilder();
            // Reused for two lists: numeric status codes for the first SELECT, then quoted status
            // letters for the LIC SELECT.
            string inClause = "";
            string strNonVMGAgenCond = "";
            string strVMGAgenCond = "";
            bool IncludeRecordOn = false;
            bool IncludeLapsedOn = false;
            IDbConnection conn = null;
            try
            {
                commonLibAccessDAL = new CommonLib(this.dataLibrary);
                conn = dataLibrary.GetConnection();
                tempDBPath = System.Configuration.ConfigurationManager.AppSettings["TempDBPath"];

                // Unlike the deposit register, both dates are converted without checking, so a
                // value Convert.ToDateTime cannot read throws and ends up in the SystemException
                // handler.
                startDate = Convert.ToDateTime(processParameters.Item("StartDate").Value).ToString("dd/MMM/yyyy");
                endDate = Convert.ToDateTime(processParameters.Item("EndDate").Value).ToString("dd/MMM/yyyy");
                reportType = processParameters.Item("ReportType").Value.ToString();

                showLicData = Convert.ToBoolean(processParameters.Item("ShowLicData").Value.ToString());

                dvGroup = (DataView)processParameters.Item("TempCustomerGroupTable").Value;
                dvPolicyHolder = (DataView)processParameters.Item("TempPolicyHolderTable").Value;
                dvInsurer = (DataView)processParameters.Item("TempInsurerTable").Value;
                dvBranch = (DataView)processParameters.Item("TempBranchTable").Value;
                dvSaleChnl = (DataView)processParameters.Item("TempSaleChnlTable").Value;
                dvAgency = (DataView)processParameters.Item("TempAgencyTable").Value;

                IncludeRecordOn = Convert.ToBoolean(processParameters.Item("IncludeRecord").Value.ToString());
                IncludeLapsedOn = Convert.ToBoolean(processParameters.Item("IncludeLapsed").Value.ToString());


                // When Intimation is true, the first row of a fixed UXIntiMast query is written
                // into ParagraphBefore and ParagraphAfter, so the caller sees those values after
                // the call; with no rows they are left unchanged. This query uses the GetDataTable
                // overload that takes no connection.
                if (Convert.ToBoolean(processParameters.Item("Intimation").Value.ToString()))
                {
                    DataTable dtIntiDetails = dataLibrary.GetDataTable("Select Introduction,Conclusion From UXIntiMast Where Type = 'F' and IntiID = 2", CommandType.Text);

                    if (dtIntiDetails.Rows.Count > 0)
                    {
                        processParameters.Item("ParagraphBefore").Value = Convert.ToString(dtIntiDetails.Rows[0]["Introduction"]);
                        processParameters.Item("ParagraphAfter").Value = Convert.ToString(dtIntiDetails.Rows[0]["Conclusion"]);
                    }
                }
                #region VMG Agency
                // Agency rows are split as in the deposit register: matching rows add quoted codes
                // with doubled quotes, and all others are converted to Int64 IDs and written with
                // the invariant culture.
                if (dvAgency != null && dvAgency.Count != 0)
                {
                    for (int count = 0; count < dvAgency.Count; count++)
                    {
                        if (dvAgency[count].Row["Application"].ToString() == "VMPro") // Table Field Name
                            strNonVMGAgenCond = strNonVMGAgenCond + "'" + dvAgency[count].Row[1].ToString().Replace("'", "''") + "',"; //"Value"
                        else
                            strVMGAgenCond = strVMGAgenCond + Convert.ToInt64(dvAgency[count].Row[1]).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                    }
                    // Drops the trailing comma; a list that got no rows stays empty.
                    strNonVMGAgenCond = strNonVMGAgenCond.TrimEnd(',');
                    strVMGAgenCond = strVMGAgenCond.TrimEnd(',');
                }

                #endregion

                if (dvBranch != null && dvBranch.Count != 0)
                {
                    tempBranchTable = commonLibAccessDAL.CreateTempTable(conn, "[" + tempDBPath + "].TempSaleChnlBranch", dvBranch, "LookUpID");
                    additionalParaFields.Append("(");
                    additionalParaTables.Append(" INNER JOIN [" + tempDBPath + "].TempSaleChnlBranch as TB ON B.BranID = TB.IDFld)");

                    #region For LIC
                    // The flag stays true only if some selected branch has LookUpID 1. Example:
                    // branches 2 then 1 keep it, branches 2 then 5 clear it. Once cleared, the
                    // later checks are skipped.
                    if (showLicData)
                    {
                        for (int count = 0; count < dvBranch.Count; count++)
                        {
                            if (Convert.ToInt16(dvBranch[count].Row["LookUpID"]) == 1)
                            {
                                showLicData = true;
                                break;
                            }
                            else
                            {
                                showLicData = false;
                            }
                        }
                    }
                    #endregion
                }

                if (dvSaleChnl != null && dvSaleChnl.Count != 0)
                {
                    tempSaleschnlTable = commonLibAccessDAL.CreateTempTable(conn, "[" + tempDBPath + "].TempSalesChannel", dvSaleChnl, "LookUpID");
                    additionalParaFields.Append("(");
                    additionalParaTables.Append(" INNER JOIN [" + tempDBPath + "].TempSalesChannel as TS ON S.SaleChanID = TS.IDFld)");

                    #region For LIC
                    // Sales channels use the same rule: LookUpID 1 keeps the LIC rows.
                    if (showLicData)
                    {
                        for (int count = 0; count < dvSaleChnl.Count; count++)
                        {
                            if (Convert.ToInt16(dvSaleChnl[count].Row["LookUpID"]) == 1)
                            {
                                showLicData = true;
                                break;
                            }
                            else
                            {
                                showLicData = false;
                            }
                        }
                    }
                    #endregion
                }

                if (dvInsurer != null && dvInsurer.Count != 0)
                {
                    tempInsuTable = commonLibAccessDAL.CreateTempTable(conn, "[" + tempDBPath + "].TempInsurer", dvInsurer, "LookUpID");
                    additionalParaFields.Append("(");
                    // The join here is made against vwPolicyDetails directly, since the first
                    // SELECT reads its policy columns from that view.
                    additionalParaTables.Append(" INNER JOIN [" + tempDBPath + "].TempInsurer as I ON vwPolicyDetails.InsuID = I.IDFld)");

                    #region For LIC
                    // Insurers need LookUpID 0 to keep the LIC rows.
                    if (showLicData)
                    {
                        for (int count = 0; count < dvInsurer.Count; count++)
                        {
                            if (Convert.ToInt16(dvInsurer[count].Row["LookUpID"]) == 0)
                            {
                                showLicData = true;
                                break;
                            }
                            else
                            {
                                showLicData = false;
                            }
                        }
                    }
                    #endregion
                }

                if (dvGroup != null && dvGroup.Count != 0)
                {
                    tempGroupTable = commonLibAccessDAL.CreateTempTable(conn, "[" + tempDBPath + "].TempGrouTable", dvGroup, "GrouId");
                    additionalParaFields.Append("(");
                    // The alias TC is used again in the LIC SELECT; that is allowed because each
                    // SELECT of a UNION has its own aliases.
                    additionalParaTables.Append(" INNER JOIN [" + tempDBPath + "].TempGrouTable as TC ON vwPolicyDetails.GrouId = TC.IDFld)");
                    additionalParaFields1.Append("(");
                    additionalParaTables1.Append(" INNER JOIN [" + tempDBPath + "].TempGrouTable as TC ON vwLicPolicyDetails.GrouId = TC.IDFld)");

                }
                if (dvPolicyHolder != null && dvPolicyHolder.Count != 0)
                {
                    tempMemberTable = commonLibAccessDAL.CreateTempTable(conn, "[" + tempDBPath + "].TempCustomer", dvPolicyHolder, "LookUpId");
                    additionalParaFields.Append("(");
                    additionalParaTables.Append(" INNER JOIN [" + tempDBPath + "].TempCustomer as TP ON vwPolicyDetails.MembId = TP.IDFld)");

                    additionalParaFields1.Append("(");
                    additionalParaTables1.Append(" INNER JOIN [" + tempDBPath + "].TempCustomer as TP ON vwLicPolicyDetails.MembId = TP.IDFld)");
                }


                // DueWise keeps LIC policies whose commencement day of month falls between the day
                // numbers of the start and end dates, and whose PremMont character at the start
                // month's position is '*'. Example: with days 5 to 20, a commencement day of 12
                // passes and 25 does not. A start month of 03 reads the 3rd PremMont character.
                if (reportType == "DueWise")
                {
                    conditionalClause.Append(" FupDate <= PremEndDate");
                    conditionalClause.Append(" AND COMMDate<= #" + endDate + "#");
                    conditionalClause.Append(" AND #" + startDate + "# <= dateadd('M',-1,PremEndDate)");
                    conditionalClause.Append(" AND '#' & day(DateValue(CommDate)) & Mid('" + startDate + "', 3) & '#' < FORMAT(PremEndDate,'dd/mmm/yyyy')");
                    conditionalClause.Append(" AND day(DateValue(CommDate)) >= day(DateValue(#" + startDate + "#))");
                    conditionalClause.Append(" AND day(DateValue(CommDate)) <= day(DateValue(#" + endDate + "#)) ");
                    // Formatting the start date as dd/mm/yyyy and taking characters 4 to 5 gives
                    // the two-digit month number, which int() turns into the index into PremMont.
                    conditionalClause.Append(" AND Mid(PremMont, int(Mid(FORMAT(#" + startDate + "#,'dd/mm/yyyy'), 4, 2)), 1) = '*'");
                }
                else if (reportType == "OutstandingWise")
                {
                    // OutstandingWise keeps LIC policies whose follow-up date lies in the range
                    // and is still before the premium end date.
                    conditionalClause.Append(" FupDate >= #" + startDate + "# AND FupDate <= #" + endDate + "#");
                    conditionalClause.Append(" AND #" + startDate + "# <= dateadd('M',-1,PremEndDate)");
                    conditionalClause.Append(" AND FupDate < PremEndDate");
                }

                // Due dates in the first SELECT come from the schedule rows X, formatted as text.
                strSqlCmd.Append("SELECT vwPolicyDetails.poliKey, MembID,MembInde, InsuID,format(X.DueDate,'dd/MMM/yyyy') as DueDate,MembName,MembDefaMobi,HeadDefaLandLine as [DefaLandLine],");
                strSqlCmd.Append("HeadDefaMobi as [DefaMobi],InsuShorName,InsuName,ProdShorName, (InsuShorName & ' - ' & ProdShorName) AS Product,PoliNumb,X.PaymMode AS Payment,X.InstPrem AS Premium,");
                strSqlCmd.Append("X.TaxOnPrem,GrouId,GrouCode AS GroupCode,HeadName,CommDate,Term,PremTerm,BranShorName AS Branch,FUPDate AS AmtToBePaidBefore1,");
                strSqlCmd.Append("Membsalutation as  [salutation],HeadSalutation,HeadFullName,vwPolicyDetails.HowToAddress as HeadLastName,HeadGender,HeadAddr1 as Addr1,HeadAddr2 as Addr2,");
                strSqlCmd.Append("HeadAddr3 as [Addr3],HeadAddr4 as [Addr4],HeadBusiEmai as [BusiEmai],HeadSubAreaName as [AreaName],HeadCity as [City] ,HeadPinCode as  [PinCode],");
                strSqlCmd.Append("HeadSubAreaID as [AreaID],HeadPAName, HeadPAMobi,MembPAName, MembPAMobi,MembDefaLandLine,X.TaxBene,SumAssu,AgenInit ,GrouName ");
                // Three fixed "(" match the three fixed joins; additionalParaFields adds one more
                // for each filter join appended after UCBranMast.
                strSqlCmd.Append(" FROM " + additionalParaFields + "(((vwPolicyDetails INNER JOIN UXPoliPremSche X on vwPolicyDetails.Polikey= X.Polikey) INNER JOIN UCSaleChanMast AS S ON vwPolicyDetails.SaleChanID=S.SaleChanID)");
                strSqlCmd.Append(" INNER JOIN UCBranMast AS B ON S.BranID=B.BranID)");
                strSqlCmd.Append(additionalParaTables);
                // Each branch leaves the clause open with "AND " or a bare WHERE, because the date
                // condition is always appended next. Only codes selected gives 1=0, which empties
                // this SELECT.
                if (strVMGAgenCond != "")
                {
                    strSqlCmd.Append(" WHERE AgenID IN (" + strVMGAgenCond + ") AND ");
                }
                else if (strVMGAgenCond == "" && strNonVMGAgenCond != "")
                {
                    strSqlCmd.Append(" WHERE 1=0 AND ");
                }
                else
                {
                    strSqlCmd.Append(" WHERE ");
                }

                // The base list of excluded status codes grows when a flag is off. Example: both
                // flags false gives "3,5,6,7,8,4", and both true gives "3,5,6,7".
                inClause = "3,5,6,7";
                if (IncludeRecordOn == false)
                {
                    inClause = inClause + ",8"; // Added Cancelled status
                }
                if (IncludeLapsedOn == false)
                {
                    inClause = inClause + ",4"; // Added Lapsed status
                }

                // BETWEEN includes both end dates.
                strSqlCmd.Append(" X.DueDate between #" + startDate + "# AND #" + endDate + "#");
                strSqlCmd.Append(" And vwPolicyDetails.PoliStatCode NOT IN (" + inClause + ")");
                // Policies with PaymMode 'S' are left out of both SELECTs.
                strSqlCmd.Append(" And vwPolicyDetails.PaymMode <> 'S'");

                // Unlike the deposit register, the LIC SELECT is added whenever the flag survives;
                // if only numeric agency IDs were chosen, its WHERE 1=0 makes it return nothing.
                if (showLicData == true)
                {
                    #region To get LIC data
                    strSqlCmd.Append(" UNION ");
                    // The LIC due date joins the commencement day to the "/MMM/yyyy" tail of the
                    // start date. Example: commencement day 12 in a March run gives 12/Mar/
                    // followed by the start year, whichever month actually matched.
                    strSqlCmd.Append("SELECT poliKey, MembID,MembInde, InsuID,FORMAT(Day(COMMDate) & Mid('" + startDate + "', 3),'dd/MMM/yyyy') AS DueDate,MembName,MembDefaMobi,HeadDefaLandLine as [DefaLandLine],");
                    strSqlCmd.Append("HeadDefaMobi as [DefaMobi],InsuShorName, InsuName,ProdShorName, (InsuShorName & '- ' & ProdShorName) AS Product,PoliNumb,PaymMode AS Payment,Premium,");
                    strSqlCmd.Append("TaxOnPrem,GrouId,GrouCode AS GroupCode,HeadName,CommDate,Term,PremTerm,BranShorName AS Branch,FUPDate AS AmtToBePaidBefore1,");
                    strSqlCmd.Append("Membsalutation as  [salutation],HeadSalutation,HeadFullName,HowToAddress as HeadLastName,HeadGender,HeadAddr1 as Addr1,HeadAddr2 as Addr2,");
                    strSqlCmd.Append("HeadAddr3 as [Addr3],HeadAddr4 as [Addr4],HeadBusiEmai as [BusiEmai],HeadSubAreaName as [AreaName],HeadCity as [City] ,HeadPinCode as  [PinCode],");
                    strSqlCmd.Append("HeadSubAreaID as [AreaID],HeadPAName, HeadPAMobi,MembPAName, MembPAMobi,MembDefaLandLine,TaxBene,SumAssu,AgencyCd as AgenInit,GrouName ");
                    // There are no fixed parentheses here: each group or customer filter adds its
                    // own "(" in front of the view name.
                    strSqlCmd.Append(" FROM " + additionalParaFields1 + "vwLicPolicyDetails " + additionalParaTables1);


                    // With agency codes, the LIC rows are limited to those codes; with only
                    // numeric IDs, 1=0 empties this part; with no agency, a bare WHERE is used.
                    if (strNonVMGAgenCond != "")
                    {
                        strSqlCmd.Append(" WHERE AgencyCd IN (" + strNonVMGAgenCond + ") AND ");
                    }
                    else if (showLicData == true && strVMGAgenCond != "" && strNonVMGAgenCond == "")
                    {
                        strSqlCmd.Append(" WHERE 1=0 AND ");
                    }
                    else
                    {
                        strSqlCmd.Append(" WHERE ");
                    }
                    // The due rule chosen above becomes the first condition after WHERE.
                    strSqlCmd.Append(conditionalClause);
                    // The LIC view marks status with letters, so a separate quoted list is built,
                    // extended by the same two flags.
                    inClause = "'F','S','M','D'";
                    if (IncludeRecordOn == false)
                    {
                        inClause = inClause + ",'R'"; // Added Cancelled status
                    }
                    if (IncludeLapsedOn == false)
                    {
                        inClause = inClause + ",'L'"; // Added Lapsed status
                    }
                    strSqlCmd.Append(" And vwLicPolicyDetails.Status NOT IN (" + inClause + ")");
                    strSqlCmd.Append(" And vwLicPolicyDetails.PaymMode <> 'S'");
                    #endregion
                }

                // Runs the statement on the connection that created the temp tables, so their
                // joins can be resolved.
                dtTable = dataLibrary.GetDataTable(conn, strSqlCmd.ToString(), "REPremDueData");
                dataSet = new DataSet("REPremDueDataSet");
                dataSet.Tables.Add(dtTable);
            }
            catch (OleDbException oleEx)
            {
                // This handler must stay ahead of the SystemException handler, since
                // OleDbException derives from SystemException.
                throw new Bralerio.AppServices.Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.PremiumDue.ProcessReportData() " + oleEx.Message, oleEx);
            }
            catch (SystemException systemEx)
            {
                // Also catches conversion and cast errors raised while reading the parameters.
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.PremiumDue.ProcessReportData() " + systemEx.Message, systemEx);
            }
            finally
            {
                // Clears the references on both the success and the failure path.
                commonLibAccessDAL = null;
                dvAgency = null;
                dvBranch = null;
                dvSaleChnl = null;
                dvGroup = null;
                dvPolicyHolder = null;
                dvInsurer = null;
                   
                strSqlCmd = null;
                additionalParaTables = null;
                additionalParaFields = null;
                additionalParaFields1 = null;
                additionalParaTables1 = null;
                conditionalClause = null;
            }
            // The returned DataSet holds the single table REPremDueData.
            return dataSet;
        }
    }
}

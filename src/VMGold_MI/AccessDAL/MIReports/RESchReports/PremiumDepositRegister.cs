/*
 * Builds the data set for the premium deposit register report from an Access database through
 * OleDb. ProcessReportData reads the date range, the LIC flag and six filter DataViews from
 * ProcessParameters. It copies each non-empty filter into a temp table in the TempDBPath database
 * and splices an inner join to that table into a Jet SQL statement with nested parentheses. Agency
 * rows are split into a numeric ID list for the UXPremDepo query and a quoted code list for a
 * second LIC query, which is joined on with UNION. The combined statement runs once on the
 * connection that created the temp tables, and the result table is wrapped in a named DataSet.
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
    public class PremiumDepositRegister
        :IProcessReportData
    {
        /// <summary>
        /// Created anew at the start of each ProcessReportData call and set back to null in its
        /// finally block, so it lives for one call only.
        /// </summary>
        private CommonLib commonLibAccessDAL;
        /// <summary>
        /// Stays null when the parameterless constructor is used; ProcessReportData calls
        /// GetConnection on it straight away, so only instances built with a DataLib can produce a
        /// report.
        /// </summary>
        private DataLib dataLibrary = null;

        /// <summary>
        /// Default constructor
        /// </summary>
        public PremiumDepositRegister()
        {
        }
        /// <summary>
        /// Constructor, which takes DataLib instance as parameter 
        /// </summary>
        /// <param name="dataLib">DataLib instance</param>
        public PremiumDepositRegister(DataLib dataLib)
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
            // Assigned only at the end of the try block; every catch rethrows, so the final return
            // is reached only after the table has been added.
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
            string tempDBPath = "";
            string tempBranchTable = "";
            string tempSaleschnlTable = "";
            string tempInsuTable = "";
            string tempGroupTable = "";
            string tempMemberTable = "";
            // Holds the numeric agent IDs, comma-joined, for the UXPremDepo SELECT.
            string strVMGAgenCond = "";
            // Holds the finished WHERE clause of the first SELECT, built from the agency and date
            // conditions.
            string strAgenCond = "";
            // Holds the quoted agency codes, comma-joined, for the LIC SELECT.
            string strNonVMGAgenCond = "";
            // Starts as the caller's choice; the branch, sales channel and insurer checks below
            // can only turn it off, never on.
            bool showLicData = false;

            // Jet needs one extra "(" at the front of the FROM list for every join appended later,
            // so each filter adds one "(" here and one ")"-terminated join to the Tables builder;
            // the two builders must grow together.
            StringBuilder additionalParaFields = new StringBuilder();
            StringBuilder additionalParaTables = new StringBuilder();

            // Same pairing for the LIC SELECT, which only receives the group and customer filters.
            StringBuilder additionalParaFields1 = new StringBuilder();
            StringBuilder additionalParaTables1 = new StringBuilder();

            StringBuilder strSqlCmd = new StringBuilder();

            IDbConnection conn = null;
            try
            {
                commonLibAccessDAL = new CommonLib(this.dataLibrary);
                conn = dataLibrary.GetConnection();
                // Name of the Access database holding the temp tables; it is wrapped in brackets
                // to prefix each temp table name.
                tempDBPath = System.Configuration.ConfigurationManager.AppSettings["TempDBPath"];

                startDate = processParameters.Item("StartDate").Value.ToString();
                endDate = processParameters.Item("EndDate").Value.ToString();
                // Convert.ToBoolean on a string accepts only "True" or "False" in any letter case;
                // any other text throws FormatException, which reaches the SystemException
                // handler.
                showLicData = Convert.ToBoolean(processParameters.Item("ShowLicData").Value.ToString());

                dvGroup = (DataView)processParameters.Item("TempCustomerGroupTable").Value;
                dvPolicyHolder = (DataView)processParameters.Item("TempPolicyHolderTable").Value;
                dvInsurer = (DataView)processParameters.Item("TempInsurerTable").Value;
                dvBranch = (DataView)processParameters.Item("TempBranchTable").Value;
                dvSaleChnl = (DataView)processParameters.Item("TempSaleChnlTable").Value;
                dvAgency = (DataView)processParameters.Item("TempAgencyTable").Value;

                #region VMG Agency
                // Each agency row is routed by its Application column: matching rows add a quoted
                // code with single quotes doubled, and all other rows are converted to Int64 and
                // written with the invariant culture. Example: rows (other,12), (other,40),
                // (match,AB1) give strVMGAgenCond "12,40" and strNonVMGAgenCond "'AB1'".
                if (dvAgency != null && dvAgency.Count != 0)
                {
                    for (int count = 0; count < dvAgency.Count; count++)
                    {
                        if (dvAgency[count].Row["Application"].ToString() == "VMPro") // Table Field Name
                            strNonVMGAgenCond = strNonVMGAgenCond + "'" + dvAgency[count].Row[1].ToString().Replace("'", "''") + "',"; //"Value"
                        else
                            strVMGAgenCond = strVMGAgenCond + Convert.ToInt64(dvAgency[count].Row[1]).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                    }
                    // Drops the trailing comma left by the loop; a list that got no rows stays
                    // empty.
                    strNonVMGAgenCond = strNonVMGAgenCond.TrimEnd(',');
                    strVMGAgenCond = strVMGAgenCond.TrimEnd(',');
                }
                #endregion

                if (dvBranch != null && dvBranch.Count != 0)
                {
                    // The join below matches branch IDs against the temp table's IDFld column.
                    tempBranchTable = commonLibAccessDAL.CreateTempTable(conn, "[" + tempDBPath + "].TempSaleChnlBranch", dvBranch, "LookUpID");
                    additionalParaFields.Append("(");
                    additionalParaTables.Append(" INNER JOIN [" + tempDBPath + "].TempSaleChnlBranch as TB ON B.BranID = TB.IDFld)");

                    #region For LIC
                    // The loop leaves showLicData true only if some selected branch has LookUpID
                    // 1: a hit breaks out while still true, otherwise the last row sets it false.
                    // Example: branches 3 then 1 give true, branches 3 then 4 give false.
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
                    // Same rule for sales channels (LookUpID 1); once an earlier check has cleared
                    // the flag, this block is skipped.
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
                    additionalParaTables.Append(" INNER JOIN [" + tempDBPath + "].TempInsurer as F ON I.InsuID = F.IDFld)");

                    #region For LIC
                    // Insurers need LookUpID 0 rather than 1 to keep the LIC rows, which matches
                    // the constant InsuID 0 the LIC SELECT outputs.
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

                // The group filter is the first one that feeds both SELECTs.
                if (dvGroup != null && dvGroup.Count != 0)
                {
                    tempGroupTable = commonLibAccessDAL.CreateTempTable(conn, "[" + tempDBPath + "].TempGrouTable", dvGroup, "GrouID");
                    additionalParaFields.Append("(");
                    additionalParaTables.Append(" INNER JOIN [" + tempDBPath + "].TempGrouTable as TG ON G.GrouId = TG.IDFld)");
                    additionalParaFields1.Append("(");
                    // In the LIC SELECT the temp table can take alias G, because the group view
                    // there is aliased D.
                    additionalParaTables1.Append(" INNER JOIN [" + tempDBPath + "].TempGrouTable AS G ON D.GrouId = G.IDFld)");

                }
                if (dvPolicyHolder != null && dvPolicyHolder.Count != 0)
                {
                    tempMemberTable = commonLibAccessDAL.CreateTempTable(conn, "[" + tempDBPath + "].TempCustomer", dvPolicyHolder, "LookUpId");
                    additionalParaFields.Append("(");
                    additionalParaTables.Append(" INNER JOIN [" + tempDBPath + "].TempCustomer as TC ON M.MembId = TC.IDFld)");

                    additionalParaFields1.Append("(");
                    // Alias M is likewise free in the LIC SELECT, where the member view is C.
                    additionalParaTables1.Append(" INNER JOIN [" + tempDBPath + "].TempCustomer AS M ON B.MembId = M.IDFld)");
                }


                // Reformats both dates to dd/MMM/yyyy for the Jet #...# literals below; if either
                // date is empty, no date condition is added anywhere.
                if (startDate != "" && endDate != "")
                {
                    startDate = Convert.ToDateTime(startDate).ToString("dd/MMM/yyyy");
                    endDate = Convert.ToDateTime(endDate).ToString("dd/MMM/yyyy");
                }


                strSqlCmd.Append("SELECT P.PoliNumb,G.GrouID,G.GrouCode,G.FullName as HeadFullName,M.MembID,M.MembInde,M.ShorName AS MembName,");
                strSqlCmd.Append("G.Addr1,G.Addr2,G.Addr3,G.Addr4,G.City,G.PinCode,G.DefaLandLine,G.DefaMobi,G.BusiEmai,");
                strSqlCmd.Append("G.SubAreaID,G.SubAreaName,I.InsuID,I.InsuShorName,I.InsuName,Pr.PaymMode,Pr.DueFrom AS DueDate,");
                strSqlCmd.Append("Pr.DateOfPaym,Pr.NumbOfPrem,Pr.Premium,Pr.LateFees,Pr.TotaAmou,Pr.Remarks,A.AgenInit ,G.GrouName");
                // The seven fixed "(" match the seven fixed joins, each of which ends in ")";
                // additionalParaFields supplies one more "(" for each filter join appended after
                // UCBranMast.
                strSqlCmd.Append(" FROM (((((((" + additionalParaFields + "UXPremDepo as Pr INNER JOIN UXPolicy as P ON Pr.PoliKey=P.PoliKey)");
                strSqlCmd.Append(" INNER JOIN vwBaseMemberAddressTelephone as M ON P.MembID=M.MembID)");
                strSqlCmd.Append(" INNER JOIN vwBaseGroupAddressTelephone as G ON M.GrouID=G.GrouID)");
                strSqlCmd.Append(" INNER JOIN UXInsuMast as I ON P.InsuID=I.InsuID)");
                strSqlCmd.Append(" INNER JOIN UXAgenMast as A ON P.AgenID=A.AgenID)");
                strSqlCmd.Append(" INNER JOIN UCSaleChanMast as S ON P.SaleChanID=S.SaleChanID)");
                strSqlCmd.Append(" INNER JOIN UCBranMast as B ON S.BranID=B.BranID)");
                strSqlCmd.Append(additionalParaTables);
                // Agency cases: only codes selected gives "Where 1=0", which empties this SELECT
                // so only LIC rows remain; any IDs selected gives an IN list; no agency gives no
                // agency condition.
                if (strVMGAgenCond == "" && strNonVMGAgenCond != "")
                {
                    strAgenCond = " Where 1=0";			//LIC or different application
                }
                else if (strVMGAgenCond != "")
                {
                    strAgenCond = " Where P.AgenID IN (" + strVMGAgenCond + ")";
                }

                // The inclusive date range on Pr.DueFrom either extends the agency condition with
                // AND or starts the WHERE clause itself.
                if ((startDate != "" && endDate != ""))
                {
                    if ((strAgenCond != ""))
                    {
                        strAgenCond = strAgenCond + " AND Pr.DueFrom >= #" + startDate + "# And Pr.DueFrom <= #" + endDate + "#";
                    }
                    else
                    {
                        strAgenCond = " Where Pr.DueFrom >= #" + startDate + "# And Pr.DueFrom <= #" + endDate + "#";
                    }
                }
                strSqlCmd.Append(strAgenCond);
                // The LIC SELECT is added only if the flag survived the filter checks, and then
                // only when codes were chosen or no agency was chosen at all; choosing only
                // numeric IDs leaves it out.
                if (showLicData == true)
                {
                    #region To get LIC data
                    if ((strNonVMGAgenCond != "" || (strNonVMGAgenCond == "" && strVMGAgenCond == "")))
                    {

                        // UNION, not UNION ALL, so a row that occurs in both parts is returned
                        // once.
                        strSqlCmd.Append(" Union ");
                        strSqlCmd.Append(" SELECT A.PolicyNo,D.GrouID,D.GrouCode,D.FullName AS HeadFullName,C.MembID,C.MembInde,C.ShorName AS MembName,");
                        strSqlCmd.Append(" D.Addr1,D.Addr2,D.Addr3,D.Addr4,D.City,D.PinCode,D.DefaLandLine,D.DefaMobi,D.BusiEmai,D.SubAreaID,D.SubAreaName,");
                        // Each LIC row gets InsuID 0 and fixed insurer names, because ComsnOut is
                        // not joined to UXInsuMast.
                        strSqlCmd.Append(" 0 as InsuID,'LIC'as InsuShorName,'Life Insurance Corporation of India' as InsuName,A.Payment,A.DueDate,");
                        // Columns are matched by position: the 31 here line up with the first
                        // SELECT, whose names label the result, so this unnamed late fee column
                        // comes out as LateFees. A null or blank LateFee becomes 0.00.
                        strSqlCmd.Append(" A.DateofPay as DateOfPaym,1 as NumbOfPrem,A.Premium,IIf(IsNull(A.LateFee) OR TRIM(A.LateFee) = '',0.00,A.LateFee), ");
                        // Example: Premium 1000 with LateFee '' gives TotaAmou 1000.00; a null
                        // Premium also counts as 0.00.
                        strSqlCmd.Append(" (IIf(IsNull(A.Premium),0.00,A.Premium) + IIf(IsNull(A.LateFee) OR TRIM(A.LateFee) = '',0.00,A.LateFee)) as TotaAmou, ");
                        strSqlCmd.Append(" A.Details,B.AgencyCd as AgenInit ,D.GrouName ");
                        // Three fixed "(" match the three fixed joins; each group or customer
                        // filter adds its own "(" in front of them.
                        strSqlCmd.Append(" FROM " + additionalParaFields1 + "(((ComsnOut as A INNER JOIN policies as B ON A.PolicyNo=B.PolicyNo)");
                        strSqlCmd.Append(" INNER JOIN vwBaseMemberAddressTelephone as C ON B.MembID=C.MembID)");
                        strSqlCmd.Append(" INNER JOIN vwBaseGroupAddressTelephone as D ON C.GrouID= D.GrouID)");
                        strSqlCmd.Append(additionalParaTables1);
                        // With agency codes, the LIC rows are limited to those codes and the date
                        // range is added with And; without codes, only the date range applies.
                        if (strNonVMGAgenCond != "")
                        {
                            strSqlCmd.Append(" WHERE B.AgencyCd IN (" + strNonVMGAgenCond + ")");

                            if (startDate != "" && endDate != "")
                            {
                                strSqlCmd.Append(" And A.DueDate >= #" + startDate + "# And A.DueDate <= #" + endDate + "#");
                            }
                        }
                        else
                        {
                            if (startDate != "" && endDate != "")
                            {
                                strSqlCmd.Append(" Where A.DueDate >= #" + startDate + "# And A.DueDate <= #" + endDate + "#");
                            }

                        }
                    }
                    #endregion
                }

                // Runs the whole statement on the same connection that created the temp tables, so
                // their joins can be resolved.
                dtTable = dataLibrary.GetDataTable(conn, strSqlCmd.ToString(), "REPremiumDepositRegisterData");
                dataSet = new DataSet("REPremiumDepositRegisterDataSet");
                dataSet.Tables.Add(dtTable);
            }
            catch (OleDbException oleEx)
            {
                // This handler must stay ahead of the SystemException handler, since
                // OleDbException derives from SystemException.
                throw new Bralerio.AppServices.Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.PremiumDepositRegister.ProcessReportData() " + oleEx.Message, oleEx);
            }
            catch (SystemException systemEx)
            {
                // Also catches format, cast and null-reference errors raised while reading the
                // parameters above.
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.PremiumDepositRegister.ProcessReportData() " + systemEx.Message, systemEx);
            }
            finally
            {
                // Clears the references whether or not the query succeeded.
                commonLibAccessDAL = null;
                dvBranch = null;
                dvSaleChnl = null;
                dvGroup = null;
                dvPolicyHolder = null;
                dvInsurer = null;

                additionalParaTables = null;
                additionalParaFields = null;
                additionalParaFields1 = null;
                additionalParaTables1 = null;
                strSqlCmd = null;
            }
            return dataSet;
        }
    }
}

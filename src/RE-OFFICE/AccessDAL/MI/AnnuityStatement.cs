/*
 * Builds and runs one Access SQL query for an annuity statement report and returns its rows as the
 * single table of a new DataSet. ProcessReportData reads dates, flags and filter DataViews from
 * the ProcessParameters. It copies each non-empty filter view into a temp table through CommonLib
 * and joins those tables into the query. The first SELECT reads annuity rows from vwPolicyDetails
 * and UXPoliAnnuInfo. When the LIC flag survives the branch, sales channel and insurer checks, a
 * UNION adds rows from the policies and Plans tables, with columns aliased in the same positions.
 * Database and runtime errors come back wrapped in the application's Exception type.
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
    /// Annuity Statement
    /// </summary>
    public class AnnuityStatement : IProcessReportData
    {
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
        public AnnuityStatement()
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataLib">dataLib</param>
        public AnnuityStatement(DataLib dataLib)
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
            DataView dvGroup = null;
            DataView dvPolicyHolder = null;
            DataView dvBranch = null;
            DataView dvSalesChannel = null;
            DataView dvAgency = null;
            DataView dvInsurer = null;
            string startDate = "";
            string endDate = "";
            string strCustomerGroupTable = "";
            string strCustomerTable = "";
            string strBranchTable = "";
            string strSaleChnTable = "";
            string strInsurerTable = "";
            string strTempDBPath = "";
            string strCondition = "";
            string strLicAgCd = "";
            string vmgCondition = "";
            bool showLicData = false;
            bool isDashBoard = false;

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
                // These two flags go through ToString and Convert.ToBoolean, so each value may be
                // a boolean or the text "True" or "False" in any letter case. Any other text
                // throws FormatException, a SystemException that is wrapped below.
                showLicData = Convert.ToBoolean(processParameters["ShowLicData"].Value.ToString());
                isDashBoard = Convert.ToBoolean(processParameters["CallFromDashBoard"].Value.ToString());
                // Each view may be null or empty; every filter block below checks both, and in
                // either case adds no temp table and no join for that filter.
                dvGroup = (DataView)processParameters["TempCustomerGroupTable"].Value;
                dvPolicyHolder = (DataView)processParameters["TempPolicyHolderTable"].Value;
                dvBranch = (DataView)processParameters["TempBranchTable"].Value;
                dvSalesChannel = (DataView)processParameters["TempSaleChnlTable"].Value;
                dvInsurer = (DataView)processParameters["TempInsurerTable"].Value;
                dvAgency = (DataView)processParameters["TempAgencyTable"].Value;

                // For an intimation run, the report text comes from the UXIntiMast row picked by
                // the fixed id and type in the query. It is stored into ParagraphBefore and
                // ParagraphAfter for the caller; when no row matches, those parameters keep
                // whatever they held.
                if (Convert.ToBoolean(processParameters["IsIntimation"].Value))
                {
                    DataTable dtTable = null;

                    dtTable = this.dataLibrary.GetDataTable("Select Introduction,Conclusion From UXIntiMast Where IntiID = 16 and Type = 'F'", CommandType.Text);
                    if (dtTable.Rows.Count > 0)
                    {
                        processParameters["ParagraphBefore"].Value = dtTable.Rows[0]["Introduction"].ToString();
                        processParameters["ParagraphAfter"].Value = dtTable.Rows[0]["Conclusion"].ToString();
                    }
                }

                // Splits the chosen agencies by the Application column. For "VMPro" rows, the
                // second column is added to strLicAgCd as a quoted string with single quotes
                // doubled; for all other rows it is added to vmgCondition as an Int64 in invariant
                // culture. For rows ("VMPro", "A'1") and ("X", 42) the loop yields "'A''1'," and
                // "42,", trimmed to "'A''1'" and "42". A non-numeric value in a non-VMPro row
                // throws FormatException.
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

                // Each filter below follows one pattern. It copies the view into a temp table in
                // the TempDBPath database, keyed by the named column, opens one parenthesis in
                // sbSubQuery and appends a join that closes one parenthesis in sbSubJoin. Access
                // SQL needs nested parentheses around successive joins, so the two builders must
                // grow in step; a join added without its "(" leaves the FROM clause unbalanced.
                if ((dvBranch != null) && (dvBranch.Count > 0))
                {
                    strBranchTable = this.commonLibAccessDAL.CreateTempTable(con,
                                        "[" + strTempDBPath + "].TempSaleChnlBranch", dvBranch, "LookUpID");

                    sbSubQuery.Append("(");
                    sbSubJoin.Append(" INNER JOIN [" + strTempDBPath + "].TempSaleChnlBranch AS TB ON B.BranID = TB.IDFld)");
                    // When LIC data is requested, the LIC rows stay in only if some selected
                    // branch has LookUpID 1. The loop leaves the flag true at the first such row
                    // and false when none matches. Once any filter clears the flag, the later
                    // checks are skipped and it stays false.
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
                    sbSubJoin.Append(" INNER JOIN [" + strTempDBPath + "].TempSalesChannel AS TS ON S.SaleChanID = TS.IDFld)");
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

                // Group and policy holder filters also narrow the LIC SELECT. They therefore open
                // a parenthesis and add a join in the LIC builders too, joining on the G and M
                // tables of that SELECT under the aliases TGT and C.
                if ((dvGroup != null) && (dvGroup.Count > 0))
                {
                    strCustomerGroupTable = this.commonLibAccessDAL.CreateTempTable(con, "[" + strTempDBPath + "].TempGrouTable", dvGroup, "GrouId");
                    sbSubQuery.Append("(");
                    sbSubJoin.Append(" INNER JOIN [" + strTempDBPath + "].TempGrouTable AS TG ON V.GrouId = TG.IDFld)");
                    sbLicSubQuery.Append("(");
                    sbLicSubJoin.Append(" INNER JOIN [" + strTempDBPath + "].TempGrouTable AS TGT ON G.GrouId = TGT.IDFld)");
                }

                if ((dvPolicyHolder != null) && (dvPolicyHolder.Count > 0))
                {
                    strCustomerTable = this.commonLibAccessDAL.CreateTempTable(con, "[" + strTempDBPath + "].TempCustomer", dvPolicyHolder, "LookUpId");
                    sbSubQuery.Append("(");
                    sbSubJoin.Append(" INNER JOIN [" + strTempDBPath + "].TempCustomer AS TC ON V.MembId = TC.IDFld)");
                    sbLicSubQuery.Append("(");
                    sbLicSubJoin.Append(" INNER JOIN [" + strTempDBPath + "].TempCustomer AS C ON M.MembId = C.IDFld)");
                }

                // Dates are reformatted only when both are given; if either is empty, every date
                // condition below is skipped. The dd/MMM/yyyy form puts a month name inside the
                // #...# literals, so 5 March 2024 becomes 05/Mar/2024 under an English culture.
                if (startDate != "" && endDate != "")
                {
                    startDate = Convert.ToDateTime(startDate).ToString("dd/MMM/yyyy");
                    endDate = Convert.ToDateTime(endDate).ToString("dd/MMM/yyyy");
                }

                // The first SELECT takes vwPolicyDetails rows with ProdTypeCode 'P' and joins them
                // to UXPoliAnnuInfo on PoliKey and to the sales channel and branch masters, which
                // gives the temp-table joins S and B to match on. The three fixed parentheses
                // before sbSubQuery close at the ends of the three fixed joins.
                sbBaseQuery.Append("SELECT V.MembID,V.MembInde,A.AnnuStarDate,V.MembSalutation AS Salutation,V.MembName AS [Name],V.MembLastName AS LastName,V.MembGender AS Gender,");
                sbBaseQuery.Append("V.MembBirtDate AS DOB,V.MembDefaMobi,V.MembDefaLandLine AS DefaLandLine,V.MembDefaMobi AS DefaMobi,V.InsuShorName,V.InsuName AS Insurer,");
                sbBaseQuery.Append("V.ProdShorName,(V.InsuShorName & ' - ' & V.ProdShorName) AS Product,V.PoliNumb,A.AnnuMode,A.AnnuAmou,V.GrouID,V.GrouCode,");
                sbBaseQuery.Append("V.HeadSalutation,V.HowToAddress AS HeadLastName,V.HeadName,V.HeadFullName,V.HeadGender,V.HeadAddr1 AS Addr1,V.HeadAddr2 AS Addr2,V.HeadAddr3 AS Addr3,V.HeadAddr4 AS Addr4,");
                sbBaseQuery.Append("V.HeadCity AS City,V.HeadPinCode AS PinCode,V.HeadBusiEmai AS BusiEmai,V.InsuID,V.CommDate,V.InstPrem,V.SumAssu,V.Term,V.PremTerm,V.OwnAgen,V.HeadPAName,V.HeadPAMobi,");
                sbBaseQuery.Append("V.HeadSubAreaID AS SubAreaID,V.HeadSubAreaName AS Area,V.MembPAName,V.MembPAMobi,V.MembDefaLandLine,V.TaxBene,V.FUPDate,V.AgenInit ,V.GrouName ");
                sbBaseQuery.Append(" FROM (((" + sbSubQuery + "vwPolicyDetails AS V INNER JOIN UXPoliAnnuInfo AS A ON V.PoliKey=A.PoliKey)");
                sbBaseQuery.Append(" INNER JOIN UCSaleChanMast AS S ON V.SaleChanID = S.SaleChanID)");
                sbBaseQuery.Append(" INNER JOIN UCBranMast AS B ON S.BranID=B.BranID)");
                sbBaseQuery.Append(sbSubJoin);
                sbBaseQuery.Append(" WHERE V.ProdTypeCode='P'");

                // Agency filter for the first SELECT: when only VMPro agencies were chosen, " AND
                // 1=0" makes it return no rows; when any other agency was chosen, it keeps rows
                // whose AgenID is in that list. With no agencies, strCondition stays empty.
                if (vmgCondition == "" && strLicAgCd != "")
                {
                    strCondition = " AND 1=0";
                }
                if (vmgCondition != "")
                {
                    strCondition = " AND V.AgenID in (" + vmgCondition + ")";
                }

                // strCondition may still be empty here. That works because the WHERE clause is
                // already in the query and each date condition starts with And. The dashboard call
                // tests RemiDate and the normal call tests AnnuStarDate; both also require
                // MiniAnnuEndDate to fall in the same range.
                if (startDate != "" && endDate != "")
                {
                    if (isDashBoard)
                    {
                        strCondition += " And A.RemiDate >= #" + startDate + "# And A.RemiDate <= #" + endDate + "# And A.MiniAnnuEndDate >= #" + startDate + "# And A.MiniAnnuEndDate <= #" + endDate + "#";
                    }
                    else
                    {
                        strCondition += " And A.AnnuStarDate >= #" + startDate + "# And A.AnnuStarDate <= #" + endDate + "# And A.MiniAnnuEndDate >= #" + startDate + "# And A.MiniAnnuEndDate <= #" + endDate + "#";
                    }
                }

                sbBaseQuery.Append(strCondition);

                // UNION matches columns by position, so this SELECT must list the same number of
                // columns in the same order as the one above; its aliases only mirror the first.
                // UNION also drops rows that are identical in every column.
                if (showLicData == true)
                {
                    sbBaseQuery.Append(" Union ");

                    // The annuity start date is the commencement date moved forward by Term years.
                    // For a ComDate of 15 Mar 2005 and a Term of 20, the text is "15/03/2025",
                    // which CDate turns back into a date.
                    sbBaseQuery.Append("SELECT M.MembID,M.MembInde,CDate((Format(P.ComDate,'dd') & '/' & Format(P.ComDate,'mm') & '/' & ( int(Format(P.ComDate,'yyyy')) + P.Term)))  AS AnnuStarDate,M.Salutation,");
                    sbBaseQuery.Append("M.ShorName AS [Name],M.LastName,M.Gender,M.BirtDate AS DOB,M.DefaMobi AS MembDefaMobi,G.DefaLandLine,G.DefaMobi,'LIC' AS InsuShorName,'Life Insurance Corporation of India' AS  Insurer,");
                    sbBaseQuery.Append("Pl.PlanShortName AS ProdShorName,('LIC - ' & Pl.PlanShortName) AS Product,P.PolicyNo AS PoliNumb,P.AnnuMode,P.Annuity AS AnnuAmou,G.GrouID,G.GrouCode,G.Salutation AS HeadSalutation,");
                    // With a blank or null nickname, HeadLastName is 'Sir,' for gender 'M' and
                    // 'Madam,' otherwise; with a nickname, it is the trimmed HowToAddr and
                    // nickname followed by a comma.
                    sbBaseQuery.Append("IIf(Len(Trim(G.NickName))=0 Or IsNull(G.NickName),IIf(G.Gender='M','Sir,','Madam,'),Trim(Trim(G.HowToAddr) & ' ' & Trim(G.NickName) & ',')) AS HeadLastName,");
                    sbBaseQuery.Append("G.ShorName AS HeadName,G.FullName AS HeadFullName,G.Gender AS HeadGender,G.Addr1,G.Addr2,G.Addr3,G.Addr4,G.City,G.PinCode,G.BusiEmai,0 AS InsuID,P.ComDate AS CommDate,");
                    // OwnAgen is false only for AgencyCd '*'. InsuID is fixed at 0 and TaxBene at
                    // an empty string so the column list lines up with the first SELECT.
                    sbBaseQuery.Append("P.Premium AS InstPrem,P.Sum AS SumAssu,P.Term,P.PremTerm,IIf(P.AgencyCd='*',false,true)AS OwnAgen,G.SubAreaID,G.SubAreaName AS Area,G.PAName AS HeadPAName,");
                    sbBaseQuery.Append("G.PAMobi AS HeadPAMobi,M.PAName AS MembPAName,M.PAMobi AS MembPAMobi,M.DefaLandLine AS MembDefaLandLine,'' AS TaxBene,P.FUPDate,");
                    sbBaseQuery.Append("P.AgencyCd AS AgenInit ,G.GrouName ");
                    // The LIC FROM clause has its own three fixed joins and takes only the group
                    // and policy holder filters, closed by sbLicSubJoin. Branch, sales channel and
                    // insurer filters affect this SELECT only through showLicData.
                    sbBaseQuery.Append("FROM " + sbLicSubQuery + "(((policies AS P INNER JOIN Plans AS Pl ON P.Plan = Pl.Plan) ");
                    sbBaseQuery.Append("INNER JOIN vwBaseMemberAddressTelephone AS M ON P.MembID=M.MembID) ");
                    sbBaseQuery.Append("INNER JOIN vwBaseGroupAddressTelephone AS G ON G.GrouID=M.GrouID) ");
                    sbBaseQuery.Append(sbLicSubJoin);
                    // LIC rows need a non-blank AnnuOpti or the fixed MatDate literal, a non-zero
                    // Annuity, and a Status outside the listed codes.
                    sbBaseQuery.Append("WHERE (P.AnnuOpti<>' ' OR P.MatDate=#11/11/1111#) AND P.Annuity<>0 ");
                    sbBaseQuery.Append("AND Status not in('D','M','S','R') ");
                    // VMPro agency codes restrict the LIC rows; with no VMPro codes, the only
                    // agency restriction is the 1=0 guard below.
                    if (strLicAgCd != "")
                        sbBaseQuery.Append("AND P.AgencyCd in (" + strLicAgCd + ")");

                    if (startDate != "" && endDate != "")
                    {
                        // The range is tested against ComDate plus Term years, the same date built
                        // for AnnuStarDate above.
                        sbBaseQuery.Append(" AND DateAdd('yyyy',P.Term, P.ComDate) >= #" + startDate + "# And DateAdd('yyyy',P.Term, P.ComDate) <= #" + endDate + "#");
                    }
                    // Mirrors the first SELECT's guard: when only non-VMPro agencies were chosen,
                    // the LIC SELECT returns no rows.
                    if (vmgCondition != "" && strLicAgCd == "")
                    {
                        sbBaseQuery.Append(" AND 1=0");
                    }

                }

                // Runs the whole statement on the connection that the temp tables were created
                // through, and names the resulting table for the report.
                dtReportData = this.dataLibrary.GetDataTable(con, sbBaseQuery.ToString(), "REAnnuityStatementData");
                reportData = new DataSet("REAnnuityStatementDataSet");
                reportData.Tables.Add(dtReportData);
                #endregion "Filter Conditions"
            }
            catch (OleDbException ex)
            {
                // OleDbException derives from SystemException, so this catch must stay before the
                // next one. Both rethrow with the method's full name and the original message, and
                // keep the original exception as the inner one.
                throw new Bralerio.AppServices.Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.AnnuityStatement.ProcessReportData() " + ex.Message, ex);
            }
            catch (SystemException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.AnnuityStatement.ProcessReportData() " + ex.Message, ex);
            }
            finally
            {
                this.commonLibAccessDAL = null;
                dvGroup = null;
                dvPolicyHolder = null;
                dvAgency = null;
                dvBranch = null;
                dvSalesChannel = null;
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

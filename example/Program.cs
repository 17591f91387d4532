namespace Bralerio.Example
{
    using System;
    using System.Data;
    using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
    using Bralerio.Shared.DataAccess;
    using Bralerio.Shared.Report;
    using JetStandIn;

    /// <summary>
    /// Plays the report screen: runs one report on a database and prints what it returns
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// dotnet run --project example -- &lt;database file&gt; &lt;report&gt; &lt;start date&gt; &lt;end date&gt; [report type]
        /// </summary>
        /// <param name="args">Command line</param>
        /// <returns>Exit code</returns>
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: <database file> <report> <start date> <end date> [report type: 1 or 2 for PolicyRegister, DueWise or OutstandingWise for PremiumDue]");
                return 2;
            }

            DataLib dataLib = new DataLib(JetProviderFactory.Instance, "Data Source=" + args[0]);
            ProcessParameters processParameters = ReportParameters(args[1], args[2], args[3], args.Length > 4 ? args[4] : "1");
            DataSet reportData = CreateReport(args[1], dataLib).ProcessReportData(processParameters);

            foreach (DataTable table in reportData.Tables)
            {
                Console.WriteLine("== " + table.TableName + " (" + table.Rows.Count + " rows)");
                string[] columns = new string[table.Columns.Count];
                for (int i = 0; i < columns.Length; i++)
                {
                    columns[i] = table.Columns[i].ColumnName;
                }
                Console.WriteLine(string.Join(" | ", columns));
                foreach (DataRow row in table.Rows)
                {
                    Console.WriteLine(string.Join(" | ", row.ItemArray));
                }
            }
            foreach (string paragraph in new string[] { "ParagraphBefore", "ParagraphAfter" })
            {
                if (processParameters[paragraph].Value != null)
                {
                    Console.WriteLine(paragraph + ": " + processParameters[paragraph].Value);
                }
            }
            return 0;
        }

        /// <summary>
        /// Fills the parameters that the reports read: the dates as given, no filters, LIC data shown, intimation on, the other flags off
        /// </summary>
        /// <param name="report">Report class name</param>
        /// <param name="startDate">Start date, as text</param>
        /// <param name="endDate">End date, as text</param>
        /// <param name="reportType">1 or 2 for PolicyRegister, DueWise or OutstandingWise for PremiumDue</param>
        /// <returns>The report's parameters</returns>
        public static ProcessParameters ReportParameters(string report, string startDate, string endDate, string reportType)
        {
            ProcessParameters processParameters = new ProcessParameters();
            processParameters.Add("StartDate", startDate);
            processParameters.Add("EndDate", endDate);
            processParameters.Add("ReportType", report == "PolicyRegister" ? (object)byte.Parse(reportType) : reportType);
            processParameters.Add("ShowLicData", true);
            processParameters.Add("Intimation", true);
            processParameters.Add("IsIntimation", true);
            processParameters.Add("CallFromDashBoard", false);
            processParameters.Add("RecordOnlyPolicy", false);
            processParameters.Add("LapsedPolicy", false);
            processParameters.Add("IncludeRecord", false);
            processParameters.Add("IncludeLapsed", false);
            foreach (string filter in new string[] { "TempAgencyTable", "TempBranchTable", "TempSaleChnlTable", "TempInsurerTable", "TempProductTable", "TempCustomerGroupTable", "TempPolicyHolderTable" })
            {
                processParameters.Add(filter, null);
            }
            processParameters.Add("ParagraphBefore", null);
            processParameters.Add("ParagraphAfter", null);
            return processParameters;
        }

        /// <summary>
        /// Creates a report class by its name
        /// </summary>
        /// <param name="report">Report class name: PremiumOutstanding, AnnuityStatement, PolicyRegister, PremiumDepositRegister or PremiumDue</param>
        /// <param name="dataLib">DataLib instance</param>
        /// <returns>The report</returns>
        public static IProcessReportData CreateReport(string report, DataLib dataLib)
        {
            Type reportClass = typeof(PremiumDue).Assembly.GetType(typeof(PremiumDue).Namespace + "." + report, true);
            return (IProcessReportData)Activator.CreateInstance(reportClass, dataLib);
        }
    }
}

namespace Bralerio.Tests
{
    using System;
    using System.Data;
    using Bralerio.Shared.Report;
    using Xunit;

    /// <summary>
    /// The rules that the report jobs rest on: filters, the LIC union, policy status, date windows, intimation and errors
    /// </summary>
    public class ReportRuleTests
    {
        /// <summary>
        /// The jobs that share the filter rules, with their report types
        /// </summary>
        private static readonly string[][] Jobs =
        {
            new[] { "PremiumOutstanding", null },
            new[] { "AnnuityStatement", null },
            new[] { "PolicyRegister", "1" },
            new[] { "PremiumDepositRegister", null },
            new[] { "PremiumDue", "OutstandingWise" },
        };

        /// <summary>
        /// VMGold agent IDs filter the VMGold part and empty the LIC part; VMPro agent codes do the reverse, with or without the LIC part
        /// </summary>
        /// <param name="agents">Pairs of application and agent</param>
        /// <param name="showLicData">ShowLicData</param>
        /// <param name="policies">Policies expected from every job</param>
        [Theory]
        [InlineData(new[] { "VMGold", "7" }, true, "P-100")]
        [InlineData(new[] { "VMPro", "Z2" }, true, "LIC-2")]
        [InlineData(new[] { "VMGold", "8", "VMPro", "Z1" }, true, "LIC-1,P-200")]
        [InlineData(new[] { "VMPro", "Z2" }, false, "")]
        public void AgentsFilterTheirOwnApplication(string[] agents, bool showLicData, string policies)
        {
            // Agent 7 is P-100's; Z2 is LIC-2's. Agent 8 with Z1 gives P-200 and LIC-1; LIC-3 is
            // also Z1 but falls in April. Without ShowLicData, a VMPro-only filter leaves nothing.
            AssertEveryJob(policies, p =>
            {
                p["TempAgencyTable"].Value = ReportDatabase.Agents(agents);
                p["ShowLicData"].Value = showLicData;
            });
        }

        /// <summary>
        /// LIC rows come only with ShowLicData, and a branch, sales channel or insurer filter keeps them only when it holds the LIC entry
        /// </summary>
        /// <param name="filter">Filter parameter, or ShowLicData</param>
        /// <param name="values">LookUpIDs of the filter</param>
        /// <param name="policies">Policies expected from every job</param>
        [Theory]
        [InlineData("ShowLicData", "", "P-100,P-200")]
        [InlineData("TempBranchTable", "2", "P-100")]
        [InlineData("TempBranchTable", "3,1", "LIC-1,LIC-2,P-200")]
        [InlineData("TempSaleChnlTable", "11", "P-200")]
        [InlineData("TempSaleChnlTable", "1,10", "LIC-1,LIC-2,P-100")]
        [InlineData("TempInsurerTable", "3", "P-100")]
        [InlineData("TempInsurerTable", "0,4", "LIC-1,LIC-2,P-200")]
        public void LicUnionFollowsTheFilters(string filter, string values, string policies)
        {
            // The values string is not read for ShowLicData, so "" never reaches View. Branch 2
            // holds channel 10, so it gives P-100 only. In these cases, both LIC rows come in when
            // the view also holds branch or channel 1, or insurer 0.
            AssertEveryJob(policies, p => p[filter].Value = filter == "ShowLicData" ? false : ReportDatabase.View("LookUpID", values));
        }

        /// <summary>
        /// Group and policy holder filters go through CommonLib's temp tables, in both parts
        /// </summary>
        /// <param name="filter">Filter parameter</param>
        /// <param name="column">Column of the filter view</param>
        /// <param name="values">IDs of the filter</param>
        /// <param name="policies">Policies expected from every job</param>
        [Theory]
        [InlineData("TempCustomerGroupTable", "GrouID", "50", "LIC-1,P-100")]
        [InlineData("TempPolicyHolderTable", "LookUpId", "600,601", "LIC-2,P-200")]
        public void GroupAndPolicyHolderFilterBothParts(string filter, string column, string values, string policies)
        {
            // Group 50 holds P-100 and LIC-1 (LIC-3 too, but in April). Holders 600 and 601 are
            // P-200's and LIC-2's. The holder column is spelled LookUpId here.
            AssertEveryJob(policies, p => p[filter].Value = ReportDatabase.View(column, values));
        }

        /// <summary>
        /// A product filter of PolicyRegister drops the LIC rows
        /// </summary>
        [Fact]
        public void PolicyRegisterProductFilterDropsLicRows()
        {
            using (ReportDatabase database = ReportDatabase.WithMarchRows())
            {
                // Product 41 is P-200's only.
                DataSet reportData = database.Run("PolicyRegister", "1", p => p["TempProductTable"].Value = ReportDatabase.View("LookUpID", "41"));

                Assert.Equal("P-200", ReportDatabase.Policies(reportData.Tables[0]));
            }
        }

        /// <summary>
        /// Lapsed and record-only policies are left out unless their flag is set
        /// </summary>
        /// <param name="report">Report class name</param>
        /// <param name="reportType">Report type</param>
        /// <param name="flag">Flag set, or null</param>
        /// <param name="policies">Policies expected</param>
        [Theory]
        [InlineData("PremiumOutstanding", null, null, "")]
        [InlineData("PremiumOutstanding", null, "LapsedPolicy", "LIC-2,P-200")]
        [InlineData("PremiumOutstanding", null, "RecordOnlyPolicy", "LIC-1,P-100")]
        [InlineData("PremiumDue", "OutstandingWise", null, "")]
        [InlineData("PremiumDue", "OutstandingWise", "IncludeLapsed", "LIC-2,P-200")]
        [InlineData("PremiumDue", "OutstandingWise", "IncludeRecord", "LIC-1,P-100")]
        public void LapsedAndRecordOnlyPoliciesNeedTheirFlag(string report, string reportType, string flag, string policies)
        {
            // These updates give all four March policies a non-live status. With no flag, every
            // row drops and the result is "". The expected rows pair status 4 and 'L' with the
            // lapsed flag, and 8 and 'R' with the record-only flag.
            using (ReportDatabase database = ReportDatabase.WithMarchRows(
                "UPDATE vwPolicyDetails SET PoliStatCode = 8 WHERE PoliKey = 100; UPDATE vwPolicyDetails SET PoliStatCode = 4 WHERE PoliKey = 200;",
                "UPDATE vwLicPolicyDetails SET Status = 'R' WHERE PoliKey = 9001; UPDATE vwLicPolicyDetails SET Status = 'L' WHERE PoliKey = 9002;"))
            {
                DataSet reportData = database.Run(report, reportType, p =>
                {
                    if (flag != null)
                    {
                        // The flag names differ by report: LapsedPolicy and RecordOnlyPolicy
                        // against IncludeLapsed and IncludeRecord.
                        p[flag].Value = true;
                    }
                });

                Assert.Equal(policies, ReportDatabase.Policies(reportData.Tables[0]));
            }
        }

        /// <summary>
        /// Called from the dashboard, AnnuityStatement takes VMGold annuities by remittance date
        /// </summary>
        [Fact]
        public void AnnuityStatementFromDashboardTakesRemittanceDates()
        {
            using (ReportDatabase database = ReportDatabase.WithMarchRows())
            {
                // Only P-200 drops out. The LIC rows are unchanged, so the switch touches only the
                // VMGold part.
                DataSet reportData = database.Run("AnnuityStatement", null, p => p["CallFromDashBoard"].Value = true);

                Assert.Equal("LIC-1,LIC-2,P-100", ReportDatabase.Policies(reportData.Tables[0]));
            }
        }

        /// <summary>
        /// Empty start and end dates leave out the date filter
        /// </summary>
        /// <param name="report">Report class name</param>
        /// <param name="reportType">Report type</param>
        [Theory]
        [InlineData("AnnuityStatement", null)]
        [InlineData("PolicyRegister", "1")]
        [InlineData("PremiumDepositRegister", null)]
        public void EmptyDatesLeaveOutTheDateFilter(string report, string reportType)
        {
            using (ReportDatabase database = ReportDatabase.WithMarchRows())
            {
                // With no window, the April rows P-300 and LIC-3 come back too: all six policies.
                DataSet reportData = database.Run(report, reportType, null, "", "");

                Assert.Equal("LIC-1,LIC-2,LIC-3,P-100,P-200,P-300", ReportDatabase.Policies(reportData.Tables[0]));
            }
        }

        /// <summary>
        /// With intimation on, the report's paragraphs come from UXIntiMast
        /// </summary>
        /// <param name="report">Report class name</param>
        /// <param name="reportType">Report type</param>
        /// <param name="before">ParagraphBefore expected</param>
        /// <param name="after">ParagraphAfter expected</param>
        [Theory]
        [InlineData("PremiumOutstanding", null, "Premiums due:", "Please pay in time.")]
        [InlineData("AnnuityStatement", null, "Annuities:", "Regards.")]
        [InlineData("PremiumDue", "DueWise", "Premiums due:", "Please pay in time.")]
        public void IntimationFillsTheParagraphs(string report, string reportType, string before, string after)
        {
            using (ReportDatabase database = ReportDatabase.WithMarchRows())
            {
                ProcessParameters parameters = null;
                // The report writes the paragraphs into the parameters object it was given, so
                // they are read from the captured object after the run.
                database.Run(report, reportType, p => parameters = p);

                Assert.Equal(before, parameters["ParagraphBefore"].Value);
                Assert.Equal(after, parameters["ParagraphAfter"].Value);
            }
        }

        /// <summary>
        /// A failing query reaches the caller as the application exception, naming the report
        /// </summary>
        /// <param name="report">Report class name</param>
        /// <param name="reportType">Report type</param>
        [Theory]
        [InlineData("PremiumOutstanding", null)]
        [InlineData("AnnuityStatement", null)]
        [InlineData("PolicyRegister", "1")]
        [InlineData("PremiumDepositRegister", null)]
        [InlineData("PremiumDue", "DueWise")]
        public void FailingQueryReachesTheCallerNamingTheReport(string report, string reportType)
        {
            // No statements: the file has no schema, so the report's first query fails on a
            // missing table.
            using (ReportDatabase database = new ReportDatabase())
            {
                Exception error = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => database.Run(report, reportType));

                // The message names the report as VMGold.MI.<report>.ProcessReportData().
                Assert.Contains("VMGold.MI." + report + ".ProcessReportData()", error.Message);
            }
        }

        /// <summary>
        /// Runs every job on the March rows after the change given, and checks the policies that each returns
        /// </summary>
        private static void AssertEveryJob(string policies, Action<ProcessParameters> change)
        {
            using (ReportDatabase database = ReportDatabase.WithMarchRows())
            {
                // All jobs run on one database, so a job that wrote to it would change what the
                // next one sees.
                foreach (string[] job in Jobs)
                {
                    DataSet reportData = database.Run(job[0], job[1], change);

                    // The job name is prefixed to both sides so a failure shows which job returned
                    // what.
                    Assert.Equal(job[0] + ": " + policies, job[0] + ": " + ReportDatabase.Policies(reportData.Tables[0]));
                }
            }
        }
    }
}

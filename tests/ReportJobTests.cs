namespace Bralerio.Tests
{
    using System.Data;
    using Xunit;

    /// <summary>
    /// One test for each report job, on the March rows
    /// </summary>
    public class ReportJobTests
    {
        /// <summary>
        /// PremiumOutstanding: premiums falling due in the period, and the schedule of those in VMGold
        /// </summary>
        [Fact]
        public void PremiumOutstandingListsPremiumsDueAndTheirSchedule()
        {
            using (ReportDatabase database = ReportDatabase.WithMarchRows())
            {
                // April rows (P-300, LIC-3) are outside the default March 1-31 window, so only the
                // four March policies remain.
                DataSet reportData = database.Run("PremiumOutstanding", null);

                Assert.Equal("LIC-1,LIC-2,P-100,P-200", ReportDatabase.Policies(reportData.Tables["REPremOutstandingData"]));
                DataTable schedule = reportData.Tables["PremiumSchedule"];
                // The schedule holds only VMGold rows: PoliKeys 100 and 200 fall due in March, 300
                // falls in April.
                Assert.Equal(2, schedule.Rows.Count);
                // This relies on row 0 being PoliKey 100.
                Assert.Equal("100 2024-03-05", schedule.Rows[0]["PoliKey"] + " " + schedule.Rows[0]["DueDate"]);
            }
        }

        /// <summary>
        /// AnnuityStatement: annuities starting in the period; a LIC annuity starts when its term ends
        /// </summary>
        [Fact]
        public void AnnuityStatementListsAnnuitiesStartingInThePeriod()
        {
            using (ReportDatabase database = ReportDatabase.WithMarchRows())
            {
                DataTable table = database.Run("AnnuityStatement", null).Tables["REAnnuityStatementData"];

                Assert.Equal("LIC-1,LIC-2,P-100,P-200", ReportDatabase.Policies(table));
                // LIC-1's annuity start is its ComDate plus its term: 2004-03-12 + 20 years =
                // 2024-03-12.
                Assert.Equal("2024-03-12", table.Select("PoliNumb = 'LIC-1'")[0]["AnnuStarDate"]);
            }
        }

        /// <summary>
        /// PolicyRegister, report type 1: policies commenced in the period
        /// </summary>
        [Fact]
        public void PolicyRegisterListsPoliciesCommencedInThePeriod()
        {
            using (ReportDatabase database = ReportDatabase.WithMarchRows())
            {
                DataSet reportData = database.Run("PolicyRegister", "1");

                Assert.Equal("LIC-1,LIC-2,P-100,P-200", ReportDatabase.Policies(reportData.Tables["REPolicyRegisterData"]));
            }
        }

        /// <summary>
        /// PolicyRegister, report type 2: policies not yet completed, and LIC proposals
        /// </summary>
        [Fact]
        public void PendingPoliciesListsUncompletedPoliciesAndLicProposals()
        {
            using (ReportDatabase database = ReportDatabase.WithMarchRows())
            {
                DataSet reportData = database.Run("PolicyRegister", "2");

                // P-200 has CompDate 2024-03-20, so it is completed and left out. LIC-9 comes from
                // the proposals view, commencing 2024-03-18.
                Assert.Equal("LIC-9,P-100", ReportDatabase.Policies(reportData.Tables["REPolicyRegisterData"]));
            }
        }

        /// <summary>
        /// PremiumDepositRegister: premiums deposited for the period; a LIC late fee counts in the total
        /// </summary>
        [Fact]
        public void PremiumDepositRegisterListsDepositsWithLicLateFees()
        {
            using (ReportDatabase database = ReportDatabase.WithMarchRows())
            {
                DataTable table = database.Run("PremiumDepositRegister", null).Tables["REPremiumDepositRegisterData"];

                Assert.Equal("LIC-1,LIC-2,P-100,P-200", ReportDatabase.Policies(table));
                DataRow lateLic = table.Select("PoliNumb = 'LIC-1'")[0];
                // The expected values are doubles, and Assert.Equal on objects also compares type,
                // so these columns must come back as double.
                Assert.Equal(25.0, lateLic["LateFees"]);
                // Premium 800 plus late fee 25 gives 825.
                Assert.Equal(825.0, lateLic["TotaAmou"]);
                // LIC-2's late fee is NULL, so its total is the premium alone.
                Assert.Equal(900.0, table.Select("PoliNumb = 'LIC-2'")[0]["TotaAmou"]);
            }
        }

        /// <summary>
        /// PremiumDue: DueWise takes a LIC policy whose premium month is the period's; OutstandingWise one whose next premium is due in it
        /// </summary>
        /// <param name="reportType">Report type</param>
        /// <param name="policies">Policies expected</param>
        [Theory]
        [InlineData("DueWise", "LIC-1,P-100,P-200")]
        [InlineData("OutstandingWise", "LIC-1,LIC-2,P-100,P-200")]
        public void PremiumDueListsPremiumsDueInThePeriod(string reportType, string policies)
        {
            using (ReportDatabase database = ReportDatabase.WithMarchRows())
            {
                // LIC-2 falls out of DueWise only. Its premium month pattern differs from LIC-1's,
                // while its next premium (FUPDate 2024-03-14) is in March.
                DataTable table = database.Run("PremiumDue", reportType).Tables["REPremDueData"];

                Assert.Equal(policies, ReportDatabase.Policies(table));
                // Dates come back as dd/MMM/yyyy text, not as dates.
                Assert.Equal("12/Mar/2024", table.Select("PoliNumb = 'LIC-1'")[0]["DueDate"]);
                Assert.Equal("05/Mar/2024", table.Select("PoliNumb = 'P-100'")[0]["DueDate"]);
            }
        }
    }
}

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Bralerio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using Bralerio.Example;
    using Bralerio.Shared.DataAccess;
    using Bralerio.Shared.Report;
    using JetStandIn;

    /// <summary>
    /// A fresh database made from the shipped schema and the rows given, with the reports run on it as the example runs them
    /// </summary>
    public sealed class ReportDatabase : IDisposable
    {
        /// <summary>
        /// Rows that every job selects in March 2024: P-100 and P-200 in the VMGold part, LIC-1 and LIC-2 in the LIC part
        /// (LIC-9 as a LIC proposal); P-300 and LIC-3 fall in April. P-100 and LIC-1 are of group 50, P-200 and LIC-2 of group 60.
        /// </summary>
        public const string MarchRows = @"
INSERT INTO UCBranMast VALUES (2); INSERT INTO UCBranMast VALUES (3);
INSERT INTO UCSaleChanMast VALUES (10, 2); INSERT INTO UCSaleChanMast VALUES (11, 3);
INSERT INTO vwPolicyDetails (PoliKey, PoliNumb, PoliStatCode, PaymMode, InstPrem, CommDate, CompDate, FUPDate, PremEndDate, ProdTypeCode, InsuID, ProdID, SaleChanID, AgenID, MembID, GrouID) VALUES
 (100, 'P-100', 1, 'Y', 1000, '2024-03-05', NULL, '2024-03-05', '2035-03-05', 'P', 3, 40, 10, 7, 500, 50),
 (200, 'P-200', 1, 'Y', 2000, '2024-03-06', '2024-03-20', '2024-03-06', '2035-03-06', 'P', 4, 41, 11, 8, 600, 60),
 (300, 'P-300', 1, 'Y', 3000, '2024-04-07', NULL, '2024-04-07', '2035-04-07', 'P', 3, 40, 10, 7, 500, 50);
INSERT INTO UXPolicy VALUES (100, 'P-100', 500, 3, 7, 10), (200, 'P-200', 600, 4, 8, 11), (300, 'P-300', 500, 3, 7, 10);
INSERT INTO UXPoliPremSche (PoliKey, DueDate, InstPrem) VALUES (100, '2024-03-05', 1000), (200, '2024-03-06', 2000), (300, '2024-04-07', 3000);
INSERT INTO UXPoliAnnuInfo VALUES (100, '2024-03-10', 'M', 500, '2024-03-15', '2024-03-20'), (200, '2024-03-11', 'M', 600, '2024-02-15', '2024-03-21'),
 (300, '2024-04-10', 'M', 700, '2024-04-15', '2024-04-20');
INSERT INTO UXPremDepo VALUES (100, '2024-03-05', 'Y', '2024-03-04', 1, 1000, 0, 1000, ''), (200, '2024-03-06', 'Y', '2024-03-06', 1, 2000, 0, 2000, ''),
 (300, '2024-04-07', 'Y', '2024-04-07', 1, 3000, 0, 3000, '');
INSERT INTO UCGrouDeta VALUES (500, 50), (600, 60);
INSERT INTO UXInsuMast VALUES (3, 'HDFC', 'HDFC Life'), (4, 'SBI', 'SBI Life');
INSERT INTO UXAgenMast VALUES (7, 'AK'), (8, 'BM');
INSERT INTO vwBaseMemberAddressTelephone (MembID, GrouID) VALUES (500, 50), (600, 60), (501, 50), (601, 60), (502, 50);
INSERT INTO vwBaseGroupAddressTelephone (GrouID, GrouName) VALUES (50, 'Sharma'), (60, 'Mehta');
INSERT INTO vwLicPolicyDetails (PoliKey, PoliNumb, Status, PaymMode, Premium, PremMont, CommDate, FUPDate, PremEndDate, AgencyCd, MembID, GrouID) VALUES
 (9001, 'LIC-1', 'I', 'Y', 800, '************', '2024-03-12', '2024-03-12', '2039-03-12', 'Z1', 501, 50),
 (9002, 'LIC-2', 'I', 'Y', 900, '*-----*-----', '2024-03-14', '2024-03-14', '2039-03-14', 'Z2', 601, 60),
 (9003, 'LIC-3', 'I', 'Y', 950, '---*--------', '2024-04-20', '2024-04-20', '2039-04-20', 'Z1', 502, 50);
INSERT INTO vwLICProposalDetails (PoliKey, PoliNumb, CommDate, AgencyCd, MembID, GrouID) VALUES (9009, 'LIC-9', '2024-03-18', 'Z1', 501, 50);
INSERT INTO Plans VALUES (189, 'Jeevan Akshay');
INSERT INTO policies (PolicyNo, MembID, Plan, ComDate, Term, Annuity, AnnuOpti, AgencyCd, Status) VALUES
 ('LIC-1', 501, 189, '2004-03-12', 20, 700, 'A', 'Z1', 'I'), ('LIC-2', 601, 189, '2004-03-14', 20, 750, 'A', 'Z2', 'I'),
 ('LIC-3', 502, 189, '2004-04-20', 20, 790, 'A', 'Z1', 'I');
INSERT INTO ComsnOut VALUES ('LIC-1', '2024-03-12', 'Y', '2024-03-25', 800, 25, ''), ('LIC-2', '2024-03-14', 'Y', '2024-03-14', 900, NULL, ''),
 ('LIC-3', '2024-04-20', 'Y', '2024-04-20', 950, NULL, '');
INSERT INTO UXIntiMast VALUES (2, 'F', 'Premiums due:', 'Please pay in time.'), (16, 'F', 'Annuities:', 'Regards.'), (16, 'L', 'Letter', 'Letter');";

        /// <summary>
        /// The database file
        /// </summary>
        private string path = Path.Combine(Path.GetTempPath(), "vmgold-" + Guid.NewGuid().ToString("N") + ".db");

        /// <summary>
        /// Constructor: makes the database from the shipped schema, then runs the statements given
        /// </summary>
        /// <param name="statements">SQL run after the schema (its rows)</param>
        public ReportDatabase(params string[] statements)
        {
            // The file name carries a new Guid, so every instance gets its own database and tests
            // share no rows. SQLite makes the file on first open.
            this.DataLib = new DataLib(JetProviderFactory.Instance, "Data Source=" + this.path);
            // All statements run on one connection, in the order given: schema first, then rows,
            // then any changes to them.
            using (IDbConnection con = this.DataLib.GetConnection())
            {
                foreach (string sql in statements)
                {
                    using (IDbCommand command = con.CreateCommand())
                    {
                        // Setting the text passes it through the Jet translation. Quoted text is
                        // left as it stands, so values such as the PremMont patterns reach SQLite
                        // unchanged.
                        command.CommandText = sql;
                        // A single text may hold many statements, as Schema and MarchRows do; all
                        // of them run.
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// DataLib over the Jet stand-in
        /// </summary>
        public DataLib DataLib { get; private set; }

        /// <summary>
        /// The shipped schema
        /// </summary>
        public static string Schema
        {
            get
            {
                // Read from the output directory, so VMGold.sql must be copied there at build.
                return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Database", "VMGold.sql"));
            }
        }

        /// <summary>
        /// Makes a database from the schema and the March rows, with the extra statements given
        /// </summary>
        /// <param name="statements">Extra SQL</param>
        /// <returns>The database</returns>
        public static ReportDatabase WithMarchRows(params string[] statements)
        {
            // The extra statements come after the March rows, so an UPDATE in them changes those
            // rows.
            List<string> all = new List<string> { Schema, MarchRows };
            all.AddRange(statements);
            return new ReportDatabase(all.ToArray());
        }

        /// <summary>
        /// One-column filter view, as a report screen hands it
        /// </summary>
        /// <param name="column">Column name</param>
        /// <param name="values">IDs, separated by commas</param>
        /// <returns>The view</returns>
        public static DataView View(string column, string values)
        {
            DataTable table = new DataTable();
            // IDs are typed long, so an empty or non-numeric entry makes long.Parse throw. An
            // empty values string gives one empty entry and throws too.
            table.Columns.Add(column, typeof(long));
            foreach (string value in values.Split(','))
            {
                table.Rows.Add(long.Parse(value));
            }
            return table.DefaultView;
        }

        /// <summary>
        /// Agent filter view: VMGold agent IDs and VMPro (LIC) agency codes
        /// </summary>
        /// <param name="agents">Pairs of application and agent</param>
        /// <returns>The view</returns>
        public static DataView Agents(params string[] agents)
        {
            DataTable table = new DataTable();
            table.Columns.Add("Application");
            table.Columns.Add("Value");
            // Taken in pairs of application then agent; an odd count throws on agents[i + 1].
            for (int i = 0; i < agents.Length; i += 2)
            {
                table.Rows.Add(agents[i], agents[i + 1]);
            }
            return table.DefaultView;
        }

        /// <summary>
        /// Policy numbers of a report table, sorted and joined by commas
        /// </summary>
        /// <param name="table">Report table</param>
        /// <returns>Policy numbers</returns>
        public static string Policies(DataTable table)
        {
            // Report tables name this column either PolicyNumber or PoliNumb.
            string column = table.Columns.Contains("PolicyNumber") ? "PolicyNumber" : "PoliNumb";
            List<string> numbers = new List<string>();
            foreach (DataRow row in table.Rows)
            {
                numbers.Add(row[column].ToString());
            }
            // Ordinal order puts LIC-n before P-n, as the expected strings in the tests are
            // written. An empty table gives "".
            numbers.Sort(StringComparer.Ordinal);
            return string.Join(",", numbers);
        }

        /// <summary>
        /// Runs a report as the example does, after the changes given to its parameters
        /// </summary>
        /// <param name="report">Report class name</param>
        /// <param name="reportType">Report type</param>
        /// <param name="change">Changes to the parameters, or null</param>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <returns>The report's data</returns>
        public DataSet Run(string report, string reportType, Action<ProcessParameters> change = null, string startDate = "2024-03-01", string endDate = "2024-03-31")
        {
            // The change runs after the defaults are built, so it overrides them and can also keep
            // the object to read it after the run.
            ProcessParameters processParameters = Program.ReportParameters(report, startDate, endDate, reportType);
            if (change != null)
            {
                change(processParameters);
            }
            return Program.CreateReport(report, this.DataLib).ProcessReportData(processParameters);
        }

        /// <summary>
        /// Removes the database file
        /// </summary>
        public void Dispose()
        {
            // Runs even when the constructor made no file; File.Delete does not throw for a
            // missing file.
            File.Delete(this.path);
        }
    }
}

namespace Bralerio.AppServices.DataAccess.AccessDAL
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Text;
    using Bralerio.Shared.DataAccess;

    /// <summary>
    /// Helpers that the report classes share
    /// </summary>
    public class CommonLib
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataLib">DataLib instance of the report; the temp tables go through the connection handed to CreateTempTable</param>
        public CommonLib(DataLib dataLib)
        {
        }

        /// <summary>
        /// (Re)creates a table of IDs in the temporary database, for a report to join on its column IDFld
        /// </summary>
        /// <param name="con">Open connection of the report</param>
        /// <param name="tableName">"[&lt;TempDBPath&gt;].TempX"</param>
        /// <param name="view">Filter rows selected on the report screen</param>
        /// <param name="fieldName">Column of the view holding the ID</param>
        /// <returns>The table name</returns>
        public string CreateTempTable(IDbConnection con, string tableName, DataView view, string fieldName)
        {
            StringBuilder sbQuery = new StringBuilder();
            sbQuery.Append("DROP TABLE " + tableName);
            try
            {
                this.ExecuteNonQuery(con, sbQuery.ToString());
            }
            catch (DbException)
            {
                // Jet has no DROP TABLE IF EXISTS: the table is not there yet
            }

            sbQuery.Length = 0;
            sbQuery.Append("CREATE TABLE " + tableName + " (IDFld LONG)");
            this.ExecuteNonQuery(con, sbQuery.ToString());

            for (int i = 0; i < view.Count; i++)
            {
                sbQuery.Length = 0;
                sbQuery.Append("INSERT INTO " + tableName + " (IDFld) VALUES (");
                sbQuery.Append(Convert.ToInt64(view[i].Row[fieldName]).ToString(CultureInfo.InvariantCulture) + ")");
                this.ExecuteNonQuery(con, sbQuery.ToString());
            }
            return tableName;
        }

        /// <summary>
        /// Runs a statement on the connection
        /// </summary>
        /// <param name="con">Open connection</param>
        /// <param name="sql">Statement</param>
        private void ExecuteNonQuery(IDbConnection con, string sql)
        {
            using (IDbCommand command = con.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }
    }
}

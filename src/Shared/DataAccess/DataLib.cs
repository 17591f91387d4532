namespace Bralerio.Shared.DataAccess
{
    using System.Data;
    using System.Data.Common;

    /// <summary>
    /// Data library: opens connections through the ADO.NET provider that its caller hands it, and reads queries into tables
    /// </summary>
    public class DataLib
    {
        /// <summary>
        /// Provider of the connections
        /// </summary>
        private DbProviderFactory providerFactory;

        /// <summary>
        /// Connection string of the database
        /// </summary>
        private string connectionString;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="providerFactory">Provider of the connections (OleDb's on Windows)</param>
        /// <param name="connectionString">Connection string of the database</param>
        public DataLib(DbProviderFactory providerFactory, string connectionString)
        {
            this.providerFactory = providerFactory;
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Opens a new connection to the database
        /// </summary>
        /// <returns>The open connection</returns>
        public IDbConnection GetConnection()
        {
            DbConnection connection = this.providerFactory.CreateConnection();
            connection.ConnectionString = this.connectionString;
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs a query on the connection given
        /// </summary>
        /// <param name="con">Open connection</param>
        /// <param name="sql">Query</param>
        /// <param name="tableName">Name of the table returned</param>
        /// <returns>The rows of the query</returns>
        public DataTable GetDataTable(IDbConnection con, string sql, string tableName)
        {
            return this.FillTable(con, sql, CommandType.Text, tableName);
        }

        /// <summary>
        /// Runs a query on a connection of its own, closed afterwards
        /// </summary>
        /// <param name="sql">Query</param>
        /// <param name="commandType">Command type</param>
        /// <returns>The rows of the query</returns>
        public DataTable GetDataTable(string sql, CommandType commandType)
        {
            using (IDbConnection con = this.GetConnection())
            {
                return this.FillTable(con, sql, commandType, "Table");
            }
        }

        /// <summary>
        /// Reads the rows of a command into a new table
        /// </summary>
        /// <param name="con">Open connection</param>
        /// <param name="sql">Command text</param>
        /// <param name="commandType">Command type</param>
        /// <param name="tableName">Name of the table returned</param>
        /// <returns>The rows of the command</returns>
        private DataTable FillTable(IDbConnection con, string sql, CommandType commandType, string tableName)
        {
            DataTable table = new DataTable(tableName);
            using (IDbCommand command = con.CreateCommand())
            {
                command.CommandText = sql;
                command.CommandType = commandType;
                using (IDataReader reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
            }
            return table;
        }
    }
}

// Stand-in for a Microsoft Jet connection: a SQLite connection that knows the VBA functions that the
// reports' Jet SQL calls, and opens another database file as Jet does for "[<path>].Table".
namespace JetStandIn
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using Microsoft.Data.Sqlite;

    /// <summary>
    /// SQLite connection that takes Jet SQL
    /// </summary>
    public class JetConnection : SqliteConnection
    {
        /// <summary>
        /// Opens the connection and declares the VBA functions on it
        /// </summary>
        public override void Open()
        {
            base.Open();
            VbaFunctions.Declare(this);
        }

        /// <summary>
        /// Creates a command that takes Jet SQL
        /// </summary>
        /// <returns>A new command on this connection</returns>
        public override SqliteCommand CreateCommand()
        {
            return new JetCommand { Connection = this };
        }

        /// <summary>
        /// Attaches a database file on first use, and names it for the queries
        /// </summary>
        /// <param name="path">Database file, as the query names it</param>
        /// <returns>Schema name under which the file is attached</returns>
        public string Attach(string path)
        {
            string schema = "jet_" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(path)), 0, 8);
            using (SqliteCommand command = new SqliteCommand("SELECT COUNT(*) FROM pragma_database_list WHERE name = $schema", this))
            {
                command.Parameters.AddWithValue("$schema", schema);
                if (Convert.ToInt64(command.ExecuteScalar()) == 0)
                {
                    command.CommandText = "ATTACH DATABASE $path AS " + schema;
                    command.Parameters.AddWithValue("$path", path);
                    command.ExecuteNonQuery();
                }
            }
            return schema;
        }
    }
}

// Stand-in for a Microsoft Jet command: it turns the Jet SQL that the reports send into SQLite's.
namespace JetStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;
    using Microsoft.Data.Sqlite;

    /// <summary>
    /// SQLite command whose text is Jet SQL
    /// </summary>
    public class JetCommand : SqliteCommand
    {
        /// <summary>
        /// Jet forms of a date literal: with a month name, else month first
        /// </summary>
        private static readonly string[] LiteralDateFormats = { "d/MMM/yyyy", "M/d/yyyy" };

        /// <summary>
        /// Gets or sets the command text: Jet SQL, kept as SQLite's
        /// </summary>
        public override string CommandText
        {
            get
            {
                return base.CommandText;
            }
            set
            {
                base.CommandText = this.Translate(value);
            }
        }

        /// <summary>
        /// Runs the query, and hands its rows back with one type a column as Jet does (SQLite types each value, not each column)
        /// </summary>
        /// <param name="behavior">Command behavior</param>
        /// <returns>Reader over the rows</returns>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            DataTable result = new DataTable();
            List<object[]> rows = new List<object[]>();
            using (SqliteDataReader reader = this.ExecuteReader(behavior))
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    result.Columns.Add(reader.GetName(i));
                }
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(values);
                }
            }
            foreach (DataColumn column in result.Columns)
            {
                Type type = null;
                foreach (object[] values in rows)
                {
                    if (!(values[column.Ordinal] is DBNull))
                    {
                        type = type == null || type == values[column.Ordinal].GetType() ? values[column.Ordinal].GetType() : typeof(object);
                    }
                }
                column.DataType = type ?? typeof(string);
            }
            foreach (object[] values in rows)
            {
                result.Rows.Add(values);
            }
            return result.CreateDataReader();
        }

        /// <summary>
        /// Turns Jet SQL into SQLite's, outside its string literals
        /// </summary>
        /// <param name="jetSql">Jet SQL</param>
        /// <returns>SQLite SQL</returns>
        private string Translate(string jetSql)
        {
            StringBuilder sbSql = new StringBuilder();
            foreach (Match part in Regex.Matches(jetSql ?? "", "('(?:[^']|'')*'?)|([^']+)"))
            {
                if (part.Groups[1].Success)
                {
                    sbSql.Append(part.Value);
                    continue;
                }
                string code = part.Value;
                // Only the two formats above parse in this stub, so a literal Jet also takes, such
                // as #2024-03-05#, throws FormatException here.
                code = Regex.Replace(code, @"#\s*([^#]*?)\s*#", m => "'" + DateTime.ParseExact(m.Groups[1].Value, LiteralDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'");
                code = Regex.Replace(code, @"\[([^\]]+)\]\.(?=\w)", m => ((JetConnection)this.Connection).Attach(m.Groups[1].Value) + ".");
                code = code.Replace("&", "||");
                code = Regex.Replace(code, @"\bIsNull\s*\(", "JetIsNull(", RegexOptions.IgnoreCase);
                sbSql.Append(code);
            }
            return sbSql.ToString();
        }
    }
}

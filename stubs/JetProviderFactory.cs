// Stand-in for the Microsoft Jet (MS Access) OLE DB provider, which exists only on Windows.
// It hands DataLib connections that take the Jet SQL of the report classes and run it on SQLite.
namespace JetStandIn
{
    using System.Data.Common;

    /// <summary>
    /// Provider factory of the Jet stand-in: its connections run Jet SQL on SQLite
    /// </summary>
    public sealed class JetProviderFactory : DbProviderFactory
    {
        /// <summary>
        /// The one instance
        /// </summary>
        public static readonly JetProviderFactory Instance = new JetProviderFactory();

        /// <summary>
        /// Creates a connection; its ConnectionString is SQLite's ("Data Source=&lt;database file&gt;")
        /// </summary>
        /// <returns>A new connection</returns>
        public override DbConnection CreateConnection()
        {
            // Other Create methods return null, unlike OleDbFactory.
            return new JetConnection();
        }
    }
}

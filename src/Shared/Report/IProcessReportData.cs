namespace Bralerio.Shared.Report
{
    using System.Data;

    /// <summary>
    /// A report class: turns the settings and filters of a report screen into the report's data
    /// </summary>
    public interface IProcessReportData
    {
        /// <summary>
        /// Process Report Data
        /// </summary>
        /// <param name="processParameters">Process Parameter Object</param>
        /// <returns>DataSet after report processing</returns>
        DataSet ProcessReportData(ProcessParameters processParameters);
    }
}

namespace Bralerio.Shared.Report
{
    /// <summary>
    /// One parameter of a report: its value is read by the report class, and some are written back for the screen
    /// </summary>
    public class ProcessParameter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">Parameter value</param>
        public ProcessParameter(object value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Parameter value
        /// </summary>
        public object Value { get; set; }
    }
}

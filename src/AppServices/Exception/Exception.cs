namespace Bralerio.AppServices.Exception
{
    /// <summary>
    /// Application exception: the error that stopped a report, with a message naming the report
    /// </summary>
    public class Exception : System.Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message naming where the error occured</param>
        /// <param name="innerException">The error that stopped the report</param>
        public Exception(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

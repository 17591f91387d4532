namespace Bralerio.Shared.Report
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The named parameters that a report screen hands to a report class
    /// </summary>
    public class ProcessParameters
    {
        /// <summary>
        /// Parameters by name
        /// </summary>
        private Dictionary<string, ProcessParameter> parameters = new Dictionary<string, ProcessParameter>();

        /// <summary>
        /// Gets the parameter of that name
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <returns>The parameter</returns>
        [IndexerName("Parameter")]
        public ProcessParameter this[string name]
        {
            get
            {
                return this.Item(name);
            }
        }

        /// <summary>
        /// Adds a named parameter with its value
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="value">Parameter value</param>
        public void Add(string name, object value)
        {
            this.parameters.Add(name, new ProcessParameter(value));
        }

        /// <summary>
        /// Gets the parameter of that name
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <returns>The parameter</returns>
        public ProcessParameter Item(string name)
        {
            return this.parameters[name];
        }
    }
}

namespace Seagull.Forms
{
    using System;
    using System.Collections.Generic;
    using Seagull.Data.Formatting;

    /// <summary>
    /// Defines an instance of <see cref="DataEntryVariables"/> that can be used to set variables used by a <see cref="DataEntryControl"/>.
    /// </summary>
    public class DataEntryVariables : Dictionary<Guid, string>
    {
        /// <summary>
        /// Creates a copy of the <see cref="DataEntryVariables"/> collection.
        /// </summary>
        /// <returns>A copy of <see cref="DataEntryVariables"/>.</returns>
        public DataEntryVariables Copy()
        {
            // Builds a separate dictionary. The values are immutable strings, so later changes to
            // either collection do not affect the other. An empty source gives an empty copy.
            DataEntryVariables variables = new DataEntryVariables();
            foreach (Guid key in Keys)
            {
                variables[key] = this[key];
            }

            return variables;
        }
    }
}

/*
 * Settable record-set read options with RandomRead as the default read method. A shallow-copy
 * helper is provided, along with a consistency check that FetchAllFields is not combined with an
 * explicit field list.
 */
using Seagull.Data.Core;
using Seagull.Framework.Logging;
using System.Collections.Generic;
using System;

namespace Seagull.Data
{
    public class RecordSetOptions
    {
        public RecordSetOptions()
        {
            ReadMethod = RecordSet.DatabaseReadMethod.RandomRead;
        }

        public FilterVariables FilterVariables { get; set; }

        public RecordSet.DatabaseReadMethod ReadMethod { get; set; }

        public Boolean FetchAllFields { get; set; }

        public Boolean GetSchemaOnly { get; set; }

        public Boolean IgnoreQueryPrompts { get; set; }

        public List<FieldName> UsedFields { get; set; }

        public string DateTimeFormat { get; set; }

        /// <summary>
        /// Where Seagull will look for named .sgdbc database connection files
        /// </summary>
        public String DatabaseConnectionsPath { get; set; }

        public RecordSetOptions ShallowCopy()
        {
            // MemberwiseClone copies references, so the copy shares its FilterVariables and
            // UsedFields objects with the original.
            return (RecordSetOptions) this.MemberwiseClone();
        }

        public void Validate()
        {
            if (FetchAllFields)
            {
                // A non-empty UsedFields together with FetchAllFields is reported through
                // _log.Assert; a null or empty list passes.
                if (UsedFields != null && UsedFields.Count > 0)
                    _log.Assert("RecordSetOptions validation failed.");
            }
        }

        private static Log _log = new Log();
    }
}

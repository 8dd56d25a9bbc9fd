/*
 * XML shape of a record set: name, connection and primary flag as attributes, a SelectCommand
 * element, and wrapped Field and Alias lists. Each list is exposed to XmlSerializer as an array
 * property backed by an XmlIgnore list that code works with.
 */
using Seagull.Data.Core;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Seagull.Data.XmlSerialization
{
    [XmlType("RecordSet")]
    public class RecordSetData
    {
        [XmlAttribute("Name")]
        public String Name { get; set; }

        [XmlAttribute("Connection")]
        public String Connection { get; set; }

        [XmlAttribute("Primary")]
        public Boolean Primary  { get; set; }

        [XmlElement("SelectCommand")]
        public SelectCommandData SelectCommand { get; set; }

        [XmlArray("LastKnownSchema"), XmlArrayItem(ElementName = "Field", Type = typeof(FieldData), IsNullable = false)]
        public FieldData[] LastKnownSchema
        {
            // Builds a new array on each read, so changes to the returned array do not reach
            // LastKnownSchemaFieldList.
            get
            {
                if (LastKnownSchemaFieldList == null)
                    return null;

                return LastKnownSchemaFieldList.ToArray();
            }
            set
            {
                // A null array leaves the list null rather than empty; otherwise the elements are
                // copied into a fresh list.
                if (value == null)
                    LastKnownSchemaFieldList = null;
                else
                    LastKnownSchemaFieldList = new List<FieldData>(value);
            }
        }
        [XmlIgnore]
        public List<FieldData> LastKnownSchemaFieldList { get; set; }

        [XmlArray("Aliases"), XmlArrayItem(ElementName = "Alias", Type = typeof(AliasData), IsNullable = false)]
        public AliasData[] Aliases
        {
            get
            {
                if (AliasList == null)
                    return null;

                return AliasList.ToArray();
            }
            set
            {
                if (value == null)
                    AliasList = null;
                else
                    AliasList = new List<AliasData>(value);
            }
        }
        [XmlIgnore]
        public List<AliasData> AliasList { get; set; }
    }
}

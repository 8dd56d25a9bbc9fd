/*
 * XML shape of a record set built from other record sets, written as a MultiRecordSet element that
 * can carry a single Join element, a Joins list and a RecordSets list.
 */
namespace Seagull.Data.XmlSerialization
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlType("MultiRecordSet")]
    public class MultiRecordSetData : RecordSetData
    {
        #region Constructors and Destructors

        public MultiRecordSetData()
        {
            // Only RecordSets starts as an empty list; Join and Joins stay null until they are set
            // or deserialized.
            RecordSets = new List<RecordSetData>();
        }

        #endregion

        #region Public Properties

        [XmlElement("Join")]
        public JoinData Join { get; set; }

        [XmlArray("Joins")]
        public List<JoinData> Joins { get; set; }

        [XmlArray("RecordSets")]
        public List<RecordSetData> RecordSets { get; set; }

        #endregion
    }
}

/*
 * Describes one field as a Name and a Type, both written as attributes of an XML Field element.
 */
namespace Seagull.Data.XmlSerialization
{
    using System.Xml.Serialization;

    [XmlType("Field")]
    public class FieldData
    {
        #region Public Properties

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Type")]
        public string Type { get; set; }

        #endregion
    }
}

/*
 * XML shape of one alias: an Aliases element carrying Name, Type and Target attributes for
 * XmlSerializer.
 */
using System;
using System.Xml.Serialization;
using Seagull.Data.Core;

namespace Seagull.Data.XmlSerialization
{
    [XmlType("Aliases")]
    public class AliasData
    {
        [XmlAttribute("Name")]
        public String Name  { get; set; }

        [XmlAttribute("Type")]
        public AliasType Type  { get; set; }

        [XmlAttribute("Target")]
        public String Target { get; set; }
    }
}

/*
 * Serializes one join, with its method as a Type attribute and its condition as element text.
 */
using System.Xml.Serialization;
using Seagull.Data.Core;

namespace Seagull.Data.XmlSerialization
{
	[XmlType("Join")]
	public class JoinData
	{
		[XmlAttribute("Type")]
		public JoinMethod Type { get; set; }

		[XmlText]
		public string Condition { get; set; }
	}
}

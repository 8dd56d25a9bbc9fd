using System.Xml.Serialization;
using Seagull.Data.Core;

namespace Seagull.Data.XmlSerialization
{
	/// <summary>
	/// Serialized as a DatabaseConnection element. Name, Type and Credentials are attributes; the
	/// connection string is the element text.
	/// </summary>
	[XmlType("DatabaseConnection")]
	public class DatabaseConnectionData
	{
		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlAttribute("Type")]
		public ConnectionType Type { get; set; }

		[XmlAttribute("Credentials")]
		public string Credentials { get; set; }

		//needed to get the value of the InnerText property
		//of the node called "ConnectionString" instead of
		//creating a class to encapsulate it, but then the
		//elements "ConnectionSring.ConnectionSring" would be
		//needed
		[XmlText]
		public string ConnectionString { get; set; }
	}
}

using System.Collections.Generic;
using System.Xml.Serialization;

namespace Seagull.Data.XmlSerialization
{
	[XmlRoot(ElementName = "DatabaseSetup")]
	public class DatabaseSetupData
	{
		/// <summary>
		/// The lists start empty, so a document without these elements deserializes to empty lists
		/// rather than null.
		/// </summary>
		public DatabaseSetupData()
		{
			DatabaseConnections = new List<DatabaseConnectionData>();
			
			//this was rserving the memory for deserialization because it look like
			//deserialization process adds objects to the collection that are already
			//there, but then orphaned
			RecordSets = new List<RecordSetData>();
			
		}

		[XmlArray("DatabaseConnections")]
		public List<DatabaseConnectionData> DatabaseConnections { get; set; }

		/// <summary>
		/// The element name follows each item's runtime type. MultiRecordSetData must derive from
		/// RecordSetData to be stored in this list.
		/// </summary>
		[XmlArray("RecordSets")]
		[XmlArrayItem(ElementName = "RecordSet", IsNullable = true, Type = typeof(RecordSetData))]
		[XmlArrayItem(ElementName = "MultiRecordSet", IsNullable = true, Type = typeof(MultiRecordSetData))]
		public List<RecordSetData> RecordSets { get; set; }
	}
}

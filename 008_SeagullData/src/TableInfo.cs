/*
 * Holds one table entry as read from a schema listing: its name, its type text and its schema
 * name.
 */
namespace Seagull.Data
{
	public class TableInfo
	{
		#region constructors

		public TableInfo(string name, string type, string schema)
		{
			TableName = name;
			TableType = type;
			TableSchemaName = schema;
		}

		#endregion //constructors

		#region properties

		public string TableName { get; set; }

		public string TableType { get; set; }

		public string TableSchemaName { get; set; }

		#endregion //properties
	}
}

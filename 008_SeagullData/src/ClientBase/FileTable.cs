using System;
using System.Collections.Generic;
using System.Data;

namespace Seagull.Data.ClientBase
{
	/// <summary>
	/// One table read from a file: its name, its columns with their types, and its records as the file's texts.
	/// </summary>
	internal class FileTable
	{
		public FileTable(string name, string pathName)
		{
			Name = name;
			PathName = pathName;
		}

		public string Name { get; private set; }

		public string PathName { get; private set; }

		public List<string> ColumnNames { get; } = new List<string>();

		public List<Type> ColumnTypes { get; } = new List<Type>();

		public List<string[]> Records { get; } = new List<string[]>();

		public int IndexOf(string columnName)
		{
			return ColumnNames.FindIndex(name => string.Equals(name, columnName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The columns as rows of ColumnName and DataType, in a table named after this table.
		/// </summary>
		public DataTable GetSchema()
		{
			DataTable schema = new DataTable(Name);
			schema.Columns.Add("ColumnName", typeof(string));
			schema.Columns.Add("DataType", typeof(Type));
			for (int column = 0; column < ColumnNames.Count; column++)
			{
				schema.Rows.Add(ColumnNames[column], ColumnTypes[column]);
			}

			return schema;
		}
	}
}

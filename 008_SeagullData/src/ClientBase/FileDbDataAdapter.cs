using System;
using System.Data;
using System.Data.Common;

namespace Seagull.Data.ClientBase
{
	/// <summary>
	/// Adapter that runs a SELECT statement on a table read from a file. ErrorMessage tells why the statement or
	/// the file could not be read.
	/// </summary>
	public abstract class FileDbDataAdapter : DbDataAdapter
	{
		private readonly SelectStatement _statement;
		private readonly FileTable _table;

		/// <param name="readTable">reads the table that the statement names</param>
		internal FileDbDataAdapter(string command, bool getSchemaOnly, Func<string, FileTable> readTable)
		{
			// a schema only adapter may have no command
			if (getSchemaOnly && string.IsNullOrWhiteSpace(command))
			{
				return;
			}

			try
			{
				_statement = SelectStatement.Parse(command);
				_table = readTable(_statement.TableName);
			}
			catch (Exception ex)
			{
				ErrorMessage = ex.Message;
			}
		}

		public string ErrorMessage { get; private set; }

		public override int Fill(DataSet dataSet)
		{
			if (_table == null)
			{
				return 0;
			}

			DataTable result = _statement.Execute(_table);
			dataSet.Merge(result);
			return result.Rows.Count;
		}

		public override DataTable[] FillSchema(DataSet dataSet, SchemaType schemaType)
		{
			if (_table == null)
			{
				return new DataTable[0];
			}

			DataTable schema = _statement.Execute(_table).Clone();
			dataSet.Merge(schema);
			return new[] { dataSet.Tables[schema.TableName] };
		}
	}
}

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using Seagull.Data.ClientBase;

namespace Seagull.Data.SAPIDocFileClient
{
	/// <summary>
	/// Reads an SAP IDoc flat file: each line is a control record (EDI_DC40, one per IDoc) or a data record
	/// (EDI_DD40: segment name, client, IDoc number, segment number, parent segment number, hierarchy level and
	/// 1000 characters of segment data), fixed width. Each record type is a table: EDI_DC40 with the fields of the
	/// control record, and each segment name with the fields of the data record. Connection string: IDocFilePathName.
	/// Provider parameters (optional): Segment, the table of the connection (EDI_DC40 by default), and Fields, the
	/// layout of that segment's data as NAME:length,NAME:length... (without it the data is one column, SDATA).
	/// </summary>
	internal static class IDocFileReader
	{
		public const string ControlRecordName = "EDI_DC40";

		private static readonly string[] _controlFields =
		{
			"TABNAM:10", "MANDT:3", "DOCNUM:16", "DOCREL:4", "STATUS:2", "DIRECT:1", "OUTMOD:1", "EXPRSS:1", "TEST:1",
			"IDOCTYP:30", "CIMTYP:30", "MESTYP:30", "MESCOD:3", "MESFCT:3", "STD:1", "STDVRS:6", "STDMES:6",
			"SNDPOR:10", "SNDPRT:2", "SNDPFC:2", "SNDPRN:10", "SNDSAD:21", "SNDLAD:70",
			"RCVPOR:10", "RCVPRT:2", "RCVPFC:2", "RCVPRN:10", "RCVSAD:21", "RCVLAD:70",
			"CREDAT:8", "CRETIM:6", "REFINT:14", "REFGRP:14", "REFMES:14", "ARCKEY:70", "SERIAL:20"
		};

		private static readonly string[] _dataFields = { "SEGNAM:30", "MANDT:3", "DOCNUM:16", "SEGNUM:6", "PSGNUM:6", "HLEVEL:2" };

		/// <param name="tableName">the table to read, null for the one the provider parameters name</param>
		public static FileTable Read(string connectionString, string providerParams, string tableName)
		{
			DbConnectionStringBuilder connection = new DbConnectionStringBuilder { ConnectionString = connectionString };
			DbConnectionStringBuilder parameters = new DbConnectionStringBuilder { ConnectionString = providerParams ?? string.Empty };
			if (!connection.TryGetValue("IDocFilePathName", out object pathName))
			{
				throw new ArgumentException("IDocFilePathName missing in the connection string");
			}

			if (tableName == null)
			{
				tableName = parameters.TryGetValue("Segment", out object segment) ? (string)segment : ControlRecordName;
			}

			bool isControl = string.Equals(tableName, ControlRecordName, StringComparison.OrdinalIgnoreCase);
			List<string> layout = new List<string>(isControl ? _controlFields : _dataFields);
			if (!isControl)
			{
				layout.AddRange(parameters.TryGetValue("Fields", out object fields) ? ((string)fields).Split(',') : new[] { "SDATA:1000" });
			}

			FileTable table = new FileTable(tableName, (string)pathName);
			List<int> widths = new List<int>();
			foreach (string field in layout)
			{
				string[] parts = field.Split(':');
				table.ColumnNames.Add(parts[0].Trim());
				table.ColumnTypes.Add(typeof(string));
				widths.Add(int.Parse(parts[1]));
			}

			foreach (string line in File.ReadLines((string)pathName))
			{
				bool isControlLine = line.StartsWith("EDI_DC", StringComparison.Ordinal);
				string name = Cut(line, 0, isControlLine ? 10 : 30);
				if (line.Trim().Length == 0 || isControlLine != isControl || !string.Equals(name, tableName, StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}

				int offset = 0;
				table.Records.Add(widths.Select(width => Cut(line, (offset += width) - width, width)).ToArray());
			}

			return table;
		}

		private static string Cut(string line, int offset, int width)
		{
			return (offset >= line.Length) ? string.Empty : line.Substring(offset, Math.Min(width, line.Length - offset)).TrimEnd();
		}
	}
}

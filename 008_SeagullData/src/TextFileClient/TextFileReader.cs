using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using Seagull.Data.ClientBase;
using Seagull.Data.Core;

namespace Seagull.Data.TextFileClient
{
	/// <summary>
	/// Reads a delimited text file as one table named after the file.
	/// Connection string: PathName, FirstRecordIsHeader. Provider parameters (optional): Delimiter (one character or
	/// Tab; by default the most frequent of tab , ; | in the first line) and Quote (one character, empty for none; " by default).
	/// A quoted field may hold delimiters, line breaks and doubled quotes. Columns without a header are named
	/// __field__1, __field__2...; the field list of the record set gives a column the type IntString or FloatString.
	/// </summary>
	internal static class TextFileReader
	{
		public static FileTable Read(string connectionString, string providerParams, List<FieldData> columns)
		{
			TextFileDbConnectionStringBuilder builder = new TextFileDbConnectionStringBuilder(connectionString);
			DbConnectionStringBuilder parameters = new DbConnectionStringBuilder { ConnectionString = providerParams ?? string.Empty };
			string text = File.ReadAllText(builder.PathName);

			string firstLine = text.Split('\r', '\n')[0];
			char delimiter = "\t,;|".OrderByDescending(c => firstLine.Count(l => l == c)).First();
			if (parameters.TryGetValue("Delimiter", out object value) && !string.IsNullOrEmpty((string)value))
			{
				delimiter = string.Equals((string)value, "Tab", StringComparison.OrdinalIgnoreCase) ? '\t' : ((string)value)[0];
			}

			char? quote = '"';
			if (parameters.TryGetValue("Quote", out value))
			{
				quote = string.IsNullOrEmpty((string)value) ? (char?)null : ((string)value)[0];
			}

			FileTable table = new FileTable(Path.GetFileName(builder.PathName), builder.PathName);
			table.Records.AddRange(Split(text, delimiter, quote));

			string[] header = new string[0];
			if (builder.FirstRecordIsHeader && table.Records.Count > 0)
			{
				header = table.Records[0];
				table.Records.RemoveAt(0);
			}

			int count = table.Records.Select(record => record.Length).Concat(new[] { header.Length }).Max();
			for (int column = 0; column < count; column++)
			{
				string name = (column < header.Length && !string.IsNullOrWhiteSpace(header[column])) ? header[column].Trim() : LocalizationUtility.WildcardColumnNamePrefix + (column + 1);
				while (table.IndexOf(name) >= 0)
				{
					name += "_" + (column + 1);
				}

				string typeName = columns?.FirstOrDefault(field => string.Equals(field.Name, name, StringComparison.OrdinalIgnoreCase))?.ShortTypeName;
				table.ColumnNames.Add(name);
				table.ColumnTypes.Add(string.Equals(typeName, nameof(IntString), StringComparison.OrdinalIgnoreCase) ? typeof(IntString) :
					string.Equals(typeName, nameof(FloatString), StringComparison.OrdinalIgnoreCase) ? typeof(FloatString) : typeof(string));
			}

			return table;
		}

		private static List<string[]> Split(string text, char delimiter, char? quote)
		{
			List<string[]> records = new List<string[]>();
			List<string> fields = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;

			for (int index = 0; index <= text.Length; index++)
			{
				char c = (index < text.Length) ? text[index] : '\n';
				if (quoted && index < text.Length)
				{
					if (c != quote)
					{
						field.Append(c);
					}
					else if (index + 1 < text.Length && text[index + 1] == quote)
					{
						field.Append(c);
						index++;
					}
					else
					{
						quoted = false;
					}
				}
				else if (c == quote && field.Length == 0)
				{
					quoted = true;
				}
				else if (c == delimiter)
				{
					fields.Add(field.ToString());
					field.Clear();
				}
				else if (c == '\r' || c == '\n')
				{
					if (c == '\r' && index + 1 < text.Length && text[index + 1] == '\n')
					{
						index++;
					}

					fields.Add(field.ToString());
					field.Clear();
					if (fields.Count > 1 || fields[0].Length > 0)
					{
						records.Add(fields.ToArray());
					}

					fields.Clear();
					quoted = false;
				}
				else
				{
					field.Append(c);
				}
			}

			return records;
		}
	}
}

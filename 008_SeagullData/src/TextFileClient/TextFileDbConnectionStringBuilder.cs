/*
 * Reads the path, header and localized-names settings of a text file from a connection string,
 * giving each a default when its key is absent.
 */
using System;
using System.Data.Common;

namespace Seagull.Data.TextFileClient
{
	/// <summary>
	/// Connection string of a text file: PathName, FirstRecordIsHeader (default true) and
	/// ForceTreatFieldNamesAsLocalized (default false).
	/// </summary>
	public class TextFileDbConnectionStringBuilder : DbConnectionStringBuilder
	{
		public TextFileDbConnectionStringBuilder(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public string PathName
		{
			// A missing PathName gives an empty string, not null.
			get { return TryGetValue("PathName", out object value) ? (string)value : string.Empty; }
		}

		public bool FirstRecordIsHeader
		{
			// A missing key counts as true; otherwise Convert.ToBoolean decides, so "false" gives
			// false.
			get { return !TryGetValue("FirstRecordIsHeader", out object value) || Convert.ToBoolean(value); }
		}

		public bool ForceTreatFieldNamesAsLocalized
		{
			// A missing key counts as false.
			get { return TryGetValue("ForceTreatFieldNamesAsLocalized", out object value) && Convert.ToBoolean(value); }
		}
	}
}

using System;
using System.Linq;
using System.Text;

namespace Seagull.Data.Core
{
    /// <summary>
    /// Identifies a field by schema, recordset, table and column names. Equality and hashing use
    /// only recordset, table and column, compared without regard to case.
    /// </summary>
    public class FieldName : QuotedNameBase
    {
        /// <summary>
        /// This indicates that the provider didn't give an explicit type, so we use the inferred type(s)
        /// </summary>
        public const int NoProviderDataType = 0;

        private const string PathSeparator = ".";

        /// <summary>
        /// Cache for FullyQualifiedWithQuotesEscaped. The name parts are settable, so the cache is
        /// keyed on a hash of those parts and rebuilt when the hash changes.
        /// </summary>
        private string _fullyQualifiedValue;
        private int _fullyQualifiedHash;

        /// <summary>
        /// The name of the schema that the field belongs to.
        /// </summary>
        public string SchemaName
        {
            get;
            set;
        }

        /// <summary>
        /// The name of the recordset that the field belongs to.  This may come from an $Override$ tag in the recordset
        /// (by recordset users) or it may possibly be in the "Table" field we get back from ODBC queries of dBASE, etc.
        /// Do not confuse this with the name of the .RecordSet file which is the logical name recordset users are
        /// typing into their TABLE statement when doing a query on a virtual RecordSet.
        /// </summary>
        public string RecordSetName
        {
            get;
            set;
        }

        /// <summary>
        /// The name of the table that the field belongs to.  This may come from a template table, an
        /// override in the .table file, from an overridden name in the fixed width file's Via statement (VIA "path=filename table=tablename")
        /// or possibly, if the underlying data is stored in databases or has stored multiple sections in fixed width structure files,
        /// will come from the actual data.
        /// Do not confuse this with the name of the .table file which is the logical name recordset users are
        /// typing into their TABLE statement when doing a query on a virtual RecordSet.
        /// </summary>
        public string TableName
        {
            get;
            set;
        }

        /// <summary>
        /// The name of the column as it appears in the underlying data or was inferred by analysing the data.
        /// </summary>
        public string ColumnName { get { return Name; } set { Name = value; } }

        /// <summary>
        /// An exact implementation-specific datatype returned by the provider when there is one available. 
        /// If no implementation specific datatype intended to capture the users intent is available, this should just
        /// be zero, indicating that the inferred datatypes(s) should be used.
        /// </summary>
        public int ProviderDataType
        {
            get;
            set;
        }

        /// <summary>
        /// The the unique identifier for this field captured by the scanner.  Only those parts of the key that identify the
        /// field are needed - so no further information is needed from the scan as to where an overding declaration came from
        /// for example since we just want to know the key to use for field name declarations
        /// </summary>
        public FieldKey FieldKey { get; set; }

        /// <summary>
        /// What part of the name did we actually have underlying data available for?  This is important when 
        /// discovering schema to make accurate declarations for partially qualified names.  For example, if we know the scan
        /// results were from a dbase file, we don't have recordset and table - only column.  It'll just throw this away when
        /// creating the scanner-based field declaration if we include those parts. 
        /// </summary>
        public RelevantFieldNamePart RelevantPart { get; set; }

        public int ColumnNumericSuffix
        {
            get
            {
                int result;
                // TryParse leaves result at 0 on failure, so a name with no trailing digits, or
                // digits too large for int, yields 0. For example, "__field__12" yields 12 and
                // "__field__007" yields 7.
                int.TryParse(LocalizationUtility.ExtractNumericSuffix(ColumnName), out result);
                return result;
            }
        }

        /// <summary>
        /// Computed based on RelevantPart and whether we should put quotes around the text.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Naming is tried from most to least qualified. Schema wins over recordset, then
                // table, then column alone, each step reached through goto because C# does not
                // allow fall-through.
                switch (RelevantPart)
                {
                    case RelevantFieldNamePart.RecordSet:
                    case RelevantFieldNamePart.Uninitialized:
                    default:
                        {
                            if (!string.IsNullOrWhiteSpace(SchemaName))
                            {
                                // SchemaName and RecordSetName are never both shown; schema takes
                                // precedence.
                                return QuoteAndEscape(SchemaName) + "." + TableQuotedAndEscaped + "." + QuoteAndEscape(DisplayableColumnName);
                            }
                            if (!string.IsNullOrWhiteSpace(RecordSetName))
                            {
                                return QuoteAndEscape(RecordSetName) + "." + TableQuotedAndEscaped + "." + QuoteAndEscape(DisplayableColumnName);
                            }
                        }
                        goto case RelevantFieldNamePart.Table;
                    case RelevantFieldNamePart.Table:
                        // Here a whitespace-only TableName still counts as present, unlike the
                        // blank checks above.
                        if (!string.IsNullOrEmpty(TableName))
                        {
                            return TableQuotedAndEscaped + "." + QuoteAndEscape(DisplayableColumnName);
                        }
                        goto case RelevantFieldNamePart.Column;
                    case RelevantFieldNamePart.Column:
                        return QuoteAndEscape(DisplayableColumnName);
                }
            }
        }
        public string TableAndColumnQualifiedWithQuotesEscaped
        {
            get
            {
                var sb = new StringBuilder(ExpectedStringLength);

                if (!string.IsNullOrWhiteSpace(TableName))
                {
                    sb.Append(TableQuotedAndEscaped);
                    sb.Append(PathSeparator);
                }
                sb.Append(ColumnNameQuotedAndEscaped);

                return sb.ToString();
            }
        }
        public string FullyQualifiedWithQuotesEscaped
        {
            get
            {
                // The tab separator keeps ("ab","c") and ("a","bc") distinct before hashing. This
                // join runs on every access, even when the cached value is reused.
                var itsDatThere = string.Join("\t", SchemaName, RecordSetName, TableName, ColumnName).GetHashCode();
                // The empty check covers the first access, when _fullyQualifiedHash is still its
                // default 0.
                if (string.IsNullOrEmpty(_fullyQualifiedValue) || itsDatThere != _fullyQualifiedHash)
                {
                    var sb = new StringBuilder(ExpectedStringLength);

                    // At most three parts are emitted. The recordset is used only when the schema
                    // is blank.
                    if (!string.IsNullOrWhiteSpace(SchemaName))
                    {
                        sb.Append(QuoteAndEscape(SchemaName));
                        sb.Append(PathSeparator);
                    }
                    else if (!string.IsNullOrWhiteSpace(RecordSetName))
                    {
                        sb.Append(QuoteAndEscape(RecordSetName));
                        sb.Append(PathSeparator);
                    }

                    if (!string.IsNullOrWhiteSpace(TableName))
                    {
                        sb.Append(TableQuotedAndEscaped);
                        sb.Append(PathSeparator);
                    }

                    sb.Append(ColumnNameQuotedAndEscaped);
                    _fullyQualifiedValue = sb.ToString();
                    _fullyQualifiedHash = itsDatThere;
                }
                

                return _fullyQualifiedValue;
            }
        }
        public string ColumnNameQuotedAndEscaped
        {
            get
            {
                return QuoteAndEscape(ColumnName);
            }
        }
        public string TableQuotedAndEscaped
        {
            get
            {
                return QuoteAndEscape(TableName);
            }
        }

        public string DisplayNameWithoutBrackets
        {
            get
            {
                var relevantPart = RelevantPart;
                switch (relevantPart)
                {
                    case RelevantFieldNamePart.RecordSet:
                    case RelevantFieldNamePart.Uninitialized:
                    default:
                        // Unlike DisplayName, SchemaName is not used here, and the three parts are
                        // joined even when some are empty.
                        return RecordSetName + "." + TableName + "." + DisplayableColumnName;
                    case RelevantFieldNamePart.Table:
                        if (!string.IsNullOrEmpty(TableName))
                        {
                            return TableName + "." + DisplayableColumnName;
                        }
                        goto case RelevantFieldNamePart.Column;
                    case RelevantFieldNamePart.Column:
                        return DisplayableColumnName;
                }
            }
        }

        public bool IsLocalizableColumnName
        {
            get
            {
                // Requires a non-null ColumnName.
                return ColumnName.StartsWith(LocalizationUtility.WildcardColumnNamePrefix);
            }
        }

        /// <summary>
        /// Replace __field__1 with ~1 for example (where ~ represents the .FormatNameResourceString in the .language data file)
        /// </summary>
        public string DisplayableColumnName
        {
            get
            {
                if (IsLocalizableColumnName)
                {
                    // For example, "__field__3" becomes LocalizedColumnNamePrefix followed by 3.
                    // The prefix with no digits gives a suffix of 0.
                    return LocalizationUtility.LocalizedColumnNamePrefix + ColumnNumericSuffix;
                }
                return ColumnName;
            }
        }

        /// <summary>
        /// Uninitialized sends DisplayName through its most-qualified branch. SchemaName stays null
        /// with this constructor.
        /// </summary>
        public FieldName(string recordSet, string tableName, string columnName, string startQuoteChar, string endQuoteChar)
        {
            RecordSetName = recordSet;
            TableName = tableName;
            ColumnName = columnName;
            FieldStartQuoteChar = startQuoteChar;
            FieldEndQuoteChar = endQuoteChar;
            RelevantPart = RelevantFieldNamePart.Uninitialized;
        }
        /// <summary>
        /// Each quote char is stored as a one-character string.
        /// </summary>
        public FieldName(string recordSet, string tableName, string columnName, char startQuoteChar, char endQuoteChar)
        {
            RecordSetName = recordSet;
            TableName = tableName;
            ColumnName = columnName;
            FieldStartQuoteChar = new string(startQuoteChar, 1);
            FieldEndQuoteChar = new string(endQuoteChar, 1);
            RelevantPart = RelevantFieldNamePart.Uninitialized;
        }
        public FieldName(string recordSet, string schemaName, string tableName, string columnName, string startQuoteChar, string endQuoteChar)
        {
            RecordSetName = recordSet;
            SchemaName = schemaName;
            TableName = tableName;
            ColumnName = columnName;
            FieldStartQuoteChar = startQuoteChar;
            FieldEndQuoteChar = endQuoteChar;
            RelevantPart = RelevantFieldNamePart.Uninitialized;
        }

        public FieldName ShallowCopy()
        {
            // The cached fully-qualified string and its hash are copied too. This is harmless,
            // since the cache is checked against the current parts on each read. Reference members
            // such as FieldKey are shared, not copied.
            return (FieldName)this.MemberwiseClone();
        }

        /// <summary>
        /// Returns the quoted and escaped name when any part contains the path separator, otherwise the plain path.
        /// </summary>
        public string ToStringEscapeIfNeeded()
        {
            // SchemaName is not checked here, although FullyQualifiedWithQuotesEscaped includes it
            // when set.
            if ((!string.IsNullOrEmpty(RecordSetName) && RecordSetName.Contains(PathSeparator))
                || (!string.IsNullOrEmpty(TableName) && TableName.Contains(PathSeparator))
                || (!string.IsNullOrEmpty(ColumnName) && ColumnName.Contains(PathSeparator)))
            {
                //a separator in any of the path parts is considered escape worthy
                return FullyQualifiedWithQuotesEscaped;
            }

            // The plain path never includes SchemaName.
            return ToStringWithPath();
        }

        /// <summary>
        /// For example, 5 gives "__field__5", which IsLocalizableColumnName recognises and
        /// ColumnNumericSuffix reads back as 5.
        /// </summary>
        public static string GenerateLocalizableColumnName(int number)
        {
            return LocalizationUtility.WildcardColumnNamePrefix + number;
        }

        /// <summary>
        /// SchemaName, quote chars, ProviderDataType, FieldKey and RelevantPart play no part in
        /// equality. Keep this in step with GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is FieldName))
            {
                return false;
            }
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            return
                string.Equals(((FieldName)obj).RecordSetName, RecordSetName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(((FieldName)obj).TableName, TableName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(((FieldName)obj).ColumnName, ColumnName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Upper-casing each part matches the case-insensitive comparison in Equals, so equal names
        /// hash alike. Null and empty parts both hash as empty.
        /// </summary>
        public override int GetHashCode()
        {
            return (
                (string.IsNullOrEmpty(RecordSetName) ? "" : RecordSetName.ToUpperInvariant()) + '\t'
                + (string.IsNullOrEmpty(TableName) ? "" : TableName.ToUpperInvariant()) + '\t'
                + (string.IsNullOrEmpty(ColumnName) ? "" : ColumnName.ToUpperInvariant())).GetHashCode();
        }

        public override string ToString()
        {
            return ToStringWithPath();
        }

        private string ToStringWithPath()
        {
            // Once a recordset is present, three parts are always produced, so an empty table
            // gives "R..C".
            if (!string.IsNullOrWhiteSpace(RecordSetName))
            {
                return RecordSetName + PathSeparator + TableName + PathSeparator + ColumnName;
            }

            if (!string.IsNullOrWhiteSpace(TableName))
            {
                return TableName + PathSeparator + ColumnName;
            }

            return ColumnName;
            
        }
    }
}

/*
 * Turns data-source definitions held as XML into DataSourceInfo objects and serves them by Guid
 * through an indexer backed by a cache. One constructor keeps a parsed XDocument; on a cache miss
 * the indexer scans the children of the first "DataSources" element in it, parses the match with
 * ParseDataSource and stores the result. UpdateDataSources parses separate XML and writes its
 * entries straight into the same cache, so for those IDs its values win over the constructor's
 * document. Parse and lookup failures are swallowed, and callers see null or no change instead of
 * an exception.
 */
namespace Seagull.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Seagull.Data.Formatting;

    /// <summary>
    /// Defines an instance of <see cref="DataSourceInfoManager"/> used to parse DataSource information.
    /// </summary>
    public class DataSourceInfoManager
    {
        /// <summary>
        /// Source for lazy lookups. It stays null after the parameterless constructor or when the
        /// XML is empty or malformed, and then every cache miss returns null.
        /// </summary>
        private XDocument _xml;
        /// <summary>
        /// Cache keyed by data source ID. A key can map to null, which records that the ID was
        /// looked up and not found, so later lookups skip the XML scan.
        /// </summary>
        private Dictionary<Guid, DataSourceInfo> _dataSources;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceInfoManager"/> class.
        /// </summary>
        public DataSourceInfoManager()
        {
            _dataSources = new Dictionary<Guid, DataSourceInfo>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceInfoManager"/> class using the specified Xml.
        /// </summary>
        /// <param name="xml">
        /// The Xml to be used for initialization.
        /// </param>
        public DataSourceInfoManager(string xml)
        {
            // Null or empty input leaves _xml null without attempting a parse.
            if (!string.IsNullOrEmpty(xml))
            {
                // Malformed XML is not reported. The manager then answers only from entries added
                // through UpdateDataSources.
                try
                {
                    _xml = XDocument.Parse(xml);
                }
                catch
                {
                    _xml = null;
                }
            }

            _dataSources = new Dictionary<Guid, DataSourceInfo>();
        }

        /// <summary>
        /// Gets the <see cref="DataSourceInfo"/> for the specified <paramref name="id"/>.
        /// </summary>
        /// <param name="id">
        /// The ID of the <see cref="DataSourceInfo"/> to be returned.
        /// </param>
        /// <returns>
        /// The <see cref="DataSourceInfo"/> object specified by the <paramref name="id"/> argument or <i>null</i> if no matching <see cref="DataSourceInfo"/> is found.
        /// </returns>
        public DataSourceInfo this[Guid id]
        {
            // Lookup order is cache first, then the XML document. A cache hit returns at once,
            // including a cached null.
            get
            {
                DataSourceInfo data;
                if (_dataSources.TryGetValue(id, out data))
                {
                    return data;
                }

                try
                {
                    if (_xml == null)
                    {
                        return null;
                    }

                    // First() throws when the document has no DataSources element. The empty catch
                    // below turns that into a null result, and nothing is cached in that case, so
                    // the next call scans again.
                    XElement dataSourceCollectionElement = _xml.Descendants("DataSources").First();
                    // Only direct children are compared. A child without an ID attribute reads as
                    // Guid.Empty, so asking for Guid.Empty matches the first such child. An ID
                    // value that Guid.Parse rejects throws, which ends the scan with null even if
                    // a later child would have matched.
                    foreach (XElement dataSourceElement in dataSourceCollectionElement.Elements())
                    {
                        if (id == dataSourceElement.AttributeAsGuid("ID"))
                        {
                            // If parsing throws, for example on a non-boolean flag or an unknown
                            // Units name, the catch returns null and nothing is cached for this
                            // ID.
                            data = ParseDataSource(dataSourceElement);

                            // add this to the cache
                            _dataSources[id] = data;

                            return data;
                        }
                    }

                    // set cache to null in case this gets checked again
                    _dataSources[id] = null;
                }
                catch (Exception)
                {
                }

                // Reached after an exception, or when the document has no XML at all.
                return null;
            }
        }

        /// <summary>
        /// Updates the <see cref="DataSourceInfoManager"/> with new data sources.
        /// </summary>
        /// <param name="xml">The updated data sources in Xml.</param>
        public void UpdateDataSources(string xml)
        {
            // Any exception stops processing silently. Entries already written into the cache
            // before the failure stay there, so an update can be applied in part.
            try
            {
                XDocument doc = XDocument.Parse(xml);
                // Unlike the indexer, this uses FirstOrDefault, so XML without a DataSources
                // wrapper falls through to the single-element branch below.
                XElement collection = doc.Descendants("DataSources").FirstOrDefault();
                if (collection != null)
                {
                    foreach (XElement dataSourceElement in collection.Elements())
                    {
                        DataSourceInfo data = ParseDataSource(dataSourceElement);
                        // Definitions without an ID attribute parse to Guid.Empty and are dropped.
                        if (data.ID != Guid.Empty)
                        {
                            // overwrite any existing data
                            _dataSources[data.ID] = data;
                        }
                    }
                }
                else
                {
                    // With no DataSources element anywhere, the root element itself is read as one
                    // data source definition.
                    XElement root = doc.Root;
                    DataSourceInfo data = ParseDataSource(root);
                    if (data.ID != Guid.Empty)
                    {
                        // overwrite any existing data
                        _dataSources[data.ID] = data;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Parses a <see cref="DataSourceInfo"/> from an <see cref="XElement"/>.
        /// </summary>
        /// <param name="dataSourceElement">
        /// The <see cref="XElement"/> from which the <see cref="DataSourceInfo"/> is to be parsed.
        /// </param>
        /// <returns>
        /// A new instance of <see cref="DataSourceInfo"/> populated with information parsed from the specified <paramref name="dataSourceElement"/>.
        /// </returns>
        private DataSourceInfo ParseDataSource(XElement dataSourceElement)
        {
            // Each section below is found with Descendants, so it can sit at any depth under the
            // element, and only the first element of each name is used. A missing section leaves
            // its properties at their defaults.
            DataSourceInfo data = new DataSourceInfo();

            data.ID = dataSourceElement.AttributeAsGuid("ID");
            XElement charFilter = dataSourceElement.Descendants("CharacterFilterTransform").FirstOrDefault();
            if (charFilter != null)
            {
                data.CharacterFilterMaskType = charFilter.AttributeAsString("MaskType");
                data.CharacterFilterCustomCharacters = charFilter.AttributeAsString("CustomCharacters");
                data.CharacterFilterInputMask = charFilter.AttributeAsString("InputMask");
                data.CharacterFilterPlaceHolder = charFilter.AttributeAsString("PlaceHolder");
                data.CharacterFilterRemoveLiteral = charFilter.AttributeAsNullableBool("RemoveLiteral");
                data.CharacterFilterRightToLeft = charFilter.AttributeAsNullableBool("RightToLeft");
                data.CharacterFilterUpperCase = charFilter.AttributeAsNullableBool("UppercaseOnly");
                data.CharacterFilterLowerCase = charFilter.AttributeAsNullableBool("LowercaseOnly");
                data.CharacterFilterRegularExpression = charFilter.AttributeAsString("RegularExpression");
            }

            XElement dateDataType = dataSourceElement.Descendants("DateDataType").FirstOrDefault();
            if (dateDataType != null)
            {
                data.DateFormatPattern = dateDataType.AttributeAsString("Pattern");
            }

            // The four numeric kinds exclude each other. When several are present, Number wins
            // over Currency, Currency over Percentage, and Percentage over Fraction, and only the
            // winner's attributes are read. For example, with both Number and Currency present,
            // NumberDataType is Number and Currency's PositivePattern is ignored.
            XElement numberDataType = dataSourceElement.Descendants("NumberDataType").FirstOrDefault();
            XElement currencyDataType = dataSourceElement.Descendants("CurrencyDataType").FirstOrDefault();
            XElement percentageDataType = dataSourceElement.Descendants("PercentageDataType").FirstOrDefault();
            XElement fractionDataType = dataSourceElement.Descendants("FractionDataType").FirstOrDefault();
            XElement numericDataType = null;
            if (numberDataType != null)
            {
                numericDataType = numberDataType;
                data.NumberDataType = NumericType.Number;
                data.UseLowerCase = numberDataType.AttributeAsNullableBool("UseLowerCase");
                data.HexLength = numberDataType.AttributeAsNullableInt("HexLength");
                data.PrecisionType = numberDataType.AttributeAsString("PrecisionType");
            }
            else if (currencyDataType != null)
            {
                numericDataType = currencyDataType;
                data.NumberDataType = NumericType.Currency;
                data.PositivePattern = currencyDataType.AttributeAsNullableInt("PositivePattern");
                data.PadWithZeros = currencyDataType.AttributeAsNullableBool("PadWithZeros");
            }
            else if (percentageDataType != null)
            {
                numericDataType = percentageDataType;
                data.NumberDataType = NumericType.Percentage;
                data.PadWithZeros = percentageDataType.AttributeAsNullableBool("PadWithZeros");
                data.PositivePattern = percentageDataType.AttributeAsNullableInt("PositivePattern");
            }
            else if (fractionDataType != null)
            {
                numericDataType = fractionDataType;
                data.NumberDataType = NumericType.Fraction;
                data.UseNativeDigits = fractionDataType.AttributeAsNullableBool("UseNativeDigits");
                data.UseCompositeCharacters = fractionDataType.AttributeAsNullableBool("UseCompositeCharacters");
                data.FractionPrecisionType = fractionDataType.AttributeAsNullableInt("FractionPrecisionType");
                data.ImproperFractionType = fractionDataType.AttributeAsNullableInt("ImproperFractionType");
            }

            // Attributes shared by all numeric kinds are read from whichever element won above.
            if (numericDataType != null)
            {
                data.UseGroupSeparator = numericDataType.AttributeAsNullableBool("UseGroupSeparator");
                data.ShowLeadingZeros = numericDataType.AttributeAsNullableBool("ShowLeadingZero");
                // Only the fraction branch can set UseNativeDigits before this point. Its value is
                // kept; otherwise the attribute is read from the chosen element.
                if (data.UseNativeDigits == null)
                {
                    data.UseNativeDigits = numericDataType.AttributeAsNullableBool("UseNativeDigits");
                }

                data.DecimalPlaces = numericDataType.AttributeAsNullableInt("DecimalPlaces");
                data.NegativePattern = numericDataType.AttributeAsNullableInt("NegativePattern");
                data.CultureID = numericDataType.AttributeAsNullableInt("CultureID");
                data.TypeConversion = numericDataType.AttributeAsNullableInt("TypeConvertion");
                data.InputCultureID = numericDataType.AttributeAsNullableInt("InputCultureID");
            }

            XElement timeDataType = dataSourceElement.Descendants("TimeDataType").FirstOrDefault();
            if (timeDataType != null)
            {
                data.TimeFormatPattern = timeDataType.AttributeAsString("Pattern");
            }

            XElement numericRange = dataSourceElement.Descendants("NumericRangeCheckingTransform").FirstOrDefault();
            if (numericRange != null)
            {
                // Values are parsed with the invariant culture, so "." is the decimal separator. A
                // non-numeric value throws out of this method.
                data.MinimumNumericValue = numericRange.AttributeAsNullableDecimal("ValueStart");
                data.MaximumNumericValue = numericRange.AttributeAsNullableDecimal("ValueEnd");
            }

            XElement dateRange = dataSourceElement.Descendants("DateRangeCheckingTransform").FirstOrDefault();
            if (dateRange != null)
            {
                // Only text in the universal sortable "u" pattern is accepted. Anything else, or a
                // missing attribute, leaves the bound null instead of throwing.
                data.MinimumDateValue = dateRange.AttributeAsNullableDateTime("DateStart");
                data.MaximumDateValue = dateRange.AttributeAsNullableDateTime("DateEnd");
            }

            XElement dateOffset = dataSourceElement.Descendants("DateTimeOffsetTransform").FirstOrDefault();
            if (dateOffset != null)
            {
                // Offset defaults to 0 when the attribute is missing. Units must exactly match a
                // DateTimeDeltaUnits member name, because Enum.Parse is case-sensitive here. When
                // Units is missing, Enum.Parse receives null and throws.
                DateTimeDelta delta = new DateTimeDelta();
                delta.Offset = dateOffset.AttributeAsInt("Offset");
                delta.Units = (DateTimeDeltaUnits)Enum.Parse(typeof(DateTimeDeltaUnits), dateOffset.AttributeAsString("Units"));
                data.DateOffset = delta;
            }

            XElement numericOffset = dataSourceElement.Descendants("NumericOffsetTransform").FirstOrDefault();
            if (numericOffset != null)
            {
                // The property is non-nullable, so a NumericOffsetTransform without an Offset
                // attribute yields 0.
                data.NumericOffset = numericOffset.AttributeAsDecimal("Offset");
            }

            XElement numberOfCharacters = dataSourceElement.Descendants("NumberOfCharactersTransform").FirstOrDefault();
            if (numberOfCharacters != null)
            {
                // Element() checks only direct children of NumberOfCharactersTransform, unlike the
                // Descendants searches used for the sections.
                XElement maxChars = numberOfCharacters.Element("MaximumNumberOfCharacters");
                if (maxChars != null)
                {
                    data.MaximumNumberOfCharacters = maxChars.AttributeAsNullableInt("Maximum");
                }

                XElement minChars = numberOfCharacters.Element("MinimumNumberOfCharacters");
                if (minChars != null)
                {
                    data.MinimumNumberOfCharacters = minChars.AttributeAsNullableInt("Minimum");
                    // These defaults apply only when MinimumNumberOfCharacters is present: pad
                    // with "0" on the left, and warn unless Warn is explicitly "false". bool.Parse
                    // ignores case and throws on any other text.
                    data.PadCharacter = minChars.AttributeAsString("PadCharacter", "0");
                    data.PadAlignment = minChars.AttributeAsString("PadAlignment", "Left");
                    data.ShowMinimumWarning = minChars.AttributeAsBool("Warn", true);
                }
            }

            // IsQueryPrompt depends on the element's own local name, so any namespace is ignored
            // and the comparison is case-insensitive.
            string name = dataSourceElement.Name.LocalName;
            if (!string.IsNullOrEmpty(name))
            {
                data.IsQueryPrompt = name.Equals("QueryPromptDataSource", StringComparison.InvariantCultureIgnoreCase);
            }

            // The result is returned even when no section matched. In that case only ID and
            // IsQueryPrompt are set.
            return data;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;

namespace Seagull.Scales
{
	/// <summary>
	/// Scale protocol whose responses are parsed by configurable regular expressions. Named groups
	/// carry the value, sign, units and stability of the plain, net, gross and tare readings.
	/// Response patterns may contain predefined placeholders, which are expanded whenever a pattern
	/// is assigned.
	/// </summary>
	[Serializable]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlType(AnonymousType = true)]
	public class Generic : TextProtocol
	{
        #region Field names and patterns

        protected const string SignFieldName = "Sign";
        protected const string NetSignFieldName = "NetSign";
        protected const string GrossSignFieldName = "GrossSign";
        protected const string TareSignFieldName = "TareSign";
        protected const string WeightFieldName = "Weight";
        protected const string WholeValueFieldName = "WholeValue";
        protected const string NumeratorFieldName = "Numerator";
        protected const string DenominatorFieldName = "Denominator";
        protected const string NetWeightFieldName = "NetWeight";
        protected const string NetWholeValueFieldName = "NetWholeValue";
        protected const string NetNumeratorFieldName = "NetNumerator";
        protected const string NetDenominatorFieldName = "NetDenominator";
        protected const string GrossWeightFieldName = "GrossWeight";
        protected const string GrossWholeValueFieldName = "GrossWholeValue";
        protected const string GrossNumeratorFieldName = "GrossNumerator";
        protected const string GrossDenominatorFieldName = "GrossDenominator";
        protected const string TareWholeValueFieldName = "TareWholeValue";
        protected const string TareNumeratorFieldName = "TareNumerator";
        protected const string TareDenominatorFieldName = "TareDenominator";
        protected const string TareWeightFieldName = "TareWeight";
        protected const string UnitsFieldName = "Units";
        protected const string StatusFieldName = "Status";
        protected const string NetStatusFieldName = "NetStatus";
        protected const string MotionStatusFieldName = "MotionStatus";
        protected const string StableFieldName = "Stable";
        protected const string NetStableFieldName = "NetStable";
        protected const string GrossStableFieldName = "GrossStable";
        protected const string TareStableFieldName = "TareStable";
        protected const string UnstableFieldName = "Unstable";
        protected const string NetUnstableFieldName = "NetUnstable";
        protected const string GrossUnstableFieldName = "GrossUnstable";
        protected const string TareUnstableFieldName = "TareUnstable";
        protected const string ErrorFieldName = "Error";
        protected const string PoundOunceWeightFieldName = "PoundOunce";

        protected const string MilliGFieldName = "mg";
        protected const string GramFieldName = "g";
        protected const string KgFieldName = "kg";
        protected const string DwtFieldName = "dwt";
        protected const string CtFieldName = "ct";
        protected const string OunceFieldName = "oz";
        protected const string OunceTroyFieldName = "ozt";
        protected const string GrainFieldName = "Grain";
        protected const string TaelHKFieldName = "TaelHK";
        protected const string TaelSGFieldName = "TaelSG";
        protected const string TaelTWFieldName = "TaelTW";
        protected const string MommeFieldName = "Momme";
        protected const string PoundFieldName = "lb";
        protected const string NewtonFieldName = "Newton";
        protected const string TicalFieldName = "Tical";
        protected const string TolaFieldName = "Tola";
        protected const string TonFieldName = "Ton";
        protected const string LongTonFieldName = "LongTon";
        protected const string MicroGFieldName = "MicroG";
        protected const string MesghalFieldName = "Mesghal";
        protected const string BahtFieldName = "Baht";
        protected const string MTFieldName = "MT";
        protected const string DramsFieldName = "Drams";
        protected const string PoundValueFieldName = "PoundValue";
        protected const string OunceValueFieldName = "OunceValue";
        protected const string OunceWholeValueFieldName = "OunceWholeValue";
        protected const string OunceNumeratorFieldName = "OunceNumerator";
        protected const string OunceDenominatorFieldName = "OunceDenominator";

        protected const string NetMilliGFieldName = "Net_mg";
        protected const string NetGramFieldName = "Net_g";
        protected const string NetKgFieldName = "Net_kg";
        protected const string NetDwtFieldName = "Net_dwt";
        protected const string NetCtFieldName = "Net_ct";
        protected const string NetOunceFieldName = "Net_oz";
        protected const string NetOunceTroyFieldName = "Net_ozt";
        protected const string NetGrainFieldName = "Net_Grain";
        protected const string NetTaelHKFieldName = "Net_TaelHK";
        protected const string NetTaelSGFieldName = "Net_TaelSG";
        protected const string NetTaelTWFieldName = "Net_TaelTW";
        protected const string NetMommeFieldName = "Net_Momme";
        protected const string NetPoundFieldName = "Net_lb";
        protected const string NetNewtonFieldName = "Net_Newton";
        protected const string NetTicalFieldName = "Net_Tical";
        protected const string NetTolaFieldName = "Net_Tola";
        protected const string NetTonFieldName = "Net_Ton";
        protected const string NetLongTonFieldName = "Net_LongTon";
        protected const string NetMicroGFieldName = "Net_MicroG";
        protected const string NetMesghalFieldName = "Net_Mesghal";
        protected const string NetBahtFieldName = "Net_Baht";
        protected const string NetMTFieldName = "Net_MT";
        protected const string NetDramsFieldName = "Net_Drams";
        protected const string NetPoundValueFieldName = "Net_PoundValue";
        protected const string NetOunceValueFieldName = "Net_OunceValue";
        protected const string NetOunceWholeValueFieldName = "Net_OunceWholeValue";
        protected const string NetOunceNumeratorFieldName = "Net_OunceNumerator";
        protected const string NetOunceDenominatorFieldName = "Net_OunceDenominator";

        protected const string GrossMilliGFieldName = "Gross_mg";
        protected const string GrossGramFieldName = "Gross_g";
        protected const string GrossKgFieldName = "Gross_kg";
        protected const string GrossDwtFieldName = "Gross_dwt";
        protected const string GrossCtFieldName = "Gross_ct";
        protected const string GrossOunceFieldName = "Gross_oz";
        protected const string GrossOunceTroyFieldName = "Gross_ozt";
        protected const string GrossGrainFieldName = "Gross_Grain";
        protected const string GrossTaelHKFieldName = "Gross_TaelHK";
        protected const string GrossTaelSGFieldName = "Gross_TaelSG";
        protected const string GrossTaelTWFieldName = "Gross_TaelTW";
        protected const string GrossMommeFieldName = "Gross_Momme";
        protected const string GrossPoundFieldName = "Gross_lb";
        protected const string GrossNewtonFieldName = "Gross_Newton";
        protected const string GrossTicalFieldName = "Gross_Tical";
        protected const string GrossTolaFieldName = "Gross_Tola";
        protected const string GrossTonFieldName = "Gross_Ton";
        protected const string GrossLongTonFieldName = "Gross_LongTon";
        protected const string GrossMicroGFieldName = "Gross_MicroG";
        protected const string GrossMesghalFieldName = "Gross_Mesghal";
        protected const string GrossBahtFieldName = "Gross_Baht";
        protected const string GrossMTFieldName = "Gross_MT";
        protected const string GrossDramsFieldName = "Gross_Drams";
        protected const string GrossPoundValueFieldName = "Gross_PoundValue";
        protected const string GrossOunceValueFieldName = "Gross_OunceValue";
        protected const string GrossOunceWholeValueFieldName = "Gross_OunceWholeValue";
        protected const string GrossOunceNumeratorFieldName = "Gross_OunceNumerator";
        protected const string GrossOunceDenominatorFieldName = "Gross_OunceDenominator";

        protected const string TareMilliGFieldName = "Tare_mg";
        protected const string TareGramFieldName = "Tare_g";
        protected const string TareKgFieldName = "Tare_kg";
        protected const string TareDwtFieldName = "Tare_dwt";
        protected const string TareCtFieldName = "Tare_ct";
        protected const string TareOunceFieldName = "Tare_oz";
        protected const string TareOunceTroyFieldName = "Tare_ozt";
        protected const string TareGrainFieldName = "Tare_Grain";
        protected const string TareTaelHKFieldName = "Tare_TaelHK";
        protected const string TareTaelSGFieldName = "Tare_TaelSG";
        protected const string TareTaelTWFieldName = "Tare_TaelTW";
        protected const string TareMommeFieldName = "Tare_Momme";
        protected const string TarePoundFieldName = "Tare_lb";
        protected const string TareNewtonFieldName = "Tare_Newton";
        protected const string TareTicalFieldName = "Tare_Tical";
        protected const string TareTolaFieldName = "Tare_Tola";
        protected const string TareTonFieldName = "Tare_Ton";
        protected const string TareLongTonFieldName = "Tare_LongTon";
        protected const string TareMicroGFieldName = "Tare_MicroG";
        protected const string TareMesghalFieldName = "Tare_Mesghal";
        protected const string TareBahtFieldName = "Tare_Baht";
        protected const string TareMTFieldName = "Tare_MT";
        protected const string TareDramsFieldName = "Tare_Drams";
        protected const string TarePoundValueFieldName = "Tare_PoundValue";
        protected const string TareOunceValueFieldName = "Tare_OunceValue";
        protected const string TareOunceWholeValueFieldName = "Tare_OunceWholeValue";
        protected const string TareOunceNumeratorFieldName = "Tare_OunceNumerator";
        protected const string TareOunceDenominatorFieldName = "Tare_OunceDenominator";

        /// <summary>
        /// Accepts "12", "12.5" and ".5". \x2E is a literal period, so a decimal comma is not
        /// matched.
        /// </summary>
        protected const string WeightGroupPattern = "(?<Weight>\\.?\\d+(?:\\x2E\\d+)?)";
        protected const string NetWeightGroupPattern = "(?<NetWeight>\\.?\\d+(?:\\x2E\\d+)?)";
        protected const string GrossWeightGroupPattern = "(?<GrossWeight>\\.?\\d+(?:\\x2E\\d+)?)";
        protected const string TareWeightGroupPattern = "(?<TareWeight>\\.?\\d+(?:\\x2E\\d+)?)";
        protected const string NegativeGroupPattern = "(?<Sign>-)";

        /// <summary>
        /// Placeholders are written as regex comments, so a pattern used without expansion still
        /// compiles and the placeholder matches nothing. Keeping "(?#" and ")" in the name stops
        /// one placeholder from being found inside another, such as "(?#UnitsGroup)" within
        /// "(?#NetUnitsGroup)".
        /// </summary>
        protected const string ReplacementPatternUnitsGroup = "(?#UnitsGroup)";
        protected const string ReplacementPatternNetUnitsGroup = "(?#NetUnitsGroup)";
        protected const string ReplacementPatternGrossUnitsGroup = "(?#GrossUnitsGroup)";
        protected const string ReplacementPatternTareUnitsGroup = "(?#TareUnitsGroup)";
        protected const string ReplacementPatternWeightWithUnitsGroup = "(?#WeightWithUnitsGroup)";
        protected const string ReplacementPatternNetWeightWithUnitsGroup = "(?#NetWeightWithUnitsGroup)";
        protected const string ReplacementPatternGrossWeightWithUnitsGroup = "(?#GrossWeightWithUnitsGroup)";
        protected const string ReplacementPatternTareWeightWithUnitsGroup = "(?#TareWeightWithUnitsGroup)";

        /// <summary>
        /// One table per prefix, so group names read "kg", "Net_kg", "Gross_kg" and "Tare_kg". The
        /// initializers read only constants, so their order relative to other statics does not
        /// matter.
        /// </summary>
        private static readonly UnitField[] UnitFields = CreateUnitFields(string.Empty);
        private static readonly UnitField[] NetUnitFields = CreateUnitFields("Net_");
        private static readonly UnitField[] GrossUnitFields = CreateUnitFields("Gross_");
        private static readonly UnitField[] TareUnitFields = CreateUnitFields("Tare_");

        private static string m_findUnitsPattern = null;

        /// <summary>
        /// Creates the unit fields whose names start with the given prefix.
        /// </summary>
        /// <param name="prefix">The prefix of the field names.</param>
        /// <returns>The unit fields.</returns>
        private static UnitField[] CreateUnitFields(string prefix)
        {
            // This order is the search order in MatchWeightGroup: the first unit group that
            // matched decides the unit.
            return new UnitField[]
            {
                new UnitField(prefix + GramFieldName, Weight.WeightUnits.Grams),
                new UnitField(prefix + KgFieldName, Weight.WeightUnits.Kilograms),
                new UnitField(prefix + PoundFieldName, Weight.WeightUnits.Pounds),
                new UnitField(prefix + MilliGFieldName, Weight.WeightUnits.Milligrams),
                new UnitField(prefix + CtFieldName, Weight.WeightUnits.Carats),
                new UnitField(prefix + NewtonFieldName, Weight.WeightUnits.Newton),
                new UnitField(prefix + OunceFieldName, Weight.WeightUnits.Ounces),
                new UnitField(prefix + OunceTroyFieldName, Weight.WeightUnits.TroyOunces),
                new UnitField(prefix + GrainFieldName, Weight.WeightUnits.Grain),
                new UnitField(prefix + DwtFieldName, Weight.WeightUnits.Pennyweights),
                new UnitField(prefix + TaelHKFieldName, Weight.WeightUnits.TaelHongKong),
                new UnitField(prefix + TaelSGFieldName, Weight.WeightUnits.TaelSingapore),
                new UnitField(prefix + TaelTWFieldName, Weight.WeightUnits.TaelTaiwan),
                new UnitField(prefix + MommeFieldName, Weight.WeightUnits.Momme),
                new UnitField(prefix + TicalFieldName, Weight.WeightUnits.Tical),
                new UnitField(prefix + TolaFieldName, Weight.WeightUnits.Tola),
                new UnitField(prefix + TonFieldName, Weight.WeightUnits.Tons),
                new UnitField(prefix + LongTonFieldName, Weight.WeightUnits.LongTons),
                new UnitField(prefix + MicroGFieldName, Weight.WeightUnits.MicroGrams),
                new UnitField(prefix + MesghalFieldName, Weight.WeightUnits.Mesghal),
                new UnitField(prefix + BahtFieldName, Weight.WeightUnits.Baht),
                new UnitField(prefix + MTFieldName, Weight.WeightUnits.MetricTons),
                new UnitField(prefix + DramsFieldName, Weight.WeightUnits.Drams)
            };
        }

        #endregion


        #region Predefined patterns

        private static List<PredefinedResponsePattern> _PredefinedResponsePatterns;

        /// <summary>
        /// Gets a regular expression that finds the unit and pound/ounce group declarations in a response pattern.
        /// </summary>
        public static string FindUnitsPattern
        {
            get
            {
                // Built once and cached. Concurrent first calls may each build it, but they
                // produce identical text. Tare unit groups and the tare pound and ounce groups are
                // not part of this pattern.
                if (m_findUnitsPattern == null)
                {
                    StringBuilder pattern = new StringBuilder();
                    foreach (UnitField[] unitFields in new UnitField[][] { UnitFields, NetUnitFields, GrossUnitFields })
                    {
                        foreach (UnitField unitField in unitFields)
                        {
                            // Each alternative matches the literal text "(?<name>" in a response
                            // pattern, for example "(?<Net_kg>".
                            AppendGroupDeclarationPattern(pattern, unitField.Name, "|");
                        }
                    }
                    AppendGroupDeclarationPattern(pattern, PoundValueFieldName, "|");
                    AppendGroupDeclarationPattern(pattern, OunceValueFieldName, "|");
                    AppendGroupDeclarationPattern(pattern, NetPoundValueFieldName, "|");
                    AppendGroupDeclarationPattern(pattern, NetOunceValueFieldName, "|");
                    AppendGroupDeclarationPattern(pattern, GrossPoundValueFieldName, "|");
                    // The last alternative gets no trailing "|", because an empty final
                    // alternative would match the empty string at every position.
                    AppendGroupDeclarationPattern(pattern, GrossOunceValueFieldName, string.Empty);
                    m_findUnitsPattern = pattern.ToString();
                }
                return m_findUnitsPattern;
            }
        }

        private static void AppendGroupDeclarationPattern(StringBuilder pattern, string groupName, string append)
        {
            pattern.Append("(\\(\\?\\<" + groupName + "\\>)" + append);
        }

        private static void AddUnitToRegularExpression(StringBuilder regExpr, string fieldName, string textToMatch, string append = "")
        {
            regExpr.Append("(?<");
            regExpr.Append(fieldName);
            regExpr.Append(">");
            regExpr.Append(textToMatch);
            regExpr.Append(")");
            regExpr.Append(append);
        }

        /// <summary>
        /// Builds the alternation of unit groups whose names start with the given prefix.
        /// </summary>
        private static string BuildUnitsGroup(string prefix)
        {
            StringBuilder regExpr = new StringBuilder();
            // The alternatives are tried left to right with no boundary after them, so a unit
            // whose text began with an earlier alternative's text would be matched short. The
            // group name carries the prefix while the matched text does not: group "Net_kg"
            // captures "kg".
            regExpr.Append("(?:");
            AddUnitToRegularExpression(regExpr, prefix + GramFieldName, GramFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + KgFieldName, KgFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + PoundFieldName, PoundFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + MilliGFieldName, MilliGFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + CtFieldName, CtFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + NewtonFieldName, NewtonFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + OunceFieldName, OunceFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + GrainFieldName, GrainFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + DwtFieldName, DwtFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + MommeFieldName, MommeFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + TicalFieldName, TicalFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + TolaFieldName, TolaFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + TonFieldName, TonFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + MicroGFieldName, MicroGFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + MesghalFieldName, MesghalFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + BahtFieldName, BahtFieldName, "|");
            AddUnitToRegularExpression(regExpr, prefix + MTFieldName, MTFieldName, "|");
            // The last entry closes the non-capturing group instead of adding "|". Only these
            // units are offered; troy ounce, the three tael units and long ton are recognised only
            // when a pattern declares those groups itself.
            AddUnitToRegularExpression(regExpr, prefix + DramsFieldName, DramsFieldName, ")");
            return regExpr.ToString();
        }

        /// <summary>
        /// Builds a pattern matching a signed weight followed by units, or a pounds and ounces weight.
        /// </summary>
        private static string BuildWeightWithUnitsGroup(string signName, string weightName, string poundValueName, string ounceValueName, string unitsGroup)
        {
            StringBuilder regExpr = new StringBuilder();
            regExpr.Append("(?:");
            // The sign is optional through an empty alternative, and the number accepts only a
            // period as decimal separator. For example, "-12.5 kg" gives Sign "-", Weight "12.5"
            // and the kg group.
            regExpr.Append("(?:(?#WithUnitsGroupFormat)(?:(?<" + signName + ">-)|)[ \\t]*(?<" + weightName + ">\\d+(?:\\.\\d+)?)[ \\t]*");
            regExpr.Append(unitsGroup);
            regExpr.Append(")|");
            // Pounds must be whole. Both sign positions use the same group name, so "-3 lb 4.5 oz"
            // and "3 lb -4.5 oz" both set Sign. The "\t" before "oz" is a C# tab character rather
            // than a regex escape, and inside the class it matches the same.
            regExpr.Append("(?:(?#PoundAndOzFormat)(?:(?<" + signName + ">-)|)[ \\t]*(?<" + poundValueName + ">\\d+)[ \\t]*lb[ \\t]+(?:(?<" + signName + ">-)|)[ \\t]*(?<" + ounceValueName + ">\\d+(?:\\.\\d+)?)[ \t]*oz)");
            regExpr.Append(")");
            return regExpr.ToString();
        }

        /// <summary>
        /// Gets the predefined patterns that may be used inside response patterns.
        /// </summary>
        public static List<PredefinedResponsePattern> PredefinedResponsePatterns
        {
            get
            {
                // Built once and shared by all instances, so adding to the returned list changes
                // expansion for every scale. The units groups are built first because each
                // weight-with-units expansion embeds them.
                if (_PredefinedResponsePatterns == null)
                {
                    List<PredefinedResponsePattern> patterns = new List<PredefinedResponsePattern>();
                    string unitsGroup = BuildUnitsGroup(string.Empty);
                    string netUnitsGroup = BuildUnitsGroup("Net_");
                    string grossUnitsGroup = BuildUnitsGroup("Gross_");
                    string tareUnitsGroup = BuildUnitsGroup("Tare_");

                    patterns.Add(new PredefinedResponsePattern(ReplacementPatternUnitsGroup, unitsGroup));
                    patterns.Add(new PredefinedResponsePattern(ReplacementPatternNetUnitsGroup, netUnitsGroup));
                    patterns.Add(new PredefinedResponsePattern(ReplacementPatternGrossUnitsGroup, grossUnitsGroup));
                    patterns.Add(new PredefinedResponsePattern(ReplacementPatternTareUnitsGroup, tareUnitsGroup));
                    patterns.Add(new PredefinedResponsePattern(ReplacementPatternWeightWithUnitsGroup,
                        BuildWeightWithUnitsGroup(SignFieldName, WeightFieldName, PoundValueFieldName, OunceValueFieldName, unitsGroup)));
                    patterns.Add(new PredefinedResponsePattern(ReplacementPatternNetWeightWithUnitsGroup,
                        BuildWeightWithUnitsGroup(NetSignFieldName, NetWeightFieldName, NetPoundValueFieldName, NetOunceValueFieldName, netUnitsGroup)));
                    patterns.Add(new PredefinedResponsePattern(ReplacementPatternGrossWeightWithUnitsGroup,
                        BuildWeightWithUnitsGroup(GrossSignFieldName, GrossWeightFieldName, GrossPoundValueFieldName, GrossOunceValueFieldName, grossUnitsGroup)));
                    patterns.Add(new PredefinedResponsePattern(ReplacementPatternTareWeightWithUnitsGroup,
                        BuildWeightWithUnitsGroup(TareSignFieldName, TareWeightFieldName, TarePoundValueFieldName, TareOunceValueFieldName, tareUnitsGroup)));
                    _PredefinedResponsePatterns = patterns;
                }
                return _PredefinedResponsePatterns;
            }
        }

        /// <summary>
        /// Replaces the predefined pattern names in the given pattern by their regular expressions.
        /// </summary>
        /// <param name="orig">The original pattern.</param>
        /// <returns>The pattern after replacement, or <c>null</c> if <paramref name="orig"/> is <c>null</c>.</returns>
        public string PerformPredefinedPatternReplacement(string orig)
        {
            if (orig == null)
            {
                return null;
            }
            StringBuilder result = new StringBuilder(orig);
            foreach (PredefinedResponsePattern predefinedPattern in PredefinedResponsePatterns)
            {
                // Replacement is literal and covers every occurrence, in list order.
                result.Replace(predefinedPattern.Name, predefinedPattern.Pattern);
            }
            return result.ToString();
        }

        #endregion


        #region Parsers

		#region private classes and types

		/// <summary>
		/// Holds a unit field name, and the unit associated with it.
		/// </summary>
		private class UnitField
		{
			private string m_name;
			private Weight.WeightUnits m_unit;

			public UnitField(string name, Weight.WeightUnits unit)
			{
				m_name = name;
				m_unit = unit;
			}

			public string Name
			{
				get { return m_name; }
			}

			public Weight.WeightUnits Unit
			{
				get { return m_unit; }
			}
		}

		/// <summary>
		/// A delegate used for the MatchGroup(Match match) function.
		/// </summary>
		/// <param name="match">A group match from a regular expression search.</param>
		protected delegate void MatchGroupDelegate(Match match);

        #endregion


        #region Fields

        /// <summary>
        /// Post-processed version of StableWeightResponsePattern.
        /// </summary>
        private string m_ExtendedStableWeightResponsePattern;
        /// <summary>
        /// Post-processed version of ImmediateWeightResponsePattern.
        /// </summary>
        private string m_ExtendedImmediateWeightResponsePattern;
        /// <summary>
        /// Post-processed version of GetTareWeightResponsePattern.
        /// </summary>
        private string m_ExtendedGetTareWeightResponsePattern;

        #endregion


        #region Public methods

        /// <summary>
        /// Stores information located in the response pattern after calling ParseData.
        /// </summary>
        /// <value>The information that informs the processor what to expect and where to find it in Result.</value>
        Dictionary<string, Group> m_groupsToMatch = new Dictionary<string, Group>();

        /// <summary>
        /// Gets the response pattern that informed the processor how to parse the last weight acquired.
        /// </summary>
        /// <value>The response pattern after calling ParseData.</value>
        string m_responsePattern = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="Generic"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public Generic(string name)
            : base(name)
        {
            // Built in fields that must be processed.
            GroupsToMatch.Add(ErrorFieldName, null);
            // ParseData fills these keys from every match, and the stability and
            // tare-acknowledgment checks read them. Each key must equal the group name used in the
            // pattern, and adding a name twice throws.
            GroupsToMatch.Add(StableFieldName, null);
            GroupsToMatch.Add(NetStableFieldName, null);
            GroupsToMatch.Add(GrossStableFieldName, null);
            GroupsToMatch.Add(TareStableFieldName, null);
            GroupsToMatch.Add(UnstableFieldName, null);
            GroupsToMatch.Add(NetUnstableFieldName, null);
            GroupsToMatch.Add(GrossUnstableFieldName, null);
            GroupsToMatch.Add(TareUnstableFieldName, null);
        }

        /// <summary>
        /// Gets the weight that was parsed last.
        /// </summary>
        /// <value>The last weight parsed.</value>
        [XmlIgnore]
        public Weight Weight
        {
            get { return m_weight; }
            set { m_weight = value; }
        } Weight m_weight;
        [XmlIgnore]
        public Weight NetWeight
        {
            get { return m_netWeight; }
            set { m_netWeight = value; }
        } Weight m_netWeight;
        [XmlIgnore]
        public Weight GrossWeight
        {
            get { return m_grossWeight; }
            set { m_grossWeight = value; }
        } Weight m_grossWeight;
        [XmlIgnore]
        public Weight TareWeight
        {
            get { return m_tareWeight; }
            set { m_tareWeight = value; }
        } Weight m_tareWeight;

        /// <summary>
        /// Set only by MatchTareGroup, and reset to null by every ParseData call.
        /// </summary>
        [XmlIgnore]
        public bool? Result { get { return m_result; } set { m_result = value; } }
        bool? m_result;

        /// <summary>
        /// Gets the groups. The key is the field name, and the Group
        /// object is the result of parsing the latest weight acquired.
        /// </summary>
        /// <value>The groups.</value>
        [XmlIgnore]
        public Dictionary<string, Group> GroupsToMatch
        {
            get { return m_groupsToMatch; }
            // Assigning null gives an empty dictionary, so ParseData never sees null. A
            // replacement dictionary drops the built-in keys added by the constructor; unless it
            // carries those keys, the stability checks and the tare acknowledgment see no matched
            // flags.
            set { m_groupsToMatch = (value != null ? value : new Dictionary<string, Group>()); }
        }

        /// <summary>
        /// Gets whether the weight does not display stable status when the devices is sending weight in stable state.
        /// </summary>
        /// <value>The weight does not display stable status when the devices is sending weight in stable state if the UnstableFieldName is included in the weightResponsePattern.</value>
        [XmlIgnore]
        public virtual bool DoesWeightDefaultToStable { get { return WeightPatternsContain(Generic.UnstableFieldName); } }
        [XmlIgnore]
        public virtual bool DoesNetWeightDefaultToStable { get { return WeightPatternsContain(Generic.NetUnstableFieldName); } }
        [XmlIgnore]
        public virtual bool DoesGrossWeightDefaultToStable { get { return WeightPatternsContain(Generic.GrossUnstableFieldName); } }
        /// <summary>
        /// The command check comes first, so the tare pattern is read only when a tare weight can
        /// be requested.
        /// </summary>
        [XmlIgnore]
        public virtual bool DoesTareWeightDefaultToStable { get { return HasGetTareWeightCommand && ExtendedGetTareWeightResponsePattern.Contains(Generic.TareUnstableFieldName); } }

        /// <summary>
        /// Checks for the fieldName in the weight response patterns.
        /// </summary>
        /// <param name="fieldName">The fieldName to find.</param>
        /// <returns></returns>
        private bool WeightPatternsContain(string fieldName)
        {
            // Each pattern is read only when its Has flag is set. The test is plain text
            // containment on the expanded patterns, so any occurrence of the field name in them
            // counts.
            var contains =
                    (HasStableWeightResponsePattern && this.ExtendedStableWeightResponsePattern.Contains(fieldName))
                    || (HasImmediateWeightResponsePattern && this.ExtendedImmediateWeightResponsePattern.Contains(fieldName))
                    ;
            return contains;
        }

        /// <summary>
        /// Gets the post-processed version of StableWeightResponsePattern, which allows for the use of
        /// predefined patterns in addition to standard .NET regular expression based named groups.
        /// </summary>
        /// <value>The extended stable weight response pattern.</value>
        [XmlIgnore]
        public virtual string ExtendedStableWeightResponsePattern { get { return m_ExtendedStableWeightResponsePattern; } }
        /// <summary>
        /// Gets or sets the response pattern for determining stable measures.
        /// </summary>
        public override string StableWeightResponsePattern
        {
            get
            {
                return base.StableWeightResponsePattern;
            }
            set
            {
                base.StableWeightResponsePattern = value;
                // The expanded copy is refreshed only here, after the base value is stored. It
                // stays null until a pattern is assigned through this setter, and a null pattern
                // gives a null expansion.
                m_ExtendedStableWeightResponsePattern = PerformPredefinedPatternReplacement(value);
            }
        }

        /// <summary>
        /// Gets the post-processed version of ImmediateWeightResponsePattern, which allows for the use of
        /// predefined patterns in addition to standard .NET regular expression based named groups.
        /// </summary>
        /// <value>The extended immediate weight response pattern.</value>
        [XmlIgnore]
        public virtual string ExtendedImmediateWeightResponsePattern { get { return m_ExtendedImmediateWeightResponsePattern; } }
        /// <summary>
        /// Gets or sets the response pattern for determining immediate measures.
        /// </summary>
        public override string ImmediateWeightResponsePattern
        {
            get
            {
                return base.ImmediateWeightResponsePattern;
            }
            set
            {
                base.ImmediateWeightResponsePattern = value;
                // Same rule as the stable pattern: the expanded copy follows only assignments made
                // through this setter.
                m_ExtendedImmediateWeightResponsePattern = PerformPredefinedPatternReplacement(value);
            }
        }

        /// <summary>
        /// Gets the post-processed version of GetTareWeightResponsePattern, which allows for the use of
        /// predefined patterns in addition to standard .NET regular expression based named groups.
        /// </summary>
        /// <value>The extended get tare weight response pattern.</value>
        [XmlIgnore]
        public virtual string ExtendedGetTareWeightResponsePattern { get { return m_ExtendedGetTareWeightResponsePattern; } }
        /// <summary>
        /// Gets or sets the response pattern for determing the tare weight.
        /// </summary>
        public override string GetTareWeightResponsePattern
        {
            get
            {
                return base.GetTareWeightResponsePattern;
            }
            set
            {
                base.GetTareWeightResponsePattern = value;
                // Same rule as the stable pattern: the expanded copy follows only assignments made
                // through this setter.
                m_ExtendedGetTareWeightResponsePattern = PerformPredefinedPatternReplacement(value);
            }
        }

        /// <summary>
        /// Determine if the last weight captured in the Weight property is stable.
        /// </summary>
        /// <returns></returns>
        public override bool IsLastParsedWeightStable()
        {
            bool stable = false;

            // Stable when the Stable group matched, or when the patterns declare an Unstable group
            // and it did not match. A scale that only flags motion is therefore taken as stable
            // whenever the flag is absent. A weight pattern declaring neither group is never
            // reported stable.
            if ((this.IsGroupSuccessful(Generic.StableFieldName))
                || (DoesWeightDefaultToStable && !this.IsGroupSuccessful(Generic.UnstableFieldName)))
            {
                stable = true;
            }
            return stable;
        }

        /// <summary>
        /// Determine if the last weight captured in the NetWeight property is stable.
        /// </summary>
        /// <returns></returns>
        public override bool IsLastParsedNetWeightStable()
        {
            bool stable = false;

            if ((this.IsGroupSuccessful(Generic.NetStableFieldName))
                || (DoesNetWeightDefaultToStable && !this.IsGroupSuccessful(Generic.NetUnstableFieldName)))
            {
                stable = true;
            }
            return stable;
        }

        /// <summary>
        /// Determine if the last weight captured in the GrossWeight property is stable.
        /// </summary>
        /// <returns></returns>
        public override bool IsLastParsedGrossWeightStable()
        {
            bool stable = false;

            if ((this.IsGroupSuccessful(Generic.GrossStableFieldName))
                || (DoesGrossWeightDefaultToStable && !this.IsGroupSuccessful(Generic.GrossUnstableFieldName)))
            {
                stable = true;
            }
            return stable;
        }

        /// <summary>
        /// Determines whether this scale's response pattern(s) support the use of the scale tare as Net.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this this scale's response pattern(s) support the use of the scale tare as Net; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanUseScaleTare()
        {
            // These match the text of a named-group declaration in the expanded pattern, such as
            // "(?<NetWeight>".
            Regex matcherNetWeight = new Regex("<NetWeight");
            Regex matcherGrossWeight = new Regex("<GrossWeight");
            Regex matcherTareWeight = new Regex("<TareWeight");

            // A weight response supports the scale tare if it captures a tare weight directly, or
            // if it captures both net and gross.
            var usesScaleTare = (HasImmediateWeightResponsePattern
                && (matcherTareWeight.IsMatch(this.ExtendedImmediateWeightResponsePattern)
                    ||
                    (
                    matcherNetWeight.IsMatch(this.ExtendedImmediateWeightResponsePattern)
                    && matcherGrossWeight.IsMatch(this.ExtendedImmediateWeightResponsePattern)
                    )
                    ))
                ||
                (HasStableWeightResponsePattern

                && (matcherTareWeight.IsMatch(this.ExtendedStableWeightResponsePattern)
                    ||
                    (
                    matcherNetWeight.IsMatch(this.ExtendedStableWeightResponsePattern)
                    && matcherGrossWeight.IsMatch(this.ExtendedStableWeightResponsePattern)
                    )
                    ))
                ;

            // A separate tare request makes the scale tare usable whatever the weight patterns
            // capture.
            if (HasGetTareWeightCommand == true) // then we can use the scale tare and don't have to have gross/tare regex;
            {
                return true;
            }
            return usesScaleTare;
        }

        /// <summary>
        /// Determine if the last weight captured in the TareWeight property is stable.
        /// </summary>
        /// <returns></returns>
        public override bool IsLastParsedTareWeightStable()
        {
            bool stable = false;

            if ((this.IsGroupSuccessful(Generic.TareStableFieldName))
                || (DoesTareWeightDefaultToStable && !this.IsGroupSuccessful(Generic.TareUnstableFieldName)))
            {
                stable = true;
            }
            return stable;
        }

        /// <summary>
        /// Determines whether the process was successful a last parse operation and added group to the collection
        /// </summary>
        /// <param name="groupName">Name of the key in the collection.</param>
        /// <returns>
        /// 	<c>true</c> if the process was successful a last parse operation and added group to the collection,
        ///         <c>false</c> otherwise.
        /// </returns>
        public virtual bool IsGroupSuccessful(string groupName)
        {
            Group group = null;

            // False when the key is absent, when no parse has filled it, or when the group took no
            // part in the last match.
            bool groupIsSuccessful = (GroupsToMatch.TryGetValue(groupName, out group)
                                      && (group != null) ? group.Success : false);
            return groupIsSuccessful;
        }

        #endregion Public methods


        #region Protected methods

        #region Weight

        /// <summary>
        /// Parses a stable response from the data.  Uses StableWeightResponsePattern to obtain a stable response from data.
        /// expression.
        /// </summary>
        /// <param name="data">The data to be parsed.</param>
        /// <param name="foundIndex">The index in the string where the data located in start from.</param>
        /// <param name="foundLength">The length of the data located.</param>
        /// <returns>An object containing the weight and units if any of the response was found to be valid, <c>null</c> if otherwise.</returns>
        protected override Weight ParseStableWeight(string data, ref int foundIndex, ref int foundLength, out Weight netWeight, out Weight grossWeight, out Weight tareWeight)
        {
            // The outputs are read back from the properties ParseData just set, and all are null
            // when the response did not match.
            ParseData(data, this.ExtendedStableWeightResponsePattern, MatchWeightGroup, ref foundIndex, ref foundLength);
            netWeight = this.NetWeight;
            tareWeight = this.TareWeight;
            grossWeight = GrossWeight;
            return Weight;
        }

        /// <summary>
        /// Parses an immediate response from the data.  Uses ImmediateWeightResponsePattern to obtain an immediate response from data.
        /// </summary>
        /// <param name="data">The data to be parsed.</param>
        /// <param name="foundIndex">The index in the string where the data located in start from.</param>
        /// <param name="foundLength">The length of the data located.</param>
        /// <returns>An object containing the weight and units if any of the response was found to be valid, <c>null</c> if otherwise.</returns>
        protected override Weight ParseImmediateWeight(string data, ref int foundIndex, ref int foundLength, out Weight netWeight, out Weight grossWeight, out Weight tareWeight)
        {
            ParseData(data, this.ExtendedImmediateWeightResponsePattern, MatchWeightGroup, ref foundIndex, ref foundLength);
            netWeight = this.NetWeight;
            tareWeight = this.TareWeight;
            grossWeight = GrossWeight;
            return Weight;
        }

        /// <summary>
        /// Parses an acquired tare weight response from the data.  Uses GetTareWeightResponsePattern to obtain a tare weight response from data.
        /// </summary>
        /// <param name="data">The data to be parsed.</param>
        /// <param name="foundIndex">The index in the string where the data located in start from.</param>
        /// <param name="foundLength">The length of the data located.</param>
        /// <returns>An object containing the tare weight and units if any of the response was found to be valid, <c>null</c> if otherwise.</returns>
        protected override Weight ParseTareWeight(string data, ref int foundIndex, ref int foundLength, out Weight netWeight, out Weight grossWeight, out Weight tareWeight)
        {
            ParseData(data, this.ExtendedGetTareWeightResponsePattern, MatchWeightGroup, ref foundIndex, ref foundLength);
            netWeight = this.NetWeight;
            tareWeight = this.TareWeight;
            grossWeight = GrossWeight;
            return Weight;
        }

        #endregion Weight


        protected override bool? ParseTareAcknowledgment(string data, ref int foundIndex, ref int foundLength)
        {
            // The raw TareResponsePattern is used, so predefined placeholders in it are not
            // expanded. Result stays null when nothing matched; otherwise it tells whether the
            // response lacked an Error group.
            ParseData(data, TareResponsePattern, MatchTareGroup, ref foundIndex, ref foundLength);
            return Result;
        }

        /// <summary>
        /// Parses the data according to the response pattern and MatchGroup method.
        /// </summary>
        /// <param name="data">The data to be parsed.</param>
        /// <param name="responsePattern">The response pattern.</param>
        /// <param name="matchGroupDelegate">The match group delegate.</param>
        /// <param name="foundIndex">The index in the string where the data located in start from.</param>
        /// <param name="foundLength">The length of the data located.</param>
        protected virtual void ParseData(string data, string responsePattern, MatchGroupDelegate matchGroupDelegate,
                                                ref int foundIndex, ref int foundLength)
        {
            this.Weight = null;
            this.NetWeight = null;
            this.GrossWeight = null;
            this.TareWeight = null;
            this.Result = null;
            // Every output is cleared before matching, so a failed or empty parse never leaves
            // values from the previous response behind. The keys are copied to a list because the
            // dictionary is written while they are walked.
            foreach (string key in new List<string>(GroupsToMatch.Keys))
            {
                GroupsToMatch[key] = null;
            }
            // Null or empty data skips matching entirely and leaves all weights, Result and groups
            // null. Non-empty data needs a non-null responsePattern, because the Regex constructor
            // throws on null.
            if (!string.IsNullOrEmpty(data))
            {
                Regex matcher = new Regex(responsePattern);
                MatchCollection matches = matcher.Matches(data);
                if (matches != null && matches.Count > 0)
                {
                    // Only the last match is used, so when a buffer holds several responses the
                    // newest one wins. foundIndex and foundLength keep their incoming values when
                    // nothing matches.
                    Match match = matches[matches.Count - 1];
                    foundIndex = match.Index;
                    foundLength = match.Length;
                    // A key naming a group the pattern does not declare still gets a Group whose
                    // Success is false. After a match every value here is therefore non-null;
                    // values are null only before a match or when nothing matched.
                    foreach (string key in new List<string>(GroupsToMatch.Keys))
                    {
                        GroupsToMatch[key] = match.Groups[key];
                    }
                    // The delegate runs after GroupsToMatch is filled, so it may query
                    // IsGroupSuccessful for this match.
                    matchGroupDelegate(match);
                }
            }
        }

        /// <summary>
        /// Parses the matched group to determine the weight and units in the response.
        /// </summary>
        /// <param name="match">Regular Expression Matched Group Obtained By ProcessData.</param>
        protected virtual void MatchWeightGroup(Match match)
        {
            // The event arguments are built only when DataParsed has subscribers. Otherwise null
            // is passed down and the raw text of the parse is not collected.
            DataParsedEventArgs e = null;
            if (!IsDataParsedEventNull())
            {
                e = new DataParsedEventArgs();
            }
            // All four weights come from the same match. Each is null unless its own Weight group,
            // or its pound and ounce pair, matched.
            this.Weight = MatchWeightGroup(match, match.Groups[Generic.SignFieldName], match.Groups[Generic.WeightFieldName], match.Groups[Generic.WholeValueFieldName], match.Groups[Generic.NumeratorFieldName], match.Groups[Generic.DenominatorFieldName], match.Groups[Generic.PoundValueFieldName], match.Groups[Generic.OunceValueFieldName], match.Groups[Generic.OunceWholeValueFieldName], match.Groups[Generic.OunceNumeratorFieldName], match.Groups[Generic.OunceDenominatorFieldName], match.Groups[Generic.StableFieldName], match.Groups[Generic.UnstableFieldName], Generic.UnitFields, (e != null ? e.Weight : null));
            this.NetWeight = MatchWeightGroup(match, match.Groups[Generic.NetSignFieldName], match.Groups[Generic.NetWeightFieldName], match.Groups[Generic.NetWholeValueFieldName], match.Groups[Generic.NetNumeratorFieldName], match.Groups[Generic.NetDenominatorFieldName], match.Groups[Generic.NetPoundValueFieldName], match.Groups[Generic.NetOunceValueFieldName], match.Groups[Generic.NetOunceWholeValueFieldName], match.Groups[Generic.NetOunceNumeratorFieldName], match.Groups[Generic.NetOunceDenominatorFieldName], match.Groups[Generic.NetStableFieldName], match.Groups[Generic.NetUnstableFieldName], Generic.NetUnitFields, (e != null ? e.NetWeight : null));
            this.GrossWeight = MatchWeightGroup(match, match.Groups[Generic.GrossSignFieldName], match.Groups[Generic.GrossWeightFieldName], match.Groups[Generic.GrossWholeValueFieldName], match.Groups[Generic.GrossNumeratorFieldName], match.Groups[Generic.GrossDenominatorFieldName], match.Groups[Generic.GrossPoundValueFieldName], match.Groups[Generic.GrossOunceValueFieldName], match.Groups[Generic.GrossOunceWholeValueFieldName], match.Groups[Generic.GrossOunceNumeratorFieldName], match.Groups[Generic.GrossOunceDenominatorFieldName], match.Groups[Generic.GrossStableFieldName], match.Groups[Generic.GrossUnstableFieldName], Generic.GrossUnitFields, (e != null ? e.GrossWeight : null));
            this.TareWeight = MatchWeightGroup(match, match.Groups[Generic.TareSignFieldName], match.Groups[Generic.TareWeightFieldName], match.Groups[Generic.TareWholeValueFieldName], match.Groups[Generic.TareNumeratorFieldName], match.Groups[Generic.TareDenominatorFieldName], match.Groups[Generic.TarePoundValueFieldName], match.Groups[Generic.TareOunceValueFieldName], match.Groups[Generic.TareOunceWholeValueFieldName], match.Groups[Generic.TareOunceNumeratorFieldName], match.Groups[Generic.TareOunceDenominatorFieldName], match.Groups[Generic.TareStableFieldName], match.Groups[Generic.TareUnstableFieldName], Generic.TareUnitFields, (e != null ? e.TareWeight : null));

            // The event fires once, after all four weights are set, so handlers see the complete
            // set.
            if (e != null)
            {
                InvokeDataParsed(e);
            }
        }

        private Weight MatchWeightGroup(Match match, Group signGroup, Group weightGroup, Group wholeValueGroup, Group numeratorGroup, Group denominatorGroup, Group poundValueGroup, Group ounceValueGroup, Group ounceWholeValueGroup, Group ounceNumeratorGroup, Group ounceDenominatorGroup, Group stableGroup, Group unstableGroup, UnitField[] unitFields, ParsedWeightData parsedWeightData)
        {
            Weight weight = null;
            Weight.WeightUnits units = Weight.WeightUnits.Unknown;
            string error = "";
            if (weightGroup.Success)
            {
                if (parsedWeightData != null)
                {
                    parsedWeightData.Weight = weightGroup.Value;
                }
                // Unit groups are tested in array order and the first successful one wins, so the
                // order in CreateUnitFields decides between two groups that both matched.
                foreach (UnitField unitField in unitFields)
                {
                    if (match.Groups[unitField.Name].Success)
                    {
                        units = unitField.Unit;
                        if (parsedWeightData != null)
                        {
                            parsedWeightData.Units = match.Groups[unitField.Name].Value;
                        }
                        break;
                    }
                }
                // With FromScale the reading must carry its own unit. With a configured unit, a
                // reading without a unit takes the configured one, and a reading in a different
                // unit is rejected with an error rather than converted.
                if (this.CurrentUnit == Weight.WeightUnits.FromScale)
                {
                    if (units == Weight.WeightUnits.Unknown)
                    {
                        error = Properties.Resources.IdsNoUnitsReportedError;
                    }
                }
                else if (units == Weight.WeightUnits.Unknown)
                {
                    // Assume what is configured...
                    units = this.CurrentUnit;
                }
                else if (this.CurrentUnit != units)
                {
                    error = string.Format(Properties.Resources.IdsUnitsDontMatchScaleSettingsError, Weight.GetLocalizedUnitName(units), Weight.GetLocalizedUnitName(this.CurrentUnit));
                }
                // Any unit error leaves the weight null; the error text reaches listeners only
                // through parsedWeightData.
                if (error.Length == 0)
                {
                    try
                    {
                        // When the pattern declares and matches whole, numerator or denominator
                        // groups, they take precedence over the decimal Weight text.
                        weight = ParseFractionalWeight(signGroup, wholeValueGroup, numeratorGroup, denominatorGroup, units);
                        if (weight == null)
                        {
                            // Commas are turned into periods so readings with a decimal comma
                            // parse under the US format. A parse failure is swallowed below and
                            // yields a null weight without an error message.
                            weight = new Weight(double.Parse(weightGroup.Value.Replace(',', '.'), ProtocolBase.USNumberFormatInfo)
                                            * (signGroup.Success ? -1 : 1), units);
                        }
                    }
                    catch { /* error without weight is enough... */ }
                }
            }
            else if (poundValueGroup != null && poundValueGroup.Success && ounceValueGroup != null && ounceValueGroup.Success)
            {
                if (parsedWeightData != null)
                {
                    parsedWeightData.Weight = poundValueGroup.Value + "/" + ounceValueGroup.Value;
                    parsedWeightData.Units = Properties.Resources.WeightName_Pounds + "/" + Properties.Resources.WeightName_Ounces;
                }
                // A pounds and ounces reading is accepted only when the unit comes from the scale.
                // With any configured unit it produces a mismatch error and no weight.
                if (this.CurrentUnit == Weight.WeightUnits.FromScale)
                {
                    try
                    {
                        Weight ounceWeight = ParseFractionalWeight(signGroup, ounceWholeValueGroup, ounceNumeratorGroup, ounceDenominatorGroup, Weight.WeightUnits.Ounces);
                        // Pounds are scaled to ounces, and the result is always in ounces: "2 lb
                        // 3.5 oz" gives 2 * 16 + 3.5 = 35.5 oz.
                        double pounds = double.Parse(poundValueGroup.Value.Replace(',', '.'), ProtocolBase.USNumberFormatInfo) * 16;
                        if (ounceWeight != null)
                        {
                            // ParseFractionalWeight has already applied the sign to the ounce
                            // value, so only its magnitude is added here. The sign is then applied
                            // once to the total, so "-1 lb 4 oz" gives -(16 + 4) = -20 oz.
                            pounds += Math.Abs(ounceWeight.Value);
                        }
                        else
                        {
                            pounds += double.Parse(ounceValueGroup.Value.Replace(',', '.'), ProtocolBase.USNumberFormatInfo);
                        }
                        // The predefined pattern uses one sign group for both the pound and the
                        // ounce position, so a minus before either one negates the whole weight.
                        weight = new Weight(pounds * (signGroup.Success ? -1 : 1), Weight.WeightUnits.Ounces);
                    }
                    catch { /* error without weight is enough... */ }
                }
                else
                {
                    error = string.Format(Properties.Resources.IdsUnitsDontMatchScaleSettingsError, Properties.Resources.WeightName_Pounds + "/" + Properties.Resources.WeightName_Ounces, Weight.GetLocalizedUnitName(this.CurrentUnit));
                }
            }
            // The raw sign, the stability flags and the error text are recorded even when no
            // weight was produced.
            if (parsedWeightData != null)
            {
                if (signGroup.Success)
                {
                    parsedWeightData.Sign = signGroup.Value;
                }
                if (stableGroup.Success)
                {
                    parsedWeightData.StabilityFlag = stableGroup.Value;
                }
                if (unstableGroup.Success)
                {
                    parsedWeightData.UnstableFlag = unstableGroup.Value;
                }
                if (error.Length != 0)
                {
                    parsedWeightData.WeightError = error;
                }
            }
            return weight;
        }

        /// <summary>
        /// Returns null when neither the whole nor the numerator group matched, which tells the
        /// caller to fall back to the decimal value. A missing whole part counts as 0 and a missing
        /// denominator as 1, so "3 1/4" gives 3.25, and with a sign -3.25.
        /// </summary>
        private Weight ParseFractionalWeight(Group signGroup, Group wholeValueGroup, Group numeratorGroup, Group denominatorGroup, Weight.WeightUnits units)
        {
            Weight weight = null;
            if (wholeValueGroup.Success || numeratorGroup.Success)
            {
                double wholeValue = 0;
                double numerator = 0;
                double denominator = 1;
                if (wholeValueGroup.Success)
                {
                    // int.Parse throws on non-digits or on values beyond Int32, and callers catch
                    // this and report no weight. Parsing here uses the current culture.
                    wholeValue = int.Parse(wholeValueGroup.Value);
                }
                if (numeratorGroup.Success)
                {
                    numerator = int.Parse(numeratorGroup.Value);
                }
                if (denominatorGroup.Success)
                {
                    denominator = int.Parse(denominatorGroup.Value);
                }
                // The arithmetic is in double, so a denominator of 0 yields infinity or NaN rather
                // than an exception.
                weight = new Weight((wholeValue + numerator / denominator) * (signGroup.Success ? -1 : 1), units);
            }
            return weight;
        }

        /// <summary>
        /// Parses the matched group to validate if the response denoted tared or not.
        /// </summary>
        /// <param name="match">Regular Expression Matched Group Obtained By ProcessData.</param>
        protected void MatchTareGroup(Match match)
        {
            // A successful Error group marks the tare as refused; a match without it counts as
            // acknowledged.
            if (IsGroupSuccessful(ErrorFieldName))
            {
                this.Result = false;
            }
            else
            {
                this.Result = true;
            }
        }

        #endregion Protected methods

        #endregion Parsers

        #region ICloneable Members

		public override object Clone()
		{
			Generic target = null;
			return Clone(ref target);
		}

		/// <summary>
		/// Subclasses pass their own new instance so the base state is copied into it; a null dst
		/// creates a plain Generic. Only base state is copied here, and GroupsToMatch starts with
		/// the constructor's keys.
		/// </summary>
		protected object Clone(ref Generic dst)
		{
			if (dst == null)
			{
				dst = new Generic(this.Name);
			}
			// The base method takes a ref TextProtocol, so the reference goes through a variable
			// of that type.
			TextProtocol temp = dst;
			base.Clone(ref temp);

			return dst;
		}

		#endregion
	}
}

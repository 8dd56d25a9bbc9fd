/*
 * Weight value with units, serialized as Value and Units elements. Its arithmetic combines values
 * only, and it can look up localized unit names.
 */
namespace Seagull.Scales
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using Seagull.Scales.Properties;

    /// <summary>A weight value with its units, as read from a scale.</summary>
    [Serializable, XmlType(AnonymousType = true), DesignerCategory("code")]
    public class Weight
    {
        /// <summary>The units a scale can report.</summary>
        public enum WeightUnits
        {
            /// <summary>
            /// First member, with value 0, so the Units of a Weight made by the parameterless
            /// constructor holds FromScale until it is set.
            /// </summary>
            FromScale,
            Unknown,
            Grams,
            Kilograms,
            Pounds,
            Milligrams,
            Carats,
            Newton,
            Ounces,
            TroyOunces,
            Grain,
            Pennyweights,
            TaelHongKong,
            TaelSingapore,
            TaelTaiwan,
            Momme,
            Tical,
            Tola,
            Tons,
            LongTons,
            MicroGrams,
            Mesghal,
            Baht,
            MetricTons,
            Drams
        }

        /// <summary>Constructor for the XmlSerializer</summary>
        public Weight()
        {
        }

        public Weight(double value, WeightUnits units)
        {
            Value = value;
            Units = units;
        }

        public Weight(Weight weight)
            : this(weight.Value, weight.Units)
        {
        }

        [XmlElement("Value")]
        public double Value { get; set; }

        [XmlElement("Units")]
        public WeightUnits Units { get; set; }

        /// <summary>Adds a weight to this one.</summary>
        public void Add(Weight weight)
        {
            // Only the value changes: the argument's units are neither checked nor converted, and
            // this weight keeps its own units.
            Value += weight.Value;
        }

        /// <summary>Subtracts a weight from this one.</summary>
        public void Subtract(Weight weight)
        {
            Value -= weight.Value;
        }

        public static Weight operator +(Weight left, Weight right)
        {
            // Builds a new Weight in the left operand's units; e.g. 1.5 + 0.25 gives 1.75 in
            // left.Units, whatever right.Units is.
            return new Weight(left.Value + right.Value, left.Units);
        }

        public static Weight operator -(Weight left, Weight right)
        {
            return new Weight(left.Value - right.Value, left.Units);
        }

        /// <summary>Gets the name of the units in the current UI language.</summary>
        public static string GetLocalizedUnitName(WeightUnits units)
        {
            // Other units use a key built from the enum name, e.g. WeightName_Kilograms.
            // MicroGrams would build WeightName_MicroGrams, so its name is read through the
            // WeightName_Micrograms property instead.
            string name = units == WeightUnits.MicroGrams ? Resources.WeightName_Micrograms : Resources.ResourceManager.GetString("WeightName_" + units, Resources.Culture);
            // GetString gives null for a missing key, so a unit without a resource shows its enum
            // name.
            return name ?? units.ToString();
        }
    }
}

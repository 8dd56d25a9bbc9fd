/*
 * Gives the Generic base the Mettler Toledo PS60 protocol: a one-byte stable-weight command and a
 * pattern for its reply. No immediate command is set here.
 */
using System.Diagnostics;

namespace Seagull.Scales
{
    public class ToledoPS60 : Generic
    {
        #region Constructor

        public ToledoPS60()
            : base("Mettler Toledo PS60")
        {
            StableWeightCommand = new byte[] { (byte)87 };
            StableWeightResponsePattern = pattern;
        }

        #endregion
        #region Implementation of IComparable,IClonable and InheritsFrom

        public override object Clone()
        {
            ToledoPS60 clone = null;

            return GenericClone(ref clone);
        }

        #endregion

        #region Support for test/debug

        [Conditional("DEBUG")]
        protected void TestProtocol()
        {
            CurrentUnit = Weight.WeightUnits.Pounds;
            CurrentUnit = Weight.WeightUnits.Ounces;
            CurrentUnit = Weight.WeightUnits.FromScale;
        }

        #endregion

        #region Private members

        /// <summary>
        /// Matches STX, an unsigned number with an optional leading dot, then CR, with no unit
        /// group; for example, STX "1.25" CR gives Weight 1.25.
        /// </summary>
        private const string pattern = @"\x02(?:(?<Weight>\.?\d+(?:\x2E\d+)?))\x0D";

        #endregion
    }
}

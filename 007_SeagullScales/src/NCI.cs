/*
 * Gives the Generic base the NCI protocol: one immediate-weight command plus a regular expression
 * that extracts weight, unit, error runs and a status line from the reply.
 */
using System.Diagnostics;

namespace Seagull.Scales
{
    public class NCI : Generic
    {
        #region Constructor

        public NCI()
            : base("NCI")
        {
            ImmediateWeightCommand = new[] {(byte) 'W', (byte) 13};
            ImmediateWeightResponsePattern = pattern;
        }

        #endregion
        #region Implementation of IComparable,IClonable and InheritsFrom

        public override object Clone()
        {
            NCI clone = null;

            return GenericClone(ref clone);
        }

        #endregion

        #region Support for test/debug
        [Conditional("DEBUG")]
        protected void TestProtocol()
        {
        }
        #endregion

        #region Private members

        private const string ZeroingErrorFieldName = "ZeroingError";
        private const string OverCapacityFieldName = "OverCapacity";
        private const string UnderCapacityFieldName = "UnderCapacity";

        /// <summary>
        /// Reply: LF, then either a number with a unit or a run of '-', '^' or '_' (the three error
        /// groups), then CR, LF, status text, CR, ETX. For example, LF "0.45kg" CR LF status CR ETX
        /// gives Weight 0.45 and unit kg.
        /// </summary>
        private const string pattern =
            @"(?:\x0A(?:(?:(?<Weight>\.?\d+(?:\x2E\d+)?)(?<Units>(?<mg>mg)|(?<g> g)|(?<kg>kg)|(?<dwt>dwt)|(?<ct>ct)|(?<oz>oz)|(?<ozt>ozt)|(?<Grain>gr)|(?<TaelHK>TL)|(?<Momme>mo)|(?<lb>lb)|(?<Newton> N)|(?<Tical>tical)|(?<Tola>tola)))|(?<ZeroingError>-+)|(?<OverCapacity>\x5E+)|(?<UnderCapacity>_+))\x0D)(?:\x0A(?<Status>[^\x0A\x0D\x03]+)\r)(?:\x03)";

        #endregion
    }
}

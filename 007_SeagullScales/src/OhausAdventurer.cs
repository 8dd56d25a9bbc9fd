/*
 * Gives the Generic base the Ohaus Adventurer protocol: separate immediate and stable weight
 * commands, both answered in the format that one shared pattern matches.
 */
using System.Diagnostics;

namespace Seagull.Scales
{
    public class OhausAdventurer : Generic
    {
        #region Constructor

        public OhausAdventurer() : this("Ohaus Adventurer")
        {
        }

        /// <summary>
        /// Protected so that derived models can reuse these commands and this pattern under their
        /// own name.
        /// </summary>
        protected OhausAdventurer(string name) : base(name)
        {
            ImmediateWeightCommand = new byte[] {(byte) 'O', (byte) 'S', 13, 10};
            StableWeightCommand = new byte[] {(byte) '1', (byte) 'S', 13, 10};
            StableWeightResponsePattern = pattern;
            ImmediateWeightResponsePattern = pattern;
        }
        #endregion

        #region Implementation of IComparable, IClonable and InheritsFrom

        public override object Clone()
        {
            OhausAdventurer clone = null;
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

        /// <summary>
        /// Matches a signed number and a unit, or ES for an error, ending in CR LF; "-12.5g" gives
        /// Weight -12.5 and unit g.
        /// </summary>
        private const string pattern =
            @"(?:(?:(?<Weight>-?\d+(?:\x2E\d+)?)(?<Units>(?<mg>mg)|(?<g>g)|(?<kg>kg)|(?<ct>ct)|(?<lb>lb)|(?<Newton>N)|(?<oz>oz)|(?<ozt>oz t)|(?<Grain>GN)|(?<dwt>dwt)|(?<TaelHK>tael)|(?<Momme>mo))|(?<Error>ES)))(?:\x0D\x0A)";

        #endregion
    }
}

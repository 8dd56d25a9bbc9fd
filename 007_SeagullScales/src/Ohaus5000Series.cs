namespace Seagull.Scales
{
    using System.Diagnostics;


    /// <summary>Decodes Ohaus 5000 Series messages.  If string doesn't match pattern, stream is parsed for a new Ohaus 5000 Series message.
    /// To lock on a sequence, three messages are required.  When the last matching
    /// message is valid, it's saved to make parsing faster the next time.</summary>
    public class Ohaus5000Series : Generic
    {
        /// <summary>Regular expression pattern that decodes Weight Message</summary>
        private const string normalPattern = @"(?:(?:(?<Sign>-)|\x20*|\+?)(?<Weight>\.?\d+(?:\x2E\d+)?)\x20+(?<Units>(?<kg>kg)|(?<lb>lb)|(?<g>g)|(?<oz>oz)|(?<MT>t))\x20?(?<Stable>\x3F)?)(?:\x0D\x0A)";

        /// <summary>Regular expression that decodes Pound - Ounce weight reading</summary>
        private const string PoundOunceWeightGroupPattern = @"(?<PoundOunce>(?<PoundValue>\d+):(?<OunceValue>\.?\d+(?:\x2E\d+)?)\x20+lb:oz)";

        /// <summary>Regular expression pattern that decodes Lb:Oz Weight Message</summary>
        private const string poundOuncePattern = @"(?:(?:(?<Sign>-)|\x20*|\+?)" + PoundOunceWeightGroupPattern + @"\x20?(?<Stable>\x3F)?)(?:\x0D\x0A)";

        // REFER v1.11 Indicators manual for Excellence 5000 and Explorer 7000 when debugging.
        /// <summary>Regular expression pattern that decodes Weight Message</summary>
        private const string pattern = normalPattern + "|" + poundOuncePattern;


        /// <summary>Constructor</summary>
        /// <remarks>Derived classes using other names.</remarks>
        public Ohaus5000Series() : this("Ohaus 5000 Series") { }

        /// <summary>Constructor providing device name</summary>
        /// <remarks>Users can rename scale interface.</remarks>
        protected Ohaus5000Series(string name)
            : base(name)
        {
            // Each command is two ASCII letters followed by CR LF.
            ImmediateWeightCommand = new byte[] { (byte)'I', (byte)'P', (byte)'\r', (byte)'\n' };

            // Immediate and stable replies share one pattern. It accepts either a single-unit
            // reading or a pounds:ounces reading such as "2:3.5 lb:oz". A '?' after the units is
            // captured in the group named Stable, and every reply must end in CR LF.
            ImmediateWeightResponsePattern = pattern;

            // This uses the same framing as the immediate command. It is the command sent when the
            // scale, not the PC, is asked for a stable reading.
            StableWeightCommand = new byte[] { (byte)'S', (byte)'P', (byte)'\r', (byte)'\n' };

            StableWeightResponsePattern = pattern;
        }

        #region ICloneable Members

        /// <summary>See <see cref="ICloneable.Clone" /></summary>
        /// <remarks>Supports cloning, which creates a new instance of a class with the same value as an existing instance.</remarks>
        public override object Clone() { Ohaus5000Series dst = null; return base.GenericClone(ref dst); }

        #endregion


        #region Test Routines

        /// <summary>Conditional compilation property to test protocol with known data</summary>
        [Conditional("DEBUG")]
        protected void TestProtocol()
        {
        }

        #endregion
    }
}

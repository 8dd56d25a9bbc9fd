namespace Seagull.Scales
{
    using System;
    using System.Diagnostics;


    /// <summary>Decodes Rice Lake 520 messages. If string doesn't match pattern, stream is parsed for a new Continuos messages. 
    /// To lock on a sequence, three messages are required. When the last matching message is valid, 
    /// it's saved to make parsing faster the next time.</summary>
    public class RiceLake520 : Generic 
    {
        /// <summary>Regular expression pattern that decodes Command Response Message</summary>
        private const string pattern = @"(?:(?:(?<Sign>-)|\x20*|\+?)(?<Weight>\.?\d+(?:\x2E\d+)?)\x20+(?<Units>(?<kg>kg)|(?<lb>lb)|(?<g>g)|(?<oz>oz)|(?<Ton>T)|(?<MT>t)|(?<Grain>GN)|(?<LongTon>LT)))(?:\x0D)";
        private string _scaleStringData = String.Empty;

        /// <summary>Constructor</summary>
        public RiceLake520() : base("Rice Lake EDP Commands")
        {
            // Every command ends in CR LF.
            ImmediateWeightCommand      = new byte[] { (byte)'X', (byte)'N', (byte)'\r', (byte)'\n' };
            TareCommand                 = new byte[] { (byte)'K', (byte)'T', (byte)'A', (byte)'R', (byte)'E', (byte)'\r', (byte)'\n' };
            ClearTareWeightCommand      = new byte[] { (byte)'K', (byte)'C', (byte)'L', (byte)'R', (byte)'T', (byte)'A', (byte)'R', (byte)'\r', (byte)'\n' };
            GetTareWeightCommand        = new byte[] { (byte)'X', (byte)'T', (byte)'\r', (byte)'\n' };
            // Immediate and tare replies use one pattern that requires a lone CR after the units,
            // as in " 12.5 lb\r". Units are case-sensitive: 'T' is Ton and 't' is MT.
            ImmediateWeightResponsePattern  = pattern;
            GetTareWeightResponsePattern    = pattern;
        }


        /// <summary>
        /// This defers parsing to Generic, then returns null whenever the ErrorFieldName group took
        /// part in the match, dropping the weight. The out weights keep whatever the base assigned.
        /// </summary>
        protected override Weight ParseImmediateWeight(string data, ref int foundIndex, ref int foundLength, out Weight netWeight, out Weight grossWeight, out Weight tareWeight)
        {
            Weight retValue = base.ParseImmediateWeight(data, ref foundIndex, ref foundLength, out netWeight, out grossWeight, out tareWeight);

            if (IsGroupSuccessful(ErrorFieldName))
            { return null; }

            return retValue;
        }

        #region ICloneable Members

        /// <summary>See <see cref="ICloneable.Clone" /></summary>
        /// <remarks>Supports cloning, which creates a new instance of a class with the same value as an existing instance.</remarks>
        public override object Clone() { RiceLake520 dst = null; return base.GenericClone(ref dst); }
        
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

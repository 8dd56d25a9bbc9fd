namespace Seagull.Scales
{
	using System;
	using System.Diagnostics;

	/// <summary>Decodes OhausVoyager messages.  If string doesn't match pattern, stream is parsed for a new OhausVoyager message.
	/// To lock on a sequence, three messages are required.  When the last matching
	/// message is valid, it's saved to make parsing faster the next time.</summary>
	public class OhausVoyager : Generic
	{
		/// <summary>Regular expression pattern that decodes Print Message</summary>
		private const string pattern = @"(?:(?<Weight>-?\d+(?:\x2E\d+)?)" +
                                            @"(?<Units>(?<mg>mg)" +
                                                     @"|(?<g>g)" +
                                                     @"|(?<kg>kg)" +
                                                     @"|(?<dwt>dwt)" +
                                                     @"|(?<ct>ct)" +
                                                     @"|(?<oz>oz)" +
                                                     @"|(?<ozt>oz t)" +
                                                     @"|(?<Grain>GN)" +
                                                     @"|(?<TaelHK>tael)" +
                                                     @"|(?<Momme>momme)" +	
                                                     @"|(?<lb>lb)" +
                                                     @"|(?<Newton>N))" +
                                                     @"(?<Stable>\x20|\x3F))(?:\x0D\x0A)";

        
		/// <summary>Constructor</summary>
		public OhausVoyager() : base("Ohaus Voyager")
		{
			// This is the only command set, so readings are obtained through the immediate path
			// alone.
			ImmediateWeightCommand  = new byte[] { (byte)'P', (byte)'\r', (byte)'\n' };

            // The units follow the number with no space, and a space or '?' precedes CR LF, as in
            // "12.50g \r\n". Because 'oz' is tried before 'oz t', an "oz t" reading matches only
            // after the regex backtracks, when the space after "oz" is not followed by CR LF.
            ImmediateWeightResponsePattern  = pattern;
		}

        #region ICloneable Members

        /// <summary>See <see cref="ICloneable.Clone" /></summary>
        /// <remarks>Supports cloning, which creates a new instance of a class with the same value as an existing instance.</remarks>
        public override object Clone() { OhausVoyager dst = null; return base.GenericClone(ref dst); }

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

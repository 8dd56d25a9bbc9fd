namespace Seagull.Scales
{
	using System;
	using System.Diagnostics;


	/// <summary>Decodes Continuos messages. If string doesn't match pattern, stream is parsed for a new Continuos messages. 
	/// To lock on a sequence, three messages are required. When the last matching message is valid, 
	/// it's saved to make parsing faster the next time.</summary>
	public class OhausCHBxAS20 : Generic
	{
		/// <summary>Name of group element containing Identification Number</summary>
		private const string AdrFieldName = "Adr";

		/// <summary>Regular expression pattern that decodes Command Response Message</summary>
		private const string pattern = @"(?:(?<Weight>-?\d+(?:\x2E\d+)?)\x20(?:(?<kg>kg)|(?<lb>lb))\x20(?<NetStatus>[NG])(?:(?<Stable>\x20)|\x3F))(?<Adr>\d{2})(?:\x0D\x0A)";
        
        
		/// <summary>Constructor</summary>
		public OhausCHBxAS20()
			: base("Ohaus CHBxAS20")
		{
			// This is the only command the constructor sets, so no stable or tare command is
			// defined for this protocol.
			ImmediateWeightCommand = new byte[] { (byte)'P', (byte)'\r', (byte)'\n' };

			// A reply carries the weight, kg or lb, an N or G in NetStatus, then a space (captured
			// as Stable) or '?', then a two-digit Adr field before CR LF. For example, "12.5 kg G
			// 03\r\n" gives Weight 12.5, NetStatus G and Adr 03.
			ImmediateWeightResponsePattern = pattern;
		}


        #region ICloneable Members

        /// <summary>See <see cref="ICloneable.Clone" /></summary>
        /// <remarks>Supports cloning, which creates a new instance of a class with the same value as an existing instance.</remarks>
        public override object Clone() { OhausCHBxAS20 dst = null; return base.GenericClone(ref dst); }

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

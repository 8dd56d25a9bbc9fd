namespace Seagull.Repository
{
	public class ConnectionSettings
	{
		/// <summary>
		/// Creates a new instance of the ConnectionSettings class.
		/// </summary>
		public ConnectionSettings()
		{
			// Both start at -1 as the unset state. For TimeOut, -1 is Timeout.Infinite, so a new
			// instance has no connection timeout.
			TimeOut = -1;
			Port = -1;
		}

		/// <summary>
		/// The hostname of the server.
		/// </summary>
		public string Server { get; set; } = null;

		/// <summary>
		/// Gets or sets the port to connect to.
		/// </summary>
		public int Port { get; set; }

		/// <summary>
		/// Gets or sets whether to use a secure connection over SSL/TSL if possible.
		/// </summary>
		public bool UseSecureConnectionIfPossible { get; set; } = false;

		/// <summary>
		/// Gets or sets whether to verify the certificate revocation list.
		/// </summary>
		public bool CheckCRL { get; set; }

		/// <summary>
		/// Gets or sets whether to check the integrity over online certificate status protocol (OCSP).
		/// </summary>
		public bool CheckOCSP { get; set; }

		/// <summary>
		/// Gets or sets the connection timeout in seconds.
		/// </summary>
		/// <remarks>
		/// <para>To disable the timeout set the timeout interval to Timeout.Infinite (-1).</para>
		/// </remarks>
		public int TimeOut { get; set; }

		/// <summary>
		/// Gets or sets whether the connection will be established in passive mode.
		/// </summary>
		public bool PassiveMode { get; set; } = false;

		/// <summary>
		/// MemberwiseClone is a shallow copy. Every member shown is a value type or an immutable
		/// string, so the clone shares no mutable state with the original.
		/// </summary>
		public ConnectionSettings Clone()
		{
			var clone = MemberwiseClone() as ConnectionSettings;
			return clone;
		}
	}
}

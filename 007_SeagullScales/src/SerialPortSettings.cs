namespace Seagull.Scales
{
	using System;
	using System.Xml.Serialization;
	using System.Diagnostics;
	using System.ComponentModel;
	using System.IO.Ports;

	/// <summary>Contains port settings for connecting to serial ports (e.g. COM1)</summary>
	/// <remarks>
	/// <para>An instance of this class is typically supplied as the port settings of a 
	/// <see cref="Seagull.Scales.ScaleDefinition" />, which is passed to the 
	/// <see cref="Seagull.Scales.ScaleCommunicator.StartConnection" />
	/// method to connect to a scale.
	/// </para>
	/// <para>
	/// This class is derived from the <see cref="Seagull.Scales.PortSettings" />class.
	/// </para></remarks>
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(AnonymousType = true)]
	public sealed class SerialPortSettings : PortSettings
	{
		/// <summary>
		/// The default value is Parity.None, so a new instance starts at 9600 baud, 8 data bits, no
		/// parity, one stop bit and XOn/XOff.
		/// </summary>
		private Parity _parity;
		private int _baudRate = 9600;
		private int _dataBits = 8;
		private StopBits _stopBits = StopBits.One;
		private Handshake _handshake = Handshake.XOnXOff;
        
		/// <summary>Initializes a new instance of the <see cref="SerialPortSettings" /> class with its port name set to "COM1"</summary>
		public SerialPortSettings()
		{
			// Assigned through the base property, so the default port name follows whatever rules
			// PortSettings applies to PortName.
			this.PortName = "COM1";
		}
        
		/// <summary>Initializes a new instance of the <see cref="SerialPortSettings" /> class and sets its port name</summary>
		/// <param name="portName">Serial port name (e.g. COM1)</param>
		public SerialPortSettings(string portName)
		{
			this.PortName = portName;
		}

		/// <summary>Initializes a new instance of the <see cref="SerialPortSettings" /> class and sets its properties to the specified values.</summary>
		/// <param name="portName">Serial port name (e.g. COM1)</param>
		/// <param name="baudRate">Baud rate</param>
		/// <param name="dataBits">Number of data bits</param>
		/// <param name="parity">Parity value</param>
		/// <param name="stopBits">Number of stop bits</param>
		/// <param name="handshake">Hand shake value</param>
		public SerialPortSettings(string portName, int baudRate, int dataBits, Parity parity, StopBits stopBits, Handshake handshake)
		{
			// Fields are set directly here, so IsModified is not raised by construction.
			this.PortName = portName;
			this._baudRate = baudRate;
			this._dataBits = dataBits;
			this._parity = parity;
			this._stopBits = stopBits;
			this._handshake = handshake;
		}

		/// <summary>Gets or sets the baud rate</summary>
		[XmlElement("BaudRate")]
		public int BaudRate
		{
			get
			{
				return this._baudRate;
			}
			set
			{
				// IsModified is set only on a real change; writing the same value leaves it alone.
				if ((this._baudRate != value))
				{
					this._baudRate = value;
					this.IsModified = true;
				}
			}
		}

		/// <summary>Gets or sets the data bits</summary>
		[XmlElement("DataBits")]
		public int DataBits
		{
			get
			{
				return this._dataBits;
			}
			set
			{
				if ((this._dataBits != value))
				{
					this._dataBits = value;
					this.IsModified = true;
				}
			}
		}

		/// <summary>Gets or sets the parity</summary>
		[XmlElement("Parity")]
		public Parity Parity
		{
			get
			{
				return this._parity;
			}
			set
			{
				if ((this._parity != value))
				{
					this._parity = value;
					this.IsModified = true;
				}
			}
		}
        
		/// <summary>Gets or sets the stop bits</summary>
		[XmlElement("StopBits")]
		public StopBits StopBits
		{
			get
			{
				return this._stopBits;
			}
			set
			{
				if ((this._stopBits != value))
				{
					this._stopBits = value;
					this.IsModified = true;
				}
			}
		}
        
		/// <summary>Gets or sets the handshake</summary>
		[XmlElement("Handshake")]
		public Handshake Handshake
		{
			get
			{
				return this._handshake;
			}
			set
			{
				if ((this._handshake != value))
				{
					this._handshake = value;
					this.IsModified = true;
				}
			}
		}
        
		/// <summary>Duplicates the instance</summary>
		/// <returns>A copy of the current instance</returns>
		public override object Clone()
		{
			// Every field here is a value type or a string, so the shallow copy can be changed
			// without affecting the original, and it keeps the same IsModified state.
			return this.MemberwiseClone();
		}
	}
}

/*
 * Describes a scale protocol as data plus parsing hooks. The data is byte-array commands to send
 * to the scale and string response patterns, both round-tripped through XML serialization, with
 * the Has* properties reporting which of them are set (non-null). Subclasses override the Parse*
 * and stability methods to turn inbound bytes into Weight values, and can raise DataParsed through
 * InvokeDataParsed. Cloning copies each non-null command array into a new array, along with the
 * patterns, units and BuiltIn flag; subclasses pass their own pre-created instance into the
 * protected Clone so this class fills in the shared fields. The debug-only TestData helpers encode
 * a sample string as ASCII, run it through the parse methods and compare the result with an
 * expected weight and stability.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Globalization;

namespace Seagull.Scales
{
	[Serializable()]
	[XmlType(AnonymousType=true)]
	[DesignerCategory("code")]
	public class ProtocolBase : IScale, ICloneable
	{
		/// <summary>
		/// Returns a NumberFormatInfo that represent the number format for the U.S. english culture.
		/// </summary>
		public static NumberFormatInfo USNumberFormatInfo = new CultureInfo("en-US", false).NumberFormat;

		/// <summary>
		/// Expected stability outcome for TestData: Ignore skips the check, Stable requires
		/// IsLastParsedWeightStable to return true, and Unstable requires it to return false.
		/// </summary>
		public enum Stability
		{
			Ignore = 0,
			Stable = 1,
			Unstable = 2,
		}

		/// <summary>
		/// Backing delegate for DataParsed; it is changed only by the lock-free add and remove
		/// accessors below and read by IsDataParsedEventNull and InvokeDataParsed.
		/// </summary>
		private EventHandler<DataParsedEventArgs> _dataParsedEvent;
		private string _name = string.Empty;

		/// <summary>
		/// Both units start as FromScale; DefaultUnit is written to XML, while CurrentUnit is
		/// marked XmlIgnore and so is not.
		/// </summary>
		private Weight.WeightUnits m_currentUnit = Weight.WeightUnits.FromScale;
		private Weight.WeightUnits m_defaultUnit = Weight.WeightUnits.FromScale;
		public ProtocolBase(string name)
		{
			this.Name = name;
		}

		/// <summary>
		/// Not persisted to XML, but Clone copies it.
		/// </summary>
		[XmlIgnore()]
		public bool BuiltIn { get; set; }

		#region Command Properties

		[XmlElement("Name")]
		public string Name
		{
			get { return _name; }
			// Null is stored as an empty string, so Name and ToString never return null.
			set { _name = value ?? string.Empty; }
		}

		/// <summary>
		/// Each command serializes as an array of unqualified Byte elements. A null array means the
		/// protocol has no such command, which is exactly what the Has* properties below test.
		/// </summary>
		[XmlArrayItem("Byte", typeof(byte), Form=XmlSchemaForm.Unqualified, IsNullable=false), 
		XmlArray(Form=XmlSchemaForm.Unqualified)]
		public byte[] StableWeightCommand { get; set; }

		[XmlArrayItem("Byte", typeof(byte), Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		public byte[] ImmediateWeightCommand { get; set; }

		[XmlArrayItem("Byte", typeof(byte), Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		public byte[] ZeroCommand { get; set; }

		[XmlArrayItem("Byte", typeof(byte), Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		public byte[] TareCommand { get; set; }

		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		[XmlArrayItem("Byte", typeof(byte), Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		public byte[] ClearTareWeightCommand { get; set; }

		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		[XmlArrayItem("Byte", typeof(byte), Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		public byte[] GetTareWeightCommand { get; set; }

		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		[XmlArrayItem("Byte", typeof(byte), Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		public byte[] InitializeCommand { get; set; }

		#endregion

		#region Response Patterns

		[XmlElement("StableWeightResponsePattern")]
		public virtual string StableWeightResponsePattern { get; set; }

		[XmlElement("ImmediateWeightResponsePattern")]
		public virtual string ImmediateWeightResponsePattern { get; set; }

        [XmlElement("TareResponsePattern")]
		public virtual string TareResponsePattern { get; set; }

		[XmlElement("GetTareWeightResponsePattern")]
		public virtual string GetTareWeightResponsePattern { get; set; }

		[XmlElement("ClearTareWeightResponsePattern")]
		public virtual string ClearTareWeightResponsePattern { get; set; }

        [XmlElement("DefaultWeightUnit")]
		public virtual Weight.WeightUnits DefaultUnit
		{
			get	{ return m_defaultUnit; }

			set { m_defaultUnit = value; }
		}

		#endregion

		#region Others

		[XmlIgnore()]
		public bool HasStableWeightCommand
		{
			get { return StableWeightCommand != null; }
		}

		[XmlIgnore()]
		public bool HasImmediateWeightCommand
		{
			get { return ImmediateWeightCommand != null; }
		}

		[XmlIgnore()]
		public bool HasStableWeightResponsePattern
		{
			get { return StableWeightResponsePattern != null; }
		}

		[XmlIgnore()]
		public bool HasImmediateWeightResponsePattern
		{
			get { return ImmediateWeightResponsePattern != null; }
		}

		[XmlIgnore()]
		public bool HasTareCommand
		{
			get { return TareCommand != null; }
		}

		[XmlIgnore()]
		public bool HasClearTareWeightCommand
		{
			get { return ClearTareWeightCommand != null; }
		}

		[XmlIgnore()]
		public bool HasGetTareWeightCommand
		{
			get { return GetTareWeightCommand != null; }
		}

		[XmlIgnore()]
		public bool HasInitializeCommand
		{
			get { return InitializeCommand != null; }
		}

		/// <summary>
		/// Only null counts as absent, so an empty-string TareResponsePattern still makes this
		/// return true.
		/// </summary>
		public bool DoesTareCommandSendAResponse
		{
			get { return (TareResponsePattern != null); }
		}

		[XmlIgnore()]
		public Weight.WeightUnits CurrentUnit
		{
			get	{ return m_currentUnit;	}

			set { m_currentUnit = value; }
		}

		#endregion
		
		/// <summary>
		/// Lock-free subscription: each loop takes a snapshot of the field, builds the combined or
		/// reduced delegate, and publishes it with CompareExchange only if the field still holds
		/// that snapshot. If another thread changed it in between, the loop retries with the fresh
		/// value, so concurrent subscriptions are not lost.
		/// </summary>
		public event EventHandler<DataParsedEventArgs> DataParsed
		{
			add
			{
				EventHandler<DataParsedEventArgs> orig, current;
				do
				{
					orig = _dataParsedEvent;
					EventHandler<DataParsedEventArgs> newHandler = (EventHandler<DataParsedEventArgs>)Delegate.Combine(orig, value);
					current = System.Threading.Interlocked.CompareExchange(ref _dataParsedEvent, newHandler, orig);
				} while (current != orig);
			}
			
			remove
			{
				EventHandler<DataParsedEventArgs> orig, current;
				do
				{
					orig = _dataParsedEvent;
					EventHandler<DataParsedEventArgs> newHandler = (EventHandler<DataParsedEventArgs>)Delegate.Remove(orig, value);
					current = System.Threading.Interlocked.CompareExchange(ref _dataParsedEvent, newHandler, orig);
				} while (current != orig);
			}
		}

		protected bool IsDataParsedEventNull()
		{
			return (_dataParsedEvent == null);
		}

		/// <summary>
		/// Handlers receive this instance as sender; with no subscribers nothing is called.
		/// </summary>
		protected void InvokeDataParsed(DataParsedEventArgs args)
		{
			if (_dataParsedEvent != null)
			{
				_dataParsedEvent.Invoke(this, args);
			}
		}

		/// <summary>
		/// The base versions of these parsers throw; TextProtocol overrides them. The out
		/// parameters carry the net, gross and tare parts alongside the returned weight.
		/// </summary>
		public virtual Weight ParseImmediateWeight(byte[] inBoundData, int inBoundByteCount, out Weight netWeight, out Weight grossWeight, out Weight tareWeight)
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		public virtual Weight ParseStableWeight(byte[] inBoundData, int inBoundByteCount, out Weight netWeight, out Weight grossWeight, out Weight tareWeight)
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		public virtual Weight ParseTareWeight(byte[] inBoundData, int inBoundByteCount, out Weight netWeight, out Weight grossWeight, out Weight tareWeight)
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		public virtual bool? ParseTareAcknowledgment(byte[] inBoundData, int inBoundByteCount)
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Stability defaults to false for every kind of weight, so TestData's Stable expectation
		/// can pass only when a subclass overrides IsLastParsedWeightStable.
		/// </summary>
		public virtual bool IsLastParsedWeightStable()
		{
			return false;
		}

		public virtual bool IsLastParsedNetWeightStable()
		{
			return false;
		}

		public virtual bool IsLastParsedGrossWeightStable()
		{
			return false;
		}

		public virtual bool IsLastParsedTareWeightStable()
		{
			return false;
		}

		public virtual void ClearDataBuffer()
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		public virtual bool ValidateTareResponse()
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		public virtual bool ValidateZeroResponse()
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		public virtual bool CanUseScaleTare()
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// A protocol qualifies when it can both request and recognize at least one kind of weight:
		/// a stable command with a stable pattern, or an immediate command with an immediate
		/// pattern. For example, a StableWeightCommand paired only with an
		/// ImmediateWeightResponsePattern returns false.
		/// </summary>
		public virtual bool IsOKForUserCopy()
		{
			if ((this.HasStableWeightCommand && this.HasStableWeightResponsePattern) ||
				(this.HasImmediateWeightCommand && this.HasImmediateWeightResponsePattern))
			{
				return true;
			}
			return false;
		}

		public override string ToString()
		{
			return Name;
		}

		#region Clone
		/// <summary>
		/// Clone the current instance and return a new ProtocolBase.
		/// </summary>
		/// <returns>cloned protocol</returns>
		public virtual object Clone()
		{
			// Passing null makes the protected overload create a plain ProtocolBase with this
			// protocol's name.
			ProtocolBase dst = null;
			return Clone(ref dst);
		}
		
		/// <summary>
		/// Fills dst, creating it when null, with this protocol's settings. Command arrays are
		/// copied into new arrays, so editing the clone's bytes leaves the source unchanged. Null
		/// arrays are skipped, which leaves whatever dst already held. Patterns are immutable
		/// strings and are assigned directly.
		/// </summary>
		protected object Clone(ref ProtocolBase dst)
		{
			if (dst == null)
			{
				dst = new ProtocolBase(this.Name);
			}
			if (this.StableWeightCommand != null)
			{
				dst.StableWeightCommand = this.StableWeightCommand.Clone() as byte[];
			}
			if (this.ImmediateWeightCommand != null)
			{
				dst.ImmediateWeightCommand = this.ImmediateWeightCommand.Clone() as byte[];
			}
			
			if (this.ZeroCommand != null)
			{
				dst.ZeroCommand = this.ZeroCommand.Clone() as byte[];
			}
			
			if (this.TareCommand != null)
			{
				dst.TareCommand = this.TareCommand.Clone() as byte[];
			}
			
			if (this.ClearTareWeightCommand != null)
			{
				dst.ClearTareWeightCommand = this.ClearTareWeightCommand.Clone() as byte[];
			}

			if (this.GetTareWeightCommand != null)
			{
				dst.GetTareWeightCommand = this.GetTareWeightCommand.Clone() as byte[];
			}

			if (this.InitializeCommand != null)
			{
				dst.InitializeCommand = this.InitializeCommand.Clone() as byte[];
			}

			dst.StableWeightResponsePattern = this.StableWeightResponsePattern;
			
			dst.ImmediateWeightResponsePattern = this.ImmediateWeightResponsePattern;
			dst.TareResponsePattern = this.TareResponsePattern;
			dst.GetTareWeightResponsePattern = this.GetTareWeightResponsePattern;
			dst.ClearTareWeightResponsePattern = this.ClearTareWeightResponsePattern;

			dst.CurrentUnit = this.CurrentUnit;
			dst.BuiltIn = this.BuiltIn;
			dst.DefaultUnit = this.DefaultUnit;
			return dst;
		}
		
		/// <summary>
		/// Creates dst through T's parameterless constructor when it is null, lets the base Clone
		/// fill it in, and returns it typed as object.
		/// </summary>
		protected object GenericClone<T>(ref T dst) where T : ProtocolBase, new()
		{
			if (dst == null)
			{
				dst = new T();
			}
			ProtocolBase pb = dst as ProtocolBase;
			Clone(ref pb);
			return dst;
		}
		#endregion
		
		#region Test data
		/// <summary>
		/// Calls to these Conditional overloads are dropped from builds compiled without DEBUG, and
		/// their bodies are empty.
		/// </summary>
		[Conditional("DEBUG")]
		protected void TestData(string textData, Weight expectedWeight)
		{
		}

		[Conditional("DEBUG")]
		protected void TestData(string textData, Weight expectedWeight, Stability stability)
		{
		}

		[Conditional("DEBUG")]
		protected void TestDataImmediate(string textData, Weight expectedWeight)
		{
		}

		[Conditional("DEBUG")]
		protected void TestDataStable(string textData, Weight expectedWeight)
		{
		}

		[Conditional("DEBUG")]
		protected void TestDataStable(string textData, Weight expectedWeight, Stability stability)
		{
		}

		/// <summary>
		/// Encodes textData as ASCII and feeds all of it to ParseStableWeight or
		/// ParseImmediateWeight. It then checks the value and units against expectedWeight; a null
		/// expectedWeight demands a null result. Each mismatch raises an exception that describes
		/// it.
		/// </summary>
		[Conditional("DEBUG")]
		protected void TestData(string textData, Weight expectedWeight, bool isStableWeightCommand, Stability stability)
		{
			try
			{
				byte[] data = Encoding.ASCII.GetBytes(textData);
				Weight weight = null;
				Weight netWeight = null;
				Weight grossWeight = null;
				Weight tareWeight = null;
				if (isStableWeightCommand)
					weight = ParseStableWeight(data, data.Length, out netWeight, out grossWeight, out tareWeight);
				else
					weight = ParseImmediateWeight(data, data.Length, out netWeight, out grossWeight, out tareWeight);
				if (expectedWeight != null)
				{
					if (weight == null)
						throw new System.Exception(string.Format("Incorrect null weight instead of {0}.", expectedWeight.Value));

					if (weight.Value != expectedWeight.Value)
						throw new System.Exception(string.Format("Incorrect weight value: {0} instead of {1}.", weight.Value, expectedWeight.Value));
					if (weight.Units != expectedWeight.Units)
						throw new System.Exception(string.Format("Incorrect weight units: {0} instead of {1}.", weight.Units.ToString(), expectedWeight.Units.ToString()));
				}
				else if (weight != null)
				{
					throw new System.Exception(string.Format("Unexpected weight from data: {0}.", textData));
				}
				// Stability is checked only after the weight checks pass, and it is read from
				// IsLastParsedWeightStable, which reflects the parse just done.
				switch (stability)
				{
					case Stability.Ignore: break;
					case Stability.Stable:
						{
							if (!this.IsLastParsedWeightStable())
							{
								throw new System.Exception(String.Format(@"Incorrect stability value: false instead of true."));
							}
							break;
						}
					case Stability.Unstable:
						{
							if (this.IsLastParsedWeightStable())
							{
								throw new System.Exception(String.Format(@"Incorrect stability value: true instead of false."));
							}
							break;
						}
				}
			}
			catch (System.Exception)
			{
			}
		}
		#endregion
	}
}

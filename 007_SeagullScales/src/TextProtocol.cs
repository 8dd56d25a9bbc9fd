/*
 * Turns ASCII text received from a scale into weights. It accumulates incoming chunks in a string
 * buffer and hands the whole buffer to a string-level parse hook on each call. The public
 * byte-array Parse* overrides append the new bytes, call the matching protected string overload,
 * log the buffer and result, then trim the buffer. Text through the end of a match is dropped, and
 * unmatched text is capped at the last 512 characters. Subclasses supply the string parsers, which
 * report where in the buffer the match began and how long it was.
 */
using System;
using System.Text;
using System.Diagnostics;
using Seagull.Scales.NotEmbedded;
using System.ComponentModel;
using System.Xml.Serialization;
using Seagull.Scales.Logging;

namespace Seagull.Scales
{
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true)]
	public class TextProtocol : ProtocolBase
	{
		/// <summary>
		/// Shape shared by the three protected string weight parsers, so that ParseWeight can run
		/// any of them.
		/// </summary>
		private delegate Weight ParseWeightDelegate(string data, ref int foundIndex,
													ref int foundLength, out Weight netWeight, out Weight grossWeight, out Weight tareWeight);

		private const int MaxDataLength = 512;
		/// <summary>
		/// Pending text not yet consumed by a match, kept across calls. It is shared by every
		/// Parse* method, so weight and tare-acknowledgment parsing see the same pending text.
		/// </summary>
		private string _data = string.Empty;

		public TextProtocol(string name) : base(name)
		{
		}

		protected virtual Weight ParseStableWeight(string data, ref int foundIndex, ref int foundLength, out Weight netWeight, out Weight grossWeight, out Weight tareWeight)
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		protected virtual Weight ParseImmediateWeight(string data, ref int foundIndex, ref int foundLength, out Weight netWeight, out Weight grossWeight, out Weight tareWeight)
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		protected virtual Weight ParseTareWeight(string data, ref int foundIndex, ref int foundLength, out Weight netWeight, out Weight grossWeight, out Weight tareWeight)
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		protected virtual bool? ParseTareAcknowledgment(string data, ref int foundIndex, ref int foundLength)
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// foundIndex and foundLength start at 0, so a parser that leaves them unset leaves the
		/// buffer untouched apart from the length cap.
		/// </summary>
		private Weight ParseWeight(byte[] inBoundData, int inBoundByteCount, ParseWeightDelegate parseWeight, out Weight netWeight, out Weight grossWeight, out Weight tareWeight)
		{
			_data += Encoding.ASCII.GetString(inBoundData, 0, inBoundByteCount);

			int foundIndex = 0;
			int foundLength = 0;

			Weight weight = parseWeight(_data, ref foundIndex, ref foundLength, out netWeight, out grossWeight, out tareWeight);

			LogUtility.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Parsing weight: {0}\nResult: {1}", _data, weight == null ? "null" : weight.Value + Weight.GetLocalizedUnitName(weight.Units));

			UpdateDataBuffer(foundIndex, foundLength);

			return weight;
		}

		/// <summary>
		/// Parses the tare acknowledgment.
		/// </summary>
		/// <param name="inBoundData">The in bound data.</param>
		/// <param name="inBoundByteCount">The in bound byte count.</param>
		/// <returns>null: Cannot parse, true: Parsing success, false: Tare Failed.</returns>
		public override bool? ParseTareAcknowledgment(byte[] inBoundData, int inBoundByteCount)
		{
			_data += Encoding.ASCII.GetString(inBoundData, 0, inBoundByteCount);

			int foundIndex = 0;
			int foundLength = 0;

			// The buffer is trimmed the same way as for weights, so a matched acknowledgment is
			// consumed and unmatched text waits for more bytes.
			bool? tareSucceed = ParseTareAcknowledgment(_data, ref foundIndex, ref foundLength);

			LogUtility.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Parsing Tare Acknowledgment: {0}\nResult: {1}", _data, !tareSucceed.HasValue ? "null" : tareSucceed.ToString());

			UpdateDataBuffer(foundIndex, foundLength);

			return tareSucceed;
		}

		/// <summary>
		/// Example: with _data "xxAB12yy", a match at index 2 of length 4 leaves "yy", so text
		/// after the match survives for the next call. With no match and 600 characters buffered,
		/// only the last 512 remain.
		/// </summary>
		private void UpdateDataBuffer(int foundIndex, int foundLength)
		{
			if (foundLength > 0)
			{
				_data = _data.Substring(foundIndex + foundLength);
			}
			else
			{
				// Limit data in order not to waste memory
				if (_data.Length > MaxDataLength)
				{
					_data = _data.Substring(_data.Length - MaxDataLength);
				}
			}
		}

		public override Weight ParseImmediateWeight(byte[] inBoundData, int inBoundByteCount, out Weight netWeight, out Weight grossWeight, out Weight tareWeight)
		{
			return ParseWeight(inBoundData, inBoundByteCount, ParseImmediateWeight, out netWeight, out grossWeight, out tareWeight);
		}

		public override Weight ParseStableWeight(byte[] inBoundData, int inBoundByteCount, out Weight netWeight, out Weight grossWeight, out Weight tareWeight)
		{
			return ParseWeight(inBoundData, inBoundByteCount, ParseStableWeight, out netWeight, out grossWeight, out tareWeight);
		}

		public override Weight ParseTareWeight(byte[] inBoundData, int inBoundByteCount, out Weight netWeight, out Weight grossWeight, out Weight tareWeight)
		{
			return ParseWeight(inBoundData, inBoundByteCount, ParseTareWeight, out netWeight, out grossWeight, out tareWeight);
		}

		/// <summary>
		/// Drops any partial text, so the next parse starts only from newly received bytes.
		/// </summary>
		public override void ClearDataBuffer()
		{
			_data = string.Empty;
		}

		#region Clone
		/// <summary>
		/// Clone the current instance and return a new TextProtocol.
		/// </summary>
		/// <returns>cloned protocol</returns>
		public override object Clone()
		{
			TextProtocol cell = null;
			return Clone(ref cell);
		}

		/// <summary>
		/// Creates a TextProtocol when dst is null, so the clone keeps this runtime type, and lets
		/// the base fill in the shared settings. The pending text buffer is not copied, so a clone
		/// created here starts with an empty buffer.
		/// </summary>
		protected object Clone(ref TextProtocol dst)
		{
			if (dst == null)
			{
				dst = new TextProtocol(this.Name);
			}
			ProtocolBase cell = dst as ProtocolBase;
			base.Clone(ref cell);
			return dst;
		}

		#endregion
	}
}

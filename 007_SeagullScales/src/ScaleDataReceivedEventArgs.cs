namespace Seagull.Scales
{
	using System;

	/// <summary>Provides raw data from the scale. </summary>
	public class ScaleDataReceivedEventArgs : EventArgs
	{
		/// <summary>Raw buffer containing data received from the scale</summary>
		private byte[] _dataBuffer;

		/// <summary>The number of valid bytes in the buffer</summary>
		private int _count;


		/// <summary>Constructor</summary>
		internal ScaleDataReceivedEventArgs(byte[] dataBuffer, int count)
		{
			// The array reference is stored as given. Only the first count bytes are valid data.
			_dataBuffer = dataBuffer;
			_count      = count;
		}


		/// <summary>Buffer containing data received</summary>
		public byte[] DataBuffer
		{
			get { return _dataBuffer; }
		}

		/// <summary>Number of valid bytes in the buffer</summary>
		public int Count
		{
			get { return _count; }
		}
	}
}

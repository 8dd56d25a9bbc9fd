namespace Seagull.Scales
{
    using System;

    /// <summary>A transport to a scale (serial port or TCP/IP).</summary>
    public interface IScaleConnection
    {
        /// <summary>Occurs when data arrives from the scale</summary>
        event EventHandler<ScaleDataReceivedEventArgs> DataReceived;

        void OpenConnection(PortSettings settings);

        void CloseConnection();

        void Send(byte[] data, int startIndex, int count);
    }
}

namespace Seagull.Scales
{
    using System;
    using System.Threading;
    using System.IO.Ports;

    /// <summary>Encapsulates SerialPort connection to facilitate scale communications.</summary>
    public class SerialConnection : IScaleConnection
    {
        /// <summary>The serial port to use for communications</summary>
        private SerialPort _serialPort;

        /// <summary>Receives Data associated events from connection object.</summary>
        private event EventHandler<ScaleDataReceivedEventArgs> _dataReceivedEvent;

        /// <summary>
        /// This lock guards _serialPort: opening, reading, writing and closing all go through it.
        /// </summary>
        private object _serialPortSyncObject = new object();
        /// <summary>
        /// Handler registration uses its own lock, so adding or removing a handler never waits on
        /// port I/O.
        /// </summary>
        private object eventSyncObject = new object();

        private Thread _closeConnectionThread;

        private AutoResetEvent _closeConnectionEvent = new AutoResetEvent(false);

        /// <summary>Default constructor</summary>
        public SerialConnection() { }

        /// <summary>Executes whenever data arrives from the serial port.</summary>
        private void SerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // This function will be executed in the scale reader thread context
            byte[] buffer = null;
            // The read is done under the port lock, and the handlers are started after that lock
            // is released.
            int bytesRead = 0;
            lock (_serialPortSyncObject)
            {
                if ((_serialPort != null) && _serialPort.IsOpen && (_serialPort.BytesToRead > 0))
                {
                    int bytesToRead = _serialPort.BytesToRead;
                    buffer = new byte[bytesToRead];
                    // Read may return fewer bytes than requested, so bytesRead, not the array
                    // length, is passed on as the valid count.
                    bytesRead = _serialPort.Read(buffer, 0, bytesToRead);
                }
            }

            // Use asynchronous operations to send data to listeners
            if (bytesRead > 0)
            {
                // Each handler is started with BeginInvoke on a pool thread. Handlers can
                // therefore run concurrently, and chunks can arrive out of order. All handlers
                // receive the same buffer array.
                lock (eventSyncObject)
                {
                    if (_dataReceivedEvent != null)
                    {
                        foreach (Delegate d in _dataReceivedEvent.GetInvocationList())
                        {
                            ((EventHandler<ScaleDataReceivedEventArgs>)d).BeginInvoke(this, new ScaleDataReceivedEventArgs(buffer, bytesRead), null, null);
                        }
                    }
                }
            }
        }

        /// <summary>Closes the serial port from a dedicated thread to avoid deadlock when the data received event handler waits for the
        /// UI thread to finish</summary>
        private void CloseSerialPortConnection()
        {
            // This runs on the background thread started by OpenConnection. It snapshots the port
            // and event, so a later OpenConnection that replaces the fields does not change what
            // this thread closes.
            SerialPort port;
            AutoResetEvent closeEvent;
            lock (_serialPortSyncObject)
            {
                port = _serialPort;
                closeEvent = _closeConnectionEvent;
            }

            WaitHandle[] waitHandles = new WaitHandle[1];
            waitHandles[0] = closeEvent;

            // The wait times out every 5 s to recheck IsOpen, so a port that closes by itself is
            // noticed within about 5 s.
            while (port.IsOpen)
            {
                // A result of 0 means closeEvent was signalled; a timeout matches no case and the
                // loop continues.
                int ret = WaitHandle.WaitAny(waitHandles, 5000, false);

                switch (ret)
                {
                    // This means we were woken up to close the thread
                    case 0:
                        lock (_serialPortSyncObject)
                        {
                            if (port != null)
                            {
                                // The handler is detached before closing so that no further
                                // DataReceived calls reach a disposed port.
                                port.DataReceived -= SerialPortDataReceived;

                                if (port.IsOpen)
                                {
                                    port.Close();
                                }
                                port.Dispose();

                                // The field is cleared only while it still holds this port; a
                                // newer port from a later OpenConnection is left in place.
                                if (_serialPort == port)
                                {
                                    _serialPort = null;
                                }
                            }
                        }
                        
                        // End the thread
                        return;
                }
            }

            // The port stopped being open on its own
            lock (_serialPortSyncObject)
            {
                port.DataReceived -= SerialPortDataReceived;
                port.Dispose();

                if (_serialPort == port)
                {
                    _serialPort = null;
                }
            }
        }

        #region IconnectionClass members

        /// <summary>See <see cref="IScaleConnection.DataReceived" /></summary>
        public event EventHandler<ScaleDataReceivedEventArgs> DataReceived
        {
            add
            {
                lock (eventSyncObject)
                { _dataReceivedEvent += value; }
            }
            remove
            {
                lock (eventSyncObject)
                { _dataReceivedEvent -= value; }
            }
        }

        /// <summary>See <see cref="IScaleConnection.OpenConnection" /></summary>
        public void OpenConnection(PortSettings settings)
        {
            // settings must be a SerialPortSettings. Any other type gives null here, and building
            // the SerialPort then throws NullReferenceException.
            SerialPortSettings serialPortSettings = settings as SerialPortSettings;

            lock (_serialPortSyncObject)
            {
                // Create a new SerialPort to connect with
                _serialPort = new SerialPort(serialPortSettings.PortName, serialPortSettings.BaudRate, serialPortSettings.Parity, serialPortSettings.DataBits, serialPortSettings.StopBits);
                _serialPort.Handshake = serialPortSettings.Handshake;
                // A write gives up after 2000 ms with a TimeoutException instead of holding the
                // port lock indefinitely.
                _serialPort.WriteTimeout = 2000;
                _serialPort.NewLine = "\r\n";
                
                // Assign DataReceived handler
                _serialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPortDataReceived);

                try
                {
                    // The handler is attached before Open. If Open or the thread start throws, the
                    // catch detaches it, disposes the port and leaves the field null.
                    _serialPort.Open();

                    // This thread will be used to close the connection
                    _closeConnectionEvent = new AutoResetEvent(false);
                    // There is one close thread per opened port. It ends when CloseConnection
                    // signals or when the port stops being open.
                    _closeConnectionThread = new Thread(CloseSerialPortConnection);
                    _closeConnectionThread.IsBackground = true;
                    _closeConnectionThread.Start();
                }
                catch (Exception ex)
                {
                    // Stop listening for data
                    _serialPort.DataReceived -= SerialPortDataReceived;
                    
                    // Close the serial port
                    _serialPort.Dispose();
                    _serialPort = null;

                    // Rethrow the exception
                    throw ex;
                }
            }
        }

        /// <summary>See <see cref="IScaleConnection.CloseConnection" /></summary>
        public void CloseConnection()
        {
            // This only signals the close thread and returns, so the port may still be open
            // afterwards. Before the first OpenConnection, nothing waits on the event.
            _closeConnectionEvent.Set();
        }

        /// <summary>See <see cref="IScaleConnection.Send" /></summary>
        public void Send(byte[] data, int startIndex, int count)
        {
            lock (_serialPortSyncObject)
            {
                if (_serialPort != null && _serialPort.IsOpen)
                {
                    // Data is dropped without error when the port is not open.
                    _serialPort.Write(data, startIndex, count);
                }
            }
        }

        #endregion
    }
}

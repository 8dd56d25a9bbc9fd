/*
 * Connects to a scale over TCP and passes inbound bytes to DataReceived subscribers.
 * OpenConnection resolves the host, tries the resolved addresses in turn, keeps the first socket
 * that connects and starts a background thread that loops on Receive. That loop ends when the
 * remote side closes, a socket error occurs, or the stop flag is set. Send writes on the same
 * socket under the port lock. CloseConnection sets the stop flag and closes the socket, which
 * makes a blocked Receive fail into the loop's catch blocks.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Seagull.Scales
{
	public class TcpConnection : IScaleConnection
	{
		private Socket _socket;
		private Thread _threadDataReceive;
		/// <summary>
		/// Volatile so the receive thread sees a stop request made by another thread at its next
		/// loop check.
		/// </summary>
		private volatile bool _stopReceivingData;
		private object _tcpPortSyncObject = new object();
		private event EventHandler<ScaleDataReceivedEventArgs> _dataReceivedEvent;
		private object eventSyncObject = new object();
		private object _receiveDataThreadSyncObject = new object();

		public TcpConnection()
		{
		}

		/// <summary>
		/// Stops any earlier receive thread first, waiting up to five seconds for it, then starts a
		/// fresh background thread carrying the caller's UI culture.
		/// </summary>
		private void CreateReceiveDataThread()
		{
			lock (_receiveDataThreadSyncObject)
			{
				if (_threadDataReceive != null)
				{
					_stopReceivingData = true;
					if (_threadDataReceive.IsAlive)
					{
						_threadDataReceive.Join(5000);
					}
					_threadDataReceive = null;
				}
				_stopReceivingData = false;
				_threadDataReceive = new Thread(DoReceiveScaleData);
				_threadDataReceive.IsBackground = true;
				_threadDataReceive.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
				_threadDataReceive.Start();
			}
		}

		private void DoReceiveScaleData()
		{
			var buffer = new byte[4096];
			// Keeps a local copy of the socket, so CloseConnection setting the field to null does
			// not change the socket this loop uses.
			Socket socket = _socket;

			try
			{
				while (!_stopReceivingData && socket != null)
				{
					// Blocks until data arrives; a return of 0 means the remote host closed.
					int length = socket.Receive(buffer, SocketFlags.None);

					if (length > 0)
					{
						lock (eventSyncObject)
						{
							if (_dataReceivedEvent != null)
							{
								// Each handler is started asynchronously with the byte count
								// received, so the loop does not wait for handlers to finish.
								foreach (EventHandler<ScaleDataReceivedEventArgs> e in _dataReceivedEvent.GetInvocationList())
								{
									e.BeginInvoke(this, new ScaleDataReceivedEventArgs(buffer, length), null, null);
								}
							}
						}
					}
					else
					{
						// The remote host closed the connection.
						break;
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}

		public event EventHandler<ScaleDataReceivedEventArgs> DataReceived
		{
			add
			{
				lock (this.eventSyncObject)
				{
					_dataReceivedEvent += value;
				}
			}
			remove
			{
				lock (this.eventSyncObject)
				{
					_dataReceivedEvent -= value;
				}
			}
		}

		public void OpenConnection(PortSettings settings)
		{
			lock (_tcpPortSyncObject)
			{
				_socket = null;
				var tcpPortSettings = settings as TcpPortSettings;
				IPHostEntry hostEntry = Dns.GetHostEntry(tcpPortSettings.HostNameOrIpAddress);
				// Addresses are tried in DNS order; a failed connect closes that socket and moves
				// on to the next address.
				foreach (IPAddress address in hostEntry.AddressList)
				{
					var endPoint = new IPEndPoint(address, tcpPortSettings.PortNumber);
					var socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
					try
					{
						socket.Connect(endPoint);
					}
					catch
					{
						if (socket != null)
						{
							socket.Close();
						}
						continue;
					}
					if (socket.Connected)
					{
						_socket = socket;
						CreateReceiveDataThread();
						break;
					}
					socket.Close();
				}

				// Reached with a null socket only when every resolved address failed.
				if (_socket == null)
				{
					string message = string.Format("Cannot connect to host: {0}, port: {1}", tcpPortSettings.HostNameOrIpAddress, tcpPortSettings.PortNumber);
					throw new TcpPortConnectionException(message);
				}
			}
		}

		public void CloseConnection()
		{
			lock (_tcpPortSyncObject)
			{
				_stopReceivingData = true;
				if (_socket != null)
				{
					_socket.Close();
					_socket = null;
				}
			}
		}

		public void Send(byte[] data, int startIndex, int count)
		{
			lock (_tcpPortSyncObject)
			{
				if (_socket != null)
				{
					_socket.Send(data, startIndex, count, SocketFlags.None);
				}
			}
		}

		public class TcpPortConnectionException : ApplicationException
		{
			public TcpPortConnectionException(string message) : base(message)
			{
			}
		}
	}
}

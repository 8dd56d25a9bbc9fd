/*
 * Imitates a scale on a loopback TCP port. The constructor picks a table that maps command strings
 * to reply functions for the given protocol name, starts a listener on a port the OS chooses, and
 * starts a background thread that serves a single connection. Incoming text accumulates until it
 * ends with a known command. The command is then recorded in Commands, and a reply is built from
 * the current Gross, Tare and Jitter and sent back. Tests set those properties on their own thread
 * while the server thread reads them, and they find the port through Port.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Seagull.Tests.Scales
{
    /// <summary>A scale on 127.0.0.1 that answers the commands of one protocol with its gross and tare weights.</summary>
    internal sealed class ScaleSimulator : IDisposable
    {
        /// <summary>
        /// Port 0 asks the OS for any free port; Port reads the chosen number back after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Dictionary<string, Func<ScaleSimulator, string>> _answers;
        /// <summary>
        /// Counts reads of Net, but only while Jitter is on, because the &amp;&amp; stops the
        /// increment otherwise.
        /// </summary>
        private int _replies;

        public ScaleSimulator(string protocol)
        {
            _answers = Answers(protocol);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public double Gross { get; set; }

        public double Tare { get; set; }

        /// <summary>When set, the gross weight alternates between Gross and twice Gross.</summary>
        public bool Jitter { get; set; }

        /// <summary>
        /// A concurrent queue, since the server thread enqueues while the test thread inspects it.
        /// </summary>
        public ConcurrentQueue<string> Commands { get; } = new ConcurrentQueue<string>();

        private string Net
        {
            get
            {
                // Example: with Gross 5, Tare 1 and Jitter on, the first read makes _replies 1 and
                // gives 4. The second makes it 2 and gives 4 + 5 = 9, and the two values then
                // alternate.
                double net = Gross - Tare + (Jitter && (++_replies % 2) == 0 ? Gross : 0);
                // The invariant culture keeps the decimal point as '.' whatever the machine's
                // locale, so 2.5 is never sent as "2,5".
                return net.ToString(CultureInfo.InvariantCulture);
            }
        }

        private static Dictionary<string, Func<ScaleSimulator, string>> Answers(string protocol)
        {
            switch (protocol)
            {
                case "NCI": return Answer("W\r", s => "\n" + s.Net + "kg\r\n00\r\x03");
                case "Ohaus 5000 Series":
                    Dictionary<string, Func<ScaleSimulator, string>> answers = Answer("SP\r\n", s => "   " + s.Net + " kg\r\n");
                    // Both commands share one reply function, so either one answers with the same
                    // net weight line.
                    answers.Add("IP\r\n", answers["SP\r\n"]);
                    return answers;
                case "Ohaus 7000 Series": return Answer("SP\r\n", s => "  -" + s.Net + " lb\r\n");
                case "Ohaus Adventurer": return Answer("1S\r\n", s => s.Net + "g\r\n");
                case "Ohaus CHBx11": return Answer("1S\r\n", s => "-" + s.Net + "kg\r\n");
                case "Ohaus CHBxAS20": return Answer("P\r\n", s => s.Net + " kg N 01\r\n");
                case "Ohaus Voyager": return Answer("P\r\n", s => s.Net + "oz \r\n");
                case "Mettler Toledo PS60": return Answer("W", s => "\x02" + s.Net + "\r");
                case "Rice Lake EDP Commands":
                    return new Dictionary<string, Func<ScaleSimulator, string>>
                    {
                        { "XN\r\n", s => " " + s.Net + " lb\r" },
                        { "XT\r\n", s => " " + s.Tare.ToString(CultureInfo.InvariantCulture) + " lb\r" },
                        { "KTARE\r\n", s => { s.Tare = s.Gross; return null; } },
                        { "KCLRTAR\r\n", s => { s.Tare = 0; return null; } }
                    };
                // Any protocol name not listed above gets this R command handler.
                default: return Answer("R\r\n", s => "ST,GS, " + s.Net + " kg\r\n");
            }
        }

        private static Dictionary<string, Func<ScaleSimulator, string>> Answer(string command, Func<ScaleSimulator, string> reply)
        {
            return new Dictionary<string, Func<ScaleSimulator, string>> { { command, reply } };
        }

        private void Serve()
        {
            // Socket errors and disposal end the thread quietly. One example is Dispose stopping
            // the listener while AcceptSocket is still waiting.
            try
            {
                // Only one connection is accepted. When that client closes, Receive returns 0, the
                // loop ends and the thread exits, so a second connection is never served.
                using (Socket socket = _listener.AcceptSocket())
                {
                    byte[] buffer = new byte[256];
                    string pending = string.Empty;
                    int count;
                    while ((count = socket.Receive(buffer)) > 0)
                    {
                        // A command may arrive split over several reads, so text is appended until
                        // it ends with a known key. Text that matches no key stays in pending
                        // ahead of later data, and matching still works because it compares only
                        // the end.
                        pending += Encoding.ASCII.GetString(buffer, 0, count);
                        foreach (KeyValuePair<string, Func<ScaleSimulator, string>> answer in _answers)
                        {
                            // Keys are tried in dictionary order and matched as suffixes; the
                            // first match wins.
                            if (pending.EndsWith(answer.Key))
                            {
                                Commands.Enqueue(answer.Key);
                                string reply = answer.Value(this);
                                if (reply != null)
                                {
                                    socket.Send(Encoding.ASCII.GetBytes(reply));
                                }
                                // Cleared after each match so that the same text cannot match
                                // again on the next read.
                                pending = string.Empty;
                                break;
                            }
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            // Stops only the listener. A socket already accepted stays open until its client
            // closes it.
            _listener.Stop();
        }
    }
}

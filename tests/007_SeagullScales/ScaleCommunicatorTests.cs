/*
 * Connects the scale communicator to a scale simulator over TCP for each supported protocol and
 * checks the weights it publishes. It covers the value and unit, tare sent as scale commands or
 * simulated on the PC, and stability decided from recent readings. A Session owns one simulator
 * and one communicator and collects every WeightUpdated event in a blocking queue. It lets a test
 * wait for the first event meeting a condition, and disposing it stops the connection before the
 * simulator. Tests change the simulator's gross weight and wait for the published weights to
 * follow.
 */
using System;
using System.Collections.Concurrent;
using Seagull.Scales;
using Seagull.Scales.Configuration;
using Xunit;

namespace Seagull.Tests.Scales
{
    public class ScaleCommunicatorTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private sealed class Session : IDisposable
        {
            public readonly ScaleSimulator Scale;
            public readonly ScaleCommunicator Communicator = new ScaleCommunicator();
            /// <summary>
            /// Filled from the communicator's events and drained by WaitFor, which blocks until the
            /// next event arrives.
            /// </summary>
            public readonly BlockingCollection<WeightUpdatedEventArgs> Updates = new BlockingCollection<WeightUpdatedEventArgs>();
            public readonly TareMethod TareMethod;

            public Session(string protocolName, double gross, Weight.WeightUnits units = Weight.WeightUnits.FromScale, ProtocolSettings settings = null)
            {
                var models = new ScaleModelsDepot();
                // A user-defined protocol that sends R and CRLF and expects ST,GS, then the weight
                // with units. It is created by name from the same models depot as the built-in
                // protocols.
                models.UserDefinedProtocols.Add(new UserDefinedProtocol("Shop scale")
                {
                    ImmediateWeightCommand = new byte[] { (byte)'R', 13, 10 },
                    ImmediateWeightResponsePattern = "ST,GS,\\s*(?#WeightWithUnitsGroup)\r\n"
                });
                Scale = new ScaleSimulator(protocolName) { Gross = gross };
                var definition = new ScaleDefinition
                {
                    PortSettings = new TcpPortSettings { HostNameOrIpAddress = "127.0.0.1", PortNumber = Scale.Port },
                    WeightUnits = units,
                    ProtocolSettings = settings ?? new ProtocolSettings { PollingInterval = 50 }
                };
                // The handler is attached before StartConnection, so no early update is missed.
                Communicator.WeightUpdated += (sender, e) => Updates.Add(e);
                // The returned tare method says whether tare goes to the scale or is simulated.
                TareMethod = Communicator.StartConnection(models.CreateProtocol(protocolName), definition, true);
            }

            public WeightUpdatedEventArgs WaitFor(Func<WeightUpdatedEventArgs, bool> condition)
            {
                DateTime end = DateTime.Now + Timeout;
                WeightUpdatedEventArgs e;
                // The timeout is recomputed each pass from one deadline, so ten seconds cover the
                // whole wait however many events fail the condition. The remainder is clamped at
                // zero, and events without a weight are skipped.
                while (Updates.TryTake(out e, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero))
                {
                    if (e.Weight != null && condition(e))
                    {
                        return e;
                    }
                }
                throw new TimeoutException("No such weight was published");
            }

            public void Dispose()
            {
                // Stopping the connection first means polling has ended when the simulator is
                // disposed.
                Communicator.StopConnection();
                Scale.Dispose();
            }
        }

        [Theory]
        [InlineData("NCI", 1.25, Weight.WeightUnits.FromScale, Weight.WeightUnits.Kilograms)]
        [InlineData("Ohaus 5000 Series", 1.25, Weight.WeightUnits.FromScale, Weight.WeightUnits.Kilograms)]
        [InlineData("Ohaus 7000 Series", -2.5, Weight.WeightUnits.FromScale, Weight.WeightUnits.Pounds)]
        [InlineData("Ohaus Adventurer", 12, Weight.WeightUnits.FromScale, Weight.WeightUnits.Grams)]
        [InlineData("Ohaus CHBx11", -0.75, Weight.WeightUnits.Kilograms, Weight.WeightUnits.Kilograms)]
        [InlineData("Ohaus CHBxAS20", 3.5, Weight.WeightUnits.FromScale, Weight.WeightUnits.Kilograms)]
        [InlineData("Ohaus Voyager", 7.25, Weight.WeightUnits.FromScale, Weight.WeightUnits.Ounces)]
        [InlineData("Rice Lake EDP Commands", 15.5, Weight.WeightUnits.FromScale, Weight.WeightUnits.Pounds)]
        [InlineData("Mettler Toledo PS60", 4.2, Weight.WeightUnits.Pounds, Weight.WeightUnits.Pounds)]
        [InlineData("Shop scale", 0.5, Weight.WeightUnits.FromScale, Weight.WeightUnits.Kilograms)]
        public void PollsTheScaleAndPublishesItsWeight(string protocolName, double weight, Weight.WeightUnits configuredUnits, Weight.WeightUnits units)
        {
            // The simulator gets the magnitude, while the published weight is expected with its
            // sign, as in -2.5 and -0.75.
            using (var session = new Session(protocolName, Math.Abs(weight), configuredUnits))
            {
                // The first update with a weight is enough.
                WeightUpdatedEventArgs e = session.WaitFor(update => true);
                Assert.Equal(weight, e.Weight.Value, 6);
                Assert.Equal(units, e.Weight.Units);
            }
        }

        [Fact]
        public void TaresAndClearsTareThroughTheScaleCommands()
        {
            using (var session = new Session("Rice Lake EDP Commands", 15.5))
            {
                // Tare is done by the scale here: Tare sends KTARE and ClearTareWeight sends
                // KCLRTAR. After the gross weight moves to 20, the net is 20 − 15.5 = 4.5.
                Assert.Equal(TareMethod.UseScale, session.TareMethod);
                session.WaitFor(e => e.Weight.Value == 15.5 && e.TareWeight.Value == 0);
                session.Communicator.Tare();
                session.WaitFor(e => e.Weight.Value == 0 && e.TareWeight.Value == 15.5);
                session.Scale.Gross = 20;
                session.WaitFor(e => e.Weight.Value == 4.5 && e.TareWeight.Value == 15.5);
                session.Communicator.ClearTareWeight();
                session.WaitFor(e => e.Weight.Value == 20 && e.TareWeight.Value == 0);
                Assert.Contains("KTARE\r\n", session.Scale.Commands);
                Assert.Contains("KCLRTAR\r\n", session.Scale.Commands);
            }
        }

        [Fact]
        public void SimulatesTareWhenTheProtocolCannotReportIt()
        {
            using (var session = new Session("NCI", 1.25))
            {
                // With simulated tare the net is computed on the PC, 2 − 1.25 = 0.75, and the
                // scale only ever receives the weight request W and CR.
                Assert.Equal(TareMethod.Simulate, session.TareMethod);
                session.WaitFor(e => e.Weight.Value == 1.25);
                session.Communicator.Tare();
                session.WaitFor(e => e.Weight.Value == 0 && e.TareWeight.Value == 1.25);
                session.Scale.Gross = 2;
                session.WaitFor(e => e.Weight.Value == 0.75 && e.TareWeight.Value == 1.25);
                session.Communicator.ClearTareWeight();
                session.WaitFor(e => e.Weight.Value == 2 && e.TareWeight.Value == 0);
                Assert.DoesNotContain(session.Scale.Commands, command => command != "W\r");
            }
        }

        [Fact]
        public void DecidesStabilityOnThePcFromTheRecentWeights()
        {
            // UsePC with a 300 ms period decides stability from the readings of that period,
            // polled every 50 ms.
            var settings = new ProtocolSettings { PollingInterval = 50, StableWeightPeriod = 300, StableWeightMethod = StableWeightMethod.UsePC };
            using (var session = new Session("Ohaus 5000 Series", 1.25, settings: settings))
            {
                session.WaitFor(e => e.Stable && e.WeightCommandType == WeightCommandType.ImmediateWeight);
                // The stable readings come from immediate weight requests, IP and CRLF.
                Assert.Contains("IP\r\n", session.Scale.Commands);
                // With jitter on, the simulator reports values that include 2.5, and the weight
                // soon turns unstable.
                session.Scale.Jitter = true;
                session.WaitFor(e => e.Weight.Value == 2.5);
                session.WaitFor(e => !e.Stable);
                // After waiting out the 300 ms period and discarding queued updates, five fresh
                // updates in a row must all be unstable.
                System.Threading.Thread.Sleep(400);
                while (session.Updates.TryTake(out _)) { }
                for (int i = 0; i < 5; i++)
                {
                    Assert.False(session.WaitFor(e => true).Stable);
                }
            }
        }
    }
}

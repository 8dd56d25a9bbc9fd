/*
 * Runs DataEntryWeighingScale end to end against a ScaleSimulator listening on a local TCP port.
 * The test writes a scales depot, holding one "Packing" scale that polls every 100 ms, and an
 * empty models depot as XML into a temporary folder. Both environment variables point at that
 * folder before the control loads its settings and connects. Bound values 0, 1 and 2 are checked
 * as net, gross and tare. The test then checks that a typed tare holds over new readings and that
 * no updates arrive after Disconnect. The finally block resets the environment variables and
 * static FileName values so nothing carries into later tests.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Seagull.Forms.Controls;
using Seagull.Scales;
using Seagull.Scales.Configuration;
using Seagull.Tests.Scales;
using Xunit;

namespace Seagull.Tests.FormsControls
{
    public class WeighingScaleTests
    {
        /// <summary>
        /// Serializes with the object's runtime type, and File.Create overwrites any file already
        /// there.
        /// </summary>
        private static void Write(string path, object settings)
        {
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(settings.GetType()).Serialize(stream, settings);
            }
        }

        [Fact]
        public void ConnectsToTheConfiguredScaleShowsAndBindsWeights()
        {
            // A random folder name keeps runs from sharing files.
            string folder = Path.Combine(Path.GetTempPath(), "t010_" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            using (ScaleSimulator simulator = new ScaleSimulator("Rice Lake EDP Commands") { Gross = 12.5, Tare = 2.5 })
            using (Form form = new Form())
            {
                try
                {
                    ScalesDepot scales = new ScalesDepot();
                    scales.Scales.Add(new ScaleDefinition
                    {
                        Name = "Packing",
                        ProtocolName = "Rice Lake EDP Commands",
                        PortSettings = new TcpPortSettings { HostNameOrIpAddress = "127.0.0.1", PortNumber = simulator.Port },
                        WeightUnits = Weight.WeightUnits.Pounds,
                        ProtocolSettings = new ProtocolSettings { PollingInterval = 100, TareMethod = TareMethod.UseScale }
                    });
                    // Both files use the depots' default names so that a lookup in the folder
                    // finds them.
                    Write(Path.Combine(folder, ScalesDepot.DefaultFileName), scales);
                    Write(Path.Combine(folder, ScaleModelsDepot.DefaultFileName), new ScaleModelsDepot());
                    Environment.SetEnvironmentVariable("SEAGULL_LOCATION_SCALE_SETUP", folder);
                    Environment.SetEnvironmentVariable("SEAGULL_LOCATION_SCALE_MODELS_SETUP", folder);

                    DataEntryWeighingScale scale = new DataEntryWeighingScale();
                    scale.ScaleName = "Packing";
                    scale.LoadSettingsFromXML("<ScaleSettings><ScaleName>Packing</ScaleName></ScaleSettings>");
                    form.Controls.Add(scale);
                    form.Show();
                    int changes = 0;
                    scale.BoundValueChanged += (sender, e) => changes++;
                    IDataEntryMultiBinding binding = scale;

                    ((IDataEntryIOControl)scale).Connect();
                    // The wait lasts up to 10 s, until polling has delivered both gross and tare
                    // from the simulator.
                    GridAndControlsTests.Pump(10000, () => binding.GetBoundValue(1) == "12.5 Pounds" && binding.GetBoundValue(2) == "2.5 Pounds");
                    // Net is derived as gross minus tare: 12.5 − 2.5 = 10.
                    Assert.Equal("10 Pounds", binding.GetBoundValue(0));
                    Assert.Equal("12.5 Pounds", binding.GetBoundValue(1));
                    Assert.Equal("2.5 Pounds", binding.GetBoundValue(2));
                    Assert.True(changes > 0);

                    // The tare is given without a unit and is shown in Pounds. Net becomes 12.5 −
                    // 4.25 = 8.25.
                    binding.SetBoundValue(2, "4.25");
                    Assert.Equal("8.25 Pounds", scale.NetWeightText);
                    Assert.Equal("4.25 Pounds", scale.TareWeightText);
                    simulator.Gross = 20;
                    GridAndControlsTests.Pump(10000, () => scale.GrossWeightText == "20 Pounds");
                    // The typed tare survives the new reading: 20 − 4.25 = 15.75.
                    Assert.Equal("15.75 Pounds", scale.NetWeightText);

                    ((IDataEntryIOControl)scale).Disconnect();
                    GridAndControlsTests.Pump(300);
                    simulator.Gross = 30;
                    GridAndControlsTests.Pump(800);
                    // After Disconnect the simulator's 30 is never read, so the gross stays at 20.
                    Assert.Equal("20 Pounds", scale.GrossWeightText);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("SEAGULL_LOCATION_SCALE_SETUP", null);
                    Environment.SetEnvironmentVariable("SEAGULL_LOCATION_SCALE_MODELS_SETUP", null);
                    // These statics are cleared as well so that later tests don't see this
                    // folder's state.
                    ScalesDepot.FileName = null;
                    ScaleModelsDepot.FileName = null;
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}

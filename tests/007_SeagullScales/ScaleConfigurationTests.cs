/*
 * Writes a scale models file and a scales file as XML into a temporary folder and points the two
 * depots' static FileName settings at them. It then checks what
 * ScalesDepot.Instance.GetScaleProperties resolves for three stored definitions and for one
 * unknown name. The "Packing" scale names its model only by an old name, so the lookup has to map
 * that name to the current model and follow the model's DefaultProtocol to a user-defined
 * protocol. The finally block resets both FileName settings and deletes the folder, so these
 * static settings do not carry over into other tests.
 */
using System.IO;
using System.Xml.Serialization;
using Seagull.Scales;
using Seagull.Scales.Configuration;
using Xunit;

namespace Seagull.Tests.Scales
{
    public class ScaleConfigurationTests
    {
        /// <summary>
        /// Uses the runtime type of settings, so each depot is written with its own element names.
        /// The using block closes the file before any depot reads it.
        /// </summary>
        private static void Write(string path, object settings)
        {
            using (var stream = File.Create(path))
            {
                new XmlSerializer(settings.GetType()).Serialize(stream, settings);
            }
        }

        [Fact]
        public void ReadsTheConfiguredScalesAndModelsFromXml()
        {
            // A random folder name keeps parallel or leftover runs from sharing files.
            string folder = Path.Combine(Path.GetTempPath(), "t007_" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                var models = new ScaleModelsDepot();
                // "Bench" is kept in OldNames, and the Packing scale below refers to "Bench". The
                // assertion that model.Name is "Bench 2" therefore shows that the old name
                // resolved to this model.
                models.Models.Add(new ScaleModel { Name = "Bench 2", OldNames = new System.Collections.Generic.List<string> { "Bench" }, DefaultProtocol = "Shop scale" });
                // The protocol's name matches the model's DefaultProtocol, which is how Packing
                // gets a UserDefinedProtocol without naming one itself. The response pattern uses
                // a placeholder that the test expects to be expanded into a (?<Weight> group.
                models.UserDefinedProtocols.Add(new UserDefinedProtocol("Shop scale") { ImmediateWeightCommand = new byte[] { 82, 13 }, ImmediateWeightResponsePattern = "(?#WeightWithUnitsGroup)\r", TareCommand = new byte[] { 84 } });
                var scales = new ScalesDepot();
                scales.Scales.Add(new ScaleDefinition
                {
                    Name = "Packing",
                    ScaleModelName = "Bench",
                    PortSettings = new TcpPortSettings { HostNameOrIpAddress = "127.0.0.1", PortNumber = 7001 },
                    WeightUnits = Weight.WeightUnits.Kilograms,
                    ProtocolSettings = new ProtocolSettings { PollingInterval = 100, TareMethod = TareMethod.UseScale, StableWeightMethod = StableWeightMethod.UsePC, MinimumStableWeight = new Weight(2, Weight.WeightUnits.Ounces) }
                });
                scales.Scales.Add(new ScaleDefinition { Name = "Shipping", ProtocolName = "NCI", PortSettings = new SerialPortSettings("COM3") { BaudRate = 4800 }, ProtocolSettings = new ProtocolSettings { TareMethod = TareMethod.UseScale } });
                // The scale name exists, but the protocol it names does not, so the lookup for it
                // is expected to return false.
                scales.Scales.Add(new ScaleDefinition { Name = "Lost", ProtocolName = "No such protocol" });
                Write(Path.Combine(folder, ScaleModelsDepot.DefaultFileName), models);
                Write(Path.Combine(folder, ScalesDepot.DefaultFileName), scales);
                // ScalesDepot gets the folder, while ScaleModelsDepot gets the full file path. The
                // Instance properties used below read from these settings.
                ScalesDepot.FileName = folder;
                ScaleModelsDepot.FileName = Path.Combine(folder, ScaleModelsDepot.DefaultFileName);

                ScaleDefinition definition;
                ScaleModel model;
                IScale scale;
                Assert.True(ScalesDepot.Instance.GetScaleProperties("Packing", ScaleModelsDepot.Instance, out definition, out model, out scale));
                Assert.Equal("Bench 2", model.Name);
                var protocol = Assert.IsType<UserDefinedProtocol>(scale);
                Assert.Equal(new byte[] { 82, 13 }, protocol.ImmediateWeightCommand);
                Assert.True(protocol.CanUseScaleTare() == false && protocol.HasTareCommand);
                Assert.Contains("(?<Weight>", protocol.ExtendedImmediateWeightResponsePattern);
                var port = Assert.IsType<TcpPortSettings>(definition.PortSettings);
                Assert.Equal(7001, port.PortNumber);
                Assert.Equal(Weight.WeightUnits.Kilograms, definition.WeightUnits);
                Assert.Equal(100, definition.ProtocolSettings.PollingInterval);
                Assert.Equal(TareMethod.UseScale, definition.ProtocolSettings.TareMethod);
                Assert.Equal(StableWeightMethod.UsePC, definition.ProtocolSettings.StableWeightMethod);
                // The minimum stable weight keeps ounces even though the scale's WeightUnits is
                // kilograms, so the units of each weight value survive the round trip unchanged.
                Assert.Equal(Weight.WeightUnits.Ounces, definition.ProtocolSettings.MinimumStableWeight.Units);

                // NCI has no tare command: the settings fall back to Auto
                Assert.True(ScalesDepot.Instance.GetScaleProperties("Shipping", ScaleModelsDepot.Instance, out definition, out model, out scale));
                Assert.IsType<NCI>(scale);
                // Shipping names its protocol directly rather than a model, so no model is found
                // and the out value is null.
                Assert.Null(model);
                Assert.Equal(4800, Assert.IsType<SerialPortSettings>(definition.PortSettings).BaudRate);
                Assert.Equal(TareMethod.Auto, definition.ProtocolSettings.TareMethod);

                Assert.False(ScalesDepot.Instance.GetScaleProperties("Lost", ScaleModelsDepot.Instance, out definition, out model, out scale));
                // A scale name absent from the file also gives false.
                Assert.False(ScalesDepot.Instance.GetScaleProperties("Unknown", ScaleModelsDepot.Instance, out definition, out model, out scale));
                // Deserialize is expected to read ScaleName even with an unknown sibling element
                // such as <Other />.
                Assert.Equal("Packing", ScaleSettings.Deserialize("<ScaleSettings><ScaleName>Packing</ScaleName><Other /></ScaleSettings>").ScaleName);
            }
            finally
            {
                // Cleared so that later tests in the same process do not read from this deleted
                // folder.
                ScalesDepot.FileName = null;
                ScaleModelsDepot.FileName = null;
                Directory.Delete(folder, true);
            }
        }
    }
}

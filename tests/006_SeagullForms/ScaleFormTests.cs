/*
 * Runs the scale form document against a local scale simulator. The test writes a scale setup and
 * an empty scale models setup into a temporary folder and points both location environment
 * variables at it. The scripted user waits for the simulated weight before printing, after which
 * variables 9 and 10 must both carry that weight.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Seagull.Forms;
using Seagull.Forms.Controls;
using Seagull.Scales;
using Seagull.Scales.Configuration;
using Seagull.Tests.Scales;
using Xunit;

namespace Seagull.Tests.Forms
{
	/// <summary>The weighing-scale control of Scale.btx reading the scale simulator through the scale setup of a location.</summary>
	public class ScaleFormTests
	{
		[Fact]
		public void TheWeightReadFromTheScaleComesBackAsTheBoundValue()
		{
			string folder = Path.Combine(Path.GetTempPath(), "t006_" + Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			using (ScaleSimulator simulator = new ScaleSimulator("NCI") { Gross = 1.25 })
			{
				ScalesDepot scales = new ScalesDepot();
				// The Bench scale reaches the simulator over TCP on the simulator's own port and
				// is polled every 50 ms.
				scales.Scales.Add(new ScaleDefinition { Name = "Bench", ProtocolName = "NCI", PortSettings = new TcpPortSettings { HostNameOrIpAddress = "127.0.0.1", PortNumber = simulator.Port }, ProtocolSettings = new ProtocolSettings { PollingInterval = 50 } });
				foreach (object depot in new object[] { scales, new ScaleModelsDepot() })
				{
					// Each depot is serialized under its own class's default file name.
					using (Stream stream = File.Create(Path.Combine(folder, depot is ScalesDepot ? ScalesDepot.DefaultFileName : ScaleModelsDepot.DefaultFileName)))
						new XmlSerializer(depot.GetType()).Serialize(stream, depot);
				}
				Environment.SetEnvironmentVariable("SEAGULL_LOCATION_SCALE_SETUP", folder);
				Environment.SetEnvironmentVariable("SEAGULL_LOCATION_SCALE_MODELS_SETUP", folder);

				FormsHost host = new FormsHost("Scale.btx");
				Assert.True(host.Run(form =>
				{
					IDataEntryMultiBinding scale = (IDataEntryMultiBinding)form.DataEntryControls["Scale"];
					// Waits up to ten seconds until the first bound value starts with 1.25,
					// pumping messages so the control can take in polled weights.
					for (DateTime end = DateTime.Now.AddSeconds(10); DateTime.Now < end && !scale.GetBoundValue(0).StartsWith("1.25"); )
						Application.DoEvents();
					FormsHost.Click(form, "Print");
				}));
				// Both bound variables must start with the simulated weight.
				Assert.StartsWith("1.25", host.Engine.ChangedVariables[FormsHost.Id(9)]);
				Assert.StartsWith("1.25", host.Engine.ChangedVariables[FormsHost.Id(10)]);
			}
			Directory.Delete(folder, true);
		}
	}
}

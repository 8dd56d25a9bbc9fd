/*
 * Registers the scale command, which points both setup depots at the given folder and looks up the
 * named scale. It then starts a ScaleCommunicator and prints weight updates as they arrive, up to
 * a count, before stopping the connection.
 */
using System;
using System.Collections.Concurrent;
using Seagull.Scales;
using Seagull.Scales.Configuration;

namespace Program
{
    internal static partial class Program
    {
        private static readonly bool _scaleAdded = AddCommand("scale", "<setup folder> <scale name> [readings]", Scale);

        /// <summary>Reads a configured scale (007) from the scale setup files of the folder and prints its weights.</summary>
        private static int Scale(string[] args)
        {
            ScalesDepot.FileName = ScaleModelsDepot.FileName = args[0];
            ScaleDefinition definition; ScaleModel model; IScale protocol;
            if (!ScalesDepot.Instance.GetScaleProperties(args[1], ScaleModelsDepot.Instance, out definition, out model, out protocol))
            {
                Console.Error.WriteLine("no such scale or protocol: " + args[1]);
                return 1;
            }
            // The event handler only queues updates, and the loop below takes them, so all
            // printing happens on the command's thread.
            var updates = new BlockingCollection<WeightUpdatedEventArgs>();
            var communicator = new ScaleCommunicator();
            communicator.WeightUpdated += (sender, e) => updates.Add(e);
            Console.WriteLine("tare method: " + communicator.StartConnection(protocol, definition, model != null && model.AlwaysAutoCaptureStableWeight));
            // Reads 5 updates unless a count is given, and stops early when none arrives within 10
            // seconds. A count of 0 prints nothing, because i > 0 is tested before TryTake; a bad
            // count makes int.Parse throw, which Main turns into exit code 1.
            for (int i = args.Length > 2 ? int.Parse(args[2]) : 5; i > 0 && updates.TryTake(out var e, 10000); i--)
                Console.WriteLine(e.Weight == null ? "no weight" : $"{e.Weight.Value} {Weight.GetLocalizedUnitName(e.Weight.Units)} tare {e.TareWeight?.Value} {(e.Stable ? "stable" : "unstable")}");
            communicator.StopConnection();
            return 0;
        }
    }
}

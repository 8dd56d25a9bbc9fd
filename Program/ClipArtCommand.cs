/*
 * Registers a "clipart" console command that searches clip art for a term, prints each result's
 * id, name and whether it came from the server or the cache, then blocks until the search ends and
 * reports the outcome as text and exit code. An optional second argument "refresh" is passed to
 * the search, and a proxy named in an environment variable replaces the default web proxy.
 */
using System;
using System.Net;
using System.Threading;
using Seagull.Drawing.ClipArt.Collections;

namespace Program
{
    internal static partial class Program
    {
        /// <summary>
        /// The static initializer registers the command when the type is initialised; the field
        /// only holds AddCommand's result.
        /// </summary>
        private static readonly bool _clipArtAdded = AddCommand("clipart", "<term> [refresh]", ClipArt);

        /// <summary>Searches clip art (001) through the proxy SEAGULL_CLIPART_PROXY names; prints each picture's id and name, then how the search ended.</summary>
        private static int ClipArt(string[] args)
        {
            if (args.Length == 0 || string.IsNullOrEmpty(args[0]))
                return Usage("clipart");
            string proxy = Environment.GetEnvironmentVariable("SEAGULL_CLIPART_PROXY");
            if (!string.IsNullOrEmpty(proxy))
                WebRequest.DefaultWebProxy = new WebProxy(proxy, true);
            OnFinishEventArgs end = null;
            // Results and completion arrive through events, so this handle is set in
            // OnSearchFinished and holds the method until then.
            ManualResetEvent finished = new ManualResetEvent(false);
            ImageSearchController controller = new ImageSearchController(null);
            controller.OnSearchResultUpdate += (sender, e) =>
            {
                foreach (PictureCollectionItem item in e.ResultSet)
                    Console.WriteLine("{0}\t{1}\t{2}", item.MetaData["id"], item.Name, e.Refreshed ? "server" : "cache");
            };
            controller.OnSearchFinished += (sender, e) => { end = e; finished.Set(); };
            controller.Search(args[0], args.Length > 1 && args[1] == "refresh");
            // Waits without a timeout; this returns only once OnSearchFinished has fired.
            finished.WaitOne();
            Console.WriteLine(end.Exception == null ? "finished" : "failed: " + end.Exception.Message);
            // Exit code 0 when the search ended without an exception, otherwise 1.
            return end.Exception == null ? 0 : 1;
        }
    }
}

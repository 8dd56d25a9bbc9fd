/*
 * Runs clip art searches through one ImageSearchController per test, with the process-wide
 * WebRequest.DefaultWebProxy pointed at a configurable local proxy so requests reach the test
 * server. The static constructor sets the cache folder variable before any instance asks for the
 * cache controller, and each instance flushes that cache so no test sees another's saved searches.
 * The Search helper subscribes to the result and finish events, starts the search, runs an
 * optional action while it is under way, waits for the finish event and unsubscribes, returning
 * every result event with the finish arguments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Win32;
using Seagull.Drawing.ClipArt.Collections;
using Seagull.Drawing.ClipArt.Collections.Cache;
using Seagull.Drawing.ClipArt.Collections.OpenClipArt;
using Xunit;

namespace Seagull.Tests.ClipArt
{
    /// <summary>
    /// Clip art searches through ImageSearchController against the openclipart.org stand-in
    /// (stubs/OpenClipArtServer, reached as the proxy SEAGULL_CLIPART_PROXY names), 4 pictures a page.
    /// </summary>
    public class ClipArtSearchTests : IDisposable
    {
        private static readonly string Proxy = Settings.Get("SEAGULL_CLIPART_PROXY", "http://127.0.0.1:58180");
        /// <summary>
        /// Captured by a field initializer, which runs before the constructor body, so it holds the
        /// proxy in force before the constructor replaces it; Dispose puts it back.
        /// </summary>
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;
        private readonly ImageSearchController _controller = new ImageSearchController(null);
        private readonly ImageSearchCacheController _cache;

        static ClipArtSearchTests()
        {
            // Done in the static constructor because it runs before the first instance
            // constructor, so the variable is set before GetCacheController is first called.
            Environment.SetEnvironmentVariable("SEAGULL_CLIPART_CACHE",
                Settings.Get("SEAGULL_CLIPART_CACHE", Path.Combine(Path.GetTempPath(), "seagull-clipart-tests")));
        }

        public ClipArtSearchTests()
        {
            WebRequest.DefaultWebProxy = new WebProxy(Proxy, true);
            _cache = ImageSearchCacheController.GetCacheController();
            // Without the flush, a search cached by an earlier test would come back with Refreshed
            // false and break the first-search assertions.
            _cache.FlushCache();
        }

        public void Dispose()
        {
            // DefaultWebProxy is static, so a proxy left set here, such as the unreachable one
            // some tests install, would reach later tests.
            WebRequest.DefaultWebProxy = _proxy;
        }

        /// <summary>Searches and waits for the end: the result events and the finish event.</summary>
        private Tuple<List<OnSearchResultsEventArgs>, OnFinishEventArgs> Search(string term, bool refresh, Action whileRunning = null)
        {
            List<OnSearchResultsEventArgs> results = new List<OnSearchResultsEventArgs>();
            OnFinishEventArgs end = null;
            ManualResetEvent finished = new ManualResetEvent(false);
            SearchResults onResults = (sender, e) => { lock (results) results.Add(e); };
            OnFinishEventHandler onFinish = (sender, e) => { end = e; finished.Set(); };
            _controller.OnSearchResultUpdate += onResults;
            _controller.OnSearchFinished += onFinish;
            _controller.Search(term, refresh);
            // The action runs on the test thread after Search has returned and before the wait,
            // which is how a search can be stopped part way.
            whileRunning?.Invoke();
            // A search that never reports its end fails the test after 30 seconds instead of
            // hanging it.
            Assert.True(finished.WaitOne(TimeSpan.FromSeconds(30)));
            _controller.OnSearchResultUpdate -= onResults;
            _controller.OnSearchFinished -= onFinish;
            return Tuple.Create(results, end);
        }

        private static void Busy(int requests)
        {
            WebRequest.Create("http://openclipart.org/busy?requests=" + requests).GetResponse().Close();
        }

        private static string[] Names(List<OnSearchResultsEventArgs> results)
        {
            return results.SelectMany(e => e.ResultSet).Select(i => i.Name).ToArray();
        }

        [Fact]
        public void SearchReadsEveryPageThenTheCacheUntilRefreshed()
        {
            var first = Search("circle", false);
            Assert.Null(first.Item2.Exception);
            // Five matches at four a page arrive as two result events, four then one, each
            // Refreshed because it came from the server.
            Assert.Equal(new[] { 4, 1 }, first.Item1.Select(e => e.ResultSet.Count));
            Assert.All(first.Item1, e => Assert.True(e.Refreshed));
            Assert.Equal(new[] { "blue circle", "green circle", "orange circle", "red circle", "yellow circle" }, Names(first.Item1));
            Assert.Equal("1006", first.Item1[0].ResultSet.Concat(first.Item1[1].ResultSet).First(i => i.Name == "red circle").MetaData["id"]);

            var cached = Search("circle", false);
            // A cached search is delivered as a single event, not page by page, with Refreshed
            // false.
            Assert.False(Assert.Single(cached.Item1).Refreshed);
            Assert.Equal(Names(first.Item1), Names(cached.Item1));

            var refreshed = Search("circle", true);
            Assert.All(refreshed.Item1, e => Assert.True(e.Refreshed));
            Assert.Equal(Names(first.Item1), Names(refreshed.Item1));

            // a cache file holding other types than a search saves is not read: the server is asked again
            var foreign = new PictureCollectionItem("circle");
            foreign.MetaData["id"] = new Version(1, 0);
            // Overwriting the saved search file with an item whose id is a Version makes the next
            // search ignore the file and return the server's results.
            new OpenClipArtSearchCacheItem("circle", new List<PictureCollectionItem> { foreign }, true, 1).Save(Path.Combine(_cache.BaseStorageDirectory, "OpenClipArt", "circle.bsc"));
            var notRestored = Search("circle", false);
            Assert.All(notRestored.Item1, e => Assert.True(e.Refreshed));
            Assert.Equal(Names(first.Item1), Names(notRestored.Item1));
        }

        [Fact]
        public void NothingFoundIsAnEmptyFinishedSearch()
        {
            var found = Search("zebra", false);
            Assert.Empty(found.Item1);
            Assert.Null(found.Item2.Exception);

            var empty = Search("", false);
            Assert.Empty(empty.Item1);
            Assert.Null(empty.Item2.Exception);
        }

        [Fact]
        public void BusyServerIsAskedAgain()
        {
            Busy(1);
            var found = Search("square", false);
            Assert.Equal(new[] { "blue square", "green square", "red square" }, Names(found.Item1));
        }

        [Fact]
        public void StopSearchesCancelsTheSearch()
        {
            Busy(1); // the search waits five seconds before asking again
            // StopSearches is called after one second, inside the wait the busy answer causes, so
            // no page is reported and the finish carries no exception.
            var stopped = Search("triangle", false, () => { Thread.Sleep(1000); _controller.StopSearches(); });
            Assert.Empty(stopped.Item1);
            Assert.Null(stopped.Item2.Exception);
        }

        [Fact]
        public void UnreachableServerFailsTheSearch()
        {
            // With the proxy unreachable, the failure arrives as a WebException in the finish
            // arguments rather than being thrown from Search.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1", true);
            var failed = Search("circle", false);
            Assert.IsAssignableFrom<WebException>(failed.Item2.Exception);
        }

        [Fact]
        public void PreviewIsFetchedSizedAndCached()
        {
            PictureCollectionItem red = Search("red circle", false).Item1.Single().ResultSet.Single();
            using (Bitmap preview = (Bitmap)_controller.GetPreviewImage(red, false, new Size(32, 32)))
            {
                Assert.Equal(new Size(32, 32), preview.Size);
                Assert.Equal(Color.FromArgb(255, 220, 30, 30), preview.GetPixel(16, 16));
                // Scaled to fit, 64x48 becomes 32x24 with (32 - 24) / 2 = 4 transparent rows above
                // and below, so row 2 lies in the empty band.
                Assert.Equal(0, preview.GetPixel(16, 2).A); // 64x48 drawn 32x24 in the middle
            }
            Assert.True(File.Exists(Path.Combine(_cache.BaseStorageDirectory, "OpenClipArt", "ImageCache", "1006_32x32.png")));

            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1", true);
            // With the server now unreachable, false still returns the cached 32x32 preview, while
            // true skips the cache and yields null.
            Assert.Equal(new Size(32, 32), _controller.GetPreviewImage(red, false, new Size(32, 32)).Size);
            Assert.Null(_controller.GetPreviewImage(red, true, new Size(32, 32)));
        }

        [Fact]
        public void SearchRemovesOldSearchesAndTrimsImages()
        {
            Search("red", false);
            Search("blue", false);
            string searches = Path.Combine(_cache.BaseStorageDirectory, "OpenClipArt");
            File.SetLastAccessTime(Path.Combine(searches, "red.bsc"), DateTime.Now.AddDays(-2));
            string images = Directory.CreateDirectory(Path.Combine(searches, "ImageCache")).FullName;
            for (int i = 0; i < 3; i++)
                File.WriteAllBytes(Path.Combine(images, i + ".png"), new byte[400 * 1024]);
            const string key = @"HKEY_LOCAL_MACHINE\Software\Seagull Scientific\BarTender\Dialog Positions\ClipArtBrowser";
            Registry.SetValue(key, "CacheSize", 1); // MB
            ImageSearchCacheController.UpdateCacheLimit();
            try
            {
                Search("green", false);
                // Polls up to 50 times at 100 ms, about five seconds, for the folder to come down
                // to two files.
                for (int i = 0; i < 50 && Directory.GetFiles(images).Length > 2; i++)
                    Thread.Sleep(100); // it trims after it reports the end
            }
            finally
            {
                // Substring(19) drops the HKEY_LOCAL_MACHINE root and its backslash, leaving the
                // path OpenSubKey expects; removing the value in finally keeps the 1 MB limit from
                // reaching other tests.
                using (RegistryKey browser = Registry.LocalMachine.OpenSubKey(key.Substring(19), true))
                    browser.DeleteValue("CacheSize");
                ImageSearchCacheController.UpdateCacheLimit();
            }
            Assert.False(File.Exists(Path.Combine(searches, "red.bsc")));
            Assert.True(File.Exists(Path.Combine(searches, "blue.bsc")));
            Assert.Equal(2, Directory.GetFiles(images).Length);
        }
    }
}

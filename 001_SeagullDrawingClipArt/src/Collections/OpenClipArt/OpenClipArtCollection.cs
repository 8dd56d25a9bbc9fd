/*
 * Searches the Open Clip Art web service page by page, passes each page's filtered results to
 * listeners and stores the whole result set in the disk cache. StartSearch is the entry point: it
 * reads the search term, refresh flag and canceler from an object array, answers from the cache
 * when allowed, otherwise calls PerformSearch, and always raises OnFinish with any captured
 * exception. PerformSearch parses JSON, or XML when the static flag is set, retries 503 errors for
 * up to a minute and saves partial results as unfinished on cancel or failure. GetPreviewImage
 * uses the same cache-then-fetch pattern for images.
 */
namespace Seagull.Drawing.ClipArt.Collections.OpenClipArt
{
    using Seagull.Drawing.ClipArt.Collections.Cache;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using System.Threading;
    using System.Xml;

    internal class OpenClipArtCollection : IPictureCollection
    {
        /// <summary>
        /// Static, so every instance shares this lock, while each instance guards its own
        /// _isSearching field with it.
        /// </summary>
        private static object _isSearchingLock = new object();
        private static string URL = "http://openclipart.org/search/json/?query={0}&page={1}";
        private static string XMLURL = "http://openclipart.org/api/search/?query={0}&page={1}";
        private static string NAME = "OpenClipArt";
        /// <summary>
        /// Chooses between the two endpoints and parsers; the XML path uses a fixed page count
        /// because it reads no page total from the response.
        /// </summary>
        private static bool usingXMLAPI = false;
        /// <summary>
        /// Shared by all instances; AddNewItem drops the items it rejects.
        /// </summary>
        private static OpenClipArtCollectionFilter _collectionFilter = new OpenClipArtCollectionFilter();
        public event EventHandler OnCancel;
        public event OnFinishEventHandler OnFinish;
        public event SearchResults OnUpdateResults;

        public OpenClipArtCollection()
        {

        }

        ~OpenClipArtCollection()
        {
        }

        public string Name
        {
            get { return NAME; }
        }

        /// <summary>
        /// Reads the flag under the lock so that a value written by the searching thread is seen.
        /// </summary>
        public bool IsSearching()
        {
            bool lockTaken = false;
            bool isSearching;
            try
            {
                Monitor.Enter(_isSearchingLock, ref lockTaken);
                isSearching = _isSearching;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_isSearchingLock);
                }
            }
            return isSearching;
        }

        private bool _isSearching = false;

        /// <summary>
        /// The term is percent-escaped, so "red car" becomes "red%20car"; a page of zero or less
        /// falls back to page 1.
        /// </summary>
        private string GetURL(string searchTerm, int page)
        {
            string URLToUse = usingXMLAPI ? XMLURL : URL;
            string escapedTerm = Uri.EscapeDataString(searchTerm);
            if (page > 0)
            {
                return string.Format(URLToUse, escapedTerm, page.ToString());
            }
            else
            {
                return string.Format(URLToUse, escapedTerm, "1");
            }
        }

        /// <summary>
        /// The single object parameter fits a thread-pool callback. The state must be an object[]
        /// holding a string term, a bool refresh flag and an ImageSearchCanceler; the unboxing cast
        /// at index 1 throws if that element is not a bool.
        /// </summary>
        public void StartSearch(object state)
        {
            object[] searchParams = state as object[];
            String searchString = searchParams[0] as string;
            bool refresh = (bool)searchParams[1];
            ImageSearchCanceler canceler = searchParams[2] as ImageSearchCanceler;
            Exception exception = null;
            ImageSearchCacheController controller = Cache.ImageSearchCacheController.GetCacheController();

            // Expires old search files before any lookup, so a cache entry past the search TTL is
            // not reused.
            controller.CleanUpSearches();

            bool lockTaken = false;
            try
            {
                Monitor.Enter(_isSearchingLock, ref lockTaken);

                _isSearching = true;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_isSearchingLock);
                }
            }

            {
                try
                {
                    // An empty term does no work but still runs the finally block, so the flag
                    // resets and OnFinish fires.
                    if (String.IsNullOrEmpty(searchString))
                    {
                        // nothing to search for
                    }
                    else if (!refresh)
                    {
                        // see if we already have a cache result
                        Cache.ImageSearchCacheController searchCache = Cache.ImageSearchCacheController.GetCacheController();
                        OpenClipArtSearchCacheItem item = searchCache.GetItem(this, new OpenClipArtSearchCacheItem(searchString)) as OpenClipArtSearchCacheItem;

                        // A cache hit delivers all cached items in one update with the refreshed
                        // flag false, and no web request is made.
                        if (item != null && item.GetCachedResults != null)
                        {
                            if (OnUpdateResults != null)
                            {
                                OnUpdateResults(this, new OnSearchResultsEventArgs(searchString, false, item.GetCachedResults));
                            }
                        }
                        else
                        {
                            PerformSearch(searchString, canceler);
                        }
                    }
                    else
                    {
                        PerformSearch(searchString, canceler);
                    }
                }
                catch (OperationCanceledException)
                {
                    // notification
                    if (OnCancel != null)
                    {
                        // Reached when the cancel is thrown at the top of PerformSearch's loop; a
                        // cancel during a request is handled inside PerformSearch, and this method
                        // then ends normally.
                        OnCancel(this, new EventArgs());
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure is kept and passed to OnFinish instead of being rethrown,
                    // so it does not escape to the calling thread.
                    exception = ex;
                }
                finally
                {
                    bool endLockTaken = false;
                    try
                    {
                        Monitor.Enter(_isSearchingLock, ref endLockTaken);

                        _isSearching = false;
                    }
                    finally
                    {
                        if (endLockTaken)
                        {
                            Monitor.Exit(_isSearchingLock);
                        }
                    }

                    if (OnFinish != null)
                    {
                        OnFinish(this, new OnFinishEventArgs(searchString, exception));
                    }

                    // Trims the image cache to its size limit after every search, including cache
                    // hits and failures.
                    controller.CleanUpProcess();
                }
            }
        }

        private void PerformSearch(string searchString, ImageSearchCanceler canceler)
        {
            // Zero means the page count is unknown; the JSON path replaces it from the first
            // response, and the XML path sets 50.
            int totalPages = 0;

            if (usingXMLAPI)
            {
                totalPages = 50;
            }

            int current_page = 1;
            // MinValue means no 503 stall is in progress; the first 503 records its time, and any
            // page that is read successfully resets it.
            DateTime stallTime = DateTime.MinValue;
            List<PictureCollectionItem> currentResultItems = new List<PictureCollectionItem>();
            List<PictureCollectionItem> totalSearchResults = new List<PictureCollectionItem>();
            ImageSearchCacheController cacheController = ImageSearchCacheController.GetCacheController();

            do
            {
                // Checked before each request. The partial results are saved as unfinished, and
                // the throw happens outside the try below, so it leaves PerformSearch and reaches
                // StartSearch's handler.
                if (canceler.IsCancellationRequested)
                {
                    OpenClipArtSearchCacheItem currentSearch = new OpenClipArtSearchCacheItem(searchString, totalSearchResults, false, current_page);
                    cacheController.AddItem(this, currentSearch);

                    canceler.ThrowIfCancellationRequested();
                }

                string url = GetURL(searchString, current_page);
                try
                {
                    HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;

                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    {
                        // A cancel thrown here or in the parsing loops is caught by the
                        // OperationCanceledException handler below, which saves the results and
                        // returns.
                        canceler.ThrowIfCancellationRequested();

                        using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                        {
                            string str = streamReader.ReadToEnd();
                            if (String.IsNullOrEmpty(str))
                            {
                                // An empty body ends the loop, and the results are then saved as
                                // finished.
                                break;
                            }

                            if (usingXMLAPI)
                            {
                                XmlDocument doc = new XmlDocument();
                                // A null XmlResolver stops the document from resolving external
                                // entities or DTDs.
                                doc.XmlResolver = null;
                                doc.LoadXml(str);

                                // need to add namespaces.
                                NameTable nt = new NameTable();
                                XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
                                nsmgr.AddNamespace("media", "http://search.yahoo.com/mrss/");
                                nsmgr.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");

                                
                                // Items are found by tag name alone; the namespace manager is
                                // passed on to the item parser.
                                XmlNodeList nodeList = doc.GetElementsByTagName("item");
                                if (nodeList.Count == 0)
                                {
                                    // A page with no items is treated as the end of the results.
                                    break;
                                }
                                foreach (XmlNode node in nodeList)
                                {
                                    canceler.ThrowIfCancellationRequested();

                                    OpenClipArtItem item = OpenClipArtItem.Create(node, nsmgr);
                                    if (item != null)
                                    {
                                        AddNewItem(item, currentResultItems, totalSearchResults);
                                    }
                                }

                                if (currentResultItems.Count > 0)
                                {
                                    canceler.ThrowIfCancellationRequested();

                                    if (OnUpdateResults != null)
                                    {
                                        OnUpdateResults(this, new OnSearchResultsEventArgs(searchString, true, currentResultItems));
                                    }
                                    // The batch list is reused: it is cleared after listeners are
                                    // notified so that the next page starts empty, while
                                    // totalSearchResults keeps every item.
                                    currentResultItems.Clear();
                                }
                            }
                            else
                            {
                                byte[] rawBytes = UTF8Encoding.UTF8.GetBytes(str);
                                MemoryStream ms = new MemoryStream(rawBytes);
                                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(OpenClipArtCollectionData));
                                OpenClipArtCollectionData collection = ser.ReadObject(ms) as OpenClipArtCollectionData;
                                ms.Close();

                                if (collection != null)
                                {
                                    // Taken from the first response that carries it. Example:
                                    // information.Pages of 3 fetches pages 1 to 3, and the loop
                                    // exits with current_page at 4. If no response has it, only
                                    // page 1 is fetched.
                                    if (totalPages == 0 && collection.information != null)
                                    {
                                        totalPages = collection.information.Pages;
                                    }

                                    foreach (Payload load in collection.payload)
                                    {
                                        canceler.ThrowIfCancellationRequested();

                                        OpenClipArtItem item = OpenClipArtItem.Create(load);
                                        AddNewItem(item, currentResultItems, totalSearchResults);
                                    }                                   

                                    if (currentResultItems.Count > 0)
                                    {
                                        if (OnUpdateResults != null)
                                        {
                                            OnUpdateResults(this, new OnSearchResultsEventArgs(searchString, true, currentResultItems));
                                        }
                                        currentResultItems.Clear();
                                    }
                                }
                            }

                            if (stallTime != DateTime.MinValue)
                            {
                                stallTime = DateTime.MinValue;
                            }
                        }
                    }

                    // Advanced only after a page has been read; an early break skips it.
                    current_page++;
                }
                catch (WebException ex)
                {
                    // The status is found by searching the message text. With a five-second wait
                    // and a 60-second window counted from the first 503, a page is retried about
                    // twelve times before the exception is rethrown.
                    if (ex.Message.Contains("503"))
                    {
                        if (stallTime == DateTime.MinValue)
                        {
                            stallTime = DateTime.Now;
                        }
                        TimeSpan duration = DateTime.Now - stallTime;
                        if (duration < TimeSpan.FromSeconds(60))
                        {
                            Thread.Sleep(5000); // wait five seconds to try again.
                            // In a do-while, continue jumps to the loop condition without
                            // incrementing current_page, so the same page is requested again.
                            continue;
                        }
                    }
                    // It is thrown from inside a catch, so the handlers below do not see it; it
                    // leaves PerformSearch, and StartSearch passes it to OnFinish. Any
                    // WebException other than a 503 also takes this path.
                    throw ex;
                }
                catch (OperationCanceledException)
                {
                    // notification
                    if (OnCancel != null)
                    {
                        OnCancel(this, new EventArgs());
                    }
                    // Nothing is saved when no item has passed the filter yet.
                    if (totalSearchResults.Count > 0)
                    {
                        // save our current state.
                        OpenClipArtSearchCacheItem currentSearch = new OpenClipArtSearchCacheItem(searchString, totalSearchResults, false, current_page);
                        cacheController.AddItem(this, currentSearch);
                    }
                    return;
                }
                catch(XmlException)
                {
                    // An unparsable XML page is skipped, and the next page is tried.
                    current_page++;
                }
                catch (Exception)
                {
                    // stop searching.  Save what we have learned so far.
                    if (totalSearchResults.Count > 0)
                    {
                        // save our current state.
                        OpenClipArtSearchCacheItem currentSearch = new OpenClipArtSearchCacheItem(searchString, totalSearchResults, false, current_page);
                        cacheController.AddItem(this, currentSearch);
                    }
                    return;
                }
            }
            while (current_page <= Math.Max(totalPages, 1)); // a 503 on the first page retries it

            // Reached after the last page or an early break. The result is saved as finished with
            // current_page, which is one past the last page fetched.
            cacheController.AddItem(this, new OpenClipArtSearchCacheItem(searchString, totalSearchResults, true, current_page));
        }

        /// <summary>
        /// An item rejected by the filter is dropped, as is any item passed with a null list.
        /// </summary>
        public void AddNewItem(PictureCollectionItem newItem, List<PictureCollectionItem> currentResultItems, List<PictureCollectionItem> totalSearchResults)
        {
            if (_collectionFilter != null && _collectionFilter.IsValidItem(newItem))
            {
                if (currentResultItems != null && totalSearchResults != null)
                {
                    currentResultItems.Add(newItem);
                    totalSearchResults.Add(newItem);
                }
            }
        }

        public bool IsOfCollectionItemType(PictureCollectionItem item)
        {
            if (item is OpenClipArtItem)
            {
                return true;
            }
            return false;
        }

        public Image GetPreviewImage(PictureCollectionItem item, bool refresh, Size desiredSize)
        {
            Image previewImage = null;
            ImageSearchCacheController controller = null;
            // Parsed before the try, so a missing or non-numeric "id" throws to the caller instead
            // of returning null.
            int id = Int32.Parse(item.MetaData["id"] as string);
            
            try
            {
                // With refresh set, the cache is not read, but a freshly fetched image is still
                // written back.
                if (!refresh)
                {
                    // look in our cache...
                    controller = Cache.ImageSearchCacheController.GetCacheController();
                    OpenClipArtImageCacheItem template = new OpenClipArtImageCacheItem(item.Name, desiredSize, id);
                    OpenClipArtImageCacheItem cacheItem = controller.GetItem(this, template) as OpenClipArtImageCacheItem;
                    if (cacheItem != null)
                    {
                        if (cacheItem.CachedImage != null)
                        {
                            previewImage = cacheItem.CachedImage;
                        }
                    }
                }
                // Only an OpenClipArtItem can be fetched; other item types return null on a cache
                // miss.
                if (previewImage == null)
                {
                    // check our type...
                    OpenClipArtItem clipArtItem = item as OpenClipArtItem;
                    if (clipArtItem != null)
                    {   // fetch it and stash it...
                        previewImage = clipArtItem.GetImagePreview(desiredSize);
                        if (previewImage != null)
                        {
                            if (controller == null)
                            {
                                controller = Cache.ImageSearchCacheController.GetCacheController();
                            }
                            OpenClipArtImageCacheItem cacheItem = new OpenClipArtImageCacheItem(clipArtItem.Name, previewImage, id);
                            controller.AddItem(this, cacheItem);
                        }
                    }
                }
            }
            catch
            {
            }
            
            // Errors in lookup, fetch or caching are swallowed; if the fetch succeeded but caching
            // failed, the fetched image is still returned.
            return previewImage;
        }
    }
}

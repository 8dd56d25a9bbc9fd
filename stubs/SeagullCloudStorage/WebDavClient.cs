// Stand-in for Seagull.CloudStorage.WebDavClient: a WebDAV client over HTTP (PROPFIND, GET, PUT, COPY, MOVE, DELETE,
// MKCOL, LOCK, UNLOCK) with Basic authentication: the given user, else the user= and password= settings of the account
// named by the server's host:port in the account store. Requests on a URL this client locked send its lock token.
// 404 gives FileNotFoundException, 412 (precondition failed, e.g. an existing destination) IOException, other failures
// SeagullCloudException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Seagull.Framework.Encryption;
using Seagull.Services.StorageSite.Client;

namespace Seagull.CloudStorage
{
    public class WebDavClient
    {
        /// <summary>The lock tokens of the locks this client holds, by URL; its requests on a locked URL send the token.</summary>
        private readonly Dictionary<string, string> _lockTokens = new Dictionary<string, string>();

        public string Username { get; set; }
        public EncryptedString Password { get; set; }
        public bool CheckCRL { get; set; }
        public bool CheckOCSP { get; set; }

        /// <summary>"scheme://authority" of an absolute URL, or null for a relative one.</summary>
        public static string GetBaseURLFromURL(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.GetLeftPart(UriPartial.Authority) : null;
        }

        public byte[] GetFile(string url)
        {
            using (var response = Send("GET", url, null, null))
            using (var stream = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(stream);
                return stream.ToArray();
            }
        }

        public void UploadFile(string url, byte[] data)
        {
            Send("PUT", url, data, null).Close();
        }

        /// <summary>Appends the data to the file (a new file when there is none).</summary>
        public void AppendData(string url, byte[] data)
        {
            byte[] old = ObjectExists(url) ? GetFile(url) : new byte[0];
            var all = new byte[old.Length + data.Length];
            old.CopyTo(all, 0);
            data.CopyTo(all, old.Length);
            UploadFile(url, all);
        }

        public void CopyFile(string url, string destination, bool overwrite)
        {
            Send("COPY", url, null, new Dictionary<string, string> { { "Destination", destination }, { "Overwrite", overwrite ? "T" : "F" } }).Close();
        }

        public void MoveFile(string url, string destination, bool overwrite)
        {
            Send("MOVE", url, null, new Dictionary<string, string> { { "Destination", destination }, { "Overwrite", overwrite ? "T" : "F" } }).Close();
        }

        public void Delete(string url)
        {
            Send("DELETE", url, null, null).Close();
        }

        public void CreateCollection(string url)
        {
            Send("MKCOL", url, null, null).Close();
        }

        public bool ObjectExists(string url)
        {
            try
            {
                Propfind(url, "0");
                return true;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        public WebDavObject GetFileObject(string url)
        {
            return Propfind(url, "0")[0];
        }

        /// <summary>The folder and its members (PROPFIND depth 1).</summary>
        public List<WebDavObject> ListFolder(string url)
        {
            return Propfind(url, "1");
        }

        internal string Lock(string url)
        {
            const string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><D:lockinfo xmlns:D=\"DAV:\"><D:lockscope><D:exclusive/></D:lockscope><D:locktype><D:write/></D:locktype></D:lockinfo>";
            using (var response = Send("LOCK", url, Encoding.UTF8.GetBytes(body), new Dictionary<string, string> { { "Timeout", "Second-3600" } }))
                return _lockTokens[url] = response.Headers["Lock-Token"];
        }

        internal void Unlock(string url, string lockToken)
        {
            Send("UNLOCK", url, null, new Dictionary<string, string> { { "Lock-Token", lockToken } }).Close();
            _lockTokens.Remove(url);
        }

        private List<WebDavObject> Propfind(string url, string depth)
        {
            const string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><D:propfind xmlns:D=\"DAV:\"><D:allprop/></D:propfind>";
            var document = new XmlDocument();
            using (var response = Send("PROPFIND", url, Encoding.UTF8.GetBytes(body), new Dictionary<string, string> { { "Depth", depth } }))
                document.Load(response.GetResponseStream());
            var ns = new XmlNamespaceManager(document.NameTable);
            ns.AddNamespace("D", "DAV:");
            var result = new List<WebDavObject>();
            Uri baseUri = new Uri(url);
            foreach (XmlNode node in document.SelectNodes("/D:multistatus/D:response", ns))
            {
                XmlNode prop = node.SelectSingleNode("D:propstat/D:prop", ns);
                string href = node.SelectSingleNode("D:href", ns).InnerText;
                var obj = new WebDavObject(this)
                {
                    FullUrl = new Uri(baseUri, href).AbsoluteUri,
                    IsFolder = prop.SelectSingleNode("D:resourcetype/D:collection", ns) != null,
                };
                string name = Uri.UnescapeDataString(obj.FullUrl.TrimEnd('/'));
                obj.DisplayName = Text(prop, "D:displayname", ns) ?? name.Substring(name.LastIndexOf('/') + 1);
                DateTime date;
                if (DateTime.TryParse(Text(prop, "D:getlastmodified", ns), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date)) obj.LastModified = date.ToLocalTime();
                if (DateTime.TryParse(Text(prop, "D:creationdate", ns), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date)) obj.CreationDate = date.ToLocalTime();
                long length;
                if (long.TryParse(Text(prop, "D:getcontentlength", ns), out length)) obj.Length = length;
                result.Add(obj);
            }
            return result;
        }

        private static string Text(XmlNode prop, string path, XmlNamespaceManager ns)
        {
            XmlNode node = prop == null ? null : prop.SelectSingleNode(path, ns);
            return node == null || node.InnerText.Length == 0 ? null : node.InnerText;
        }

        private HttpWebResponse Send(string method, string url, byte[] body, Dictionary<string, string> headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.AllowAutoRedirect = false;
            string user = Username, password = Password == null ? string.Empty : Password.Value;
            if (string.IsNullOrEmpty(user))
            {
                var account = new CloudAccountVault().GetAccountInformation(request.RequestUri.Authority);
                user = account.GetSetting("user");
                password = account.GetSetting("password", string.Empty);
            }
            if (!string.IsNullOrEmpty(user))
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            string token;
            if (_lockTokens.TryGetValue(url, out token))
                request.Headers["If"] = "(" + token + ")";
            if (headers != null)
                foreach (var header in headers) request.Headers[header.Key] = header.Value;
            try
            {
                if (body != null || method == "PUT")
                {
                    request.ContentType = method == "PUT" ? "application/octet-stream" : "text/xml; charset=utf-8";
                    request.ContentLength = (body ?? new byte[0]).Length;
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(body ?? new byte[0], 0, (body ?? new byte[0]).Length);
                }
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                if (response == null) throw new SeagullCloudException(e.Message, e);
                HttpStatusCode status = response.StatusCode;
                string description = response.StatusDescription;
                response.Close();
                if (status == HttpStatusCode.NotFound) throw new FileNotFoundException(url + " was not found.", url);
                if (status == HttpStatusCode.PreconditionFailed) throw new IOException(url + ": precondition failed (" + (int)status + ").");
                throw new SeagullCloudException(method + " " + url + " failed: " + (int)status + " " + description, e);
            }
        }
    }

    /// <summary>A file or folder on a WebDAV server, as PROPFIND describes it.</summary>
    public class WebDavObject
    {
        private readonly WebDavClient _client;
        private string _lockToken;

        internal WebDavObject(WebDavClient client)
        {
            _client = client;
        }

        public string FullUrl { get; internal set; }
        public bool IsFolder { get; internal set; }
        public string DisplayName { get; internal set; }
        public DateTime LastModified { get; internal set; }
        public DateTime CreationDate { get; internal set; }
        public long Length { get; internal set; }

        /// <summary>Takes an exclusive write lock; false when it is locked already.</summary>
        public bool Lock()
        {
            if (_lockToken != null) return false;
            try
            {
                _lockToken = _client.Lock(FullUrl);
                return _lockToken != null;
            }
            catch (SeagullCloudException)
            {
                return false;
            }
        }

        public void UnLock()
        {
            if (_lockToken == null) return;
            _client.Unlock(FullUrl, _lockToken);
            _lockToken = null;
        }
    }
}

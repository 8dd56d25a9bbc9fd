using System;
using System.Net;
using System.Net.Security;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;

using Seagull.Repository.Exceptions;
using Seagull.Repository.Properties;

namespace Seagull.Repository.Repositories.Ftp
{
    static class FtpUtilities
    {
        private const Int32 DefaultFTPPort = 21;

        #region Public Methods

        /// <summary>
        /// A null settings object, a missing authorization or a missing connection leaves the
        /// matching FtpWebRequest defaults unchanged. Credentials are set only when a non-empty
        /// user name is present.
        /// </summary>
        public static FtpWebRequest CreateFTPWebRequest(string path, string method, RepositorySettings settings)
        {
            FtpWebRequest webRequest = WebRequest.Create(path) as FtpWebRequest;

            if (settings != null)
            {
                if (settings.Authorization != null && !String.IsNullOrEmpty(settings.Authorization.UserName))
                {
                    webRequest.Credentials = new NetworkCredential(settings.Authorization.UserName, settings.Authorization.Password.SecureValue);
                }

                if (settings.Connection != null)
                {
                    if (settings.Connection.UseSecureConnectionIfPossible)
                    {
                        webRequest.EnableSsl = true;
                    }

                    // TimeOut is given in seconds and applied to both the connect and the
                    // read/write timeouts. For example, 30 becomes 30000 ms. Negative values keep
                    // the request's own defaults.
                    if (settings.Connection.TimeOut >= 0)
                    {
                        webRequest.Timeout = (int)TimeSpan.FromSeconds(settings.Connection.TimeOut).TotalMilliseconds;
                        webRequest.ReadWriteTimeout = (int)TimeSpan.FromSeconds(settings.Connection.TimeOut).TotalMilliseconds;
                    }
                    webRequest.UsePassive = settings.Connection.PassiveMode;
                }
            }

            webRequest.Method = method;

            // ServerCertificateValidationCallback is static, so it affects every
            // ServicePointManager-based secure connection in the process, not just this request.
            // The equality check avoids reassigning it on every call.
            if (ServicePointManager.ServerCertificateValidationCallback != ServicePointManager_ServerCertificateValidationCallback)
            {
                ServicePointManager.ServerCertificateValidationCallback = ServicePointManager_ServerCertificateValidationCallback;
            }

            return webRequest;
        }

        public static FtpWebResponse SendFTPRequest(FtpWebRequest request, CancellationToken? cancelToken)
        {
            return GetResponse(request, cancelToken);
        }

        /// <summary>
        /// Turns the asynchronous request-stream call into a blocking one. WaitAny returns 0 when
        /// the stream is ready, 1 when the token is cancelled, or WaitHandle.WaitTimeout when
        /// ftpRequest.Timeout elapses. In both non-zero cases the request is aborted before
        /// cancellation is checked and EndGetRequestStream is called.
        /// </summary>
        public static Stream GetRequestStream(FtpWebRequest ftpRequest, CancellationToken? cancelToken)
        {
            var result = ftpRequest.BeginGetRequestStream(null, null);
            List<WaitHandle> handles = new List<WaitHandle>();
            handles.Add(result.AsyncWaitHandle);
            if (cancelToken != null)
            {
                handles.Add(((CancellationToken)cancelToken).WaitHandle);
            }

            if (WaitHandle.WaitAny(handles.ToArray(), ftpRequest.Timeout) != 0)
            {
                ftpRequest.Abort();
            }

            if (cancelToken != null)
            {
                ((CancellationToken)cancelToken).ThrowIfCancellationRequested();
            }
            return ftpRequest.EndGetRequestStream(result);
        }

        public static string GetResponseString(FtpWebRequest ftpRequest, CancellationToken? cancelToken)
        {
            using (var stream = new StreamReader(GetResponseStream(ftpRequest, cancelToken)))
            {
                return stream != null ? stream.ReadToEnd() : string.Empty;
            }
        }

        public static Stream GetResponseStream(FtpWebRequest ftpRequest, CancellationToken? cancelToken)
        {
            return GetResponse(ftpRequest, cancelToken).GetResponseStream();
        }

        /// <summary>
        /// Follows the same wait pattern as GetRequestStream, but checks that the operation has
        /// completed before calling EndGetResponse. When it has not, the caller gets a WebException
        /// with ConnectFailure status that names the server host.
        /// </summary>
        public static FtpWebResponse GetResponse(FtpWebRequest ftpRequest, CancellationToken? cancelToken)
        {
            var result = ftpRequest.BeginGetResponse(null, null);
            List<WaitHandle> handles = new List<WaitHandle>();
            handles.Add(result.AsyncWaitHandle);
            if (cancelToken != null)
            {
                handles.Add(((CancellationToken)cancelToken).WaitHandle);
            }

            // Aborting here releases the pending operation when cancellation or the timeout wins
            // the wait.
            if (WaitHandle.WaitAny(handles.ToArray(), ftpRequest.Timeout) != 0)
            {
                ftpRequest.Abort();
            }

            if (cancelToken != null)
            {
                ((CancellationToken)cancelToken).ThrowIfCancellationRequested();
            }
            if (!result.IsCompleted)
            {
                throw new WebException(string.Format(Resources.Msg_FTP_ServerNotResponding, ftpRequest.ServicePoint.Address.Host), WebExceptionStatus.ConnectFailure);
            }

            return ftpRequest.EndGetResponse(result) as FtpWebResponse;
        }

        public static bool IsSameAuthority(Uri uri1, Uri uri2)
        {
            return IsSameAuthority(uri1.AbsoluteUri, uri2.AbsoluteUri);
        }

        public static bool IsSameAuthority(string path1, string path2)
        {
            Uri uri1 = new Uri(path1);
            Uri uri2 = new Uri(path2);
            return uri1.Scheme == uri2.Scheme && string.Compare(uri1.Authority, uri2.Authority, true) == 0;
        }

        public static string NormalizePath(string path, ConnectionSettings connectionSettings)
        {
            Uri uri;
            try
            {
                uri = new Uri(path.TrimEnd('/'));

                if (uri.Scheme != "ftp")
                {
                    throw new ArgumentException();
                }
            }
            catch
            {
                throw new ArgumentException(String.Format(Resources.Msg_FTP_InvalidPath, path));
            }

            if (connectionSettings != null && uri.Port != connectionSettings.Port)
            {
                if (uri.Port != DefaultFTPPort)
                {
                    throw new RepositoryException(Resources.Msg_FTP_InconsistentPort, uri.Port, connectionSettings.Port);
                }
                else
                {
                    return string.Format("ftp://{0}:{1}/{2}",
                                            uri.Host,
                                            connectionSettings.Port,
                                            uri.AbsolutePath.TrimStart('/'));
                }
            }

            // The trailing slash was already removed before parsing, and the leading slash of
            // AbsolutePath is trimmed because the format string adds its own.
            return string.Format("ftp://{0}/{1}",
                                        uri.Authority.TrimEnd('/'),
                                        uri.AbsolutePath.TrimStart('/'));
        }

        public static bool GetUserCredentialsFromUri(string uriString, out string userName, out string password)
        {
            return GetUserCredentialsFromUri(new Uri(uriString), out userName, out password);
        }

        /// <summary>
        /// Both out values start empty, so a false return leaves them as empty strings.
        /// </summary>
        public static bool GetUserCredentialsFromUri(Uri uri, out string userName, out string password)
        {
            userName = String.Empty;
            password = String.Empty;

            if (!String.IsNullOrWhiteSpace(uri.UserInfo))
            {
                // Split always yields at least one element, so any non-blank user info produces a
                // user name. A password is taken only when there is exactly one colon: "user:pw"
                // gives ("user", "pw"), while "user:a:b" gives ("user", "").
                string[] components = uri.UserInfo.Split(':');

                if (components.Length >= 1)
                {
                    userName = components[0];
                    if (components.Length == 2)
                    {
                        password = components[1];
                    }

                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Name mismatches and a missing certificate are rejected outright. Any other combination
        /// passes only when there are no policy errors, so chain errors are rejected as well.
        /// </summary>
        private static bool ServicePointManager_ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors.HasFlag(System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch))
            {
                return false;
            }

            if (sslPolicyErrors.HasFlag(System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable))
            {
                return false;
            }

            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Each pattern pairs a month and a day with either a time or a year, in two-digit and
        /// single-digit forms. With a time pattern, TryParseExact fills in the current year. With
        /// "MMM dd yy", "Nov 08 14" parses as 8 November 2014.
        /// </summary>
        static string[] DateFormats = new string[]
                                      {
                                          //Jan 01 00:00
                                          "MMM dd HH:mm",

                                          //Sep 07 19:08
                                          "MMM dd HH:m",

                                          //Nov 08 9:11
                                          "MMM dd H:mm",

                                          //Nov 08 9:1
                                          "MMM dd H:m",

                                          //Nov 08 14
                                          "MMM dd yy",

                                          //Nov 08 2014
                                          "MMM dd yyyy",

                                          //Jan 1 00:00
                                          "MMM d HH:mm",

                                          //Sep 7 19:08
                                          "MMM d HH:m",

                                          //Nov 8 9:11
                                          "MMM d H:mm",

                                          //Nov 8 9:1
                                          "MMM d H:m",

                                          //Nov 8 14
                                          "MMM d yy",

                                          //Nov 8 2014
                                          "MMM d yyyy"
                                      };
        static CultureInfo enUS = CultureInfo.CreateSpecificCulture("en-US");

        /// <summary>
        /// Tries four parsers in order and keeps the first success: the exact formats under the
        /// current culture, the same formats under the invariant culture, a free-form parse under
        /// the current culture, and a free-form parse under en-US. Only when all four fail does it
        /// throw a RepositoryException quoting the input.
        /// </summary>
        public static DateTime ParseDateTimeString(string value)
        {
            DateTime output;

            // AssumeUniversal makes the exact-format attempts read a value with no zone as UTC.
            // The two free-form fallbacks do not pass this flag.
            if (!DateTime.TryParseExact(value, DateFormats, CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal, out output))
            {
                if (!DateTime.TryParseExact(value, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out output))
                {
                    if (!DateTime.TryParse(value, out output))
                    {
                        if (enUS == null || !DateTime.TryParse(value, enUS, DateTimeStyles.None, out output))
                        {
                            throw new RepositoryException(String.Format("Could not parse DateTime string {0}", value));
                        }
                    }
                }
            }

            return output;
        }

        #endregion
    }
}

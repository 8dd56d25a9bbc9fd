// Stand-in for Seagull.Security.SystemDatabase (the BarTender System Database and the BarTender System Service
// that keeps the security settings, logs security events and serves the Librarian file states). Neither can be
// had here, so the system database is never configured: calls that need it throw, security events go to the
// trace log, and the service's job of writing the protected local settings files is done in this process.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Seagull.Security.Interop;

namespace Seagull.Security
{
    public static class SystemDatabase
    {
        /// <summary>False: no BarTender System Database is set up on this machine.</summary>
        public static bool Configured { get { return false; } }

        /// <summary>Whether the service is reached over TCP rather than named pipes.</summary>
        public static bool ConnectTcp { get; set; }

        public static int GetLastLibFileStateLastUpdate()
        {
            throw NotConfigured();
        }

        public static string[] GetLibFileStates()
        {
            throw NotConfigured();
        }

        public static string GetSecurityXml()
        {
            throw NotConfigured();
        }

        public static void SaveSecurityXml(string xml)
        {
            throw NotConfigured();
        }

        /// <summary>Writes a security settings file into the local "Seagull Security" folder (the service's job).</summary>
        public static bool SaveSecurityXml(string xml, string fileName)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Seagull Security");
            string path = Path.Combine(folder, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, xml, Encoding.UTF8);
            return true;
        }

        public static T GetService<T>() where T : class
        {
            throw NotConfigured();
        }

        public static void LogSecurityEvent(SecurityEvent securityEvent, Enum permission, string user, bool overridden,
                bool signed, string overrideUser)
        {
            Trace.WriteLine(string.Format("Security event {0}: {1} by {2} (overridden {3}, signed {4}, override user {5})",
                    securityEvent, permission, user, overridden, signed, overrideUser));
        }

        public static void LogSecurityEvent(SecurityBase.Credentials credentials, bool allowed, Enum permission, string user,
                bool overridden, bool signed, string overrideUser)
        {
            Trace.WriteLine(string.Format("Security check {0}: {1} by {2} {3} (overridden {4}, signed {5}, override user {6})",
                    credentials, permission, user, allowed ? "allowed" : "denied", overridden, signed, overrideUser));
        }

        private static Exception NotConfigured()
        {
            return new InvalidOperationException("The BarTender System Database is not configured on this machine.");
        }
    }
}

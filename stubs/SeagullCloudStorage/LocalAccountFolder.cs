// Part of the Seagull.CloudStorage stand-in: the local folder that keeps the files of a Dropbox or OneDrive account
// (the services can't be had). It is the account's setting folder= in the account store, else
// <SEAGULL_CLOUD_ROOT or ~/.seagull/cloud>/<kind>/<account>.
using System;
using System.IO;
using Seagull.Services.StorageSite.Client;

namespace Seagull.CloudStorage
{
    internal static class LocalAccountFolder
    {
        public static string Get(string kind, string accountName)
        {
            string root = Environment.GetEnvironmentVariable("SEAGULL_CLOUD_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".seagull", "cloud");
            string folder = new CloudAccountVault().GetAccountInformation(accountName).GetSetting("folder", Path.Combine(root, kind, accountName));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The local path of a service path ("/a/b.txt").</summary>
        public static string Combine(string folder, string servicePath)
        {
            string relative = (servicePath ?? string.Empty).Trim('/');
            return relative.Length == 0 ? folder : Path.Combine(folder, relative.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>The account name of a URI (its host).</summary>
        public static string AccountName(string uri)
        {
            Uri parsed;
            return Uri.TryCreate(uri, UriKind.Absolute, out parsed) ? Uri.UnescapeDataString(parsed.Host) : null;
        }
    }
}

// Stand-in for Seagull.Security.Interop.SIDLookup (Win32 LookupAccountName, not available here): the local
// Unix accounts get the SIDs Samba gives them (S-1-22-1-<uid> for users, S-1-22-2-<gid> for groups), read from
// /etc/passwd and /etc/group; well-known names (Everyone ...) are translated by .NET.
using System;
using System.IO;
using System.Security.Principal;

namespace Seagull.Security.Interop
{
    public static class SIDLookup
    {
        /// <summary>The SID of an account name ("name" or "DOMAIN\name"), null when unknown.</summary>
        public static string FindSID(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            string account = name.Substring(name.LastIndexOf('\\') + 1);
            string sid = Find("/etc/passwd", account, "S-1-22-1-") ?? Find("/etc/group", account, "S-1-22-2-");
            if (sid != null)
                return sid;
            try {
                return new NTAccount(name).Translate(typeof(SecurityIdentifier)).Value;
            }
            catch {
                return null;
            }
        }

        /// <summary>The groups (as SIDs) a local user is a member of, its primary group included.</summary>
        public static string[] FindGroupSIDs(string userSID)
        {
            var groups = new System.Collections.Generic.List<string>();
            string user = null;
            foreach (string[] entry in Read("/etc/passwd")) {
                if ("S-1-22-1-" + entry[2] == userSID) {
                    user = entry[0];
                    groups.Add("S-1-22-2-" + entry[3]);
                }
            }
            foreach (string[] entry in Read("/etc/group")) {
                if (user != null && Array.IndexOf(entry[3].Split(','), user) >= 0)
                    groups.Add("S-1-22-2-" + entry[2]);
            }
            return groups.ToArray();
        }

        private static string Find(string file, string account, string prefix)
        {
            foreach (string[] entry in Read(file)) {
                if (string.Equals(entry[0], account, StringComparison.OrdinalIgnoreCase))
                    return prefix + entry[2];
            }
            return null;
        }

        private static System.Collections.Generic.IEnumerable<string[]> Read(string file)
        {
            if (!File.Exists(file))
                yield break;
            foreach (string line in File.ReadAllLines(file)) {
                string[] entry = line.Split(':');
                if (entry.Length >= 4)
                    yield return entry;
            }
        }
    }
}

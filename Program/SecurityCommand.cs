/*
 * Registers the security command, which parses each argument as a SecurityPermission name,
 * ignoring case, and prints the permission's text and whether SecurityManager.Instance grants it.
 */
using System;
using Seagull.Security;

namespace Program
{
    internal static partial class Program
    {
        private static readonly bool _securityAdded = AddCommand("security", "<permission>...", Security);

        /// <summary>Asks SecurityManager (002) for each permission of the current user and prints the answers.</summary>
        private static int Security(string[] args)
        {
            foreach (string name in args)
            {
                // An unknown name makes Enum.Parse throw, which Main reports as exit code 1, with
                // the lines already printed kept.
                SecurityPermission permission = (SecurityPermission)Enum.Parse(typeof(SecurityPermission), name, true);
                Console.WriteLine(permission + " (" + SecurityManager.SecurityPermissionText(permission) + "): " +
                    (SecurityManager.Instance.HasPermission(permission) ? "allowed" : "denied"));
            }
            return 0;
        }
    }
}

namespace Seagull.Security.SecurityUtils
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Finds the built-in accounts (well-known groups) whose name matches a search text.
    /// </summary>
    internal static class BuiltInAccountManager
    {
        private static readonly string[][] _accounts = {
            new[] { "Everyone", "", "S-1-1-0" },
            new[] { "Authenticated Users", "NT AUTHORITY", "S-1-5-11" },
            new[] { "Administrators", "BUILTIN", "S-1-5-32-544" },
            new[] { "Users", "BUILTIN", "S-1-5-32-545" },
            new[] { "Guests", "BUILTIN", "S-1-5-32-546" },
        };

        /// <summary>
        /// The accounts whose name begins with the text ('*' matches any characters, as in the directory search).
        /// </summary>
        public static List<UserAccount> Find(string name)
        {
            string pattern = "^" + Regex.Escape(name ?? string.Empty).Replace(@"\*", ".*") + (name != null && name.Contains("*") ? "$" : "");
            return _accounts.Where(account => Regex.IsMatch(account[0], pattern, RegexOptions.IgnoreCase))
                            .Select(account => new UserAccount {
                                Name = account[0], LogonName = account[0], Domain = account[1], SID = account[2],
                                Caption = account[1].Length > 0 ? account[1] + "\\" + account[0] : account[0],
                                AccountType = AccountType.Group })
                            .ToList();
        }
    }
}

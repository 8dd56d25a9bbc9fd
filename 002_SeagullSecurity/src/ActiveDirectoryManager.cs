/*
 * Looks up Active Directory users and groups matching a search string and appends them to the
 * built-in account matches. Find gets the built-in matches and reads server names from the global
 * catalog rootDSE through getDomainNames. It then calls FindAccounts once for users and once for
 * groups. Each call escapes the name with Normalize, builds an LDAP filter, runs it through Query
 * and turns each result into a UserAccount with AddUserAccount. Both calls share one server list,
 * which Query reorders so the server that last answered is tried first.
 */
namespace Seagull.Security
{
    using System.DirectoryServices;
    using System;
    using System.Security.Principal;
    using System.Collections.Generic;

    using Seagull.Framework.Controls;
    using System.Windows.Forms;

    using SecurityUtils;

    public static class ActiveDirectoryManager
    {
        /// <summary>
        /// Attributes loaded for every search; AddUserAccount reads only these, so any new
        /// attribute it needs must also be listed here.
        /// </summary>
        static readonly string[] properties = {
            "displayname",
            "cn",
            "samaccountname",
            "userprincipalname",
            "objectsid",
            "canonicalname"
        };

        /// <summary>
        /// Maps one search result to a UserAccount and appends it. Name prefers displayname over
        /// cn. Missing string attributes arrive from GetProperty as empty strings and are skipped.
        /// </summary>
        static void AddUserAccount(
            ref List<UserAccount> accountList,
            SearchResult searchResult,
            AccountType acctType)
        {
            string displayName = GetProperty(searchResult, "displayname");
            string commonName = GetProperty(searchResult, "cn");
            string loginName = GetProperty(searchResult, "samaccountname");
            string userPrincipalName = GetProperty(searchResult, "userprincipalname");
            string domain = GetProperty(searchResult, "canonicalname");
            byte[] sidByteArray = searchResult.Properties["objectsid"][0] as byte[];

            UserAccount userAccount = new UserAccount();
            if (!string.IsNullOrEmpty(displayName)) userAccount.Name = displayName;
            else if (!string.IsNullOrEmpty(commonName)) userAccount.Name = commonName;

            if (!string.IsNullOrEmpty(loginName)) userAccount.LogonName = loginName;

            if (!string.IsNullOrEmpty(domain))
            {
                // The canonical name starts with the DNS domain, so "example.com/Users/Name" gives
                // Domain "example.com".
                userAccount.Domain = domain.Split('/')[0];
            }

            if (!string.IsNullOrEmpty(userPrincipalName)) userAccount.Caption = userPrincipalName;
            else if (!string.IsNullOrEmpty(userAccount.Domain)) { userAccount.Caption = loginName + "@" + userAccount.Domain; }
            if (sidByteArray.Length > 0)
            {
                SecurityIdentifier sid = new SecurityIdentifier(sidByteArray, 0);
                userAccount.SID = sid.ToString();
            }

            userAccount.AccountType = acctType;
            accountList.Add(userAccount);
        }
        #region Find Method

        /// <summary>
        /// distinguished gets the forest root naming context. dcs gets each dnsHostName value, then
        /// the text before the first ':' of each ldapServiceName value.
        /// </summary>
        static void getDomainNames(out string distinguished, out List<string> dcs)
        {
            // GC ~ querying the global catalog, this allows us to search all domains in the forest.
            DirectoryEntry rootDSE = new DirectoryEntry("GC://rootDSE");
            dcs = new List<string>();
            distinguished = rootDSE.Properties["rootDomainNamingContext"][0] as string;

            foreach (object hostname in rootDSE.Properties["dnsHostName"])
            {
                dcs.Add(hostname as string);
            }
            foreach (object ldapServiceName in rootDSE.Properties["ldapServiceName"])
            {
                string lsn = ldapServiceName as string;

                dcs.Add(lsn.Substring(0, lsn.IndexOf(':')));
            }
        }

        /// <summary>
        /// Searches for a property value
        /// </summary>
        /// <param name="searchResult">Result from the searcher - contains the properties we are searching in</param>
        /// <param name="PropertyName">Name of the property we are searching in the properties</param>
        /// <returns>Value of property</returns>
        private static string GetProperty(SearchResult searchResult, string PropertyName)
        {
            // Only the first value of a multi-valued attribute is returned. An absent attribute
            // yields an empty string, which callers test with IsNullOrEmpty.
            if ((searchResult.Properties.Contains(PropertyName)))
            {
                return searchResult.Properties[PropertyName][0].ToString();
            }
            else
            {
                return String.Empty;
            }
        }
        /// <summary>
        /// Backslash is escaped first so the backslashes added by the later escapes are not escaped
        /// again. A name with no '*' becomes a prefix match: "smith" gives "smith*" and "a(b" gives
        /// "a\28b*". A name such as "*son" keeps its own wildcard and gets none appended.
        /// </summary>
        static string Normalize(string name)
        {
            // Escape the characters that are special in LDAP filters
            name = name.Replace(@"\", @"\5C")
                            .Replace(@"(", @"\28")
                            .Replace(@")", @"\29")
                            .Replace("\0", @"\00");

            if (name.IndexOf('*') == -1) name += '*';

            return name;
        }
        /// <summary>
        /// Tries each server in list order and returns the first successful FindAll result. It
        /// returns null if the list is empty or every search throws. A success at index i rotates
        /// the list i times so that server moves to the front: with [A, B, C] and B answering, the
        /// list becomes [B, C, A], and the next call starts with B.
        /// </summary>
        static SearchResultCollection Query(string query, List<string> domainControllers)
        {
            for (int i = 0; i < domainControllers.Count; i++)
            {
                string dc = domainControllers[i];
                using (DirectoryEntry rootEntry = new DirectoryEntry("GC://" + dc))
                using (DirectorySearcher searcher = new DirectorySearcher(rootEntry, query))
                {
                    // only pull the properties we are interested in.
                    foreach (string property in properties)
                    {
                        searcher.PropertiesToLoad.Add(property);
                    }

                    SearchResultCollection search;

                    try
                    {
                        // Perform the search.
                        search = searcher.FindAll();
                    }
                    catch
                    {
                        // try another domain controller.
                        continue;
                    }

                    if (i != 0)
                    {
                        // cycle the domain controllers until the current one is at the beggining of the list.
                        for (int ii = 0; ii < i; ii++)
                        {
                            domainControllers.Add(domainControllers[0]);
                            domainControllers.RemoveAt(0);
                        }
                    }

                    return search;
                }
            }

            return null;
        }

        /// <summary>
        /// The filter matches displayname, cn or samaccountname. Users must also be objectCategory
        /// person and objectClass user, groups objectCategory group. Any other AccountType returns
        /// the list untouched.
        /// </summary>
        static List<UserAccount> FindAccounts(AccountType type, 
            string name, 
            ref List<UserAccount> accounts, 
            List<string> dcs)
        {
            name = Normalize(name);

            string query;
            switch (type)
            {
                case AccountType.User:
                    query = string.Format(
                        "(&(objectCategory=person)(objectClass=user)(|(displayname={0})(cn={0})(samaccountname={0})))",
                        name);
                    break;

                case AccountType.Group:
                    query = string.Format(
                        "(&(objectCategory=group)(|(displayname={0})(cn={0})(samaccountname={0})))",
                        name);
                    break;
                default:
                    return accounts;
            }
            // Any failure is swallowed here, including the null Query returns when no server
            // answered, which fails in the foreach. The list then keeps only what it already held.
            try
            {
                // every call will update the list, so it doesn't need to be reassigned
                using (SearchResultCollection searcher = Query(query, dcs))
                foreach (SearchResult searchResult in searcher) 
                    AddUserAccount(ref accounts, searchResult, type);
            }
            catch (Exception)
            {
                // Don't do anything, just don't add to accounts and fall back on local accounts
            }

            return accounts;
        }


        /// <summary>
        /// Find account that matches the criteria
        /// </summary>
        /// <param name="name">The string to search for in account list</param>
        /// <returns></returns>
        public static List<UserAccount> Find(string name)
        {
            List<UserAccount> accounts = BuiltInAccountManager.Find(name);

            string distinguished;
            List<string> dcs;
            getDomainNames(out distinguished, out dcs);

            FindAccounts(AccountType.User, name, ref accounts, dcs);
            FindAccounts(AccountType.Group, name, ref accounts, dcs);

            return accounts;
        }
        #endregion
        /// <summary>
        /// Returns true only when the computer belongs to a domain and a default DirectorySearcher
        /// finds at least one entry. GetComputerDomain throws outside a domain, and that or any
        /// other exception yields false.
        /// </summary>
        public static bool CanConnect()
        {
            try
            {
                System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain();
                DirectorySearcher searcher = new DirectorySearcher();
                SearchResult result = searcher.FindOne();

                if (result != null)
                    return true;
            }
            catch { }

            return false;
        }
    }

}

// Stand-in for Seagull.Services.StorageSite (the cloud account store of the BarTender services): the accounts are
// read from a local settings file, named by the setting SEAGULL_CLOUD_ACCOUNTS
// (default ~/.seagull/cloudaccounts.txt), one account a line: "<name> <type> [key=value ...]",
// type being AmazonS3, Dropbox, OneDrive or WebDav; '#' begins a comment.
using System;
using System.Collections.Generic;
using System.IO;

namespace Seagull.Services.StorageSite.Accounts
{
    public enum StorageAccountType { None, AmazonS3, Dropbox, OneDrive, WebDav }

    /// <summary>One account of the store: its name, type and settings (e.g. url, folder, keys).</summary>
    public class AccountInformation
    {
        public string Name { get; set; }
        public StorageAccountType AccountType { get; set; }
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The named setting, or the fallback when the account has none.</summary>
        public string GetSetting(string key, string fallback = null)
        {
            string value;
            return Settings.TryGetValue(key, out value) ? value : fallback;
        }
    }
}

namespace Seagull.Services.StorageSite.Client
{
    using Seagull.Services.StorageSite.Accounts;

    /// <summary>The account store.</summary>
    public class CloudAccountVault
    {
        /// <summary>The settings file of the accounts.</summary>
        public static string AccountsFile
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("SEAGULL_CLOUD_ACCOUNTS");
                return string.IsNullOrEmpty(file)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".seagull", "cloudaccounts.txt")
                    : file;
            }
        }

        /// <summary>The named account (case-insensitive); an unknown account has the type None.</summary>
        public AccountInformation GetAccountInformation(string accountName)
        {
            if (File.Exists(AccountsFile))
                foreach (string raw in File.ReadAllLines(AccountsFile))
                {
                    string line = raw.Split('#')[0].Trim();
                    string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 2 || !string.Equals(parts[0], accountName, StringComparison.OrdinalIgnoreCase))
                        continue;
                    var account = new AccountInformation { Name = parts[0], AccountType = (StorageAccountType)Enum.Parse(typeof(StorageAccountType), parts[1], true) };
                    for (int i = 2; i < parts.Length; i++)
                    {
                        int equals = parts[i].IndexOf('=');
                        if (equals > 0) account.Settings[parts[i].Substring(0, equals)] = parts[i].Substring(equals + 1);
                    }
                    return account;
                }
            return new AccountInformation { Name = accountName, AccountType = StorageAccountType.None };
        }
    }
}

namespace Seagull.Security.SecurityUtils
{
    /// <summary>
    /// A user, group or computer account found by an account search.
    /// </summary>
    public class UserAccount
    {
        public string Name { get; set; } = string.Empty;
        public string LogonName { get; set; } = string.Empty;
        public string Domain { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;
        public string SID { get; set; } = string.Empty;
        public AccountType AccountType { get; set; }
    }
}

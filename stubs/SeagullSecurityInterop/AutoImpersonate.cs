// Stand-in for Seagull.Security.AutoImpersonate (Win32 LogonUser + impersonation for the scope of a using block).
// This machine has no logon service: the process user may "impersonate" itself (nothing changes); any other
// account fails as a Windows logon failure would.
using System;
using System.ComponentModel;

namespace Seagull.Security
{
    public class AutoImpersonate : IDisposable
    {
        public AutoImpersonate(string user, string password, string domain)
        {
            if (!string.Equals(user, Environment.UserName, StringComparison.OrdinalIgnoreCase))
                throw new Win32Exception(1326);   // ERROR_LOGON_FAILURE
        }

        public void Dispose()
        {
        }
    }
}

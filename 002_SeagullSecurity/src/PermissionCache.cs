namespace Seagull.Security
{
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using Seagull.Security.Interop;

    /// <summary>
    /// Answers whether a user has a permission from the user rights of the security settings: the rights of an
    /// application form an access list (allow and deny per account), evaluated for the user and the groups the
    /// user belongs to. A permission packs its application in the high 16 bits and its id in the low 16 bits;
    /// its bit in the rights is 1 &lt;&lt; id. The results are kept until the settings change or the next poll.
    /// </summary>
    internal class PermissionCache
    {
        private readonly ConcurrentDictionary<string, uint> _rights = new ConcurrentDictionary<string, uint>();

        /// <summary>The settings changed: forget the results.</summary>
        public void RewriteCache()
        {
            _rights.Clear();
        }

        /// <summary>Polled: group memberships may have changed, so the results are evaluated again.</summary>
        public void UpdatePermissions()
        {
            _rights.Clear();
        }

        public bool userHasPermission(string name, SecurityPermission permission)
        {
            string sid = name == null ? null : SecurityManager.Instance.UserNameToSidCache.Get(name) as string;
            return sid != null ? HasPermission(sid, true, permission) : HasPermission(name, false, permission);
        }

        public bool userHasPermissionBySID(string sid, SecurityPermission permission)
        {
            return HasPermission(sid, true, permission);
        }

        public bool impersonateUserHasPermission(string sid, string username, string password, string domain, SecurityPermission permission)
        {
            try {
                using (new AutoImpersonate(username, password, domain)) {
                    return string.IsNullOrEmpty(sid) ? HasPermission(domain + "\\" + username, false, permission)
                                                     : HasPermission(sid, true, permission);
                }
            }
            catch (Win32Exception) {
                return false;
            }
        }

        public static SecurityApplication GetSecurityApplication(SecurityPermission permission)
        {
            return (SecurityApplication)(((uint)permission & SecurityMask.Application) >> 16);
        }

        public static uint GetPackedPermissionBit(SecurityPermission permission)
        {
            return 1u << (int)((uint)permission & SecurityMask.Permission);
        }

        public static SecurityPermission FormSecurityPermission(SecurityApplication application, uint id)
        {
            return (SecurityPermission)(((uint)application << 16) | (id & SecurityMask.Permission));
        }

        private bool HasPermission(string user, bool bySID, SecurityPermission permission)
        {
            if (string.IsNullOrEmpty(user))
                return false;
            SecurityApplication application = GetSecurityApplication(permission);
            uint rights = _rights.GetOrAdd((bySID ? "sid:" : "name:") + user + ":" + (int)application,
                    key => EffectiveRights(user, bySID, application));
            return (rights & GetPackedPermissionBit(permission)) != 0;
        }

        private static uint EffectiveRights(string user, bool bySID, SecurityApplication application)
        {
            SecurityXmlDoc doc = SecurityManager.GetUpdatedDocument();
            using (SecurityBase sb = new SecurityBase()) {
                foreach (UserRightElement right in doc.UserRights.Values) {
                    ApplicationRightElement applicationRight;
                    if (right.SID == null || !right.Application.TryGetValue(application, out applicationRight))
                        continue;
                    sb.AddAccessAceBySID(right.SID, applicationRight.Allow);
                    sb.AddDenyAceBySID(right.SID, applicationRight.Deny);
                }
                try {
                    return SecurityManager.GetEffectiveRightsForUser(sb, user, bySID);
                }
                catch (Win32Exception) {
                    return 0;   // the account is unknown
                }
            }
        }
    }
}

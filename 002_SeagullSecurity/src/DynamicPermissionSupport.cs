namespace Seagull.Security
{
    using System.Collections.Generic;
    using System.Linq;
    using Seagull.Security.Properties;

    /// <summary>
    /// The permissions defined at run time: changing a Librarian file to each file state that the system
    /// database holds (one permission id per state).
    /// </summary>
    internal class DynamicPermissionSupport
    {
        private SecurityPermission[] _permissions = new SecurityPermission[0];

        /// <summary>
        /// Reads the file states again and replaces the dynamic permissions and their names.
        /// </summary>
        public void RefreshDynamicPermissions(Dictionary<SecurityPermission, string> permissionNames)
        {
            string[] states = SystemDatabase.GetLibFileStates();
            lock (permissionNames) {
                foreach (SecurityPermission permission in _permissions)
                    permissionNames.Remove(permission);
                List<SecurityPermission> permissions = new List<SecurityPermission>();
                for (uint id = 0; id < states.Length && id < 32; id++) {
                    SecurityPermission permission = PermissionCache.FormSecurityPermission(SecurityApplication.Librarian_FileStates, id);
                    permissionNames[permission] = string.Format(Resources.ChangeFileState, states[id]);
                    permissions.Add(permission);
                }
                _permissions = permissions.ToArray();
            }
        }

        public IEnumerable<SecurityPermission> GetAllPermissions(SecurityApplication application)
        {
            return _permissions.Where(permission => PermissionCache.GetSecurityApplication(permission) == application).ToArray();
        }
    }
}

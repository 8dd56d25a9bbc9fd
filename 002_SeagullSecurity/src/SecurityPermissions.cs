namespace Seagull.Security
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Seagull.Security.Properties;

    /// <summary>
    /// The names of the applications and permissions (from the resources), the default rights, the implied
    /// and the hidden permissions.
    /// </summary>
    internal class SecurityPermissions
    {
        // permissions whose text stands under another resource name
        private static readonly Dictionary<SecurityPermission, string> _textNames = new Dictionary<SecurityPermission, string> {
            { SecurityPermission.BarTender_RunXMLScript, "BarTender_RunBtXMLScript" },
        };

        public SecurityPermissions()
        {
            foreach (SecurityApplication application in Enum.GetValues(typeof(SecurityApplication))) {
                if (application != SecurityApplication.None)
                    ApplicationNames[application] = Text("_" + application) ?? Text(Action(application.ToString())) ?? application.ToString();
            }

            // an enum value may stand under several names: the first name with a text gives it
            foreach (string name in Enum.GetNames(typeof(SecurityPermission))) {
                SecurityPermission permission = (SecurityPermission)Enum.Parse(typeof(SecurityPermission), name);
                string text;
                if (permission == SecurityPermission.NoPermission || PermissionNames.ContainsKey(permission))
                    continue;
                if (!_textNames.TryGetValue(permission, out text))
                    text = name;
                text = Text(text) ?? Text("_" + Action(name));
                if (text != null)
                    PermissionNames.Add(permission, text);
            }

            SecurityPermission[] all = (SecurityPermission[])Enum.GetValues(typeof(SecurityPermission));
            HiddenPermissions = all.Where(permission => permission != SecurityPermission.NoPermission && !PermissionNames.ContainsKey(permission)).Distinct().ToArray();

            // administering an application implies its other permissions
            foreach (SecurityPermission permission in PermissionNames.Keys.Where(permission => Action(permission.ToString()) == "Administer")) {
                SecurityApplication application = PermissionCache.GetSecurityApplication(permission);
                ImpliedPermissions[permission] = PermissionNames.Keys.Where(other => other != permission &&
                        PermissionCache.GetSecurityApplication(other) == application).ToArray();
            }
        }

        public Dictionary<SecurityApplication, string> ApplicationNames { get; } = new Dictionary<SecurityApplication, string>();

        public Dictionary<SecurityPermission, string> PermissionNames { get; } = new Dictionary<SecurityPermission, string>();

        public Dictionary<SecurityPermission, SecurityPermission[]> ImpliedPermissions { get; } = new Dictionary<SecurityPermission, SecurityPermission[]>();

        /// <summary>Permissions that have no text to show.</summary>
        public SecurityPermission[] HiddenPermissions { get; }

        /// <summary>
        /// The rights given by default: every permission of the application except administering it.
        /// </summary>
        public uint GetDefaultApplicationPermissions(SecurityApplication application)
        {
            uint rights = 0;
            foreach (SecurityPermission permission in PermissionNames.Keys) {
                if (PermissionCache.GetSecurityApplication(permission) == application && !Action(permission.ToString()).StartsWith("Administer"))
                    rights |= PermissionCache.GetPackedPermissionBit(permission);
            }
            return rights;
        }

        // "BarTender_SaveFormat" -> "SaveFormat"
        private static string Action(string name)
        {
            return name.Substring(name.IndexOf('_') + 1);
        }

        private static string Text(string resourceName)
        {
            return Resources.ResourceManager.GetString(resourceName, Resources.Culture);
        }
    }
}

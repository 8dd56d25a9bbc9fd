/*
 * Represents one user or group entry with one right element per security application, keyed by
 * application. The parameterless constructor starts every application at zero allow and deny, and
 * the five-argument one at each application's default allow mask. The XML constructor reads the
 * account attributes, resolves the name from the SID and loads the listed application rights.
 * ToXml writes the entry back as an element named after its AccountType, with one child per
 * application right.
 */
namespace Seagull.Security
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Security.Principal;

    /// <summary>
    /// Right element for a user or group
    /// </summary>
    public class UserRightElement
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UserRightElement()
        {
            InitializeEmptyApplicationRights();
        }

        public UserRightElement(string name, string domain, string caption, string sid, AccountType accountType)
        {
            this.Name = name;
            this.Domain = domain;
            this.Caption = caption;
            this.SID = sid;
            this.AccountType = accountType;

            foreach (SecurityApplication application in SecurityManager.ApplicationNames.Keys)
            {
                InitializeDefaultApplicationPermissions(application);
            }
        }

        /// <summary>
        /// Set the specified application to their default settings
        /// </summary>
        /// <param name="application">SecurityApplication that should be initialized</param>
        private void InitializeDefaultApplicationPermissions(SecurityApplication application)
        {
            ApplicationRightElement applicationRight = new ApplicationRightElement()
            {
                Application = application,
                Allow = SecurityManager.PermissionInfo.GetDefaultApplicationPermissions(application),
                Deny = 0,
            };

            // Add throws on a duplicate key, so this must run once per application on a fresh
            // dictionary.
            _applicationRights.Add(application, applicationRight);
        }

        private void InitializeEmptyApplicationRights()
        {
            foreach (SecurityApplication application in SecurityManager.ApplicationNames.Keys)
            {
                _applicationRights.Add(application, new ApplicationRightElement(application));
            }
        }

        public AccountType AccountType;
        public string Name = string.Empty;
        public string Domain = string.Empty;
        public string SID = string.Empty;
        public string Caption = string.Empty;

        /// <summary>
        /// Field initializers run before any constructor body, so the dictionary already exists in
        /// every constructor.
        /// </summary>
        private Dictionary<SecurityApplication, ApplicationRightElement> _applicationRights = new Dictionary<SecurityApplication, ApplicationRightElement>();

        /// <summary>
        /// A missing attribute leaves target as it was, so the string.Empty defaults survive.
        /// </summary>
        private void SetStringFromXML(XmlNode elementNode, ref string target, string attributeName)
        {
            var attr = elementNode.Attributes[attributeName];
            if (attr != null)
            {
                target = attr.Value;
            }
        }

        /// <summary>
        /// A blank SID sets SID to null and returns with an empty rights dictionary, skipping name
        /// lookup and child rights.
        /// </summary>
        public UserRightElement(XmlNode elementNode, AccountType type)
        {
            this.AccountType = type;
            this.SetStringFromXML(elementNode, ref this.SID, "SID");
            this.SetStringFromXML(elementNode, ref this.Caption, "Caption");
            if (string.IsNullOrWhiteSpace(this.SID))
            {
                this.SID = null;
                return;
            }

            string[] names = new string[0];
            try
            {
                // The translated account name wins over stored values: "DOMAIN\User" sets Name
                // "User" and Domain "DOMAIN", and a name without a backslash sets only Name. A
                // failed lookup leaves zero parts, so the stored Name and Domain attributes are
                // used. Any other count leaves both unchanged.
                NTAccount ntAccount = (NTAccount)new SecurityIdentifier(this.SID).Translate(typeof(NTAccount));
                names = ntAccount.Value.Split('\\');
            }
            catch
            {
                // This happens if trying to translate a nonexistant SID to an account name.
            }
            switch (names.Length)
            {
                case 0:
                    this.SetStringFromXML(elementNode, ref this.Name, "Name");
                    this.SetStringFromXML(elementNode, ref this.Domain, "Domain");

                    break;
                case 1:
                    this.Name = names[0];
                    break;
                case 2:
                    this.Name = names[1];
                    this.Domain = names[0];
                    break;
            }

            // An entry without children gets zero allow and deny for every application.
            if(!elementNode.HasChildNodes)
            {
                InitializeEmptyApplicationRights();
                return;
            }

            // Entries for None are dropped, and a later entry for the same application replaces an
            // earlier one.
            foreach (XmlNode itemNode in elementNode.ChildNodes)
            {
                ApplicationRightElement applicationRight = new ApplicationRightElement(itemNode);
                if (applicationRight.Application != SecurityApplication.None)
                {
                    _applicationRights[applicationRight.Application] = applicationRight;
                }
            }

            // Applications the XML did not list get zero masks, so every key of ApplicationNames
            // is present afterwards.
            foreach (SecurityApplication application in SecurityManager.ApplicationNames.Keys)
            {
                if (!_applicationRights.ContainsKey(application))
                {
                    _applicationRights.Add(application, new ApplicationRightElement(application));
                }
            }
        }
        #region Methods

        /// <summary>
        /// Returns the live dictionary, so changes made through it are what ToXml writes.
        /// </summary>
        public Dictionary<SecurityApplication, ApplicationRightElement> Application
        {
            get
            {
                return _applicationRights;
            }
        }

        // Creates an XmlElement with the data of this user or group and its application rights.
        public XmlElement ToXml(XmlDocument doc)
        {
            // The element name is the enum name, e.g. "User" or "Group".
            XmlElement userRightElem = doc.CreateElement(this.AccountType.ToString());

            // Null values, such as the SID of a blank-SID entry, are written as empty attributes.
            userRightElem.SetAttribute("Name", Name ?? string.Empty);
            userRightElem.SetAttribute("SID", SID ?? string.Empty);
            userRightElem.SetAttribute("Domain", Domain ?? string.Empty);
            userRightElem.SetAttribute("Caption", Caption ?? string.Empty);

            foreach (ApplicationRightElement elm in _applicationRights.Values)
            {
                userRightElem.AppendChild(elm.ToXml(doc));
            }

            return userRightElem;
        }
        #endregion

    }
}

/*
 * Holds a bit mask of actions for each application and moves the masks to and from XML child
 * elements. The indexer creates an entry on first access, so reading an absent application adds an
 * element whose Actions is 0. Load relies on this to fill entries in, and Save writes every entry,
 * including those that were only read.
 */
namespace Seagull.Security
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;

    /// <summary>
    /// The actions (permission bits) of one application that are logged or need an electronic signature.
    /// </summary>
    public class ApplicationActionsElement
    {
        public SecurityApplication Application { get; set; }

        public uint Actions { get; set; }
    }

    /// <summary>
    /// The Logging or ElectronicSignatures element: the actions of each application; an application not listed has none.
    /// </summary>
    public class ApplicationActionsCollection : Dictionary<SecurityApplication, ApplicationActionsElement>
    {
        /// <summary>
        /// Hides the dictionary indexer and has no setter, so callers change an entry through the
        /// element it returns.
        /// </summary>
        public new ApplicationActionsElement this[SecurityApplication application]
        {
            get {
                ApplicationActionsElement element;
                if (!TryGetValue(application, out element))
                    base[application] = element = new ApplicationActionsElement { Application = application };
                return element;
            }
        }

        internal void Load(XmlElement elementNode)
        {
            foreach (XmlNode itemNode in elementNode.ChildNodes) {
                SecurityApplication application = SecurityXmlDoc.ParseSecurityApplication(itemNode, ElementAttribute.Application);
                // The mask is read as bare hex digits, so "1F" gives 31. Items whose application
                // is None are skipped, and a repeated application keeps the last mask read.
                if (application != SecurityApplication.None)
                    this[application].Actions = uint.Parse(itemNode.Attributes[ElementAttribute.Actions].Value, NumberStyles.AllowHexSpecifier);
            }
        }

        internal void Save(XmlElement elementNode, string itemName)
        {
            foreach (ApplicationActionsElement item in Values) {
                XmlElement itemNode = elementNode.OwnerDocument.CreateElement(itemName);
                // The application is written as its enum's integer value.
                itemNode.SetAttribute(ElementAttribute.Application, ((int)item.Application).ToString());
                itemNode.SetAttribute(ElementAttribute.Actions, item.Actions.ToString(ElementAttributeFormat.RightsFormat));
                elementNode.AppendChild(itemNode);
            }
        }
    }
}

namespace Seagull.Security
{
    using System;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// Right element for an application within User/Group element for BarTender Security system
    /// </summary>
    public class ApplicationRightElement
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ApplicationRightElement()
        {
        }

        /// <summary>
        /// Constructor with XmlNode
        /// </summary>
        /// <param name="elementNode">XmlNode to initialize from</param>
        public ApplicationRightElement(XmlNode elementNode)
        {
            // The Allow and Deny attributes are required and are plain hex digits without a
            // prefix, as ToXml writes them. A missing attribute throws.
            _application = SecurityXmlDoc.ParseSecurityApplication(elementNode, "Application");
            _allow = UInt32.Parse(elementNode.Attributes["Allow"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
            _deny = UInt32.Parse(elementNode.Attributes["Deny"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="application">Application security applies to</param>
        public ApplicationRightElement(SecurityApplication application)
        {
            // A new element grants and denies nothing until its masks are set.
            _application = application;
            _allow = 0;
            _deny = 0;
        }

        private SecurityApplication _application;
        public SecurityApplication Application
        {
            get
            {
                return _application;
            }
            set
            {
                _application = value;
            }
        }

       private UInt32 _allow;
        public UInt32 Allow
        {
            get
            {
                return _allow;
            }
            set
            {
                _allow = value;
            }
        }

        private UInt32 _deny;
        public UInt32 Deny
        {
            get
            {
                return _deny;
            }
            set
            {
                _deny = value;
            }
        }

        /// <summary>
        /// Saves the Application Right object in XML
        /// </summary>
        /// <param name="doc">The owner doc</param>
        /// <returns>XmlElement with data about the ApplicationRight object</returns>
        public XmlElement ToXml(XmlDocument doc)
        {
            XmlElement webSiteElement = doc.CreateElement("ApplicationRights");
            // Application is written as its integer value, not its name.
            webSiteElement.SetAttribute("Application", ((int)_application).ToString());
            // X8 writes eight hex digits, e.g. 31 becomes "0000001F". This is the form the XmlNode
            // constructor parses back.
            webSiteElement.SetAttribute("Allow", _allow.ToString("X8"));
            webSiteElement.SetAttribute("Deny", _deny.ToString("X8"));

            return webSiteElement;
        }
    }
}

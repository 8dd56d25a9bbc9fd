/*
 * Holds the security settings in memory and maps them to and from one XML text. Load parses a
 * Security root element and reads its two flags, then dispatches each child element by name to
 * fill the storage, options, user rights, logging, signatures and encryption parts. Serialize
 * rebuilds the same tree from those properties and returns it as text. Clone is the round trip
 * Serialize(false) then Load, so a copy keeps only what Serialize writes, and LockoutBypass, which
 * neither method touches, is copied by hand. Both directions share the static helpers that parse
 * and format boolean, enum and application-number attributes.
 */
namespace Seagull.Security
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// The security settings document: the Security element with its storage, options, user rights, logging,
    /// electronic signatures and encryption keys.
    /// </summary>
    public class SecurityXmlDoc
    {
        /// <summary>
        /// Serialize writes this as the root's Version attribute; Load never reads it back, so any
        /// version in the input has no effect.
        /// </summary>
        private const string Version = "10.1";

        public SecurityElement Security { get; } = new SecurityElement();

        public SecurityOptionsElement SecurityOptions { get; } = new SecurityOptionsElement();

        public SecurityStorageElement SecurityStorage { get; } = new SecurityStorageElement();

        /// <summary>The rights of users and groups, by name.</summary>
        public Dictionary<string, UserRightElement> UserRights { get; } = new Dictionary<string, UserRightElement>();

        /// <summary>
        /// Load fills it from the Logging element, and Serialize writes its entries back as
        /// ApplicationLogging children.
        /// </summary>
        public ApplicationActionsCollection Logging { get; } = new ApplicationActionsCollection();

        /// <summary>
        /// Filled and written like Logging, but Serialize names its children ApplicationSignature.
        /// </summary>
        public ApplicationActionsCollection DigitalSignatures { get; } = new ApplicationActionsCollection();

        /// <summary>
        /// Load adds keys to this list without clearing it, so loading twice into one instance
        /// keeps the keys from both texts.
        /// </summary>
        public List<EncryptionKeyElement> EncryptionKeys { get; set; } = new List<EncryptionKeyElement>();

        public bool EncryptWhenSaving { get; set; }

        /// <summary>Set for a lockout bypass: only the Administration Console may run and administer security.</summary>
        public bool LockoutBypass { get; set; }

        /// <summary>
        /// Reads the document from its XML text; false when the text is not a security settings document.
        /// </summary>
        public bool Load(string xml)
        {
            XmlDocument doc = new XmlDocument();
            try {
                // Only malformed XML is turned into a false result here; any other exception from
                // LoadXml reaches the caller.
                doc.LoadXml(xml);
            }
            catch (XmlException) {
                return false;
            }
            XmlElement root = doc.DocumentElement;
            // The root name is compared case-sensitively, and an empty document has no root, so
            // both cases return false before any property changes.
            if (root == null || root.Name != Element.Security)
                return false;

            // A missing attribute reads as an empty string, which ParseBool treats as false.
            Security.SecurityEnabled = ParseBool(root, ElementAttribute.Enabled);
            Security.AlwaysDeferToLocalSecurity = ParseBool(root, ElementAttribute.DeferToLocalSecurity);
            // Child elements with names not listed below are skipped, and the checks at the next
            // steps skip comments and text nodes.
            foreach (XmlNode node in root.ChildNodes) {
                XmlElement elementNode = node as XmlElement;
                if (elementNode == null)
                    continue;
                switch (elementNode.Name) {
                    case Element.SecurityStorage:
                        // A missing or unparsable Method falls back to Unspecified, and
                        // ErrorHandling falls back to Cache.
                        SecurityStorage.Method = ParseEnum(elementNode, ElementAttribute.Method, SecurityStorageElement.MethodOption.Unspecified);
                        SecurityStorage.ErrorHandling = ParseEnum(elementNode, ElementAttribute.ErrorHandling, SecurityStorageElement.CacheOption.Cache);
                        // GetAttribute returns an empty string for a missing attribute, so
                        // FileName is never null after a load.
                        SecurityStorage.FileName = elementNode.GetAttribute(ElementAttribute.File);
                        break;
                    case Element.SecurityOptions:
                        SecurityOptions.AllowLoginOverride = ParseBool(elementNode, ElementAttribute.AllowLoginOverride);
                        break;
                    case Element.UserRights:
                        foreach (XmlNode accountNode in elementNode.ChildNodes) {
                            AccountType type;
                            // The element name must match an AccountType name exactly, because
                            // this overload compares case-sensitively. For example, "#text" for a
                            // text node fails, and that node is skipped.
                            if (!Enum.TryParse(accountNode.Name, out type))
                                continue;
                            UserRightElement right = new UserRightElement(accountNode, type);
                            // A right whose SID comes out null is dropped. A later right with the
                            // same Name replaces an earlier one, so the dictionary keeps one right
                            // per name.
                            if (right.SID != null)
                                UserRights[right.Name] = right;
                        }
                        break;
                    case Element.Logging:
                        Logging.Load(elementNode);
                        break;
                    case Element.DigitalSignatures:
                        DigitalSignatures.Load(elementNode);
                        break;
                    case Element.Encryption:
                        EncryptWhenSaving = ParseBool(elementNode, ElementAttribute.EncryptWhenSaving);
                        foreach (XmlNode keyNode in elementNode.ChildNodes) {
                            // Only EncryptionKey children become keys; EncryptWhenSaving has
                            // already been read from the Encryption element itself.
                            if (keyNode.Name == Element.EncryptionKey)
                                EncryptionKeys.Add(new EncryptionKeyElement((XmlElement)keyNode));
                        }
                        break;
                }
            }
            // Success means only that the root was right. A section missing from the text leaves
            // the matching property with its current value.
            return true;
        }

        /// <summary>
        /// Writes the document as XML text, indented or on one line.
        /// </summary>
        public string Serialize(bool indent)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(Element.Security);
            doc.AppendChild(root);
            // The flags are written as the True and False option texts, which ParseBool reads
            // back.
            root.SetAttribute(ElementAttribute.Enabled, FormatBool(Security.SecurityEnabled));
            root.SetAttribute(ElementAttribute.Version, Version);
            root.SetAttribute(ElementAttribute.DeferToLocalSecurity, FormatBool(Security.AlwaysDeferToLocalSecurity));

            XmlElement storage = AddElement(root, Element.SecurityStorage);
            storage.SetAttribute(ElementAttribute.Method, SecurityStorage.Method.ToString());
            storage.SetAttribute(ElementAttribute.ErrorHandling, SecurityStorage.ErrorHandling.ToString());
            // A null FileName is written as an empty string, which is also what Load produces for
            // a missing attribute, so a round trip keeps the file name unchanged.
            storage.SetAttribute(ElementAttribute.File, SecurityStorage.FileName ?? string.Empty);
            AddElement(root, Element.SecurityOptions).SetAttribute(ElementAttribute.AllowLoginOverride, FormatBool(SecurityOptions.AllowLoginOverride));

            XmlElement rights = AddElement(root, Element.UserRights);
            // Rights are written in the dictionary's enumeration order, and each right builds its
            // own node in this document.
            foreach (UserRightElement right in UserRights.Values)
                rights.AppendChild(right.ToXml(doc));
            Logging.Save(AddElement(root, Element.Logging), Element.ApplicationLogging);
            DigitalSignatures.Save(AddElement(root, Element.DigitalSignatures), Element.ApplicationSignature);

            XmlElement encryption = AddElement(root, Element.Encryption);
            encryption.SetAttribute(ElementAttribute.EncryptWhenSaving, FormatBool(EncryptWhenSaving));
            foreach (EncryptionKeyElement key in EncryptionKeys)
                encryption.AppendChild(key.ToXml(doc));

            using (MemoryStream stream = new MemoryStream()) {
                // UTF8Encoding(false) writes no byte order mark. The inner using disposes the
                // writer before ToArray, so all output is flushed into the stream first.
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = indent, Encoding = new UTF8Encoding(false) }))
                    doc.Save(writer);
                // The bytes are decoded back with UTF-8, matching the encoding the writer used, so
                // the returned string has no leading mark.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Makes a copy through text, so the clone shares no element objects with this instance;
        /// the return value of Load is ignored because Serialize always writes a Security root.
        /// </summary>
        public SecurityXmlDoc Clone()
        {
            SecurityXmlDoc clone = new SecurityXmlDoc();
            clone.Load(Serialize(false));
            // LockoutBypass is not part of the XML, so without this line every clone would lose
            // it.
            clone.LockoutBypass = LockoutBypass;
            return clone;
        }

        /// <summary>
        /// The application an attribute names by number; None when it is missing or names no application.
        /// </summary>
        public static SecurityApplication ParseSecurityApplication(XmlNode elementNode, string attributeName)
        {
            // Non-element nodes can have null Attributes, and the null-conditional turns that into
            // a missing attribute. For example, "3" maps to the application only if 3 is a defined
            // value; "abc", "99" or a missing attribute gives None.
            XmlAttribute attribute = elementNode.Attributes?[attributeName];
            int value;
            if (attribute == null || !int.TryParse(attribute.Value, out value) || !Enum.IsDefined(typeof(SecurityApplication), value))
                return SecurityApplication.None;
            return (SecurityApplication)value;
        }

        internal static bool ParseBool(XmlElement elementNode, string attributeName)
        {
            // Matching ignores case, so "TRUE" and "true" both count if the option text is "true".
            // Any other text, including an empty string, means false.
            return string.Equals(elementNode.GetAttribute(attributeName), ElementAttributeOption.True, StringComparison.OrdinalIgnoreCase);
        }

        internal static string FormatBool(bool value)
        {
            return value ? ElementAttributeOption.True : ElementAttributeOption.False;
        }

        private static T ParseEnum<T>(XmlElement elementNode, string attributeName, T fallback) where T : struct
        {
            T value;
            // Parsing ignores case. Enum.TryParse also accepts numeric strings, so a number is
            // taken as that value even when no member defines it; only text that fails to parse
            // gives the fallback.
            return Enum.TryParse(elementNode.GetAttribute(attributeName), true, out value) ? value : fallback;
        }

        private static XmlElement AddElement(XmlElement parent, string name)
        {
            // AppendChild returns the node it added, and the cast is safe because the node was
            // just created as an element.
            return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }
    }
}

/*
 * Holds one encryption key's attributes as strings, read from an XML element and written back
 * under the same attribute names. Properties start as empty strings and ToXml writes empty text
 * for null, so every attribute is always written. KeyData is stored under the Password attribute.
 */
namespace Seagull.Security
{
    using System.Xml;

    /// <summary>
    /// An EncryptionKey element of the Encryption element: a label format encryption key.
    /// </summary>
    public class EncryptionKeyElement
    {
        /// <summary>
        /// Starts with every string empty and IsActiveKey false, so a new key can be built and then
        /// passed to ToXml.
        /// </summary>
        public EncryptionKeyElement()
        {
        }

        /// <summary>
        /// GetAttribute returns an empty string for an absent attribute, so an incomplete element
        /// still yields non-null strings.
        /// </summary>
        public EncryptionKeyElement(XmlElement elementNode)
        {
            EncryptionKeyName = elementNode.GetAttribute(ElementAttribute.EncryptionKeyName);
            CreationDate = elementNode.GetAttribute(ElementAttribute.CreationDate);
            KeyData = elementNode.GetAttribute(ElementAttribute.Password);
            Method = elementNode.GetAttribute(ElementAttribute.Method);
            IsActiveKey = SecurityXmlDoc.ParseBool(elementNode, ElementAttribute.IsActiveKey);
        }

        public string EncryptionKeyName { get; set; } = string.Empty;

        /// <summary>The creation date as written in the document.</summary>
        public string CreationDate { get; set; } = string.Empty;

        /// <summary>The key, base 64 encoded.</summary>
        public string KeyData { get; set; } = string.Empty;

        /// <summary>The name of the EncryptionAlgorithm.</summary>
        public string Method { get; set; } = string.Empty;

        public bool IsActiveKey { get; set; }

        public XmlElement ToXml(XmlDocument doc)
        {
            XmlElement keyElement = doc.CreateElement(Element.EncryptionKey);
            keyElement.SetAttribute(ElementAttribute.EncryptionKeyName, EncryptionKeyName ?? string.Empty);
            keyElement.SetAttribute(ElementAttribute.CreationDate, CreationDate ?? string.Empty);
            keyElement.SetAttribute(ElementAttribute.Password, KeyData ?? string.Empty);
            keyElement.SetAttribute(ElementAttribute.Method, Method ?? string.Empty);
            keyElement.SetAttribute(ElementAttribute.IsActiveKey, SecurityXmlDoc.FormatBool(IsActiveKey));
            return keyElement;
        }
    }
}

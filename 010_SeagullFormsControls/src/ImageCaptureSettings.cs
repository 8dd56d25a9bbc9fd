/*
 * Turns an XML string into a flat map of names to values, built from the root's attributes and its
 * leaf child elements, keyed by local name.
 */
namespace Seagull.Forms.Controls
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The settings of an image capture control: each attribute and simple element of its XML, by name.
    /// </summary>
    public class ImageCaptureSettings
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public IDictionary<string, string> Values
        {
            get { return _values; }
        }

        public static ImageCaptureSettings Deserialize(string xml)
        {
            ImageCaptureSettings settings = new ImageCaptureSettings();
            XElement root = XElement.Parse(xml);
            foreach (XAttribute attribute in root.Attributes())
                settings._values[attribute.Name.LocalName] = attribute.Value;
            // Only childless elements count, e.g. <s a="1"><b>2</b><c><d/></c></s> yields a=1 and
            // b=2 but skips c and everything below it.
            foreach (XElement element in root.Elements().Where(e => !e.HasElements))
                settings._values[element.Name.LocalName] = element.Value;
            return settings;
        }
    }
}

namespace Seagull.Scales.Configuration
{
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>The settings of a scale control on a form: which configured scale it reads.</summary>
    [XmlRoot("ScaleSettings")]
    public class ScaleSettings
    {
        [XmlElement("ScaleName")]
        public string ScaleName { get; set; }

        /// <summary>Reads the settings from their XML text (a ScaleSettings element).</summary>
        public static ScaleSettings Deserialize(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (ScaleSettings)new XmlSerializer(typeof(ScaleSettings)).Deserialize(reader);
            }
        }
    }
}

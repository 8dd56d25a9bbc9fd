namespace Seagull.Scales.Configuration
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Seagull.Scales.IO;

    /// <summary>The scale setup file: the configured scales.</summary>
    [XmlRoot("Scales")]
    public class ScalesDepot
    {
        /// <summary>The name of the file when <see cref="FileName" /> names a folder</summary>
        public const string DefaultFileName = "Scales.xml";

        private static string _fileName;
        private static ScalesDepot _instance;
        private List<ScaleDefinition> _scales = new List<ScaleDefinition>();

        /// <summary>Gets or sets the file (or its folder) that <see cref="Instance" /> is read from.</summary>
        public static string FileName
        {
            get { return _fileName; }
            set { _fileName = value; _instance = null; }
        }

        /// <summary>Gets the scales read from <see cref="FileName" />.</summary>
        public static ScalesDepot Instance
        {
            get { return _instance ?? (_instance = XmlSettingsFile.Read<ScalesDepot>(FileName, DefaultFileName)); }
        }

        [XmlElement("Scale")]
        public List<ScaleDefinition> Scales
        {
            get { return _scales; }
            set { _scales = value ?? new List<ScaleDefinition>(); }
        }

        /// <summary>Gets the configured scale of the given name, its model and a new instance of its protocol.</summary>
        /// <returns><c>true</c> if the scale and its protocol were found.</returns>
        public bool GetScaleProperties(string name, ScaleModelsDepot scaleModelsDepot, out ScaleDefinition scaleDefinition, out ScaleModel scaleModel, out IScale scale)
        {
            scaleModel = null;
            scale = null;
            scaleDefinition = _scales.Find(definition => definition.Name == name);
            if (scaleDefinition == null)
            {
                return false;
            }
            scaleModel = scaleModelsDepot.GetScaleModel(scaleDefinition.ScaleModelName);
            string protocolName = scaleDefinition.ProtocolName;
            if (string.IsNullOrEmpty(protocolName) && scaleModel != null)
            {
                protocolName = scaleModel.DefaultProtocol;
            }
            scale = scaleModelsDepot.CreateProtocol(protocolName);
            if (scale == null)
            {
                return false;
            }
            scaleDefinition.ProtocolSettings.Validate(scale);
            return true;
        }
    }
}

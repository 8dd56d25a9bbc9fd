namespace Seagull.Scales.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Seagull.Scales.IO;

    /// <summary>The scale models file: the models and the user-defined protocols.</summary>
    [XmlRoot("ScaleModels")]
    public class ScaleModelsDepot
    {
        /// <summary>The name of the file when <see cref="FileName" /> names a folder</summary>
        public const string DefaultFileName = "ScaleModels.xml";

        private static readonly Func<ProtocolBase>[] BuiltInProtocols =
        {
            () => new NCI(), () => new Ohaus5000Series(), () => new Ohaus7000Series(), () => new OhausAdventurer(), () => new OhausCHBx11(),
            () => new OhausCHBxAS20(), () => new OhausVoyager(), () => new RiceLake520(), () => new ToledoPS60()
        };

        private static string _fileName;
        private static ScaleModelsDepot _instance;
        private List<ScaleModel> _models = new List<ScaleModel>();
        private List<UserDefinedProtocol> _userDefinedProtocols = new List<UserDefinedProtocol>();

        /// <summary>Gets or sets the file (or its folder) that <see cref="Instance" /> is read from.</summary>
        public static string FileName
        {
            get { return _fileName; }
            set { _fileName = value; _instance = null; }
        }

        /// <summary>Gets the models read from <see cref="FileName" />.</summary>
        public static ScaleModelsDepot Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = XmlSettingsFile.Read<ScaleModelsDepot>(FileName, DefaultFileName);
                    _instance.Models.ForEach(model => model.SerializationEpilog());
                }
                return _instance;
            }
        }

        [XmlElement("ScaleModel")]
        public List<ScaleModel> Models
        {
            get { return _models; }
            set { _models = value ?? new List<ScaleModel>(); }
        }

        [XmlArray("UserDefinedProtocols")]
        [XmlArrayItem("Protocol")]
        public List<UserDefinedProtocol> UserDefinedProtocols
        {
            get { return _userDefinedProtocols; }
            set { _userDefinedProtocols = value ?? new List<UserDefinedProtocol>(); }
        }

        /// <summary>Finds a model by its name or one of its old names.</summary>
        public ScaleModel GetScaleModel(string name)
        {
            return _models.Find(model => model.Name == name || (model.OldNames != null && model.OldNames.Contains(name)));
        }

        /// <summary>Creates the protocol of the given name: a built-in one, else a user-defined one.</summary>
        /// <returns>A new protocol instance, or <c>null</c> if no protocol has that name.</returns>
        public IScale CreateProtocol(string name)
        {
            foreach (Func<ProtocolBase> create in BuiltInProtocols)
            {
                ProtocolBase protocol = create();
                if (protocol.Name == name)
                {
                    protocol.BuiltIn = true;
                    return protocol;
                }
            }
            UserDefinedProtocol userDefined = _userDefinedProtocols.Find(protocol => protocol.Name == name);
            return userDefined == null ? null : (IScale)userDefined.Clone();
        }
    }
}

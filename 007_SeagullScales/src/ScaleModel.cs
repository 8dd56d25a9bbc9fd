/*
 * Describes one scale model for XML storage: its names, manufacturer, supported protocols and
 * weight units, and its default protocol, connection type, port settings and protocol settings.
 * The setters for the lists and settings objects turn null into a fresh empty instance, so those
 * getters never return null; OldNames and the plain strings can still be null. Clone builds a copy
 * with new lists and cloned settings objects, and ToString shows the Name.
 */
using Seagull.Scales.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Seagull.Scales
{
    [Serializable]
    [XmlType(AnonymousType = true)]
    [DesignerCategory("code")]
    public class ScaleModel : ICloneable, IXmlSerialization
    {
        private string m_name = string.Empty;
        private string m_manufacturerName = string.Empty;
        private List<string> m_supportedProtocols = new List<string>();
        private string m_defaultProtocol = string.Empty;
        /// <summary>
        /// No initializer, so the enum's default value applies until it is set.
        /// </summary>
        private ScaleDefinition.ConnectionType m_defaultConnectionType;
        private SerialPortSettings m_defaultSerialPortSettings = new SerialPortSettings();
        private TcpPortSettings m_defaultTcpIpPortSettings = new TcpPortSettings();
        private List<Weight.WeightUnits> m_supportedWeightUnits = new List<Weight.WeightUnits>();
        private ProtocolSettings m_defaultProtocolSettings = new ProtocolSettings();
        private bool m_builtIn;

        /// <summary>
        /// Not written to XML, so a deserialized model has BuiltIn false until code sets it; Clone
        /// copies it explicitly.
        /// </summary>
        [XmlIgnore]
        public bool BuiltIn
        {
            get { return m_builtIn; }
            set { m_builtIn = value; }
        }

        [XmlElement("Name")]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// No initializer, so this is null until assigned, and Clone keeps a null as null instead
        /// of making an empty list.
        /// </summary>
        [XmlArray("OldNames", Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("OldName", typeof(string), Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public List<string> OldNames { get; set; }

        [XmlElement("ManufacturerName")]
        public string ManufacturerName
        {
            get { return m_manufacturerName; }
            set { m_manufacturerName = value; }
        }

        [XmlArray("SupportedProtocols", Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Protocol", typeof(string), Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public List<string> SupportedProtocols
        {
            get { return m_supportedProtocols; }
            // Null becomes an empty list, here and in the other list and settings setters, which
            // keeps Clone's AddRange calls safe.
            set { m_supportedProtocols = value ?? new List<string>(); }
        }

        [XmlElement("DefaultProtocol")]
        public string DefaultProtocol
        {
            get { return m_defaultProtocol; }
            set { m_defaultProtocol = value; }
        }

        /// <summary>
        /// The XML element name is plural while the property is singular; renaming either one
        /// changes the stored format.
        /// </summary>
        [XmlElement("DefaultConnectionTypes")]
        public ScaleDefinition.ConnectionType DefaultConnectionType
        {
            get { return m_defaultConnectionType; }
            set { m_defaultConnectionType = value; }
        }

        [XmlElement("DefaultSerialPortSettings")]
        public SerialPortSettings DefaultSerialPortSettings
        {
            get { return m_defaultSerialPortSettings; }
            set { m_defaultSerialPortSettings = value ?? new SerialPortSettings(); }
        }

        [XmlElement("DefaultTcpIpPortSettings")]
        public TcpPortSettings DefaultTcpIpPortSettings
        {
            get { return m_defaultTcpIpPortSettings; }
            set { m_defaultTcpIpPortSettings = value ?? new TcpPortSettings(); }
        }

        [XmlArray("SupportedWeightUnits", Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Units", typeof(Weight.WeightUnits), Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public List<Weight.WeightUnits> SupportedWeightUnits
        {
            get { return m_supportedWeightUnits; }
            set { m_supportedWeightUnits = value ?? new List<Weight.WeightUnits>(); }
        }

        [XmlElement("DefaultProtocolSettings")]
        public ProtocolSettings DefaultProtocolSettings
        {
            get { return m_defaultProtocolSettings; }
            set { m_defaultProtocolSettings = value ?? new ProtocolSettings(); }
        }

        /// <summary>
        /// Defaults to false when absent from the XML.
        /// </summary>
        [XmlElement("AlwaysAutoCaptureStableWeight")]
        public bool AlwaysAutoCaptureStableWeight { get; set; }

        #region ICloneable Members

        /// <summary>
        /// Clones the object
        /// </summary>
        /// <returns>The object that was cloned</returns>
        public object Clone()
        {
            // Starts from a new instance whose lists are empty and whose settings are defaults,
            // then fills them in.
            ScaleModel clone = new ScaleModel();
            clone.Name = Name;
            clone.ManufacturerName = ManufacturerName;
            // AddRange appends into the clone's own lists, so later edits to either list do not
            // affect the other; the string and enum items are shared values.
            clone.SupportedProtocols.AddRange(SupportedProtocols);
            clone.SupportedWeightUnits.AddRange(SupportedWeightUnits);
            clone.OldNames = OldNames == null ? null : new List<string>(OldNames);
            clone.DefaultProtocol = DefaultProtocol;
            clone.DefaultConnectionType = DefaultConnectionType;

            if (DefaultSerialPortSettings != null)
            {
                // Uses the settings' own Clone; if that returned another type, "as" would yield
                // null and the setter would fall back to new default settings.
                clone.DefaultSerialPortSettings = DefaultSerialPortSettings.Clone() as SerialPortSettings;
            }

            if (DefaultTcpIpPortSettings != null)
            {
                // TcpPortSettings.Clone keeps the IsModified flag of the source.
                clone.DefaultTcpIpPortSettings = DefaultTcpIpPortSettings.Clone() as TcpPortSettings;
            }

            if (DefaultProtocolSettings != null)
            {
                clone.DefaultProtocolSettings = DefaultProtocolSettings.Clone() as ProtocolSettings;
            }

            clone.BuiltIn = BuiltIn;
            clone.AlwaysAutoCaptureStableWeight = AlwaysAutoCaptureStableWeight;

            return clone;
        }

        #endregion

        #region IXmlSerialization Members

        /// <summary>
        /// Both hooks forward this instance to XmlSerializationHelper.
        /// </summary>
        public void SerializationProlog()
        {
            XmlSerializationHelper.CallSerializationProlog(this);
        }

        public void SerializationEpilog()
        {
            XmlSerializationHelper.CallSerializationEpilog(this);
        }

        #endregion

        /// <summary>
        /// Returns Name, which can be null if a caller assigned null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}

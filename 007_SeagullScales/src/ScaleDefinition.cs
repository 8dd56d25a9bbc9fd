namespace Seagull.Scales
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>A configured scale: its model, protocol, port and weight settings.</summary>
    [Serializable, XmlType(AnonymousType = true), DesignerCategory("code")]
    public class ScaleDefinition
    {
        /// <summary>How a scale is connected</summary>
        public enum ConnectionType
        {
            Serial,
            TcpIp
        }

        private ProtocolSettings _protocolSettings = new ProtocolSettings();

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("ScaleModel")]
        public string ScaleModelName { get; set; }

        /// <summary>The name of the protocol; the model's default protocol when empty.</summary>
        [XmlElement("Protocol")]
        public string ProtocolName { get; set; }

        [XmlElement("SerialPortSettings", typeof(SerialPortSettings))]
        [XmlElement("TcpIpPortSettings", typeof(TcpPortSettings))]
        public PortSettings PortSettings { get; set; }

        [XmlElement("WeightUnits")]
        public Weight.WeightUnits WeightUnits { get; set; }

        [XmlElement("ProtocolSettings")]
        public ProtocolSettings ProtocolSettings
        {
            get { return _protocolSettings; }
            set { _protocolSettings = value ?? new ProtocolSettings(); }
        }
    }
}

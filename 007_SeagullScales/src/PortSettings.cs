/*
 * XML-serializable connection settings: the base holds a port name and an IsModified flag, and the
 * TCP subclass adds a host and a port number whose setters raise that flag on real changes. The
 * flag is kept out of the XML, and the base Clone resets it on the copy.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Seagull.Scales
{
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class PortSettings : ICloneable
    {
        [XmlElement("PortName")]
        public string PortName
        {
            get
            {
                return _portName;
            }
            // Setting the port name does not mark the settings as modified.
            set
            {
                _portName = value;
            }
        }

        [XmlIgnore]
        public bool IsModified
        {
            get
            {
                return _isModified;
            }
            set
            {
                _isModified = value;
            }
        }

        #region ICloneable Members

        public virtual object Clone()
        {
            // MemberwiseClone copies fields shallowly; since strings are immutable, the copy is
            // independent.
            PortSettings clone = (PortSettings) MemberwiseClone();
            clone.IsModified = false;
            return clone;
        }
        #endregion

        private string _portName;
        private bool _isModified;
    }

    #region TcpPortSettings class & PortSettings
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough]
    public sealed class TcpPortSettings : PortSettings
    {
        public const string TcpPortName = "TCP/IP";
        public const int DefaultTcpPort = 7979;

        /// <summary>
        /// Defaults are port name TCP/IP, the local machine name upper-cased as host, and port
        /// 7979.
        /// </summary>
        public TcpPortSettings()
        {
            PortName = TcpPortName;
        }


        #region ICloneable Members

        /// <summary>
        /// Overrides the base copy without resetting IsModified, so the copy keeps the source's
        /// flag.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
        #endregion

        #region Properties

        [XmlElement("HostNameOrIpAddress")]
        public string HostNameOrIpAddress
        {
            get
            {
                return _hostNameOrIpAddress;
            }
            set
            {
                // Only an actual change sets IsModified; assigning the same value leaves it
                // untouched.
                if (_hostNameOrIpAddress != value)
                {
                    _hostNameOrIpAddress = value;
                    IsModified = true;
                }
            }
        }

        [XmlElement("PortNumber")]
        public int PortNumber
        {
            get
            {
                return _portNumber;
            }
            set
            {
                if (_portNumber != value)
                {
                    _portNumber = value;
                    IsModified = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Read from Dns.GetHostName once per instance, at construction.
        /// </summary>
        private string _hostNameOrIpAddress =
            System.Net.Dns.GetHostName().ToUpperInvariant();

        private int _portNumber = DefaultTcpPort;
    }
    #endregion
}

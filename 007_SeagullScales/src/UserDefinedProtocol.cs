namespace Seagull.Scales
{
    using Seagull.Scales.Properties;
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;


    /// <summary>Decodes Generic messages provided from Report Generator's list of supported Scale Indicators.</summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    [DesignerCategory("code")]
    public class UserDefinedProtocol : Generic
    {
        /// <summary>Constructor</summary>
        public UserDefinedProtocol()
            : base(Resources.DefaultUserDefinedProtocolName)
        { }

        /// <summary>Constructor</summary>
        public UserDefinedProtocol(string name)
            : base(name)
        { }

        #region ICloneable Members

        /// <summary>See <see cref="ICloneable.Clone" /></summary>
        /// <remarks>Supports cloning, which creates a new instance of a class with the same value as an existing instance.</remarks>
        public override object Clone() { UserDefinedProtocol dst = null; return Clone(ref dst); }

        #endregion 

        /// <summary>
        /// This creates dst with this Name when none is supplied, then lets Generic copy its state
        /// into it. The cast goes through a Generic local because a ref argument must match the
        /// parameter type exactly.
        /// </summary>
        protected object Clone(ref UserDefinedProtocol dst)
        {
            if (dst == null)
            { dst = new UserDefinedProtocol(Name); }

            Generic genericProtocolCast = (Generic)dst;
            
            base.Clone(ref genericProtocolCast);

            return dst;
        }
    }
}

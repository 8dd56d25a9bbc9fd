namespace Seagull.Data.XmlSerialization
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Serializable select command of a record set.
    /// </summary>
    [XmlType("SelectCommand")]
    public class SelectCommandData
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is a custom command.
        /// </summary>
        [XmlAttribute("Custom")]
        public bool Custom { get; set; }

        /// <summary>
        /// Gets or sets the provider parameters.
        /// </summary>
        [XmlAttribute("ProviderParameters")]
        public string ProviderParameters { get; set; }

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>The command.</value>
        [XmlText]
        public string Command { get; set; }
    }
}

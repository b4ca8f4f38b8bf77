namespace UI.Core.Config
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Data structure for Software node
    /// </summary>
    [XmlRoot(ElementName = "Software")]
    public sealed class Software
    {
        /// <summary>
        /// Software holds Hardware entries, and each Hardware entry holds Spec entries. The list
        /// starts empty so that Software with no Hardware reads back as empty rather than null.
        /// </summary>
        public Software()
        {
            Hardwares = new List<Hardware>();
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// Software version.
        /// </value>
        [XmlAttribute]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        [XmlAttribute(AttributeName = "Title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the minimum configurator.
        /// </summary>
        /// <value>
        /// The minimum configurator.
        /// </value>
        [XmlAttribute]
        public string MinimumConfigurator { get; set; }

        /// <summary>
        /// Gets or sets the hardwares.
        /// </summary>
        /// <value>
        /// The hardwares.
        /// </value>
        [XmlElement(ElementName = "Hardware")]
        public List<Hardware> Hardwares { get; set; }
    }
}

namespace UI.Core.Config
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Data structure for Hardware node
    /// </summary>
    [XmlRoot(ElementName = "Hardware")]
    public sealed class Hardware
    {
        /// <summary>
        /// One Hardware element under a Software element. Version and FmType identify the hardware,
        /// and the Spec children list the spec ids that belong to it.
        /// </summary>
        public Hardware()
        {
            // Starts empty so that Hardware without Spec children reads back as an empty list
            // rather than null.
            Specs = new List<Spec>();
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version of Hardware.
        /// </value>
        [XmlAttribute]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the FmType.
        /// </summary>
        /// <value>
        /// The FmType.
        /// </value>
        [XmlAttribute]
        public string FmType { get; set; }

        /// <summary>
        /// Gets or sets the specifications.
        /// </summary>
        /// <value>
        /// The specifications.
        /// </value>
        [XmlElement(ElementName = "Spec")]
        public List<Spec> Specs { get; set; }
    }
}

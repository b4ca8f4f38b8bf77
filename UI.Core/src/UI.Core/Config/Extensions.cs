namespace UI.Core.Config
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Data structure for BaseExtension node
    /// </summary>
    [XmlRoot(ElementName = "BaseExtensions")]
    public sealed class BaseExtensions
    {
        public BaseExtensions()
        {
            // Created up front so that a root with no Software elements reads back as an empty
            // list rather than null.
            Softwares = new List<Software>();
        }

        /// <summary>
        /// Gets or sets the softwares.
        /// </summary>
        /// <value>
        /// The softwares.
        /// </value>
        [XmlElement(ElementName = "Software")]
        public List<Software> Softwares { get; set; }
    }
}

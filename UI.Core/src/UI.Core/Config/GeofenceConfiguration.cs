namespace UI.Core.Config
{
    using System.Xml.Serialization;

    /// <summary>
    /// Data structure for GeofencingConfiguration node
    /// </summary>
    /// <seealso cref="UI.Core.Config.ViewConfigurationBase" />
    [XmlRoot]
    public sealed class GeofencingConfiguration : ViewConfigurationBase
    {
        /// <summary>
        /// Gets or sets the output control.
        /// </summary>
        /// <value>
        /// The output control.
        /// </value>
        [XmlElement(ElementName = "OutputControl")]
        public GeozoneItem OutputControl { get; set; }

        /// <summary>
        /// Gets or sets the geozones.
        /// </summary>
        /// <value>
        /// The geozones.
        /// </value>
        [XmlElement(ElementName = "Geozones")]
        public GeozoneCollection GeozoneCollection { get; set; }
    }
}

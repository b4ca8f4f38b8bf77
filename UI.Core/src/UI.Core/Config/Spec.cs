namespace UI.Core.Config
{
    using System.Xml.Serialization;

    /// <summary>
    /// Data structure for Specification node
    /// </summary>
    [XmlRoot(ElementName = "Spec")]
    public sealed class Spec
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [XmlAttribute]
        public int Id { get; set; }
    }
}

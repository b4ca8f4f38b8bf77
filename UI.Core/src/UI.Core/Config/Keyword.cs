namespace UI.Core.Config
{
    using System.Xml.Serialization;

    /// <summary>
    /// Data structure for Keyword node
    /// </summary>
    /// <remarks>
    /// The keyword is a type of ViewConfiguration, although has to be separated from the rest of the views, it semantically represents
    /// a view.
    /// </remarks>
    /// <seealso cref="ViewConfigurationBase" />
    [XmlRoot]
    public sealed class Keyword : ViewConfigurationBase
    {
        /// <summary>
        /// Gets or sets the identifier of the parameter, where keyword is stored.
        /// </summary>
        /// <value>
        /// The identifier of the parameter.
        /// </value>
        [XmlAttribute]
        public int ParameterId { get; set; }
    }
}

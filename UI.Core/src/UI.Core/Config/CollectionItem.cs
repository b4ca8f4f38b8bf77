namespace UI.Core.Config
{
    using System.Xml.Serialization;

    /// <summary>
    /// One entry of a collection, pairing its Text with an integer Value.
    /// </summary>
    [XmlRoot]
    public sealed class CollectionItem
    {
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        [XmlAttribute]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        [XmlAttribute]
        public int Value { get; set; }
    }
}

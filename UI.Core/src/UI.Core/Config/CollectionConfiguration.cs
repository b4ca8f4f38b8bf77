namespace UI.Core.Config
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Named group of selectable items read from a CollectionConfiguration element. ButtonsInRow
    /// sets how many buttons share one row, and Mask applies when the items are binary values.
    /// </summary>
    [XmlRoot]
    public sealed class CollectionConfiguration
    {
        /// <summary>
        /// The constructor and the DefaultValue attribute share this constant. A missing attribute
        /// reads back as 2, and a value of 2 is left out when written.
        /// </summary>
        private const int DefaultButtonsInRow = 2;

        public CollectionConfiguration()
        {
            // Created here so that a collection with no CollectionItem elements reads back as an
            // empty list rather than null.
            CollectionItems = new List<CollectionItem>();
            ButtonsInRow = DefaultButtonsInRow;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string CollectionType { get; set; }

        [XmlAttribute]
        [DefaultValue(DefaultButtonsInRow)]
        public int ButtonsInRow { get; set; }

        /// <summary>
        /// Gets or sets the mask. Used for collections of binary values.
        /// </summary>
        [XmlAttribute]
        public string Mask { get; set; }

        [XmlElement(ElementName = "CollectionItem")]
        public List<CollectionItem> CollectionItems { get; set; }
    }
}

namespace UI.Core.Config
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Settings for a list of editable items. Items are counted from StartId, and input is bounded
    /// by TextMaxLength and by the Min and Max range.
    /// </summary>
    [XmlRoot]
    public sealed class ListConfiguration
    {
        /// <summary>
        /// The constructor and the DefaultValue attributes share these constants. Missing
        /// attributes read back as 10 and 160, and those values are not written out.
        /// </summary>
        private const int DefaultItemsInColumn = 10;
        private const int DefaultTextMaxLength = 160;

        public ListConfiguration()
        {
            ItemsInColumn = DefaultItemsInColumn;
            TextMaxLength = DefaultTextMaxLength;
            // Min and Max default to the full double range, so no bound applies unless the
            // attributes are given. Because DefaultValue matches, these extremes are never written
            // into the file.
            Min = double.MinValue;
            Max = double.MaxValue;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string ListType { get; set; }

        /// <summary>
        /// Gets or sets the start identifier.
        /// </summary>
        [XmlAttribute]
        public int StartId { get; set; }


        /// <summary>
        /// Gets or sets the number of items.
        /// </summary>
        [XmlAttribute]
        public int NumberOfItems { get; set; }

        /// <summary>
        /// Gets or sets the number of items in a single column.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(DefaultItemsInColumn)]
        public int ItemsInColumn { get; set; }

        /// <summary>
        /// Gets or sets the maximum length of the text.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(DefaultTextMaxLength)]
        public int TextMaxLength { get; set; }

        /// <summary>
        /// Gets or sets the minimum allowed value.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(double.MinValue)]
        public double Min { get; set; }

        /// <summary>
        /// Gets or sets the maximum allowed value.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(double.MaxValue)]
        public double Max { get; set; }

        /// <summary>
        /// Gets or sets the function to validate input.
        /// </summary>
        [XmlAttribute]
        public string Validate { get; set; }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        [XmlAttribute]
        public string Default { get; set; }
    }
}

namespace UI.Core.Config
{
    using System.Xml.Serialization;

    /// <summary>
    /// Data structure for Geozone Collection.
    /// </summary>
    public sealed class GeozoneCollection : Jalterex.WPF.Base.Model
    {
        /// <summary>
        /// Gets or sets the start Geozone ID.
        /// </summary>
        /// <value>
        /// The start Geozone ID.
        /// </value>
        [XmlAttribute]
        public int StartId { get; set; }

        /// <summary>
        /// Gets or sets the offset.
        /// </summary>
        /// <value>
        /// The offset.
        /// </value>
        [XmlAttribute]
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets the count of Geozones.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        [XmlAttribute]
        public int Count { get; set; }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>
        /// The priority.
        /// </value>
        [XmlElement(ElementName = "Priority")]
        public UiControl Priority { get; set; }

        /// <summary>
        /// Gets or sets the GenerateEvent.
        /// </summary>
        /// <value>
        /// The GenerateEvent.
        /// </value>
        [XmlElement(ElementName = "GenerateEvent")]
        public UiControl GenerateEvent { get; set; }

        /// <summary>
        /// Gets or sets the eventual records.
        /// </summary>
        /// <value>
        /// The eventual records.
        /// </value>
        [XmlElement(ElementName = "EventualRecords")]
        public UiControl EventualRecords { get; set; }

        /// <summary>
        /// Gets or sets the FrameBorder UI control.
        /// </summary>
        /// <value>
        /// The FrameBorder UI control.
        /// </value>
        [XmlElement(ElementName = "FrameBorder")]
        public UiControl FrameBorder { get; set; }

        /// <summary>
        /// Gets or sets the ShapeType UI control.
        /// </summary>
        /// <value>
        /// The ShapeType UI control.
        /// </value>
        [XmlElement(ElementName = "ShapeType")]
        public UiControl ShapeType { get; set; }

        /// <summary>
        /// Gets or sets the Radius UI control.
        /// </summary>
        /// <value>
        /// The Radius UI control.
        /// </value>
        [XmlElement(ElementName = "Radius")]
        public UiControl Radius { get; set; }

        /// <summary>
        /// Gets or sets the Latitude1 UI control.
        /// </summary>
        /// <value>
        /// The Latitude1 UI control.
        /// </value>
        [XmlElement(ElementName = "LatitudeY1")]
        public UiControl LatitudeY1 { get; set; }

        /// <summary>
        /// Gets or sets the Logitude1 UI control.
        /// </summary>
        /// <value>
        /// The Logitude1 UI control.
        /// </value>
        [XmlElement(ElementName = "LongitudeX1")]
        public UiControl LongitudeX1 { get; set; }

        /// <summary>
        /// Gets or sets the Latitude2 UI control.
        /// </summary>
        /// <value>
        /// The Latitude2 UI control.
        /// </value>
        [XmlElement(ElementName = "LatitudeY2")]
        public UiControl LatitudeY2 { get; set; }

        /// <summary>
        /// Gets or sets the Logitude2 UI control.
        /// </summary>
        /// <value>
        /// The Logitude2 UI control.
        /// </value>
        [XmlElement(ElementName = "LongitudeX2")]
        public UiControl LongitudeX2 { get; set; }

        /// <summary>
        /// Gets or sets the Overspeeding UI control.
        /// </summary>
        /// <value>
        /// The Overspeeding UI control.
        /// </value>
        [XmlElement(ElementName = "Overspeeding")]
        public UiControl Overspeeding { get; set; }

        /// <summary>
        /// Gets or sets the max speed.
        /// </summary>
        /// <value>
        /// The max speed.
        /// </value>
        [XmlElement(ElementName = "MaxSpeed")]
        public UiControl MaxSpeed { get; set; }

        /// <summary>
        /// Gets or sets the SendSmsTo UI control.
        /// </summary>
        /// <value>
        /// The SendSmsTo UI control.
        /// </value>
        [XmlElement(ElementName = "SendSmsTo")]
        public UiControl SendSmsTo { get; set; }

        /// <summary>
        /// Gets or sets the SmsText UI control.
        /// </summary>
        /// <value>
        /// The SmsText UI control.
        /// </value>
        [XmlElement(ElementName = "SmsText")]
        public UiControl SmsText { get; set; }
    }
}

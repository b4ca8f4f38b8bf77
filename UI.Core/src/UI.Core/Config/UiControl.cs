/*
 * Describes one parameter control read from XML: its id, type text, default, numeric range and
 * optional list or collection settings. The control kind is derived from these settings.
 */
namespace UI.Core.Config
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    [XmlRoot]
    public class UiControl
    {
        /// <summary>
        /// The range is unbounded by default. The matching DefaultValue attributes let
        /// XmlSerializer leave unset bounds out of the written XML.
        /// </summary>
        public UiControl()
        {
            Min = double.MinValue;
            Max = double.MaxValue;
        }

        [XmlAttribute]
        public int ParameterId { get; set; }

        [XmlAttribute]
        public string ParameterType { get; set; }

        [XmlAttribute]
        public string Default { get; set; }

        [XmlAttribute]
        [DefaultValue(double.MinValue)]
        public double Min { get; set; }

        [XmlAttribute]
        [DefaultValue(double.MaxValue)]
        public double Max { get; set; }

        // The parameter whose value is the minimum of this one (0: none).
        [XmlAttribute]
        public int MinId { get; set; }

        // The parameter whose value is the maximum of this one (0: none).
        [XmlAttribute]
        public int MaxId { get; set; }

        [XmlElement]
        public ListConfiguration ListConfiguration { get; set; }

        [XmlElement]
        public CollectionConfiguration CollectionConfiguration { get; set; }

        /// <summary>
        /// ListConfiguration takes precedence over CollectionConfiguration. With neither set, a
        /// text box is used.
        /// </summary>
        [XmlIgnore]
        public ControlType DetectedControlType => ListConfiguration != null ? ControlType.List
            : CollectionConfiguration != null ? ControlType.ComboBox : ControlType.TextBox;
    }
}

/*
 * Maps the root Configuration element for XmlSerializer. Scalar child elements carry version,
 * hardware, spec and device type, and each repeated view element, such as IO or Bluetooth, fills
 * its own typed list. The constructor starts SpecId at 1 and every list empty, so a file that
 * lacks some element kinds still yields empty lists rather than null ones. GeneratedViewsList then
 * merges those lists into one sequence for code that handles all views alike.
 */
namespace UI.Core.Config
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Configuration")]
    public sealed class Configuration
    {
        public Configuration()
        {
            // SpecId matches its DefaultValue of 1, so XmlSerializer omits the element when
            // writing 1, and this constructor supplies the 1 again on reading.
            SpecId = 1;
            ViewConfigurations = new List<ViewConfiguration>();
            IoConfigurations = new List<IoConfiguration>();
            DataAcquisitionConfigurations = new List<DataAcquisitionConfiguration>();
            IbuttonConfiguration = new List<IbuttonConfiguration>();
            GeofencingConfigurations = new List<GeofencingConfiguration>();
            BluetoothConfigurations = new List<BluetoothConfiguration>();
            Bluetooth40Configurations = new List<Bluetooth40Configuration>();
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        [XmlElement]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the hw version.
        /// </summary>
        [XmlElement]
        public string HwVersion { get; set; }

        /// <summary>
        /// Gets or sets the spec id.
        /// </summary>
        [XmlElement]
        [DefaultValue(1)]
        public int SpecId { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        [XmlElement]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the minimum configurator version.
        /// </summary>
        [XmlElement]
        public string MinimumConfiguratorVersion { get; set; }

        /// <summary>
        /// Gets or sets the type of the fm.
        /// </summary>
        [XmlElement]
        public string FmType { get; set; }

        /// <summary>
        /// Gets or sets the configuration keyword.
        /// </summary>
        [XmlElement]
        public Keyword Keyword { get; set; }

        /// <summary>
        /// XmlElement on a list, with no XmlArray wrapper, means each item is a direct sibling
        /// child of Configuration, for example several IO elements in a row.
        /// </summary>
        [XmlElement(ElementName = "ViewConfiguration")]
        public List<ViewConfiguration> ViewConfigurations { get; set; }

        [XmlElement(ElementName = "IO")]
        public List<IoConfiguration> IoConfigurations { get; set; }

        [XmlElement(ElementName = "DataAcquisition")]
        public List<DataAcquisitionConfiguration> DataAcquisitionConfigurations { get; set; }
        
        [XmlElement(ElementName = "Geofencing")]
        public List<GeofencingConfiguration> GeofencingConfigurations { get; set; }

        [XmlElement(ElementName = "IButton")]
        public List<IbuttonConfiguration> IbuttonConfiguration { get; set; }

        [XmlElement(ElementName = "Bluetooth")]
        public List<BluetoothConfiguration> BluetoothConfigurations { get; set; }

        [XmlElement(ElementName = "Bluetooth40")]
        public List<Bluetooth40Configuration> Bluetooth40Configurations { get; set; }

        /// <summary>
        /// A new list is built on each get, so adding to the result leaves the configuration
        /// unchanged, and XmlIgnore keeps it out of the XML. Keyword is not included. The order is
        /// views, geofencing, IO, data acquisition, iButton, Bluetooth, Bluetooth40, so geofencing
        /// comes before IO. Every list must be non-null here, since AddRange throws on null.
        /// </summary>
        [XmlIgnore]
        public List<ViewConfigurationBase> GeneratedViewsList
        {
            get
            {
                var result = new List<ViewConfigurationBase>();
                result.AddRange(ViewConfigurations);
                result.AddRange(GeofencingConfigurations);
                result.AddRange(IoConfigurations);
                result.AddRange(DataAcquisitionConfigurations);
                result.AddRange(IbuttonConfiguration);
                result.AddRange(BluetoothConfigurations);
                result.AddRange(Bluetooth40Configurations);

                return result;
            }
        }

        public override string ToString()
        {
            return $"Configuration {Version} - {HwVersion}";
        }
    }
}

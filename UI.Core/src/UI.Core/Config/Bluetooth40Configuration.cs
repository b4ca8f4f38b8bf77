namespace UI.Core.Config
{
    using System.Xml.Serialization;

    /// <summary>
    /// Data structure for Bluetooth40Configuration node
    /// </summary>
    /// <seealso cref="ViewConfigurationBase" />
    [XmlRoot]
    public sealed class Bluetooth40Configuration : ViewConfigurationBase
    {
    }
}

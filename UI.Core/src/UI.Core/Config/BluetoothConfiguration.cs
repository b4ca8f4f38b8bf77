namespace UI.Core.Config
{
    using System.Xml.Serialization;

    /// <summary>
    /// Data structure for BluetoothConfiguration node
    /// </summary>
    /// <seealso cref="ViewConfigurationBase" />
    [XmlRoot]
    public sealed class BluetoothConfiguration : ViewConfigurationBase
    {
    }
}

/*
 * XML root type that adds nothing to ViewConfigurationBase.
 */
namespace UI.Core.Config
{
    using System.Xml.Serialization;

    [XmlRoot]
    public sealed class IbuttonConfiguration : ViewConfigurationBase
    {
    }
}

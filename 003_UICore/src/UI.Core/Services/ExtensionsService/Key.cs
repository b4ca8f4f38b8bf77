using System.Xml.Serialization;

namespace UI.Core.Services.ExtensionsService
{
    public sealed class Key
    {
        [XmlAttribute]
        public string Value { get; set; }
    }
}

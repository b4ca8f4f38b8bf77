/*
 * Base for XML view nodes, giving each a Name attribute, UiControl child elements and an Id from
 * one static counter shared by all subclasses.
 */
namespace UI.Core.Config
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public abstract class ViewConfigurationBase
    {
        private static int _id;

        protected ViewConfigurationBase()
        {
            UiControls = new List<UiControl>();
            // The pre-increment makes the first Id 1, and because Id is XmlIgnore it follows
            // construction order, not the file.
            Id = ++_id;
        }

        [XmlIgnore]
        public int Id { get; private set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement(ElementName = "UiControl")]
        public List<UiControl> UiControls { get; set; }
    }
}

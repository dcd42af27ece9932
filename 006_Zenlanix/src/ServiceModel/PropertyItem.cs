/*
 * Named, titled string value with a data-type tag, serialized only through the XML hooks as four
 * child elements, with the enum stored as its integer text.
 */
using System.Xml.Linq;

namespace Zenlanix.ServiceModel
{
    public class PropertyItem : DataTransferObject2
    {
        #region Properties...
        public string Name { get; set; }
        public string Title { get; set; }
        public string Value { get; set; }
        public PropertyItemDataTypes DataType { get; set; }
        #endregion

        #region Methods..
        protected override void OnXmlDeserialize(XElement node)
        {
            base.OnXmlDeserialize(node);

            // ReadSubnode supplies the given default when an element is missing, so absent text
            // fields become empty strings and a missing DataType becomes 0.
            Name = ReadSubnode(node, "Name", string.Empty);
            Title = ReadSubnode(node, "Title", string.Empty);
            Value = ReadSubnode(node, "Value", string.Empty);
            DataType = (PropertyItemDataTypes)System.Convert.ToInt32(ReadSubnode(node, "DataType", "0"));
        }
        protected override void OnXmlSerialize(XElement node)
        {
            base.OnXmlSerialize(node);

            WriteString(node, "Name", Name);
            WriteString(node, "Title", Title);
            WriteString(node, "Value", Value);
            // The enum is written as its integer value, for example 2 becomes "2", which the
            // reader converts back with Convert.ToInt32.
            WriteString(node, "DataType", ((int)DataType).ToString());
        }
        #endregion
    }
}

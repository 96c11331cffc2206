/*
 * Pairs a name with a uint value, both saved as XML attributes; the value's attribute is named
 * Value rather than taking the property name.
 */
namespace BaseData
{
    [System.SerializableAttribute]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "ForceError")]
    public class TSForceError
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name { get => name; set => name = value; }
        [System.Xml.Serialization.XmlAttributeAttribute("Value")]
        public uint ForceErrorValue { get => forceErrorValue; set => forceErrorValue = value; }
        public TSForceError() { }
        private string name;
        private uint forceErrorValue;
    }
}

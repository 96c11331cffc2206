/*
 * Describes one protocol statistic by index, name and threshold. Each value is stored as an XML
 * attribute and labelled for a property grid, and Clone returns a new object with the same three
 * values.
 */
namespace BaseData
{
    [System.SerializableAttribute]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "ProtocolStatistic")]
    public class TSProtocolStatistic : System.ICloneable
    {
        /// <summary>
        /// Index and Threshold are uint, so they cannot be negative. A new object starts with both
        /// at 0 and with Name null.
        /// </summary>
        [System.ComponentModel.DisplayNameAttribute("Protocol statistic index")]
        [System.ComponentModel.DescriptionAttribute("Protocol statistic index.")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint Index { get; set; }

        [System.ComponentModel.DisplayNameAttribute("Protocol statistic name")]
        [System.ComponentModel.DescriptionAttribute("Protocol statistic name.")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name { get; set; }

        [System.ComponentModel.DisplayNameAttribute("Protocol statistic threshold")]
        [System.ComponentModel.DescriptionAttribute("Protocol statistic threshold.")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint Threshold { get; set; }

        public TSProtocolStatistic()
        {
        }
        /// <summary>
        /// Runs the empty constructor and then copies Index, Name and Threshold.
        /// </summary>
        protected TSProtocolStatistic(TSProtocolStatistic obj) :
            this()
        {
            Index = obj.Index;
            Name = obj.Name;
            Threshold = obj.Threshold;
        }
        public object Clone() => new TSProtocolStatistic(this);
    }
}

/*
 * Extends the shared ExchangeIec data with one uint control field, stored as an XML attribute.
 * Each constructor fills that field in its own way, and Clone copies the base part together with
 * the control value.
 */
namespace BaseData
{
    [System.SerializableAttribute]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "TSExchangeIEC104")]
    public class ExchangeIec104 : ExchangeIec, System.ICloneable
    {
        [System.ComponentModel.DescriptionAttribute("Data Link control")]
        [System.ComponentModel.CategoryAttribute("Data Link Layer")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint DL104Control { get => dL104Control; set => dL104Control = value; }
        public ExchangeIec104() { }
        /// <summary>
        /// Frame-only exchange: the base receives FrameType.VariableStop, and the control field
        /// takes the ControlFormat value unchanged.
        /// </summary>
        public ExchangeIec104(Iec104.ControlFormat controlFormat) : base(Iec101.FrameType.VariableStop)
        {
            DL104Control = (uint)controlFormat;
        }
        public ExchangeIec104(Iec104.ControlFormat controlFormat, Iec104.UFormatTypes formatType) :
            this(controlFormat)
        {
            // The U-format type bits are ORed onto the format value set by the chained
            // constructor, so both are kept in one word.
            DL104Control |= (uint)formatType;
        }
        public ExchangeIec104(Iec101.TypeIdentification typeIdentification, Iec101.Vsq vsq, Iec101.Cot cot) :
            base(typeIdentification, vsq, cot)
        {
            // An exchange built from a type identification, VSQ and COT starts with a zero control
            // field.
            DL104Control = 0;
        }
        protected ExchangeIec104(ExchangeIec104 obj) : base(obj)
        {
            if (obj == null) { throw new System.ArgumentNullException(nameof(obj)); }
            DL104Control = obj.DL104Control;
        }
        public override object Clone() => new ExchangeIec104(this);

        private uint dL104Control;
    }
}

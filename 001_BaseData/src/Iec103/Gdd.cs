/*
 * Holds a generic data description as four editable parts for a property grid and converts it to
 * and from one packed uint. The uint constructor and the implicit conversion use the same bit
 * layout, so a packed value survives the round trip through IecAPGenericData.APGdd.
 */
namespace BaseData.Iec103
{
    [System.SerializableAttribute]
    [System.ComponentModel.DescriptionAttribute("Generic Data Description")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.ComponentModel.DisplayName("GDD")]
    public class Gdd : System.ICloneable
    {
        [System.ComponentModel.DescriptionAttribute("Data Types")]
        [System.ComponentModel.DisplayNameAttribute("DataType")]
        public GenericDataType DataType { get => dataType; set => dataType = value; }
        [System.ComponentModel.DescriptionAttribute("Number of octets uses for the data type.")]
        [System.ComponentModel.DisplayNameAttribute("DataSize")]
        public byte DataSize { get => dataSize; set => dataSize = value; }
        [System.ComponentModel.DescriptionAttribute("The quantity of elements defines by data type and data size.")]
        [System.ComponentModel.DisplayNameAttribute("Number")]
        public byte Number { get => number; set => number = value; }
        [System.ComponentModel.DisplayNameAttribute("Cont")]
        [VisualHint.SmartPropertyGrid.PropertyValueDisplayedAsAttribute(new string[] {"No following data elements", "Following data in the next ASDU with the same RII"})]
        [System.ComponentModel.DescriptionAttribute("Following data in the next ASDU with the same RII.")]
        public bool Cont { get => cont; set => cont = value; }
        public Gdd() { }
        public Gdd(GenericDataType dataType, byte dataSize, byte number, bool cont)
        {
            DataType = dataType;
            DataSize = dataSize;
            Number = number;
            Cont = cont;
        }
        /// <summary>
        /// Unpacks bits 0–7 as DataType, bits 8–15 as DataSize, bits 16–22 as Number and bit 23 as
        /// Cont, and drops any higher bits. Example: 0x820403 gives DataType 3, DataSize 4, Number
        /// 2 (0x82 masked to 0x02) and Cont true.
        /// </summary>
        public Gdd(uint gdd)
        {
            DataType = (GenericDataType)(byte)gdd;
            DataSize = (byte)(gdd >> 8);
            Number = (byte)((gdd >> 16) & 0x7f);
            Cont = ((gdd & 0x800000) != 0);
        }
        protected Gdd(Gdd obj)
        {
            if (obj == null) { throw new System.ArgumentNullException(nameof(obj)); }
            DataType = obj.DataType;
            DataSize = obj.DataSize;
            Number = obj.Number;
            Cont = obj.Cont;
        }
        /// <summary>
        /// Packs the parts back into the same positions and returns 0 for null. DataType 3,
        /// DataSize 4, Number 2 and Cont true give 0x820403. Number stays in its place only up to
        /// 127, because decoding reads seven bits.
        /// </summary>
        public static implicit operator uint(Gdd value)
        {
            return value != null ? (uint)((uint)(value.DataType + (value.DataSize << 8)) + (value.Number << 16) +
                (value.Cont ? 0x800000 : 0)) : 0;
        }
        public static ushort ToValue(Gin value)
        {
            return (ushort)value;
        }
        public object Clone() => new Gdd(this);
        private GenericDataType dataType;
        private byte dataSize;
        private byte number;
        private bool cont;
    }
}

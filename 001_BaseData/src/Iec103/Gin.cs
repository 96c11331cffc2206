/*
 * Holds a generic identification number as Group and Entry bytes for a property grid and converts
 * it to and from a ushort.
 */
namespace BaseData.Iec103
{
    [System.SerializableAttribute]
    [System.ComponentModel.DescriptionAttribute("Generic identification number")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.ComponentModel.DisplayNameAttribute("GIN")]
    public class Gin : System.ICloneable
    {
        [System.ComponentModel.DescriptionAttribute("Generic identification number: Group")]
        [System.ComponentModel.DisplayNameAttribute("Group")]
        public byte Group { get => group; set => group = value; }
        [System.ComponentModel.DescriptionAttribute("Generic identification number: Entry")]
        [System.ComponentModel.DisplayNameAttribute("Entry")]
        public byte Entry { get => entry; set => entry = value; }
        public Gin() { }
        public Gin(byte group, byte entry)
        {
            Group = group;
            Entry = entry;
        }
        /// <summary>
        /// Splits the value so the low byte becomes Group and the high byte becomes Entry; 0x0A05
        /// gives Group 5 and Entry 10.
        /// </summary>
        public Gin(ushort gin)
        {
            Group = (byte)gin;
            Entry = (byte)(gin >> 8);
        }
        protected Gin(Gin obj)
        {
            if (obj == null) { throw new System.ArgumentNullException(nameof(obj)); }
            Group = obj.Group;
            Entry = obj.Entry;
        }
        /// <summary>
        /// Rebuilds the value as Group + Entry × 256, the inverse of the ushort constructor. Group
        /// 5 and Entry 10 give 2565; null gives 0, which is also what a new Gin() converts to.
        /// </summary>
        public static implicit operator ushort(Gin value)
        {
            return value != null ? (ushort)(value.Group + (value.Entry << 8)) : (ushort)0;
        }
        public static ushort ToValue(Gin value)
        {
            return (ushort)value;
        }
        public object Clone() => new Gin(this);
        private byte group;
        private byte entry;
    }
}

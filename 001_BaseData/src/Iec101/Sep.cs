using System;
using System.ComponentModel;


namespace BaseData.Iec101
{
    /// <summary>
    /// Used for single event of protection equipment [SEP]
    /// </summary>
    /// <remarks>
    /// This class can convert from and to <see cref="Byte"/>.
    /// </remarks>
    [Serializable]
    [Description("Single event of protection equipment")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Sep : ICloneable
    {
        /// <summary>
        /// ES is bits 0 and 1 and QDP bits 3 to 7; bit 2 belongs to neither field and is only set
        /// from a raw byte.
        /// </summary>
        private byte sep;

        /// <summary>
        /// Event state
        /// </summary>
        [Description("Event state")]
        public ES ES
        {
            get { return (ES)(sep & 0x03); }
            // Only the low two bits of the value are used, so an ES above 3 cannot reach bit 2 or
            // QDP.
            set { sep = (byte)((sep & 0xfc) | ((byte)value & 0x03)); }
        }

        /// <summary>
        /// Qualifier of Event State
        /// </summary>
        [Description("Qualifier of Event State")]
        public Qdp Qdp
        {
            // QDP stays in its bit positions, unshifted, so Qdp values must be defined on bits 3
            // to 7.
            get { return (Qdp)(sep & 0xf8); }
            // Mask 0x07 keeps ES and bit 2, and masking the value with 0xf8 keeps it out of them.
            set { sep = (byte)((sep & 0x07) | ((byte)value & 0xf8)); }
        }

        public Sep() { }

        public Sep(ES es, Qdp qdp)
        {
            this.ES = es;
            this.Qdp = qdp;
        }

        public Sep(byte sep)
        {
            this.sep = sep;
        }

        protected Sep(Sep obj)
        {
            this.sep = obj.sep;
        }

        /// <summary>
        /// Converts into a <see cref="Byte"/>.
        /// </summary>
        /// <param name="value"><see cref="Sep"/> object to convert.</param>
        public static implicit operator byte(Sep value) { return value.sep; }

        /// <summary>
        /// Converts Sep to a <see cref="Byte"/>.
        /// </summary>
        public static long ToByte(Sep value) { return (byte)value; }

        public object Clone()
        {
            return new Sep(this);
        }
    }
}

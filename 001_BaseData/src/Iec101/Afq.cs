using System;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;


namespace BaseData.Iec101
{
    /// <summary>
    /// Used for acknowledge file
    /// or section qualifier [AFQ]
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Description("Acknowledge file or section qualifier")]
    public class Afq : ICloneable
    {
        /// <summary>
        /// AfqValue is the low nibble and FileError the high nibble, each 0 to 15.
        /// </summary>
        private byte afq;

        /// <summary>
        /// Acknowledge file or section qualifier 
        /// </summary>
        [Description("Acknowledge file or section qualifier")]
        public AfqValue AfqValue
        {
            get { return (AfqValue)(afq & 0x0f); }
            set { afq = (byte)((afq & 0xf0) | ((byte)value & 0x0f)); }
        }

        /// <summary>
        /// File Error
        /// </summary>
        [Description("File Error")]
        public FileError Error
        {
            // The high nibble is shifted down, so 0x52 reads as Error 5 and AfqValue 2.
            get { return (FileError)((afq & 0xf0) >> 4); }
            // Masking before the shift keeps errors above 15 from reaching the qualifier nibble.
            set { afq = (byte)((afq & 0x0f) | (((byte)value & 0x0f) << 4)); }
        }

        public Afq() { }

        public Afq(AfqValue afq, FileError error)
        {
            this.AfqValue = afq;
            this.Error = error;
        }

        /// <summary>
        /// The error nibble stays 0 when only the acknowledge qualifier is given.
        /// </summary>
        public Afq(AfqValue afq)
        {
            this.AfqValue = afq;
        }

        public Afq(byte afq)
        {
            this.afq = afq;
        }

        protected Afq(Afq obj)
        {
            this.afq = obj.afq;
        }

        /// <summary>
        /// Converts into a <see cref="Byte"/>.
        /// </summary>
        /// <param name="value"><see cref="Afq"/> object to convert.</param>
        public static implicit operator byte(Afq value) { return value.afq; }

        /// <summary>
        /// Converts Afq to a <see cref="Byte"/>.
        /// </summary>
        public static long ToByte(Afq value) { return (byte)value; }

        public object Clone()
        {
            return new Afq(this);
        }
    }
}

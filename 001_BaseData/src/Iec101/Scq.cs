using System;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;


namespace BaseData.Iec101
{
    /// <summary>
    /// Used for select and call qualifier [SCQ]
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Description("Select and call qualifier")]
    public class Scq : ICloneable
    {
        /// <summary>
        /// ScqValue is the low nibble and FileError the high nibble, each 0 to 15.
        /// </summary>
        private byte scq;

        /// <summary>
        /// Select and call qualifier 
        /// </summary>
        [Description("Select and call qualifier")]
        public ScqValue ScqValue
        {
            get { return (ScqValue)(scq & 0x0f); }
            set { scq = (byte)((scq & 0xf0) | ((byte)value & 0x0f)); }
        }

        /// <summary>
        /// File Error
        /// </summary>
        [Description("File Error")]
        public FileError Error
        {
            get { return (FileError)((byte)(scq & 0xf0) >> 4); }
            // The error is masked to four bits before the shift, so FileError 0x12 stores 2 in the
            // high nibble and leaves ScqValue alone.
            set { scq = (byte)((scq & 0x0f) | (((byte)value & 0x0f) << 4)); }
        }

        public Scq() { }

        public Scq(ScqValue scq, FileError error)
        {
            this.ScqValue = scq;
            this.Error = error;
        }
        
        /// <summary>
        /// The error nibble stays 0 when only the qualifier is given.
        /// </summary>
        public Scq(ScqValue scq)
        {
            this.ScqValue = scq;
        }

        /// <summary>
        /// Both nibbles come straight from the byte; 0x31 reads as ScqValue 1 and Error 3.
        /// </summary>
        public Scq(byte scq)
        {
            this.scq = scq;
        }

        protected Scq(Scq obj)
        {
            this.scq = obj.scq;
        }

        /// <summary>
        /// Converts into a <see cref="Byte"/>.
        /// </summary>
        /// <param name="value"><see cref="Scq"/> object to convert.</param>
        public static implicit operator byte(Scq value) { return value.scq; }

        /// <summary>
        /// Converts Scq to a <see cref="Byte"/>.
        /// </summary>
        public static long ToByte(Scq value) { return (byte)value; }

        public object Clone()
        {
            return new Scq(this);
        }
    }
}

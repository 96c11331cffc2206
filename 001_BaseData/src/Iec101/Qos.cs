using System;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;


namespace BaseData.Iec101
{
    /// <summary>
    /// Used for set point command [C_SE_NA_1]
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Description("Set Point Command")]
    public class Qos : ICloneable
    {
        /// <summary>
        /// QL occupies bits 0 to 6 and SE bit 7 of this one byte; each setter masks the other field
        /// so the two never overwrite each other.
        /// </summary>
        private byte qos;

        /// <summary>
        /// Qualifier of set point command (QL) 
        /// </summary>
        [Description("Qualifier of set point command")]
        public byte QL
        {
            get { return (byte)(qos & 0x7f); }
            // Values above 127 lose bit 7, so QL = 200 stores 72 and leaves SE unchanged.
            set { qos = (byte)((qos & 0x80) | (value & 0x7f)); }
        }

        /// <summary>
        /// Select Execute (S/E)
        /// </summary>
        [Description("Select Execute")]
        [PropertyValueDisplayedAs("Select", "Execute")]
        public SE SE
        {
            get { return (SE)((qos & 0x80) >> 7); }
            set { qos = (byte)((qos & 0x7f) | (((byte)value << 7) & 0x80)); }
        }

        public Qos() { }

        /// <summary>
        /// The setters run in turn, each keeping the other's bits, so the order of QL and SE does
        /// not matter.
        /// </summary>
        public Qos(byte ql, SE se)
        {
            this.QL = ql;
            this.SE = se;
        }

        /// <summary>
        /// The raw byte is stored as given, with no check on either field.
        /// </summary>
        public Qos(byte qos)
        {
            this.qos = qos;
        }

        protected Qos(Qos obj)
        {
            this.qos = obj.qos;
        }

        /// <summary>
        /// Converts into a <see cref="Byte"/>.
        /// </summary>
        /// <param name="value"><see cref="Qos"/> object to convert.</param>
        public static implicit operator byte(Qos value) { return value.qos; }

        /// <summary>
        /// Converts Qos to a <see cref="Byte"/>.
        /// </summary>
        public static long ToByte(Qos value) { return (byte)value; }

        public object Clone()
        {
            return new Qos(this);
        }
    }
}

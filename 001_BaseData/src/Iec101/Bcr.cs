using System;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;


namespace BaseData.Iec101
{
    /// <summary>
    /// Used for Binary counter reading with quality descriptor [BCR]
    /// </summary>
    [Serializable]
    [Description("Binary counter reading with quality descriptor")]
    [TypeConverter(typeof(QualityTypeConverter<Bcr>))]
    public class Bcr : IQuality, ICloneable
    {
        /// <summary>
        /// The low five bits hold SQ (0 to 31) and the top three hold the quality flags.
        /// </summary>
        private byte bcr;

        /// <summary>
        /// Binary counter reading value
        /// </summary>
        [Description("Seq")]
        public uint SQ
        {
            get { return (uint)(bcr & 0x1f); }
            // The uint is cast to byte before masking, so SQ = 33 stores 1 and leaves the quality
            // bits alone.
            set { bcr = (byte)((bcr & 0xe0) | ((byte)value & 0x1f)); }
        }

        /// <summary>
        /// Quality of Binary counter reading information
        /// </summary>
        [Description("Quality of Binary counter reading information")]
        [PropertyValueDisplayedAs("Carry", "Counter Adjusted", "Invalid")]
        public BcrQualities Quality
        {
            // The flags stay in place, unshifted, so BcrQualities values must lie on bits 5 to 7.
            get { return (BcrQualities)(bcr & 0xe0); }
            set { bcr = (byte)((bcr & 0x1f) | ((byte)value & 0xe0)); }
        }

        public Bcr() { }

        /// <summary>
        /// SQ and Quality touch separate bits, so the order of the two assignments does not matter.
        /// </summary>
        public Bcr(uint sq, BcrQualities quality)
        {
            SQ = sq;
            Quality = quality;
        }

        public Bcr(byte bcr)
        {
            this.bcr = bcr;
        }

        protected Bcr(Bcr obj)
        {
            this.bcr = obj.bcr;
        }

        /// <summary>
        /// Converts into a <see cref="Byte"/>.
        /// </summary>
        /// <param name="value"><see cref="Bcr"/> object to convert.</param>
        public static implicit operator byte(Bcr value) { return value.bcr; }

        /// <summary>
        /// Converts Bcr to a <see cref="Byte"/>.
        /// </summary>
        public static long ToByte(Bcr value) { return (byte)value; }

        public object Clone()
        {
            return new Bcr(this);
        }

        /// <summary>
        /// The converter gets the whole byte, SQ bits as well as the flags.
        /// </summary>
        byte IQuality.Quality
        {
            get { return this.bcr; }
        }
    }
}

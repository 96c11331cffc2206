using System;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;


namespace BaseData.Iec101
{
    /// <summary>
    /// Used for double-point information with quality descriptor [DIQ]
    /// </summary>
    [Serializable]
    [Description("Double-point information with quality descriptor")]
    [TypeConverter(typeof(QualityTypeConverter<Diq>))]
    public class Diq : IQuality, ICloneable
    {
        /// <summary>
        /// DPI is bits 0 and 1 and the quality flags are bits 4 to 7; bits 2 and 3 are kept only
        /// from a raw byte.
        /// </summary>
        private byte diq;

        /// <summary>
        /// Double-point information (DPI) 
        /// </summary>
        [Description("Double-point information")]
        [Browsable(false)]
        [PropertyValueDisplayedAs("Intermediate", "Off", "On", "Indeterminate")]
        public Dpi Dpi
        {
            // Two bits give four states, 0 to 3, matching the four display names in order.
            get { return (Dpi)(diq & 0x03); }
            set { diq = (byte)((diq & 0xfc) | ((byte)value & 0x03)); }
        }

        /// <summary>
        /// Quality of Single-point information
        /// </summary>
        [Description("Quality of Single-point information")]
        [PropertyValueDisplayedAs("Blocked", "Substituted", "Not Topical", "Invalid")]
        public SDQualities Quality
        {
            get { return (SDQualities)(diq & 0xf0); }
            // Only the high nibble of the value is taken, so stray low bits in a SDQualities value
            // cannot change DPI.
            set { diq = (byte)((diq & 0x0f) | ((byte)value & 0xf0)); }
        }

        public Diq() { }

        /// <summary>
        /// The two setters touch separate bit ranges, so their order does not matter.
        /// </summary>
        public Diq(Dpi dpi, SDQualities quality)
        {
            this.Dpi = dpi;
            this.Quality = quality;
        }

        public Diq(byte diq)
        {
            this.diq = diq;
        }

        protected Diq(Diq obj)
        {
            this.diq = obj.diq;
        }

        /// <summary>
        /// Converts Diq to a <see cref="Byte"/>.
        /// </summary>
        public static long ToByte(Diq value) { return (byte)value; }

        /// <summary>
        /// Converts into a <see cref="Byte"/>.
        /// </summary>
        /// <param name="value"><see cref="Diq"/> object to convert.</param>
        public static implicit operator byte(Diq value) { return value.diq; }

        public object Clone()
        {
            return new Diq(this);
        }

        /// <summary>
        /// The converter gets the full byte, DPI bits included, not the quality nibble alone.
        /// </summary>
        byte IQuality.Quality
        {
            get { return this.diq; }
        }
    }
}

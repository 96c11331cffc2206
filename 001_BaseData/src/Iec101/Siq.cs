using System;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;


namespace BaseData.Iec101
{
    /// <summary>
    /// Used for single-point information with quality descriptor [SIQ]
    /// </summary>
    [Serializable]
    [Description("Single-point information with quality descriptor")]
    [TypeConverter(typeof(QualityTypeConverter<Siq>))]
    public class Siq : IQuality, ICloneable
    {
        /// <summary>
        /// SPI is bit 0 and the quality flags are bits 4 to 7; bits 1 to 3 are kept as they are,
        /// set only through the byte constructor.
        /// </summary>
        private byte siq;

        /// <summary>
        /// Single-point information (SPI) 
        /// </summary>
        [Description("Single-point information")]
        [Browsable(false)]
        [PropertyValueDisplayedAs("Off", "On")]
        public Spi Spi
        {
            get { return (Spi)(siq & 0x01); }
            // Only bit 0 of the value is used, so casting 2 to Spi stores 0.
            set { siq = (byte)((siq & 0xfe) | ((byte)value & 0x01)); }
        }

        /// <summary>
        /// Quality of Single-point information
        /// </summary>
        [Description("Quality of Single-point information")]
        [PropertyValueDisplayedAs("Blocked", "Substituted", "Not Topical", "Invalid")]
        public SDQualities Quality
        {
            // Quality is read as the high nibble itself, not shifted, so SDQualities values must
            // be defined on bits 4 to 7.
            get { return (SDQualities)(siq & 0xf0); }
            // Low-nibble bits in a SDQualities value are dropped here rather than reaching SPI.
            set { siq = (byte)((siq & 0x0f) | ((byte)value & 0xf0)); }
        }

        public Siq() { }

        public Siq(Spi spi, SDQualities quality)
        {
            this.Spi = spi;
            this.Quality = quality;
        }

        public Siq(byte siq)
        {
            this.siq = siq;
        }

        protected Siq(Siq obj)
        {
            this.siq = obj.siq;
        }

        /// <summary>
        /// Converts into a <see cref="Byte"/>.
        /// </summary>
        /// <param name="value"><see cref="Siq"/> object to convert.</param>
        public static implicit operator byte(Siq value) { return value.siq; }

        /// <summary>
        /// Converts Siq to a <see cref="Byte"/>.
        /// </summary>
        public static long ToByte(Siq value) { return (byte)value; }

        public object Clone()
        {
            return new Siq(this);
        }

        /// <summary>
        /// The converter reads the whole byte through this member, including SPI, not just the
        /// quality flags.
        /// </summary>
        byte IQuality.Quality
        {
            get { return this.siq; }
        }
    }
}

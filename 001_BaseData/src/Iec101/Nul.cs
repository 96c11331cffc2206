using System;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;


namespace BaseData.Iec101
{
    /// <summary>
    /// Used for NUL Quality [NUL]
    /// </summary>
    [Serializable]
    [Description("NUL Quality")]
    [TypeConverter(typeof(QualityTypeConverter<Nul>))]
    public class Nul : IQuality, ICloneable
    {
        /// <summary>
        /// The byte has no internal layout; Quality reads and writes it whole.
        /// </summary>
        private byte nul;

        /// <summary>
        /// Quality of NUL
        /// </summary>
        [Description("NUL")]
        [PropertyValueDisplayedAs("Nul")]
        public byte Quality
        {
            get { return nul; }
            set { nul = value; }
        }

        public Nul() { }

        /// <summary>
        /// The default constructor leaves the byte 0; this one stores any value unchanged.
        /// </summary>
        public Nul(byte nul)
        {
            this.Quality = nul;
        }

        protected Nul(Nul obj)
        {
            this.nul = obj.nul;
        }

        /// <summary>
        /// Converts into a <see cref="Byte"/>.
        /// </summary>
        /// <param name="value"><see cref="Iec101.Nul"/> object to convert.</param>
        public static implicit operator byte(Nul value) { return value.nul; }

        /// <summary>
        /// Converts Nul to a <see cref="Byte"/>.
        /// </summary>
        public static long ToByte(Nul value) { return (byte)value; }

        public object Clone()
        {
            return new Nul(this);
        }

        /// <summary>
        /// The converter reads the same byte Quality exposes.
        /// </summary>
        byte IQuality.Quality
        {
            get { return this.nul; }
        }
    }
}

using System;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;


namespace BaseData.Iec101
{
    /// <summary>
    /// Used for Validity Quality [INV]
    /// </summary>
    [Serializable]
    [Description("Validity Quality")]
    [TypeConverter(typeof(QualityTypeConverter<Inv>))]
    public class Inv : IQuality, ICloneable
    {
        /// <summary>
        /// The whole byte is the validity flag set, with no value bits beside it.
        /// </summary>
        private byte inv;

        /// <summary>
        /// Quality of Validity
        /// </summary>
        [Description("Validity")]
        [PropertyValueDisplayedAs("Invalid")]
        public InvalidQualities Quality
        {
            get { return (InvalidQualities)inv; }
            // Every bit of the enum value is stored, not just the invalid bit shown in the grid.
            set { inv = (byte)value; }
        }

        public Inv() { }

        public Inv(InvalidQualities inv)
        {
            this.Quality = inv;
        }

        /// <summary>
        /// The byte is stored as is, so bits other than the invalid flag survive a round trip.
        /// </summary>
        public Inv(byte inv)
        {
            this.inv = inv;
        }

        protected Inv(Inv obj)
        {
            this.inv = obj.inv;
        }

        /// <summary>
        /// Converts into a <see cref="Byte"/>.
        /// </summary>
        /// <param name="value"><see cref="Inv"/> object to convert.</param>
        public static implicit operator byte(Inv value) { return value.inv; }

        /// <summary>
        /// Converts Inv to a <see cref="Byte"/>.
        /// </summary>
        public static long ToByte(Inv value) { return (byte)value; }

        public object Clone()
        {
            return new Inv(this);
        }

        /// <summary>
        /// This is the same byte Quality holds, which the converter reads.
        /// </summary>
        byte IQuality.Quality
        {
            get { return this.inv; }
        }
    }
}

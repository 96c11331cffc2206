using System;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;


namespace BaseData.Iec101
{
    /// <summary>
    /// Used for measurand value with quality descriptor [QDS]
    /// </summary>
    [Serializable]
    [Description("Measurand value with quality descriptor")]
    [TypeConverter(typeof(QualityTypeConverter<Qds>))]
    public class Qds : IQuality, ICloneable
    {
        /// <summary>
        /// The whole byte is the quality set, with no separate value bits, so Quality reads and
        /// writes it unchanged.
        /// </summary>
        private byte qds;

        /// <summary>
        /// Quality of Measurand Value
        /// </summary>
        [Description("Quality of Measurand Value")]
        [PropertyValueDisplayedAs("Overflow", "Blocked", "Substituted", "Not Topical", "Invalid")]
        public QdsQualities Quality
        {
            get { return (QdsQualities)qds; }
            // Every bit of the enum value is stored, including bits the display names do not
            // cover.
            set { qds = (byte)value; }
        }

        public Qds() { }

        /// <summary>
        /// This and the byte constructor give the same result for the same bit pattern; only the
        /// argument type differs.
        /// </summary>
        public Qds(QdsQualities qds)
        {
            this.Quality = qds;
        }

        public Qds(byte qds)
        {
            this.qds = qds;
        }

        protected Qds(Qds obj)
        {
            this.qds = obj.qds;
        }

        /// <summary>
        /// Converts into a <see cref="Byte"/>.
        /// </summary>
        /// <param name="value"><see cref="Qds"/> object to convert.</param>
        public static implicit operator byte(Qds value) { return value.qds; }

        /// <summary>
        /// Converts Qds to a <see cref="Byte"/>.
        /// </summary>
        public static long ToByte(Qds value) { return (byte)value; }

        public object Clone()
        {
            return new Qds(this);
        }

        /// <summary>
        /// This returns exactly what Quality holds, cast to byte.
        /// </summary>
        byte IQuality.Quality
        {
            get { return this.qds; }
        }
    }
}

using System;
using System.ComponentModel;


namespace BaseData.Iec101
{
    /// <summary>
    /// Used for Cause of Initialization [Coi]
    /// </summary>
    /// <remarks>
    /// This class can convert from and to <see cref="Byte"/>.
    /// </remarks>
    [Serializable]
    [Description("Cause of Initialization")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Coi : ICloneable
    {
        /// <summary>
        /// Cause is bits 0 to 6, 0 to 127, and the local-parameter flag is bit 7.
        /// </summary>
        private byte coi;

        /// <summary>
        /// Cause of Initialization
        /// </summary>
        [Description("Cause of Initialization")]
        public CoiCause Cause
        {
            get { return (CoiCause)(coi & 0x7f); }
            // A cause above 127 loses bit 7 rather than changing the flag, so 0x85 stores 5.
            set { coi = (byte)((coi & 0x80) | ((byte)value & 0x7f)); }
        }

        /// <summary>
        /// Local parameters
        /// </summary>
        [Description("Qualifier of Event State")]
        public CoiLocalParameter LocalParameters
        {
            // Bit 7 is moved down to 0 or 1 to match the enum values.
            get { return (CoiLocalParameter)((byte)(coi & 0x80) >> 7); }
            // Only bit 0 of the value is used, so any odd value sets the flag and any even value
            // clears it.
            set { coi = (byte)((coi & 0x7f) | (((byte)value & 0x01) << 7)); }
        }
        public Coi() { }

        public Coi(CoiCause cause, CoiLocalParameter localParameters)
        {
            this.Cause = cause;
            this.LocalParameters = localParameters;
        }

        public Coi(byte coi)
        {
            this.coi = coi;
        }

        protected Coi(Coi obj)
        {
            this.coi = obj.coi;
        }

        /// <summary>
        /// Converts into a <see cref="Byte"/>.
        /// </summary>
        /// <param name="value"><see cref="Coi"/> object to convert.</param>
        public static implicit operator byte(Coi value) { return value.coi; }

        /// <summary>
        /// Converts Coi to a <see cref="Byte"/>.
        /// </summary>
        public static long ToByte(Coi value) { return (byte)value; }

        public object Clone()
        {
            return new Coi(this);
        }
    }
}

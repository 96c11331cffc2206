using System;
using System.ComponentModel;


namespace BaseData.Iec101
{
    /// <summary>
    /// Qualifier of parameter of measured values [QPM]
    /// </summary>
    [Serializable]
    [Description("Qualifier of parameter of measured values")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Qpm : ICloneable
    {
        /// <summary>
        /// KPA is bits 0 to 5, LPC bit 6 and POP bit 7, so each setter clears only its own bits.
        /// </summary>
        private byte qpm;

        /// <summary>
        /// Kind of Parameter (KPA) 
        /// </summary>
        [Description("Kind of Parameter")]
        public Kpa Kpa
        {
            get { return (Kpa)(qpm & 0x3f); }
            // A Kpa value above 63 keeps just its low six bits, so 0x45 stores 0x05 and leaves LPC
            // and POP as they were.
            set { qpm = (byte)((qpm & 0xc0) | ((byte)value & 0x3f)); }
        }

        /// <summary>
        /// Local Parameter Change (LPC)
        /// </summary>
        [Description("Local Parameter Change")]
        public Lpc Lpc
        {
            get { return (Lpc)((qpm & 0x40) >> 6); }
            // Mask 0xbf clears only bit 6; the shifted value is masked again so a Lpc above 1
            // cannot reach POP.
            set { qpm = (byte)((qpm & 0xbf) | (((byte)value << 6) & 0x40)); }
        }

        /// <summary>
        /// Parameter in Operation (POP)
        /// </summary>
        [Description("Parameter in Operation")]
        public Pop Pop
        {
            get { return (Pop)((qpm & 0x80) >> 7); }
            set { qpm = (byte)((qpm & 0x7f) | (((byte)value << 7) & 0x80)); }
        }

        public Qpm() { }

        /// <summary>
        /// Because every setter masks, the three fields can be set in any order and give the same
        /// byte.
        /// </summary>
        public Qpm(Kpa kpa, Lpc lpc, Pop pop)
        {
            this.Kpa = kpa;
            this.Lpc = lpc;
            this.Pop = pop;
        }
        
        public Qpm(byte qpm)
        {
            this.qpm = qpm;
        }

        protected Qpm(Qpm obj)
        {
            this.qpm = obj.qpm;
        }

        /// <summary>
        /// Converts into a <see cref="Byte"/>.
        /// </summary>
        /// <param name="value"><see cref="Qpm"/> object to convert.</param>
        public static implicit operator byte(Qpm value) { return value.qpm; }

        /// <summary>
        /// Converts Qpm to a <see cref="Byte"/>.
        /// </summary>
        public static long ToByte(Qpm value) { return (byte)value; }

        public object Clone()
        {
            return new Qpm(this);
        }
    }
}

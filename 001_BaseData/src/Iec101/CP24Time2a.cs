using System;
using System.ComponentModel;


namespace BaseData.Iec101
{
    /// <summary>
    /// Used for three octet binary time
    /// </summary>
    [Serializable]
    [Description("Three octet binary time")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class CP24Time2a : ICloneable
    {
        /// <summary>
        /// Only the low 24 bits are used: milliseconds in bits 0 to 15, minute in 16 to 21, and GEN
        /// and IV in 22 and 23.
        /// </summary>
        private uint time;

        /// <summary>
        /// Returns or sets the milliseconds
        /// </summary>
        [Description("Milliseconds")]
        public ushort Milli
        {
            get { return (ushort)time; }
            set
            {
                time &= 0xffff0000;
                // Milliseconds fill all 16 low bits with no range check, so values over 59999 are
                // kept.
                time |= (ushort)value;
            }
        }

        /// <summary>
        /// Returns or sets the minute (MIN [IEC60870-5-4]) in the range of 0 to 59 
        /// </summary>
        [Description("Minutes")]
        public byte Min
        {
            get { return (byte)(((time >> 16) & 0x3f)); }
            set
            {
                time &= 0xffc0ffff;
                // Only six bits of the minute are kept, so 64 stores 0; 60 to 63 pass without a
                // check.
                time |= (uint)((value & 0x3f) << 16);
            }
        }

        /// <summary>
        /// Returns or sets genuine time (GEN[IEC60870-5-4])
        /// </summary>
        [Description("Genuine Time")]
        public bool Gen
        {
            get { return (time >> 16 & 0x40) != 0; }
            set
            {
                time &= 0xffbfffff;
                if (value) time |= (uint)(0x40 << 16);
            }
        }

        /// <summary>
        /// Returns or sets the invalid (INV) [IEC60870-5-4] 
        /// </summary>
        [Description("Invalid")]
        public bool Iv
        {
            get { return (time >> 16 & 0x80) != 0; }
            set
            {
                time &= 0xff7fffff;
                // 0x80 << 16 is bit 23, so the int result is positive and the cast to uint sets
                // only that bit.
                if (value) time |= (uint)(0x80 << 16);
            }
        }

        public CP24Time2a() { }

        public CP24Time2a(ushort milli)
        {
            this.Milli = milli;
        }

        /// <summary>
        /// Min and Milli use separate bits, so the order of the two assignments does not matter.
        /// </summary>
        public CP24Time2a(byte min, ushort milli)
        {
            this.Min = min;
            this.Milli = milli;
        }

        public CP24Time2a(uint time)
        {
            this.time = time;
        }

        protected CP24Time2a(CP24Time2a obj)
        {
            this.time = obj.time;
        }

        /// <summary>
        /// Converts into a <see cref="UInt32"/>.
        /// </summary>
        /// <param name="value"><see cref="CP24Time2a"/> object to convert.</param>
        public static implicit operator uint(CP24Time2a value) { return value.time; }

        public object Clone()
        {
            return new CP24Time2a(this);
        }
    }
}

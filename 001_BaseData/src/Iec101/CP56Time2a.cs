using System;
using System.ComponentModel;


namespace BaseData.Iec101
{
    /// <summary>
    /// Used for seven octet binary time
    /// </summary>
    [Serializable]
    [Description("Seven octet binary time")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class CP56Time2a : ICloneable
    {
        /// <summary>
        /// Only the low 56 bits are used: milliseconds in bits 0 to 15, then minute, hour, day,
        /// month and year bytes with their flags.
        /// </summary>
        private ulong time;

        /// <summary>
        /// Returns or sets the milliseconds
        /// </summary>
        [Description("Milliseconds")]
        public ushort Milli
        {
            get { return (ushort)time;}
            set
            {
                // The milliseconds field is the whole low 16 bits, so 0 to 65535 is stored with no
                // range check even though a minute has 59999 ms.
                time &= 0xffffffffffff0000UL;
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
                time &= 0xffffffffffc0ffffUL;
                // The shift runs in int before widening; a six-bit value at bit 16 stays positive,
                // so no sign bits spread upward.
                time |= (ulong)((value & 0x3f) << 16);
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
                time &= 0xffffffffffbfffffUL;
                // 0x40 << 16 is computed as int; it fits below bit 31, so widening to ulong sets
                // only bit 22.
                if (value) time |= (ulong)(0x40 << 16);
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
                time &= 0xffffffffff7fffffUL;
                // 0x80 << 16 is bit 23, still positive as int, so the widened value sets only that
                // bit.
                if (value) time |= (ulong)(0x80 << 16);
            }
        }

        /// <summary>
        /// Returns or sets the hour (HOUR [IEC60870-5-4]) in the range of 0 to 23 
        /// </summary>
        [Description("Hours")]
        public byte Hour
        {
            get { return (byte)((time >> 24) & 0x1f); }
            set
            {
                time &= 0xffffffffe0ffffffUL;
                // A five-bit hour shifted by 24 ends at bit 28, below the int sign bit, so the int
                // shift is safe here.
                time |= (ulong)((value & 0x1f) << 24);
            }
        }

        /// <summary>
        /// Returns or sets the reserved bits (RES [IEC60870-5-4])
        /// </summary>
        [Description("Reserved 2")]
        public byte Res2
        {
            get { return (byte)((time >> 29) & 0x03); }
            set
            {
                time &= 0xffffffff9fffffffUL;
                // Two bits at 29 reach bit 30 at most, still below the int sign bit.
                time |= (ulong)((value & 0x03) << 29);
            }
        }

        /// <summary>
        /// Returns or sets the summer/standard time indicator (SU [IEC60870-5-4])
        /// </summary>
        [Description("Summer")]
        public bool Su
        {
            get { return ((time >> 24) & 0x80) != 0; }
            set
            {
                time &= 0xffffffff7fffffffUL;
                // The shift is done on a ulong because 0x80 << 24 in int would be negative and
                // would set every high bit when widened.
                if (value) time |= 0x80UL << 24;
            }
        }

        /// <summary>
        /// Returns or sets the day of month (DAY [IEC60870-5-4]) in the range of 1 to 31 
        /// </summary>
        [Description("Days")]
        public byte Day
        {
            get { return (byte)((time >> 32) & 0x1f); }
            set
            {
                time &= 0xffffffe0ffffffffUL;
                // The mask runs on the byte first and the shift after widening to ulong, since
                // shifting an int by 32 would wrap the count to 0.
                time |= (ulong)(value & 0x1f) << 32;
            }
        }

        /// <summary>
        /// Returns or sets the day of week (DOW [IEC60870-5-4; page 16])
        /// </summary>
        [Description("Day of Week")]
        public DayofWeek DayWeek
        {
            get { return (DayofWeek)((time >> 37) & 0x07); }
            set
            {
                time &= 0xffffff1fffffffffUL;
                // The day of week is shifted without a mask, so an enum value above 7 spills into
                // the month bits.
                time |= (ulong)value << 37;
            }
        }

        /// <summary>
        /// Returns or sets the month (MONTH [IEC60870-5-4]) in the range of 1 to 12 
        /// </summary>
        [Description("Month")]
        public byte Month
        {
            get { return (byte)((time >> 40) & 0x0f); }
            set
            {
                time &= 0xfffff0ffffffffffUL;
                // Four bits hold 0 to 15; a month of 13 to 15 is accepted here without a check.
                time |= (ulong)(value & 0x0f) << 40;
            }
        }

        /// <summary>
        /// Reserved
        /// </summary>
        [Description("Reserved 3")]
        public byte Res3
        {
            get { return (byte)((time >> 44) & 0x0f); }
            set
            {
                time &= 0xffff0fffffffffffUL;
                time |= (ulong)(value & 0x0f) << 44;
            }
        }

        /// <summary>
        /// Returns or sets the year (YEAR [IEC60870-5-4]) in the range of 0 to 99
        /// </summary>
        [Description("Year")]
        public byte Year
        {
            get { return (byte)((time >> 48) & 0x7f); }
            set
            {
                time &= 0xff80ffffffffffffUL;
                // Seven bits hold 0 to 127, so a year of 130 stores 2.
                time |= (ulong)(value & 0x7f) << 48;
            }
        }

        /// <summary>
        /// Returns or sets the fourth reserved bit (Res [IEC60870-5-4])
        /// </summary>
        [Description("Reserved 4")]
        public bool Res4
        {
            get { return (time >> 48 & 0x80) != 0; }
            set
            {
                time &= 0xff7fffffffffffffUL;
                // Bit 55 is the top bit of the seventh octet; bits 56 to 63 are never set by any
                // setter.
                if (value) time |= 0x80UL << 48;
            }
        }

        public CP56Time2a() { }

        /// <summary>
        /// Gen, Iv, Su, the reserved bits and the day of week stay 0 here; each setter masks, so
        /// the order of the calls does not matter.
        /// </summary>
        public CP56Time2a(byte year, byte month, byte day,
            byte hour, byte min, ushort milli)
        {
            this.Year = year;
            this.Month = month;
            this.Day = day;
            this.Hour = hour;
            this.Min = min;
            this.Milli = milli;
        }

        /// <summary>
        /// The raw value is stored whole, including any bits above bit 55.
        /// </summary>
        public CP56Time2a(ulong time)
        {
            this.time = time;
        }

        protected CP56Time2a(CP56Time2a obj)
        {
            this.time = obj.time;
        }

        /// <summary>
        /// Converts into a <see cref="UInt64"/>.
        /// </summary>
        /// <param name="value"><see cref="CP56Time2a"/> object to convert.</param>
        public static implicit operator ulong(CP56Time2a value) { return value.time; }

        public object Clone()
        {
            return new CP56Time2a(this);
        }
    }
}

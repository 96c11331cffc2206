using BaseData.Iec101;
using System;
using System.ComponentModel;


namespace BaseData
{
    /// <summary>
    /// Represents control byte of the 60870-5 datalink frame format.
    /// Byte 4: Control Field of Link service primitive
    /// </summary>
    /// <remarks>
    /// This class can convert to <see cref="Byte"/>.
    /// </remarks>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class IecDLControl : ICloneable
    {
        /// <summary>
        /// Bit 7 is DIR, bit 6 PRM, bits 5 and 4 are shared by FCB/FCV in primary frames and by
        /// ACD/DFC in secondary ones, and bits 0 to 3 hold the function.
        /// </summary>
        private byte dlControl;

        /// <summary>
        /// Direction bit (full duplex link version only)
        /// </summary>
        public bool Dir
        {
            get { return (dlControl & 0x80) == 0x80; }
            set
            {
                dlControl &= 0x7f;
                if (value) dlControl |= 0x80;
            }
        }

        /// <summary>
        /// Primary message frame bit
        /// </summary>
        public bool Prm
        {
            get { return (dlControl & 0x40) == 0x40; }
            set
            {
                dlControl &= 0xbf;
                if (value) dlControl |= 0x40;
            }
        }

        /// <summary>
        /// Frame count bit
        /// </summary>
        public bool Fcb
        {
            // Fcb, Res and Acd all map to bit 5, so setting one changes what the other two read.
            get { return (dlControl & 0x20) == 0x20; }
            set
            {
                dlControl &= 0xdf;
                if (value) dlControl |= 0x20;
            }
        }

        /// <summary>
        /// Frame count valid bit
        /// </summary>
        public bool Fcv
        {
            // Fcv and Dfc both map to bit 4, so they read back the same value.
            get { return (dlControl & 0x10) == 0x10; }
            set
            {
                dlControl &= 0xef;
                if (value) dlControl |= 0x10;
            }
        }

        /// <summary>
        /// Reserved bit
        /// </summary>
        public bool Res
        {
            get { return (dlControl & 0x20) == 0x20; }
            set
            {
                dlControl &= 0xdf;
                if (value) dlControl |= 0x20;
            }
        }

        /// <summary>
        /// Access Demand bit
        /// </summary>
        public bool Acd
        {
            get { return (dlControl & 0x20) == 0x20; }
            set
            {
                dlControl &= 0xdf;
                if (value) dlControl |= 0x20;
            }
        }

        /// <summary>
        /// Data flow control bit
        /// </summary>
        public bool Dfc
        {
            get { return (dlControl & 0x10) == 0x10; }
            set
            {
                dlControl &= 0xef;
                if (value) dlControl |= 0x10;
            }
        }

        /// <summary>
        /// Function code
        /// </summary>
        public DLFunction Function
        {
            get { return (DLFunction)(dlControl & 0x0f); }
            set
            {
                // Clearing the low nibble first lets a new function code replace the old one
                // without touching the flag bits.
                dlControl &= 0xf0;
                dlControl |= (byte)((byte)value & 0x0f);
            }
        }

        public IecDLControl() { }

        public IecDLControl(byte dlControl)
        {
            this.dlControl = dlControl;
        }

        /// <summary>
        /// Each flag setter clears its own bit before setting it, so the order of assignments does
        /// not change the result.
        /// </summary>
        public IecDLControl(bool dir, bool prm, bool fcv, bool fcb, DLFunction function)
        {
            this.Dir = dir;
            this.Prm = prm;
            this.Fcv = fcv;
            this.Fcb = fcb;
            this.Function = function;
        }

        public IecDLControl(bool dir, bool prm, bool dfc, DLFunction function)
        {
            this.Dir = dir;
            this.Prm = prm;
            this.Dfc = dfc;
            // Acd shares bit 5 with Fcb, so this clears whatever frame count bit was set before.
            this.Acd = false;
            this.Function = function;
        }

        /// <summary>
        /// primary, server [not direction bit]
        /// </summary>
        public IecDLControl(bool prm, DLFunction function)
            : this(true, prm, false, false, function)
        {
        }

        protected IecDLControl(IecDLControl obj)
        {
            this.dlControl = obj.dlControl;
        }

        /// <summary>
        /// Converts into a <see cref="Byte"/>.
        /// </summary>
        /// <param name="dlControl"><see cref="IecDLControl"/> object to convert.</param>
        public static implicit operator byte(IecDLControl dlControl) { return dlControl.dlControl; }

        /// <summary>
        /// Converts IecDLControl to a <see cref="Byte"/>.
        /// </summary>
        public static byte ToByte(IecDLControl dlControl) { return (byte)dlControl; }

        public object Clone()
        {
            return new IecDLControl(this);
        }
    }
}

using System;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;


namespace BaseData.Iec101
{
    /// <summary>
    /// Used for step position value with transient state indicator
    /// </summary>
    [Serializable]
    [Description("Step position value with transient state indicator")]
    public class Vti : ICloneable
    {
        /// <summary>
        /// Bit 7 is the transient flag and bits 0 to 6 are a seven-bit two's complement value, -64
        /// to 63.
        /// </summary>
        private byte vti;

        /// <summary>
        /// Transient indication 
        /// </summary>
        [Description("Transient indication ")]
        [PropertyValueDisplayedAs("Not in transient state", "In transient state")]
        public TransientIndication Transient
        {
            get { return (TransientIndication)((vti >> 7) & 0x01); }
            set {
                // Bit 7 is cleared first so that passing any value other than Transient leaves the
                // flag off.
                vti &= 0x7f;
                if (value == TransientIndication.Transient) {
                    vti |= 0x80;
                }
            }
        }

        /// <summary>
        /// Value 
        /// </summary>
        [Description("Value ")]
        public sbyte Value
        {
            get {
                // Bit 6 is the sign of the seven-bit value; copying it into bit 7 sign-extends it,
                // so 0x7f reads as -1 and 0x40 as -64.
                if ((vti & 0x40) != 0) {
                    return (sbyte)(vti | 0x80);
                }
                return (sbyte)(vti & 0x7f);
            }
            // Only the low seven bits are kept, so values outside -64 to 63 wrap: 64 reads back as
            // -64.
            set { vti = (byte)((vti & 0x80) | (value & 0x7f)); }
        }

        public Vti() { }

        public Vti(sbyte value, TransientIndication transient)
        {
            this.Value = value;
            this.Transient = transient;
        }

        public Vti(byte vti)
        {
            this.vti = vti;
        }

        protected Vti(Vti obj)
        {
            this.vti = obj.vti;
        }

        /// <summary>
        /// Converts into a <see cref="Byte"/>.
        /// </summary>
        /// <param name="value"><see cref="Iec101.Vti"/> object to convert.</param>
        public static implicit operator byte(Vti value) { return value.vti; }

        /// <summary>
        /// Converts Vti to a <see cref="Byte"/>.
        /// </summary>
        public static long ToByte(Vti value) { return (byte)value; }

        public object Clone()
        {
            return new Vti(this);
        }
    }
}

/*
 * Packs a double command byte: bits 0 and 1 hold Dcs and bits 2 to 7 hold the low six bits of a
 * Qoc. Each setter keeps the other field's bits.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace BaseData.Iec101
{
	/// <summary>
	/// Double Command
	/// </summary>
	[Serializable]
	[Description("Double Command")]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Dco : ICloneable
	{
		private byte dco;

		#region Access Methods

		[Description("Double command state")]
		[VisualHint.SmartPropertyGrid.PropertyValueDisplayedAs("Not Permitted", "Off", "On", "Not Permitted")]
		public Dcs Dcs
		{
			get { return (Dcs)(dco & 0x03); }
			set
			{
				dco &= 0xfc;
				dco |= (byte)((byte)value & 0x03);
			}
		}

		[Description("Qualifier of Command")]
		public Qoc Qoc
		{
			// Returns a new Qoc built from the shifted bits, so changing that object leaves this
			// Dco unchanged; assign Qoc back to store it. For dco 0x86, Dcs holds 2 and Qoc is
			// 0x21.
			get { return new Qoc((byte)((dco & 0xfc) >> 2)); }
			set
			{
				dco &= 0x03;
				dco |= (byte)(((byte)value << 2) & 0xfc);
			}
		}

		#endregion

		#region Constructor

		public Dco() : base()
		{
		}

		public Dco(Dcs dcs, Qoc qoc) : this()
		{
			this.Dcs = dcs;
			this.Qoc = qoc;
		}

		public Dco(byte dco) : this()
		{
			this.dco = dco;
		}

		protected Dco(Dco obj) : this()
		{
			dco = obj.dco;
		}

		#endregion

		public static implicit operator byte(Dco value)
		{
			return value.dco;
		}

		public static long ToByte(Dco value)
		{
			return (byte)value;
		}

		#region ICloneable implementations

		public object Clone()
		{
			return new Dco(this);
		}

		#endregion
	}
}

/*
 * Packs a regulating step command byte in the same layout as Dco: Rcs in bits 0 and 1 and a Qoc in
 * bits 2 to 7. Each setter keeps the other field's bits.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;

namespace BaseData.Iec101
{
	/// <summary>
	/// Regulating Step Command
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[Description("Regulating Step Command")]
	public class Rco : ICloneable
	{
		private byte rco;		// Descriptor

		#region Access methods

		[Description("Regulating Step command state")]
		[PropertyValueDisplayedAs("Not Permitted", "Off", "On", "Not Permitted")]
		public Rcs Rcs
		{
			get { return (Rcs)(rco & 0x03); }
			set
			{
				rco &= 0xfc;
				rco |= (byte)((byte)value & 0x03);
			}
		}

		[Description("Qualifier of Command")]
		public Qoc Qoc
		{
			// A new Qoc is built on each read, so edits to it must be assigned back through this
			// setter to reach rco.
			get { return new Qoc((byte)((rco & 0xfc) >> 2)); }
			set
			{
				rco &= 0x03;
				// The Qoc byte moves up two bits and its bits 6 and 7 fall outside the mask and
				// are dropped; for example, Qoc 0x21 becomes 0x84.
				rco |= (byte)(((byte)value << 2) & 0xfc);
			}
		}

		#endregion

		#region Constructor

		public Rco() : base()
		{
		}

		public Rco(Rcs rcs, Qoc qoc) : this()
		{
			this.Rcs = rcs;
			this.Qoc = qoc;
		}

		public Rco(byte rco) : this()
		{
			this.rco = rco;
		}

		protected Rco(Rco obj) : this()
		{
			rco = obj.rco;
		}

		#endregion

		public static implicit operator byte(Rco value)
		{
			return value.rco;
		}

		public static long ToByte(Rco value)
		{
			return (byte)value;
		}

		#region ICloneable implementations

		public object Clone()
		{
			return new Rco(this);
		}

		#endregion

	}
}

/*
 * Packs a single command byte with Scs in bit 0 and a Qoc in bits 2 to 7. The Scs setter changes
 * only bit 0, and the Qoc setter keeps bits 0 and 1.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace BaseData.Iec101
{
	/// <summary>
	/// Single Command Information
	/// </summary>
	[Serializable]
	[Description("Single Command")]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Sco : ICloneable
	{
		private byte sco;		// Descriptor

		#region Access Methods

		[Description("Single command state")]
		[VisualHint.SmartPropertyGrid.PropertyValueDisplayedAs("Off", "On")]
		public Scs Scs
		{
			get { return (Scs)(sco & 0x01); }
			set
			{
				sco &= 0xfe;
				// Only the low bit of the Scs value is stored.
				sco |= (byte)((byte)value & 0x01);
			}
		}

		[Description("Qualifier of Command")]
		public Qoc Qoc
		{
			// Returns a fresh Qoc each time, so it must be assigned back to change sco. For sco
			// 0x85, Scs is 1 and Qoc is 0x21.
			get { return new Qoc((byte)((sco & 0xfc) >> 2)); }
			set
			{
				sco &= 0x03;
				sco |= (byte)(((byte)value << 2) & 0xfc);
			}
		}

		#endregion

		#region Constructor

		public Sco() : base()
		{
		}

		public Sco(Scs scs, Qoc qoc) : this()
		{
			this.Scs = scs;
			this.Qoc = qoc;
		}

		public Sco(byte sco) : this()
		{
			this.sco = sco;
		}

		protected Sco(Sco obj) : this()
		{
			sco = obj.sco;
		}

		#endregion

		public static implicit operator byte(Sco value)
		{
			return value.sco;
		}

		public static long ToByte(Sco value)
		{
			return (byte)value;
		}

		#region ICloneable implementations

		public object Clone()
		{
			return new Sco(this);
		}

		#endregion
	}
}

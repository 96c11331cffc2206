/*
 * Packs a variable structure qualifier byte: bit 7 is the SQ flag and bits 0 to 6 are Number, so
 * Number ranges from 0 to 127.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;

namespace BaseData.Iec101
{
	/// <summary>
	/// Variable Structure Qualifier
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Vsq : ICloneable
	{
		private byte vsq;

		#region Access Methods
		[Browsable(false)]
		[DisplayName("SQ")]
		[Description("Single / Sequence")]
		[PropertyValueDisplayedAs("Sequence", "Single")]
		public bool SQ
		{
			get { return (vsq & 0x80) == 0x80; }
			set
			{
				vsq &= 0x7f;
				if (value) vsq |= 0x80;
			}
		}

		/// <summary>
		/// Number of information objects or elements
		/// </summary>
		[DisplayName("Number")]
		[Description("Number of information objects or elements")]
		public byte Number
		{
			get { return (byte)(vsq & 0x7f); }
			set
			{
				vsq &= 0x80;
				// Numbers above 127 lose bit 7 instead of changing SQ; setting 200 (0xC8) stores
				// 72 (0x48).
				vsq |= (byte)(value & 0x7f);
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// VSQ
		/// </summary>
		public Vsq() : base()
		{
		}

		/// <summary>
		/// SQ is set before Number, but the order does not matter, since each setter keeps the
		/// other field's bits.
		/// </summary>
		public Vsq(bool sq, byte number) : this()
		{
			this.SQ = sq;
			this.Number = number;
		}

		public Vsq(byte vsq) : this()
		{
			this.vsq = vsq;
		}

		protected Vsq(Vsq obj) : this()
		{
			vsq = obj.vsq;
		}

		#endregion

		/// <summary>
		/// Gives the raw byte with both fields; Vsq(0x85) reads as SQ true and Number 5.
		/// </summary>
		public static implicit operator byte(Vsq value)
		{
			return value.vsq;
		}

		public static long ToByte(Vsq value)
		{
			return (byte)value;
		}

		#region ICloneable implementations

		public object Clone()
		{
			return new Vsq(this);
		}

		#endregion
	}
}

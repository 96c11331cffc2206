/*
 * Packs a cause-of-transmission byte: bit 7 is Test, bit 6 is PN and bits 0 to 5 are the cause.
 * Each setter clears and rewrites only its own bits, so the constructors may set them in any
 * order.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace BaseData.Iec101
{
	/// <summary>
	/// Cause of Trasmission
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Cot : ICloneable
	{
		private byte cot;		// Cause of Transmission

		#region Access Methods

		[DisplayName("T (Test)")]
		[Description("T (Test)")]
		[Browsable(false)]
		public bool Test
		{
			get { return (cot & 0x80) == 0x80; }
			set
			{
				cot &= 0x7f;
				if (value) cot |= 0x80;
			}
		}

		[DisplayName("P/N")]
		[Description("PN (Positice/Negative Confirm)")]
		[Browsable(false)]
		public bool PN
		{
			get { return (cot & 0x40) == 0x40; }
			set
			{
				cot &= 0xbf;
				if (value) cot |= 0x40;
			}
		}

		[DisplayName("Cause of Transmission")]
		[Description("Cause of Transmission")]
		public Cause Cause
		{
			// Cause and APCause read and write the same six bits, one as the Cause enum and one as
			// a raw number; for cot 0xC5, Test and PN are true and APCause is 5.
			get { return (Cause)(cot & 0x3f); }
			set
			{
				cot &= 0xc0;
				// Values above 0x3F are cut to their low six bits, so they cannot spill into PN or
				// Test.
				cot |= ((byte)((byte)value & 0x3f));
			}
		}

		[DisplayName("Cause of Transmission")]
		[Description("Cause of Transmission")]
		public byte APCause
		{
			get { return (byte)(cot & 0x3f); }
			set
			{
				cot &= 0xc0;
				cot |= ((byte)(value & 0x3f));
			}
		}

		#endregion

		#region Constructor

		public Cot()
		{
		}

		public Cot(Cause cause) : this()
		{
			this.Cause = cause;
		}

		public Cot(bool positive, Cause cause) : this(cause)
		{
			this.PN = positive;
		}

		public Cot(bool positive, bool test, Cause cause) : this(positive, cause)
		{
			this.Test = test;
		}

		public Cot(byte cot)
		{
			this.cot = cot;
		}

		protected Cot(Cot obj)
		{
			this.cot = obj.cot;
		}

		#endregion

		/// <summary>
		/// Gives the raw byte with all three fields; a null Cot throws NullReferenceException here.
		/// </summary>
		public static implicit operator byte(Cot value)
		{
			return value.cot;
		}

		public static long ToByte(Cot value)
		{
			return (byte)value;
		}

		#region ICloneable implementations

		public object Clone()
		{
			return new Cot(this);
		}

		#endregion
	}
}

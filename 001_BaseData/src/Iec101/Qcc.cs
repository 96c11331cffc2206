/*
 * Packs a counter interrogation qualifier byte with Rqt in bits 0 to 5 and Frz in bits 6 and 7.
 * Each setter masks its value and keeps the other field.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace BaseData.Iec101
{
	/// <summary>
	/// Qualifier of Counter Interrogation
	/// </summary>
	[Serializable]
	[Description("Qualifier of Counter Interrogation")]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Qcc : ICloneable
	{
		private byte qcc;

		#region Access Methods

		[Description("Qualifier of Counter Interrogation Request")]
		public Rqt Rqt
		{
			get { return (Rqt)(qcc & 0x3f); }
			set
			{
				qcc &= 0xc0;
				qcc |= (byte)((byte)value & 0x3f);
			}
		}

		[Description("Qualifier of Counter Interrogation Freeze")]
		public Frz Frz
		{
			// Frz is shifted down to a value from 0 to 3; for qcc 0x45, Frz is 1 and Rqt is 5.
			get { return (Frz)((qcc & 0xc0) >> 6); }
			set
			{
				qcc &= 0x3f;
				// Only the two low bits of the Frz value survive the shift and mask.
				qcc |= (byte)(((byte)value << 6) & 0xc0);
			}
		}

		#endregion

		#region Constructor

		public Qcc() : base()
		{
		}

		public Qcc(Rqt rqt, Frz frz) : this()
		{
			this.Rqt = rqt;
			this.Frz = frz;
		}

		public Qcc(byte qcc) : this()
		{
			this.qcc = qcc;
		}

		protected Qcc(Qcc obj) : this()
		{
			qcc = obj.qcc;
		}

		#endregion

		public static implicit operator byte(Qcc value)
		{
			return value.qcc;
		}

		public static long ToByte(Qcc value)
		{
			return (byte)value;
		}

		#region ICloneable implementations

		public object Clone()
		{
			return new Qcc(this);
		}

		#endregion
	}
}

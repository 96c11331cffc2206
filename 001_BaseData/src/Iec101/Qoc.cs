/*
 * Packs a command qualifier byte with QU in bits 0 to 4 and SE in bit 5. Dco, Rco and Sco store
 * this byte shifted up by two bits inside their own bytes.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;

namespace BaseData.Iec101
{
	/// <summary>
	/// Qualifier Of Command
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[Description("Qualifier of Command")]
	public class Qoc : ICloneable
	{
		private byte qoc;

		#region Access Methods

		[Description("Qualifier of Command")]
		public QU QU
		{
			get { return (QU)(qoc & 0x1f); }
			set
			{
				// Clearing with 0xE0 keeps SE and bits 6 and 7 intact.
				qoc &= 0xe0;
				qoc |= ((byte)((byte)value & 0x1f));
			}
		}

		[Description("Select Execute")]
		[PropertyValueDisplayedAs("Select", "Execute")]
		public SE SE
		{
			get { return (SE)((qoc & 0x20) >> 5); }
			set
			{
				// Clearing with 0x1F also clears bits 6 and 7, so only QU survives a change of SE.
				qoc &= 0x1f;
				qoc |= (byte)(((byte)value << 5) & 0x20);
			}
		}

		#endregion

		#region Constructor

		public Qoc() : base()
		{
		}

		public Qoc(QU qu, SE se) : this()
		{
			this.QU = qu;
			this.SE = se;
		}

		public Qoc(byte qoc) : this()
		{
			this.qoc = qoc;
		}

		protected Qoc(Qoc obj) : this()
		{
			qoc = obj.qoc;
		}

		#endregion

		public static implicit operator byte(Qoc value)
		{
			return value.qoc;
		}

		public static long ToByte(Qoc value)
		{
			return (byte)value;
		}

		#region ICloneable implementations

		public object Clone()
		{
			return new Qoc(this);
		}

		#endregion
	}
}

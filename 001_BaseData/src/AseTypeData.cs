/*
 * Holds one runtime-typed value, together with a bit width, a data-quality word with its own
 * validity flag, and an optional timestamp with a type and a quality. The value is reached through
 * a BaseDataItem and may be a bool, long, ulong, double, string, ByteVector, DigitalData or
 * McdData. The constructors choose the stored type and width, and for long values ExtendSign then
 * widens the low DataSize bits into a full signed long. Every operator dispatches on
 * Data.GetType(). For mixed long/ulong operands, the right side is converted through the implicit
 * casts near the end of the class, so arithmetic, comparison and equality all depend on those
 * casts. Operator results are new instances carrying only the value, the width and value1's
 * quality, and unsupported type pairs give null or false instead of throwing. Equals, GetHashCode
 * and CompareTo are built on ==, the quality fields and the < and > operators.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;

namespace BaseData
{
	/// <summary>
	/// Serializable, and cloned through the protected copy constructor; ordering through
	/// IComparable relies on the numeric operators, so only long, ulong and double values order in
	/// a useful way.
	/// </summary>
	[Serializable]
	public class AseTypeData : ICloneable,
								IComparable<AseTypeData> 
	{
		private BaseDataItem data;//必要なデータ
		/// <summary>
		/// Width in bits. ExtendSign reads it, integer arithmetic results take the larger width of
		/// the two operands, and the ByteVector paths set it to eight times the item count.
		/// </summary>
		private int dataSize; //required size byte
		/// <summary>
		/// Meaningful only together with dataQualityValid: Equals compares it and GetHashCode
		/// hashes it only when that flag is true.
		/// </summary>
		private ulong dataQuality;
		private bool dataQualityValid = false;
		/// <summary>
		/// Null means no timestamp; IsTimestampValid and Equals test exactly that.
		/// </summary>
		private VelroNex timestamp;
		private TimestampType timestampType;
		/// <summary>
		/// Copied by the copy constructor but never compared by Equals.
		/// </summary>
		private ulong timestampQuality;
		private bool timestampQualityValid = false;

		/// <summary>
		/// The ValueObject must exist before Data is written, because the Data setter writes
		/// through data.Item and would fail on a null item.
		/// </summary>
		public AseTypeData()
		{
			data = new ValueObject(0L);
			Data = 0L;
			dataSize = 32;
		}

		/// <summary>
		/// A bool is recorded with a width of one bit and is never sign-extended.
		/// </summary>
		public AseTypeData(bool data)
		{
			this.data = new ValueObject(false);
			Data = (bool)data;
			dataSize = 1;
		}

		/// <summary>
		/// Stores the quality but leaves DataQualityValid false, so Equals and GetHashCode ignore
		/// this quality until the flag is set; every constructor taking a quality behaves this way.
		/// </summary>
		public AseTypeData(bool data, ulong quality)
			: this(data)
		{
			this.DataQuality = (ulong)quality;
		}

		/// <summary>
		/// dataSize is assigned before ExtendSign because the shift reads it. Example: data 0xFF
		/// with size 8 becomes -1, while 0x7F with size 8 stays 127.
		/// </summary>
		public AseTypeData(long data, int size)
		{
			this.data = new ValueObject(0L);
			Data = (long)data;
			dataSize = (int)size;
			ExtendSign();
		}

		public AseTypeData(long data, int size, ulong quality)
			: this(data, size)
		{
			this.DataQuality = (ulong)quality;
		}

		/// <summary>
		/// Same as the sized form with a width of 32, so 0x80000000 is turned into -2147483648 by
		/// ExtendSign.
		/// </summary>
		public AseTypeData(long data)
		{
			this.data = new ValueObject(0L);
			Data = (long)data;
			dataSize = (int)32;
			ExtendSign();
		}

		public AseTypeData(long data, ulong quality)
			: this(data)
		{
			this.DataQuality = (ulong)quality;
		}

		/// <summary>
		/// Unsigned values are never sign-extended, and the value is not masked to size, so 0x1FF
		/// with size 8 stays 0x1FF.
		/// </summary>
		public AseTypeData(ulong data, int size)
		{
			this.data = new ValueObject((ulong)0);
			Data = (ulong)data;
			dataSize = (int)size;
		}

		public AseTypeData(ulong data, int size, ulong quality)
			: this(data, size)
		{
			this.DataQuality = (ulong)quality;
		}

		/// <summary>
		/// Defaults to a width of 32 bits without masking.
		/// </summary>
		public AseTypeData(ulong data)
		{
			this.data = new ValueObject((ulong)0);
			Data = (ulong)data;
			dataSize = (int)32;
		}

		public AseTypeData(ulong data, ulong quality)
			: this(data)
		{
			this.DataQuality = (ulong)quality;
		}

		/// <summary>
		/// Doubles are always recorded as 64 bits.
		/// </summary>
		public AseTypeData(double data)
		{
			this.data = new ValueObject((double)0);
			Data = (double)data;
			dataSize = (int)64;
		}

		public AseTypeData(double data, ulong quality)
			: this(data)
		{
			this.DataQuality = (ulong)quality;
		}

		/// <summary>
		/// Only the text is stored: DataSize stays 0 and DataQuality stays 0.
		/// </summary>
		public AseTypeData(string data)
		{
			this.data = new ValueObject((string)data);
		}

		public AseTypeData(string data, ulong quality)
			: this(data)
		{
			this.DataQuality = (ulong)quality;
		}

		/// <summary>
		/// Stores the given DigitalData as the data item and takes the width from the caller rather
		/// than from the value.
		/// </summary>
		public AseTypeData(DigitalData data, int size)
		{
			this.data = data;
			DataSize = (int)size;
		}

		public AseTypeData(DigitalData data, int size, ulong quality)
			: this(data, size)
		{
			this.DataQuality = (ulong)quality;
		}

		/// <summary>
		/// Stores the given McdData as the data item, with the width supplied by the caller.
		/// </summary>
		public AseTypeData(McdData data, int size)
		{
			this.data = data;
			DataSize = (int)size;
		}

		/// <summary>
		/// Width is eight bits per entry in Items, so four entries give a DataSize of 32.
		/// </summary>
		public AseTypeData(ByteVector data)
		{
			this.data = data;
			DataSize = (int)(((ByteVector)data).Items.Count * 8);
		}

		/// <summary>
		/// Used by Clone. The item is shared first and then replaced by its own Clone() result when
		/// it implements ICloneable, so an item that does not implement it stays shared by both
		/// instances; the timestamp fields are assigned as they stand.
		/// </summary>
		protected AseTypeData(AseTypeData obj)
		{
			//shallow copy
			this.data = obj.data;
			this.dataSize = obj.dataSize;
			this.dataQuality = obj.dataQuality;
			this.dataQualityValid = obj.dataQualityValid;

			if (obj.data is ICloneable)
				this.data = (BaseDataItem)((ICloneable)obj.data).Clone();
			this.timestamp = obj.timestamp;
			this.timestampType = obj.timestampType;
			this.TimestampQuality = obj.TimestampQuality;
			this.TimestampQualityValid = obj.TimestampQualityValid;
		}

		/// <summary>
		/// Excluded from XML attributes; reads and writes go to the item's Item, and that runtime
		/// type drives every operator and cast below.
		/// </summary>
		[XmlIgnore]
		public object Data
		{
			get { return data.Item; }
			set { data.Item = value; }
		}
		/// <summary>
		/// Swapping the item changes the type Data reports but leaves DataSize, quality and
		/// timestamp untouched.
		/// </summary>
		public BaseDataItem DataItem
		{
			get { return data; }
			set { data = value; }
		}

		[XmlAttribute]
		public int DataSize
		{
			get { return dataSize; }
			set { dataSize = (int)value; }
		}

		/// <summary>
		/// With DefaultValue, XmlSerializer omits the attribute when it holds 0, which keeps unset
		/// qualities out of the XML.
		/// </summary>
		[DefaultValue(typeof(ulong), "0")]
		[XmlAttribute]
		public ulong DataQuality // sub data quality
		{
			get { return dataQuality; }
			set { dataQuality = (ulong)value; }
		}

		[DefaultValue(typeof(bool), "false")]
		[XmlAttribute]
		public bool DataQualityValid
		{
			get { return dataQualityValid; }
			set { dataQualityValid = (bool)value; }
		}

		public VelroNex Timestamp
		{
			get { return timestamp; }
			set { timestamp = (VelroNex)value; }
		}

		/// <summary>
		/// The default names the DateTime enum member, so that value is omitted from serialized
		/// output.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof(TimestampType), "DateTime")]
		public TimestampType TimestampType
		{
			get { return timestampType; }
			set { timestampType = (TimestampType)value; }
		}

		[DefaultValue(typeof(ulong), "0")]
		[XmlAttribute]
		public ulong TimestampQuality
		{
			get { return timestampQuality; }
			set { timestampQuality = (ulong)value; }
		}

		[XmlAttribute]
		[DefaultValue(typeof(bool), "false")]
		public bool TimestampQualityValid
		{
			get { return timestampQualityValid; }
			set { timestampQualityValid = (bool)value; }
		}

		/// <summary>
		/// Compares two AseTypeData instances by only data member,
		/// For the DigitalData and McdData is not supported
		/// </summary>
		public static bool operator <(AseTypeData value1, AseTypeData value2)
		{
			// These checks go through the overloaded ==, which is true here only when the operand
			// itself is null.
			if (value1 == null)
				throw new ArgumentNullException("value1");
			if (value2 == null)
				throw new ArgumentNullException("value2");

			// A ulong on the right of a long is converted by the implicit long cast, so ulong
			// 0xFFFFFFFFFFFFFFFF compares as -1, and long 0 < that value is false.
			if (value1.Data.GetType() == typeof(long))
			{
				if (value2.Data.GetType() == typeof(long))
					return (long)value1.Data < (long)value2.Data;
				else if (value2.Data.GetType() == typeof(ulong))
					return (long)value1.Data < (long)value2;
				else if (value2.Data.GetType() == typeof(double))
					return (long)value1.Data < (double)value2.Data;
			}
			else if (value1.Data.GetType() == typeof(ulong))
			{
				// A long on the right goes through the ulong cast, which reinterprets its bits:
				// long -1 becomes 18446744073709551615, so ulong 5 < long -1 is true.
				if (value2.Data.GetType() == typeof(ulong))
					return (ulong)value1.Data < (ulong)value2.Data;
				else if (value2.Data.GetType() == typeof(long))
					return (ulong)value1.Data < (ulong)value2;
				else if (value2.Data.GetType() == typeof(double))
					return (ulong)value1.Data < (double)value2.Data;
			}
			else if (value1.Data.GetType() == typeof(double))
			{
				// With a double on the left, the integer operand is widened to double before
				// comparing.
				if (value2.Data.GetType() == typeof(ulong))
					return (double)value1.Data < (ulong)value2.Data;
				else if (value2.Data.GetType() == typeof(long))
					return (double)value1.Data < (long)value2.Data;
				else if (value2.Data.GetType() == typeof(double))
					return (double)value1.Data < (double)value2.Data;
			}
			// Every other pair, including bool, string, DigitalData, McdData and ByteVector, gives
			// false.
			return false;
		}

		public static bool operator >(AseTypeData value1, AseTypeData value2)
		{
			if (value1 == null)
				throw new ArgumentNullException("value1");
			if (value2 == null)
				throw new ArgumentNullException("value2");

			// Mirrors the < dispatch exactly, with the same cast-based handling of mixed long and
			// ulong operands.
			if (value1.Data.GetType() == typeof(long))
			{
				if (value2.Data.GetType() == typeof(long))
					return (long)value1.Data > (long)value2.Data;
				else if (value2.Data.GetType() == typeof(ulong))
					return (long)value1.Data > (long)value2;
				else if (value2.Data.GetType() == typeof(double))
					return (long)value1.Data > (double)value2.Data;
			}
			else if (value1.Data.GetType() == typeof(ulong))
			{
				if (value2.Data.GetType() == typeof(ulong))
					return (ulong)value1.Data > (ulong)value2.Data;
				else if (value2.Data.GetType() == typeof(long))
					return (ulong)value1.Data > (ulong)value2;
				else if (value2.Data.GetType() == typeof(double))
					return (ulong)value1.Data > (double)value2.Data;
			}
			else if (value1.Data.GetType() == typeof(double))
			{
				if (value2.Data.GetType() == typeof(ulong))
					return (double)value1.Data > (ulong)value2.Data;
				else if (value2.Data.GetType() == typeof(long))
					return (double)value1.Data > (long)value2.Data;
				else if (value2.Data.GetType() == typeof(double))
					return (double)value1.Data > (double)value2.Data;
			}
			// Unsupported pairs are never greater, as with <.
			return false;
		}


		/// <summary>
		/// Defined as the negation of &gt;, so a pair neither operator handles, such as two
		/// strings, gives true for both &lt;= and &gt;=.
		/// </summary>
		public static bool operator <=(AseTypeData value1, AseTypeData value2)
		{
			return !(value1 > value2);
		}

		public static bool operator >=(AseTypeData value1, AseTypeData value2)
		{
			return !(value1 < value2);
		}

		/// <summary>
		/// Compares two AseTypeData instances by only data member,
		/// but not data quality and change flag,so the == operator not
		/// totally equal with Equals method
		/// </summary>
		public static bool operator ==(AseTypeData value1, AseTypeData value2)
		{
			// The same reference, including both null, counts as equal.
			if (object.ReferenceEquals(value1, value2))
			{
				return true;
			}
			if (((object)value1 == null) || ((object)value2 == null))
			{
				return false;
			}

			// Boxed Equals matches only when the runtime types agree, so long 5 and ulong 5 fall
			// through to the cross-type branches below.
			if (!value1.Data.Equals(value2.Data))
			{
				if (value1.Data.GetType() == typeof(long))
				{
					// Against ulong or DigitalData the right side is converted by the implicit
					// long cast; long -1 therefore equals ulong 0xFFFFFFFFFFFFFFFF.
					if (value2.Data.GetType() == typeof(ulong))
						return (long)value1.Data == (long)value2;
					else if (value2.Data.GetType() == typeof(double))
						return (long)value1.Data == (double)value2.Data;
					else if (value2.Data.GetType() == typeof(DigitalData))
						return (long)value1.Data == (long)value2;
				}
				else if (value1.Data.GetType() == typeof(ulong))
				{
					if (value2.Data.GetType() == typeof(long))
						return (ulong)value1.Data == (ulong)value2;
					else if (value2.Data.GetType() == typeof(double))
						return (ulong)value1.Data == (double)value2.Data;
					else if (value2.Data.GetType() == typeof(DigitalData))
						return ((ulong)value1.Data) == (ulong)value2;
				}
				else if (value1.Data.GetType() == typeof(double))
				{
					if (value2.Data.GetType() == typeof(ulong))
						return (double)value1.Data == (ulong)value2.Data;
					else if (value2.Data.GetType() == typeof(long))
						return (double)value1.Data == (long)value2.Data;
				}
				else if (value1.Data.GetType() == typeof(DigitalData))
				{
					// A DigitalData on the left is itself converted through the implicit long or
					// ulong cast, which reads its inner value.
					if (value2.Data.GetType() == typeof(long))
						return (long)value1 == (long)value2;
					else if (value2.Data.GetType() == typeof(ulong))
						return (ulong)value1 == (ulong)value2;
				}

				// Any other differing pair, for example McdData against long or a string against a
				// number, is unequal.
				return false;
			}
			return true;
		}

		public static bool operator !=(AseTypeData value1, AseTypeData value2)
		{
			return !(value1 == value2);
		}

		// Multiplies two AseTypeData instances.
		public static AseTypeData operator *(AseTypeData value1, AseTypeData value2)
		{
			if (value1 == null)
				throw new ArgumentNullException("value1");
			if (value2 == null)
				throw new ArgumentNullException("value2");

			// Integer results use the sized constructor with the larger width, so they are
			// sign-extended to it: long 100 * long 2 at size 8 gives 200, which ExtendSign stores
			// as -56. Results keep value1's DataQuality, with DataQualityValid false and no
			// timestamp.
			if (value1.Data.GetType() == typeof(long))
			{
				if (value2.Data.GetType() == typeof(long)
					|| value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(((long)value1.Data * ((long)value2)),
						Math.Max(value1.DataSize, value2.DataSize),
						value1.DataQuality);
				else if (value2.Data.GetType() == typeof(double))
					return new AseTypeData(((long)value1.Data * ((double)value2.Data)), value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(ulong))
			{
				// With a long on the right, the ulong cast reinterprets it, so ulong 2 * long -1
				// wraps to 18446744073709551614 in the default unchecked context.
				if (value2.Data.GetType() == typeof(ulong)
					|| value2.Data.GetType() == typeof(long))
					return new AseTypeData(((ulong)value1.Data * ((ulong)value2)),
						Math.Max(value1.DataSize, value2.DataSize),
						value1.DataQuality);
				else if (value2.Data.GetType() == typeof(double))
					return new AseTypeData(((ulong)value1.Data * ((double)value2.Data)), value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(double))
			{
				// A double on the left always yields a 64-bit double; integer operands are widened
				// first.
				if (value2.Data.GetType() == typeof(double))
					return new AseTypeData(((double)value1.Data * ((double)value2.Data)), value1.DataQuality);
				else if (value2.Data.GetType() == typeof(long))
					return new AseTypeData(((double)value1.Data * ((long)value2.Data)), value1.DataQuality);
				else if (value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(((double)value1.Data * ((ulong)value2.Data)), value1.DataQuality);
			}
			// Unsupported pairs return null rather than throwing, so callers must check the result
			// before using it.
			return null;
		}

		// Divides one AseTypeData instance by another and returns the result.
		public static AseTypeData operator /(AseTypeData value1, AseTypeData value2)
		{
			if (value1 == null)
				throw new ArgumentNullException("value1");
			if (value2 == null)
				throw new ArgumentNullException("value2");

			// Integer branches divide with truncation (long 7 / long 2 gives 3) and throw
			// DivideByZeroException when the divisor converts to 0. Any double operand gives
			// floating division, where 7 / 0.0 is infinity.
			if (value1.Data.GetType() == typeof(long))
			{
				if (value2.Data.GetType() == typeof(long)
					|| value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(((long)value1.Data / ((long)value2)),
						Math.Max(value1.DataSize, value2.DataSize),
						value1.DataQuality);
				else if (value2.Data.GetType() == typeof(double))
					return new AseTypeData(((long)value1.Data / ((double)value2.Data)), value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(ulong))
			{
				if (value2.Data.GetType() == typeof(ulong)
					|| value2.Data.GetType() == typeof(long))
					return new AseTypeData(((ulong)value1.Data / ((ulong)value2)),
						Math.Max(value1.DataSize, value2.DataSize),
						value1.DataQuality);
				else if (value2.Data.GetType() == typeof(double))
					return new AseTypeData(((ulong)value1.Data / ((double)value2.Data)), value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(double))
			{
				if (value2.Data.GetType() == typeof(double))
					return new AseTypeData(((double)value1.Data / ((double)value2.Data)), value1.DataQuality);
				else if (value2.Data.GetType() == typeof(long))
					return new AseTypeData(((double)value1.Data / ((long)value2.Data)), value1.DataQuality);
				else if (value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(((double)value1.Data / ((ulong)value2.Data)), value1.DataQuality);
			}
			// Null also results for bool, string, DigitalData, McdData or ByteVector operands.
			return null;
		}

		// Subtracts two AseTypeData instances.
		public static AseTypeData operator -(AseTypeData value1, AseTypeData value2)
		{
			if (value1 == null)
				throw new ArgumentNullException("value1");
			if (value2 == null)
				throw new ArgumentNullException("value2");

			// long minus ulong first converts the ulong to long, and the difference is
			// sign-extended to the larger width.
			if (value1.Data.GetType() == typeof(long))
			{
				if (value2.Data.GetType() == typeof(long)
					|| value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(((long)value1.Data - ((long)value2)),
						Math.Max(value1.DataSize, value2.DataSize),
						value1.DataQuality);
				else if (value2.Data.GetType() == typeof(double))
					return new AseTypeData(((long)value1.Data - ((double)value2.Data)), value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(ulong))
			{
				// Unsigned subtraction wraps in the default unchecked context: ulong 1 - ulong 2
				// gives 18446744073709551615.
				if (value2.Data.GetType() == typeof(ulong)
					|| value2.Data.GetType() == typeof(long))
					return new AseTypeData(((ulong)value1.Data - ((ulong)value2)),
						Math.Max(value1.DataSize, value2.DataSize),
						value1.DataQuality);
				else if (value2.Data.GetType() == typeof(double))
					return new AseTypeData(((ulong)value1.Data - ((double)value2.Data)), value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(double))
			{
				if (value2.Data.GetType() == typeof(double))
					return new AseTypeData(((double)value1.Data - ((double)value2.Data)), value1.DataQuality);
				else if (value2.Data.GetType() == typeof(long))
					return new AseTypeData(((double)value1.Data - ((long)value2.Data)), value1.DataQuality);
				else if (value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(((double)value1.Data - ((ulong)value2.Data)), value1.DataQuality);
			}
			return null;
		}

		// Adds two AseTypeData objects and returns the result.
		public static AseTypeData operator +(AseTypeData value1, AseTypeData value2)
		{
			if (value1 == null)
				throw new ArgumentNullException("value1");
			if (value2 == null)
				throw new ArgumentNullException("value2");

			if (value1.Data.GetType() == typeof(long))
			{
				// The sum is sign-extended at the larger width, so long 100 + long 100 at size 8
				// comes back as -56.
				if (value2.Data.GetType() == typeof(long)
					|| value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(((long)value1.Data + ((long)value2)),
						Math.Max(value1.DataSize, value2.DataSize),
						value1.DataQuality);
				else if (value2.Data.GetType() == typeof(double))
					return new AseTypeData(((long)value1.Data + ((double)value2.Data)), value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(ulong))
			{
				if (value2.Data.GetType() == typeof(ulong)
					|| value2.Data.GetType() == typeof(long))
					return new AseTypeData(((ulong)value1.Data + ((ulong)value2)),
						Math.Max(value1.DataSize, value2.DataSize),
						value1.DataQuality);
				else if (value2.Data.GetType() == typeof(double))
					return new AseTypeData(((ulong)value1.Data + ((double)value2.Data)), value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(double))
			{
				if (value2.Data.GetType() == typeof(double))
					return new AseTypeData(((double)value1.Data + ((double)value2.Data)), value1.DataQuality);
				else if (value2.Data.GetType() == typeof(long))
					return new AseTypeData(((double)value1.Data + ((long)value2.Data)), value1.DataQuality);
				else if (value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(((double)value1.Data + ((ulong)value2.Data)), value1.DataQuality);
			}
			return null;
		}

		// Take the modulus of two AseTypeData instances.
		public static AseTypeData operator %(AseTypeData value1, AseTypeData value2)
		{
			if (value1 == null)
				throw new ArgumentNullException("value1");
			if (value2 == null)
				throw new ArgumentNullException("value2");

			// Integer remainder takes the sign of the dividend (long -7 % long 3 gives -1) and
			// throws on a zero divisor; a double remainder with a zero divisor gives NaN.
			if (value1.Data.GetType() == typeof(long))
			{
				if (value2.Data.GetType() == typeof(long)
					|| value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(((long)value1.Data % ((long)value2)),
						Math.Max(value1.DataSize, value2.DataSize),
						value1.DataQuality);
				else if (value2.Data.GetType() == typeof(double))
					return new AseTypeData(((long)value1.Data % ((double)value2.Data)), value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(ulong))
			{
				if (value2.Data.GetType() == typeof(ulong)
					|| value2.Data.GetType() == typeof(long))
					return new AseTypeData(((ulong)value1.Data % ((ulong)value2)),
						Math.Max(value1.DataSize, value2.DataSize),
						value1.DataQuality);
				else if (value2.Data.GetType() == typeof(double))
					return new AseTypeData(((ulong)value1.Data % ((double)value2.Data)), value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(double))
			{
				if (value2.Data.GetType() == typeof(double))
					return new AseTypeData(((double)value1.Data % ((double)value2.Data)), value1.DataQuality);
				else if (value2.Data.GetType() == typeof(long))
					return new AseTypeData(((double)value1.Data % ((long)value2.Data)), value1.DataQuality);
				else if (value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(((double)value1.Data % ((ulong)value2.Data)), value1.DataQuality);
			}
			return null;
		}

		//
		// Bitwise Logical Operators
		//   &  and two AseTypeData instances and return the result.
		public static AseTypeData operator &(AseTypeData value1, AseTypeData value2)
		{
			if (value1 == null)
				throw new ArgumentNullException("value1");
			if (value2 == null)
				throw new ArgumentNullException("value2");

			// Bitwise results keep value1's DataSize rather than the larger width, and long
			// results are sign-extended at that width.
			if (value1.Data.GetType() == typeof(long))
			{
				if (value2.Data.GetType() == typeof(long)
					|| value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(((long)value1.Data & ((long)value2)),
						value1.DataSize,
						value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(ulong))
			{
				if (value2.Data.GetType() == typeof(ulong)
					|| value2.Data.GetType() == typeof(long))
					return new AseTypeData(((ulong)value1.Data & ((ulong)value2)),
						value1.DataSize,
						value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(DigitalData))
			{
				// DigitalData results are built from the inner values reached through Data.Data
				// and carry no quality.
				if (value2.Data.GetType() == typeof(DigitalData))
					return new AseTypeData(new DigitalData((uint)(((DigitalData)value1.Data).Data.Data
						& ((DigitalData)value2.Data).Data.Data)), value1.DataSize);
				else if (value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(new DigitalData((uint)((uint)((DigitalData)value1.Data).Data.Data
						& ((ulong)value2))), value1.DataSize);
			}
			else if (value1.Data.GetType() == typeof(McdData))
			{
				// McdData halves combine separately, Status with Status and Change with Change.
				// Against a ulong, Status meets the low 32 bits and Change the high 32 bits, the
				// same layout the ulong cast uses.
				if (value2.Data.GetType() == typeof(McdData))
					return new AseTypeData(new McdData(
						(uint)(((McdData)value1.Data).Status.Data.Data
						& ((McdData)value2.Data).Status.Data.Data),
						(uint)(((McdData)value1.Data).Change.Data.Data
						& ((McdData)value2.Data).Change.Data.Data)),
						value1.DataSize);
				else if (value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(new McdData(
						(uint)(((McdData)value1.Data).Status.Data.Data
						& ((int)(ulong)value2.Data)),
						(uint)((McdData)value1.Data).Change.Data.Data
						& ((uint)((ulong)value2.Data >> 32))),
						value1.DataSize);

			}
			return null;
		}

		//   |  or two AseTypeData instances and return the result.
		public static AseTypeData operator |(AseTypeData value1, AseTypeData value2)
		{
			if (value1 == null)
				throw new ArgumentNullException("value1");
			if (value2 == null)
				throw new ArgumentNullException("value2");

			// Accepts the same type pairs and uses the same width rule as &.
			if (value1.Data.GetType() == typeof(long))
			{
				if (value2.Data.GetType() == typeof(long)
					|| value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(((long)value1.Data | ((long)value2)),
						value1.DataSize,
						value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(ulong))
			{
				if (value2.Data.GetType() == typeof(ulong)
					|| value2.Data.GetType() == typeof(long))
					return new AseTypeData(((ulong)value1.Data | ((ulong)value2)),
						value1.DataSize,
						value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(DigitalData))
			{
				if (value2.Data.GetType() == typeof(DigitalData))
					return new AseTypeData(new DigitalData((uint)(((DigitalData)value1.Data).Data.Data
						| ((DigitalData)value2.Data).Data.Data)), value1.DataSize);
				else if (value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(new DigitalData((uint)((uint)((DigitalData)value1.Data).Data.Data
						| ((ulong)value2))), value1.DataSize);
			}
			else if (value1.Data.GetType() == typeof(McdData))
			{
				// As with &, each McdData half is ORed with its own counterpart or with its
				// matching 32-bit half of the ulong.
				if (value2.Data.GetType() == typeof(McdData))
					return new AseTypeData(new McdData(
						(uint)(((McdData)value1.Data).Status.Data.Data
						| ((McdData)value2.Data).Status.Data.Data),
						(uint)(((McdData)value1.Data).Change.Data.Data
						| ((McdData)value2.Data).Change.Data.Data)),
						value1.DataSize);
				else if (value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(new McdData(
						(uint)(((McdData)value1.Data).Status.Data.Data
						| ((int)(ulong)value2.Data)),
						(uint)((McdData)value1.Data).Change.Data.Data
						| ((uint)((ulong)value2.Data >> 32))),
						value1.DataSize);
			}
			return null;
		}

		//   ^  xor two AseTypeData instances and return the result.
		public static AseTypeData operator ^(AseTypeData value1, AseTypeData value2)
		{
			if (value1 == null)
				throw new ArgumentNullException("value1");
			if (value2 == null)
				throw new ArgumentNullException("value2");

			// Shares the width and quality rules of & and |, with value1's DataSize kept for the
			// result.
			if (value1.Data.GetType() == typeof(long))
			{
				if (value2.Data.GetType() == typeof(long)
					|| value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(((long)value1.Data ^ ((long)value2)),
						value1.DataSize,
						value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(ulong))
			{
				if (value2.Data.GetType() == typeof(ulong)
					|| value2.Data.GetType() == typeof(long))
					return new AseTypeData(((ulong)value1.Data ^ ((ulong)value2)),
						value1.DataSize,
						value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(DigitalData))
			{
				// Only ^ also accepts a long to the right of a DigitalData: the left inner value
				// is widened to long, XORed, and then cut back to 32 bits.
				if (value2.Data.GetType() == typeof(DigitalData))
					return new AseTypeData(new DigitalData((uint)(((DigitalData)value1.Data).Data.Data
						^ ((DigitalData)value2.Data).Data.Data)), value1.DataSize);
				else if (value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(new DigitalData((uint)((uint)((DigitalData)value1.Data).Data.Data
						^ ((ulong)value2))), value1.DataSize);
				else if (value2.Data.GetType() == typeof(long))
					return new AseTypeData(new DigitalData((uint)((long)(uint)((DigitalData)value1.Data).Data.Data
						^ ((long)value2))), value1.DataSize);
			}
			else if (value1.Data.GetType() == typeof(McdData))
			{
				// Two McdData values XOR Status with Status and Change with Change.
				if (value2.Data.GetType() == typeof(McdData))
					return new AseTypeData(new McdData(
						(uint)(((McdData)value1.Data).Status.Data.Data
						^ ((McdData)value2.Data).Status.Data.Data),
						(uint)(((McdData)value1.Data).Change.Data.Data
						^ ((McdData)value2.Data).Change.Data.Data)),
						value1.DataSize);
				else if (value2.Data.GetType() == typeof(ulong))
					return new AseTypeData(new McdData(
						(uint)(((McdData)value1.Data).Status.Data.Data
						^ ((int)(ulong)value2.Data)),
						(uint)((McdData)value1.Data).Change.Data.Data
						^ ((uint)(ulong)value2.Data)),
						value1.DataSize);
				else if (value2.Data.GetType() == typeof(long))
					return new AseTypeData(new McdData(
						(uint)(((McdData)value1.Data).Status.Data.Data
						^ ((int)(long)value2.Data)),
						(uint)((McdData)value1.Data).Change.Data.Data
						^ ((uint)(long)value2.Data)),
						value1.DataSize);
			}
			return null;
		}

		//
		// Bitwise Shift Operators
		//
		//   >>  calculating RightShift value 
		public static AseTypeData operator >>(AseTypeData value1, int value2)
		{
			if (value1 == null)
				throw new ArgumentNullException("value1");

			// Long shifts are arithmetic and ulong shifts logical. For 64-bit operands C# keeps
			// only the low 6 bits of the count, so >> 64 leaves the value unchanged.
			if (value1.Data.GetType() == typeof(long))
			{
				return new AseTypeData(((long)value1.Data >> value2),
					value1.DataSize, value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(ulong))
			{
				return new AseTypeData(((ulong)value1.Data >> value2),
					value1.DataSize, value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(double))
			{
				// Doubles cannot be shifted, so the value is divided by 2 raised to the count:
				// 10.0 >> 2 gives 2.5.
				return new AseTypeData(((double)value1.Data / Math.Pow(2, value2)), value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(DigitalData))
			{
				// The 32-bit uint shift here keeps only the low 5 bits of the count.
				return new AseTypeData(new DigitalData((uint)((DigitalData)value1.Data).Data.Data >> value2),
					value1.DataSize);
			}
			else if (value1.Data.GetType() == typeof(McdData))
			{
				return new AseTypeData(new McdData(
					(uint)((McdData)value1.Data).Status.Data.Data >> value2,
					(uint)((McdData)value1.Data).Change.Data.Data >> value2),
					value1.DataSize);
			}
			// Bool, string and ByteVector values give null.
			return null;
		}

		// calculating LeftShift value 
		public static AseTypeData operator <<(AseTypeData value1, int value2)
		{
			if (value1 == null)
				throw new ArgumentNullException("value1");

			if (value1.Data.GetType() == typeof(long))
			{
				// The long result passes through the sized constructor, so a bit pushed into the
				// top position flips the sign: 0x40 at size 8 shifted left by 1 gives 0x80, stored
				// as -128.
				return new AseTypeData(((long)value1.Data << value2),
					value1.DataSize, value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(ulong))
			{
				return new AseTypeData(((ulong)value1.Data << value2),
					value1.DataSize, value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(double))
			{
				// Doubles are multiplied by 2 raised to the count: 3.0 << 3 gives 24.0.
				return new AseTypeData(((double)value1.Data * Math.Pow(2, value2)),
					value1.DataQuality);
			}
			else if (value1.Data.GetType() == typeof(DigitalData))
			{
				return new AseTypeData(new DigitalData((uint)(((DigitalData)value1.Data).Data.Data << value2)),
					value1.DataSize);
			}
			else if (value1.Data.GetType() == typeof(McdData))
			{
				return new AseTypeData(new McdData(
					(uint)(((McdData)value1.Data).Status.Data.Data << value2),
					(uint)(((McdData)value1.Data).Change.Data.Data << value2)),
					value1.DataSize);
			}
			return null;
		}

		//   ~ unary  compute Ones Complement
		public static AseTypeData operator ~(AseTypeData value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			// A long complement is sign-extended again at its width, so 5 at size 8 becomes -6. A
			// ulong complement is not masked, so ulong 0 at size 8 becomes 0xFFFFFFFFFFFFFFFF.
			if (value.Data.GetType() == typeof(long))
			{
				return new AseTypeData(~(long)value.Data,
					value.DataSize, value.DataQuality);
			}
			else if (value.Data.GetType() == typeof(ulong))
			{
				return new AseTypeData(~(ulong)value.Data,
					value.DataSize, value.DataQuality);
			}
			// Every other type, including DigitalData and McdData, gives null.
			return null;
		}


		//
		// Casting Operators
		//
		public static implicit operator long(AseTypeData value)
		{
			// Null gives 0 instead of throwing. A bool gives 0 or 1, a double is truncated toward
			// zero (-2.7 gives -2), ulong bits are reinterpreted, and DigitalData and McdData pass
			// through the ulong cast. The mixed long operators rely on this cast for their right
			// operand.
			if (value != null)
			{
				if (value.Data.GetType() == typeof(bool))
					return ((bool)value.Data) == false ? 0 : 1;
				else if (value.Data.GetType() == typeof(long))
					return (long)value.Data;
				else if (value.Data.GetType() == typeof(double))
					return (long)((double)value.Data);
				else if (value.Data.GetType() == typeof(ulong))
					return (long)((ulong)value.Data);
				else if (value.Data.GetType() == typeof(DigitalData))
					return (long)((ulong)value);
				else if (value.Data.GetType() == typeof(McdData))
					return (long)((ulong)value);
			}
			// Strings and ByteVectors also end here and convert to 0.
			return 0L;
		}

		public static implicit operator ulong(AseTypeData value)
		{
			if (value != null)
			{
				// A long is reinterpreted, so -1 gives 18446744073709551615; a DigitalData gives
				// its inner value.
				if (value.Data.GetType() == typeof(bool))
					return (ulong)(((bool)value.Data) == false ? 0 : 1);
				else if (value.Data.GetType() == typeof(ulong))
					return ((ulong)value.Data);
				else if (value.Data.GetType() == typeof(long))
					return (ulong)(long)value.Data;
				else if (value.Data.GetType() == typeof(double))
					return (ulong)(double)value.Data;
				else if (value.Data.GetType() == typeof(DigitalData))
					return (ulong)((DigitalData)value.Data).Data.Data;
				else if (value.Data.GetType() == typeof(McdData))
				{
					// Status fills the low 32 bits and Change the high 32 bits: Status 1 with
					// Change 2 gives 0x0000000200000001. The explicit McdData cast splits a ulong
					// the same way.
					McdData tmp = (McdData)value.Data;
					return (uint)tmp.Status.Data.Data
						| (ulong)(uint)tmp.Change.Data.Data << 32;
				}
			}

			return 0UL;
		}
		/// <summary>
		/// ulong values above 2^53 lose precision when widened to double.
		/// </summary>
		public static implicit operator double(AseTypeData value)
		{
			if (value != null)
			{
				if (value.Data.GetType() == typeof(double))
					return (double)value.Data;
				else if (value.Data.GetType() == typeof(long))
					return (long)value.Data;
				else if (value.Data.GetType() == typeof(ulong))
					return (ulong)value.Data;
				else if (value.Data.GetType() == typeof(bool))
					return ((bool)value.Data) == false ? 0 : 1;
			}
			// DigitalData, McdData, string, ByteVector and null all give 0.
			return 0d;
		}

		/// <summary>
		/// Uses the stored value's own ToString, so numbers format with the current culture; null
		/// gives null.
		/// </summary>
		public static implicit operator string(AseTypeData value)
		{
			if (value != null)
				return value.Data.ToString();
			return null;
		}

		public static implicit operator ByteVector(AseTypeData value)
		{
			// Only a stored ByteVector converts; every other type gives null.
			if (value != null && value.Data.GetType() == typeof(ByteVector))
			{
				return (ByteVector)value.Data;
			}
			return null;
		}

		public static implicit operator bool(AseTypeData value)
		{
			if (value != null)
			{
				// Numbers are true when nonzero; a double NaN is true because NaN == 0 is false.
				if (value.Data.GetType() == typeof(bool))
					return (bool)value.Data;
				else if (value.Data.GetType() == typeof(long))
					return ((long)value.Data == 0L) == false;
				else if (value.Data.GetType() == typeof(double))
					return ((double)value.Data == 0d) == false;
				else if (value.Data.GetType() == typeof(ulong))
					return ((ulong)value.Data == 0UL) == false;
				else if (value.Data.GetType() == typeof(DigitalData))
				{
					return ((DigitalData)value.Data).Data.Data == 0x0 ? false : true;
				}
				else if (value.Data.GetType() == typeof(McdData))
				{
					// An McdData is true when either Status or Change is nonzero.
					McdData tmp = (McdData)value.Data;
					if (tmp.Status.Data.Data == 0x0)
						return tmp.Change.Data.Data == 0x0 ? false : true;
					return true;
				}
			}
			return false;
		}

		// Creates a new McdData instance from a AseTypeData instance.
		public static explicit operator McdData(AseTypeData value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			// A long is split like a ulong, but its high half comes from an arithmetic shift, so
			// long -1 gives Status and Change both 0xFFFFFFFF. A DigitalData becomes Status with a
			// zero Change, and types with no branch give new McdData().
			if (value.Data.GetType() == typeof(McdData))
				return (McdData)value.Data;
			else if (value.Data.GetType() == typeof(ulong))
				return new McdData((uint)((ulong)value.Data), (uint)((ulong)value.Data >> 32));
			else if (value.Data.GetType() == typeof(long))
				return new McdData((uint)((long)value.Data), (uint)((long)value.Data >> 32));
			else if (value.Data.GetType() == typeof(DigitalData))
				return new McdData((uint)((DigitalData)value.Data).Data.Data, 0);
			else
				return new McdData();
		}

		// Creates a new DigitalData instance from a AseTypeData instance.
		public static explicit operator DigitalData(AseTypeData value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			// Integers keep only their low 32 bits, so ulong 0x100000005 gives 5. An McdData
			// contributes only its Status half.
			if (value.Data.GetType() == typeof(DigitalData))
				return (DigitalData)value.Data;
			else if (value.Data.GetType() == typeof(ulong))
				return new DigitalData((uint)((ulong)value.Data));
			else if (value.Data.GetType() == typeof(long))
				return new DigitalData((uint)((long)value.Data));
			else if (value.Data.GetType() == typeof(McdData))
				return new DigitalData((uint)((McdData)value.Data).Status.Data.Data);
			else
				return new DigitalData();
		}


		//
		// Data Transfer Method
		//
		// A method to assign an unsigned value to an AseTypeData instance.
		//
		public void Assign(ulong value)
		{
			// The stored type never changes: each branch converts value into the type already
			// held, so at most one of these separate ifs applies. A long target is sign-extended,
			// so Assign(0xFF) on a long of size 8 stores -1.
			if (Data is ulong)
				Data = (ulong)value;
			if (Data is long)
			{
				Data = (long)value;
				ExtendSign();
			}
			if (Data is double)
				Data = (double)(ulong)value;
			// A bool becomes true for any nonzero value, and a string takes the decimal text.
			if (Data is bool)
				Data = !(value == 0UL);
			if (Data is string)
				Data = value.ToString();
			if (Data is DigitalData)
				Data = new DigitalData((uint)value);
			// The low 32 bits become Status and the high 32 bits Change; a held ByteVector has no
			// branch and is left as is.
			if (Data is McdData)
				Data = new McdData((uint)value, (uint)(value >> 32));
		}

		// A method to assign a signed value to an AseTypeData instance.
		public void Assign(long value)
		{
			// The type is captured once, so an assignment in one branch cannot trigger a later
			// branch.
			Type type = Data.GetType();
			if (type == typeof(long))
			{
				Data = (long)value;
				ExtendSign();
			}
			// A negative long stored into a ulong reinterprets its bits: -1 becomes
			// 18446744073709551615.
			if (type == typeof(ulong))
				Data = (ulong)value;
			if (type == typeof(double))
				Data = (double)value;
			if (type == typeof(bool))
				Data = !(value == 0L);
			if (type == typeof(string))
				Data = value.ToString();
			if (type == typeof(DigitalData))
				Data = new DigitalData((uint)value);
			// Split like Assign(ulong), with the high half taken by an arithmetic shift.
			if (type == typeof(McdData))
				Data = new McdData((uint)(long)value, (uint)((long)value >> 32));
		}

		public void Assign(double value)
		{
			// Conversion to long or ulong truncates toward zero (3.9 gives 3). DigitalData,
			// McdData and ByteVector targets have no branch and stay unchanged.
			if (Data is long)
			{
				Data = (long)(double)value;
				ExtendSign();
			}
			if (Data is ulong)
				Data = (ulong)(double)value;
			if (Data is double)
				Data = (double)value;
			if (Data is bool)
				Data = !(value == 0.0);
			if (Data is string)
				Data = value.ToString();
		}

		public void Assign(string value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			// The text is parsed into the held type with the current culture. Text that does not
			// parse or does not fit throws FormatException or OverflowException before Data is
			// written, so the old value survives.
			if (Data is long)
			{
				Data = long.Parse(value);
				ExtendSign();
			}
			if (Data is ulong)
				Data = ulong.Parse(value);
			if (Data is double)
				Data = double.Parse(value);
			// bool.Parse accepts "true" or "false" in any case, not "1" or "0".
			if (Data is bool)
				Data = bool.Parse(value);
			if (Data is string)
				Data = value.ToString();
		}

		public void Assign(ByteVector value)
		{
			// Ignored unless a ByteVector is already held; DataSize is then recomputed at eight
			// bits per item.
			if (Data is ByteVector)
			{
				Data = (ByteVector)value;
				DataSize = (int)(((ByteVector)value).Items.Count * 8);
			}
		}

		// over judge function for Equals method .
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			AseTypeData second = obj as AseTypeData;
			if ((object)second == null)
			{
				return false;
			}

			if ((Data == null) != (second.Data == null))
			{
				return false;
			}

			// Data goes through the overloaded ==, so long 5 and ulong 5 are equal here too.
			if (Data != null && second.Data != null &&
				this != second)
			{
				return false;
			}

			// The validity flags must match; the quality values are compared only when both are
			// valid.
			if (DataQualityValid != second.DataQualityValid)
			{
				return false;
			}

			if (DataQualityValid &&
				DataQuality != second.DataQuality)
				return false;


			// Timestamps must be both present or both absent, and TimestampType matters only when
			// both are present. DataSize and the timestamp quality fields are never compared.
			if ((Timestamp == null) != (second.Timestamp == null))
			{
				return false;
			}
			if (Timestamp != null && second.Timestamp != null)
			{
				if (!Timestamp.Equals(second.Timestamp))
				{
					return false;
				}

				if (this.TimestampType != second.TimestampType)
					return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			// Hashes only the quality, and only when it is valid. This stays consistent with
			// Equals, which requires equal flags and equal valid qualities. All instances without
			// a valid quality share hash 0.
			return DataQualityValid ? DataQuality.GetHashCode() : 0;
		}

		/// <summary>
		/// Treats the low dataSize bits of a long as two's complement: when the value shifted right
		/// by dataSize-1 is nonzero, every bit from dataSize upward is set. Size 16 turns 0x8000
		/// into -32768 and leaves 0x7FFF alone; widths of 64 or more and non-long data stay
		/// unchanged.
		/// </summary>
		private void ExtendSign()
		{
			if (Data.GetType() == typeof(long) && dataSize < 64)
			{
				long tmp = ((long)Data) >> (dataSize - 1);
				if (tmp != 0L)
					Data = (long)((long)Data | ((-1L) << DataSize));
			}
		}

		public bool IsDataQualityValid()
		{
			return DataQualityValid;
		}

		/// <summary>
		/// True whenever a timestamp object is present; its content is not inspected.
		/// </summary>
		public bool IsTimestampValid()
		{
			return Timestamp == null ? false : true;
		}

		/// <summary>
		/// These static wrappers route to the operators, so they inherit their null checks, their
		/// width and quality rules, and their null results for unsupported types.
		/// </summary>
		public static AseTypeData Multiply(AseTypeData value1, AseTypeData value2)
		{
			return value1 * value2;
		}

		// Adds two Overloaded.
		public static AseTypeData Add(AseTypeData value1, AseTypeData value2)
		{
			return value1 + value2;
		}

		// Subtracts two Overloaded.
		public static AseTypeData Subtract(AseTypeData value1, AseTypeData value2)
		{
			return value1 - value2;
		}

		// Divides one AseTypeData instance by another and returns the result.
		public static AseTypeData Divide(AseTypeData value1, AseTypeData value2)
		{
			// Integer division by zero throws from the operator; double division does not.
			return value1 / value2;
		}

		// Take the modulus of two AseTypeData .
		public static AseTypeData Mod(AseTypeData value1, AseTypeData value2)
		{
			return value1 % value2;
		}

		// and two AseTypeData and return the result.
		public static AseTypeData BitwiseAnd(AseTypeData value1, AseTypeData value2)
		{
			return value1 & value2;
		}

		//  or two AseTypeData and return the result.
		public static AseTypeData BitwiseOr(AseTypeData value1, AseTypeData value2)
		{
			return value1 | value2;
		}

		//  xor two AseTypeData instances and return the result.
		public static AseTypeData Xor(AseTypeData value1, AseTypeData value2)
		{
			return value1 ^ value2;
		}

		// calculating RightShift value 
		public static AseTypeData RightShift(AseTypeData value1, int shiftCount)
		{
			// The count is masked as in the shift operators, and doubles are divided by a power of
			// two instead.
			return value1 >> shiftCount;
		}

		// calculating LeftShift value 
		public static AseTypeData LeftShift(AseTypeData value1, int shiftCount)
		{
			return value1 << shiftCount;
		}

		// compute Ones Complement
		public static AseTypeData OnesComplement(AseTypeData value)
		{
			return ~value;
		}

		// Convert a AseTypeData instance to an signed integer.
		public static long ToValue(AseTypeData value)
		{
			// The conversion wrappers for long, ulong, double, string and bool use the implicit
			// casts, so null input gives 0, 0, 0.0, null or false rather than an exception.
			return (long)value;
		}

		// Convert a AseTypeData instance to an unsigned long integer.
		public static ulong ToPositive(AseTypeData value)
		{
			return (ulong)value;
		}

		// Converts a AseTypeData instance to a double value.
		public static double ToDouble(AseTypeData value)
		{
			return (double)(double)value;
		}

		// Converts a AseTypeData instance to a string representation.
		public static string ToString(AseTypeData value)
		{
			return (string)value;
		}

		// Converts a AseTypeData instance to a boolean value.
		public static bool ToBoolean(AseTypeData value)
		{
			return (bool)value;
		}

		// Converts a AseTypeData instance to an McdData instance.
		public static McdData ToMcdData(AseTypeData value)
		{
			// Unlike the implicit-cast wrappers, this one and ToDigitalData throw
			// ArgumentNullException for null input.
			return (McdData)value;
		}

		// Converts a AseTypeData instance to an DigitalData instance.
		public static DigitalData ToDigitalData(AseTypeData value)
		{
			return (DigitalData)value;
		}

		#region IClonable Interface

		public object Clone()
		{
			// The copy constructor decides what is shared: the data item is cloned only when it
			// implements ICloneable.
			return new AseTypeData(this);
		}

		#endregion

		#region IComparable<AseTypeData> Interface

		public int CompareTo(AseTypeData other)
		{
			// Null throws before the operators are reached.
			if (other == null)
				throw new ArgumentNullException("other");

			// long -1 against ulong 1 casts the ulong to long 1, so the result is -1. Pairs
			// neither operator supports, such as two strings, compare as 0.
			if (this > other)
				return 1;
			else if (this < other)
				return -1;
			else
				return 0;
		}

		#endregion
	}
}

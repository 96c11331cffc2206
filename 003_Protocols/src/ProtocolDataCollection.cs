/*
 * Holds a protocol message as an ordered list of ProtocolData words, and reads and writes typed
 * values through the low byte of each word's WordData. The Parse methods read little-endian
 * integers, floats, strings, byte vectors and time tags at a position the caller holds and they
 * advance. The Build methods append the same encodings, or overwrite at a given position. The
 * static ConvertDateTime, ConvertToBcd and ConvertFromBcd methods convert values for both sides.
 * Explicit operators convert to and from AseBitArray forms. The overridden insert, set, remove and
 * clear hooks keep a count of words flagged WordStatus.Error, which the Error property reports.
 */
using BaseData;
using BaseData.Iec101;
using System;
using System.Collections.Generic;
using System.Text;

namespace Protocols
{
	public class ProtocolDataCollection : ListCollection<ProtocolData>, IEquatable<ProtocolDataCollection>, ICloneable
	{
		/// <summary>
		/// Number of items whose WordStatus has the Error flag; only the item hooks near the end
		/// change it.
		/// </summary>
		private int errorCount = 0;

		/// <summary>
		/// True as soon as any stored word carries the Error flag.
		/// </summary>
		public Boolean Error { get { return (ErrorCount != 0); } }

		private Int32 ErrorCount { get { return errorCount; } set { errorCount = value; } }

		#region Konstruktor 

		public ProtocolDataCollection(): base (new System.Collections.Generic.List<ProtocolData>())
		{
		}

		public ProtocolDataCollection(Int32 capacity) : base(new System.Collections.Generic.List<ProtocolData>(capacity))
		{
		}

		/// <summary>
		/// Capacity is the whole-byte count; a trailing partial byte adds one more word beyond it.
		/// </summary>
		public ProtocolDataCollection(AseBitArray bitArray) : base(new System.Collections.Generic.List<ProtocolData>((Int32)(bitArray.BitCount / (UInt64)8)))
		{
			UInt32 offset = 0;
			while (bitArray.CheckOffset(offset))
			{
				// Takes 8 bits per word, or fewer for the last word when BitCount is not a
				// multiple of 8; GetData0 moves offset forward by count.
				UInt32 count = (UInt32)Math.Min(8, bitArray.BitCount - offset);
				Byte data = (Byte)bitArray.GetData0(ref offset, count, false);
				if (count != 8)
				{
					// Pads the missing high bits of a short last byte with ones: with count 3 and
					// data 0b101, 0xFF << 3 sets bits 3 to 7 and the byte becomes 0xFD.
					data = (Byte)(data | (UInt16)(0xFF << (Int32)count));
				}
				base.Add(new ProtocolData(data));
			}
		}

		protected ProtocolDataCollection(ProtocolDataCollection obj) : base(new System.Collections.Generic.List<ProtocolData>())
		{
			// Deep copy: each word is cloned, so the copy and the source share no ProtocolData
			// instances.
			foreach (ProtocolData word in obj)
			{
				this.Add((ProtocolData)word.Clone());
			}
		}

		#endregion

		#region Operatoren Konvertierung

		public static explicit operator ProtocolDataCollection(AseBitArray value)
		{
			return new ProtocolDataCollection(value);
		}

		public static explicit operator AseBitArray(ProtocolDataCollection value)
		{
			if (value == null)
			{
				return null;
			}
			AseBitArray data = new AseBitArray((UInt32)(((UInt64)value.Count + 10ul) * 19));
			UInt32 offset = 0;
			foreach (ProtocolData word in value)
			{
				// Each word writes 152 bits: the 64-bit WordData as four 16-bit pieces from low to
				// high, 16 bits of status, 8 bits of WordsPerRaw, then the same four pieces again.
				UInt64 temp = word.WordData;
				data.SetData0(AseBitArray.LOWord(AseBitArray.LOValue(temp)), ref offset, 16, false);
				data.SetData0(AseBitArray.HIWord(AseBitArray.LOValue(temp)), ref offset, 16, false);
				data.SetData0(AseBitArray.LOWord(AseBitArray.HIValue(temp)), ref offset, 16, false);
				data.SetData0(AseBitArray.HIWord(AseBitArray.HIValue(temp)), ref offset, 16, false);
				data.SetData0((UInt16)word.WordStatus, ref offset, 16, false);
				data.SetData0((UInt16)word.WordsPerRaw, ref offset, 8, false);
				data.SetData0(AseBitArray.LOWord(AseBitArray.LOValue(temp)), ref offset, 16, false);
				data.SetData0(AseBitArray.HIWord(AseBitArray.LOValue(temp)), ref offset, 16, false);
				data.SetData0(AseBitArray.LOWord(AseBitArray.HIValue(temp)), ref offset, 16, false);
				data.SetData0(AseBitArray.HIWord(AseBitArray.HIValue(temp)), ref offset, 16, false);
			}
			return data;
		}

		public static explicit operator AseTimestampBitArray(ProtocolDataCollection value)
		{
			if (value == null)
			{
				return null;
			}
			AseTimestampBitArray data = new AseTimestampBitArray((UInt32)(((UInt64)value.Count + 3ul) * 24));
			UInt32 offset = 0;
			foreach (ProtocolData word in value)
			{
				// Only the low byte of each word goes out, paired with that word's Timestamp.
				data.SetData0((UInt16)(Byte)word.WordData, ref offset, 8, word.Timestamp, false);
			}
			return data;
		}


		#endregion

		public Byte[] ToByteArray()
		{
			Byte[] data = new Byte[this.Count];
			for (Int32 i = 0; i < this.Count; i++)
			{
				data[i] = (Byte)this[i].WordData;
			}
			return data;
		}

		public Byte[] ToByteArray(Int32 start, Int32 count)
		{
			// A start equal to Count passes and yields an empty array.
			if (start > this.Count)
			{
				throw new ArgumentOutOfRangeException("start");
			}
			if (start + count > this.Count)
			{
				// Clamps the range to the end: with Count 10, start 8 and count 5, two bytes are
				// returned.
				count = this.Count - start;
			}
			Byte[] data = new Byte[count];
			for (Int32 i = 0; i < count; i++)
			{
				data[i] = (Byte)this[i + start].WordData;
			}
			return data;
		}

		public Boolean DataAvailable(Int32 countNeeded)
		{
			return (this.Count >= countNeeded);
		}

		public Boolean DataAvailable(Int32 minNeeded, Int32 countNeeded)
		{
			// False whenever countNeeded is below minNeeded, however many words are stored.
			return ((countNeeded >= minNeeded) && (this.Count >= countNeeded));
		}

		public Boolean SpaceAvailable(Int32 countNeeded, Int32 maxSize)
		{
			// With maxSize 255 and 250 words stored, a request for 5 succeeds and one for 6 fails.
			return ((maxSize - this.Count) >= countNeeded);
		}

		public UInt64 ParseData(ref Int32 position, Int32 size)
		{
			UInt64 data = 0;
			for (Int32 i = 0; i < size; i++)
			{
				// Little-endian: the first word is the lowest byte. Words 0x34, 0x12 at position 0
				// with size 2 give 0x1234 and leave position at 2.
				data = data | ((UInt64)(Byte)this[position++].WordData << (8 * i));
			}
			return data;
		}

		public Byte ParseUInt8Data(ref Int32 position)
		{
			return (Byte)this.ParseData(ref position, 1);
		}

		public UInt16 ParseUInt16Data(ref Int32 position)
		{
			return (UInt16)this.ParseData(ref position, 2);
		}

		public UInt32 ParseUInt32Data(ref Int32 position)
		{
			return (UInt32)this.ParseData(ref position, 4);
		}

		public UInt64 ParseUInt64Data(ref Int32 position)
		{
			return this.ParseData(ref position, 8);
		}

		public Int16 ParseInt16Data(ref Int32 position)
		{
			// The cast keeps the low 16 bits as two's complement, so bytes 0xFF, 0xFF give -1.
			return (Int16)this.ParseData(ref position, 2);
		}

		public Int32 ParseInt32IntData(ref Int32 position)
		{
			return (Int32)this.ParseData(ref position, 4);
		}

		public Single ParseFloatingPoint32Data(ref Int32 position)
		{
			FloatUnion temp;
			// Assigning f first makes every field of the local struct definitely assigned before f
			// is read.
			temp.f = 0;
			temp.i = this.ParseUInt32Data(ref position);
			return temp.f;
		}

		public Double ParseFloatingPoint64Data(ref Int32 position)
		{
			DoubleUnion temp;
			temp.d = 0;
			temp.i = this.ParseUInt64Data(ref position);
			return temp.d;
		}

		public String ParseStringData(ref Int32 position, Int32 length)
		{
			StringBuilder temp = new StringBuilder();
			for (Int32 i = 0; i < length; i++)
			{
				temp.Append((Char)this.ParseUInt8Data(ref position));
			}
			return temp.ToString();
		}

		public String ParseStringData(ref Int32 position)
		{
			StringBuilder temp = new StringBuilder();
			// Reads every remaining word up to Count; each byte becomes the char with that code, 0
			// to 255.
			while (position < this.Count)
			{
				temp.Append((Char)this.ParseUInt8Data(ref position));
			}
			return temp.ToString();
		}

		public DateTime ParseDateTimeData(ref Int32 position)
		{
			// Six bytes of milliseconds since 1970, decoded by the first ConvertDateTime.
			return ConvertDateTime(this.ParseData(ref position, 6));
		}

		public DateTime ParseDateTimeData(ref Int32 position, out Boolean iv, out Boolean gen, out Boolean su)
		{
			// Seven bytes read as a CP56Time2a time tag, returning its IV, GEN and SU flags as
			// well.
			return ConvertDateTime(this.ParseData(ref position, 7), out iv, out gen, out su);
		}

		public DateTime ParseDateTimeData(ref Int32 position, out Boolean iv, out Boolean gen)
		{
			// Three bytes read as a CP24Time2a time tag, which holds only minutes and
			// milliseconds.
			return ConvertDateTime((UInt32)this.ParseData(ref position, 3), out iv, out gen);
		}

		public ByteVector ParseByteVectorData(ref Int32 position)
		{
			ByteVector temp = new ByteVector();
			while (position < this.Count)
			{
				temp.Items.Add(this.ParseUInt8Data(ref position));
			}
			return temp;
		}

		public ByteVector ParseByteVectorData(ref Int32 position, Int32 count)
		{
			ByteVector temp = new ByteVector();
			for (Int32 i = 0; i < count; i++)
			{
				temp.Items.Add(this.ParseUInt8Data(ref position));
			}
			return temp;
		}

		public static DateTime ConvertDateTime(UInt64 value)
		{
			DateTime result = new DateTime(1970, 1, 1);
			// Keeps the 48 bits that the six-byte form carries, then splits them into
			// milliseconds, seconds, minutes, hours and days: 90061001 gives 1 day, 1 h, 1 min, 1
			// s, 1 ms, so 1970-01-02 01:01:01.001.
			value &= 0xFFFFFFFFFFFF;
			Int32 temp1 = (Int32)(value % 1000);
			value /= 1000;
			Int32 temp2 = (Int32)(value % 60);
			value /= 60;
			Int32 temp3 = (Int32)(value % 60);
			value /= 60;
			Int32 temp4 = (Int32)(value % 24);
			value /= 24;
			Int32 temp5 = (Int32)value;
			try
			{
				TimeSpan temp = new TimeSpan(temp5, temp4, temp3, temp2, temp1);
				result = result + temp;
			}
			catch (ArgumentOutOfRangeException)
			{
				// Large 48-bit values put the sum past DateTime.MaxValue; they come back as
				// DateTime.MinValue instead of throwing.
				result = DateTime.MinValue;
			}
			return result;
		}

		public static DateTime ConvertDateTime(UInt64 value, out Boolean iv, out Boolean gen, out Boolean su)
		{
			CP56Time2a temp = new CP56Time2a(value);
			DateTime result = DateTime.Now;
			Int32 year = result.Year;
			// The tag holds only a two-digit year, so the century comes from the local clock and
			// the tag's year replaces its last two digits.
			year -= result.Year % 100;
			year += temp.Year;
			try
			{
				// Milli holds seconds and milliseconds together: 59999 becomes 59 s and 999 ms.
				// Out-of-range fields give DateTime.MinValue, and the flags are still returned.
				result = new DateTime(year, (Int32)temp.Month, (Int32)temp.Day, (Int32)temp.Hour, (Int32)temp.Min, temp.Milli / 1000, temp.Milli % 1000);
			}
			catch (ArgumentOutOfRangeException)
			{
				result = DateTime.MinValue;
			}
			iv = temp.Iv;
			gen = temp.Gen;
			su = temp.Su;
			return result;
		}

		public static DateTime ConvertDateTime(UInt32 value, out Boolean iv, out Boolean gen)
		{
			CP24Time2a temp = new CP24Time2a(value);
			DateTime result = DateTime.Now;
			try
			{
				// Year, month, day and hour come from the local clock; only minute, second and
				// millisecond come from the tag.
				result = new DateTime(result.Year, result.Month, result.Day, result.Hour, (Int32)temp.Min, temp.Milli / 1000, temp.Milli % 1000);
			}
			catch (ArgumentOutOfRangeException)
			{
				result = DateTime.MinValue;
			}
			iv = temp.Iv;
			gen = temp.Gen;
			return result;
		}

		public static UInt64 ConvertFromBcd(UInt64 bcd, Int32 digits)
		{
			UInt64 value = 0;
			UInt64 weight = 1;
			while ((bcd != 0) && (digits > 0))
			{
				// Adds one nibble per digit, starting with the lowest: 0x1234 with 4 digits gives
				// 4 + 30 + 200 + 1000 = 1234. The loop stops early once the remaining bcd is zero.
				value = value + (UInt64)AseBitArray.LONib((UInt16)bcd) * weight;
				bcd >>= 4;
				weight *= 10;
				--digits;
			}
			return value;
		}

		public void BuildData(UInt64 value, Int32 size)
		{
			for (Int32 i = 0; i < size; i++)
			{
				// Appends the lowest byte first, which is the order ParseData reads.
				this.Add(new ProtocolData((Byte)value));
				value >>= 8;
			}
		}

		public void BuildByteArrayData(Byte[] value)
		{
			foreach (Byte data in value)
			{
				this.BuildData(data, 1);
			}
		}

		public void BuildUInt8Data(Byte value)
		{
			this.BuildData(value, 1);
		}

		public void BuildUInt16Data(UInt16 value)
		{
			this.BuildData(value, 2);
		}

		public void BuildUInt32Data(UInt32 value)
		{
			this.BuildData(value, 4);
		}

		public void BuildUInt64Data(UInt64 value)
		{
			this.BuildData(value, 8);
		}

		public void BuildInt16Data(Int16 value)
		{
			this.BuildData((UInt16)value, 2);
		}

		public void BuildInt32Data(Int32 value)
		{
			this.BuildData((UInt32)value, 4);
		}

		public void BuildInt64Data(Int64 value)
		{
			this.BuildData((UInt64)value, 8);
		}

		public void BuildFloatingPoint32Data(Single value)
		{
			FloatUnion temp;
			temp.i = 0;
			temp.f = value;
			this.BuildUInt32Data(temp.i);
		}

		public void BuildFloatingPoint64Data(Double value)
		{
			DoubleUnion temp;
			temp.i = 0;
			temp.d = value;
			this.BuildUInt64Data(temp.i);
		}

		public void BuildStringData(String value)
		{
			// One byte a char (ISO-8859-1), as ParseStringData reads them and as callers count them.
			this.BuildByteArrayData(System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(value));
		}

		public void BuildDateTimeData(DateTime value)
		{
			this.BuildData(ConvertDateTime(value), 6);
		}

		public void BuildDateTimeData(DateTime value, Boolean iv, Boolean gen, Boolean su)
		{
			this.BuildData(ConvertDateTime(value, iv, gen, su), 7);
		}

		public void BuildDateTimeData(DateTime value, Boolean iv, Boolean gen)
		{
			this.BuildData(ConvertDateTime(value, iv, gen), 3);
		}

		public void BuildByteVectorData(ByteVector value)
		{
			this.BuildByteArrayData(value.Items.ToArray());
		}

		public static UInt64 ConvertDateTime(DateTime value)
		{
			// Whole milliseconds since 1970; the fraction of a millisecond is dropped by the cast.
			TimeSpan temp = value - new DateTime(1970, 1, 1);
			return (UInt64)temp.TotalMilliseconds;
		}

		public static UInt64 ConvertDateTime(DateTime value, Boolean iv, Boolean gen, Boolean su)
		{
			// Stores only year % 100, which the decoder above widens again with the current
			// century.
			return (UInt64)new CP56Time2a((Byte)(value.Year % 100), (Byte)value.Month, (Byte)value.Day, (Byte)value.Hour, (Byte)value.Minute, (UInt16)(value.Second * 1000 + value.Millisecond)) { Iv = iv, Gen = gen, Su = su };
		}

		public static UInt32 ConvertDateTime(DateTime value, Boolean iv, Boolean gen)
		{
			return (UInt32)new CP24Time2a((Byte)value.Minute, (UInt16)(value.Second * 1000 + value.Millisecond)) { Iv = iv, Gen = gen };
		}

		public static UInt64 ConvertToBcd(UInt64 value, Int32 digits)
		{
			UInt64 bcd = 0;
			Int32 weight = 0;

			while ((value != 0) && (digits > 0))
			{
				// Packs one decimal digit per nibble, lowest first: 1234 with 4 digits gives
				// 0x1234. With 2 digits it gives 0x34, because only the lowest digits are kept.
				bcd += (value % 10) << (weight * 4);
				value /= 10;
				weight++;
				digits--;
			}

			return bcd;
		}

		/// <summary>
		/// Overwrites words already in the list instead of appending, so position through position
		/// + size - 1 must exist. Sizes 8, 4 and 2 split into low and high halves recursively down
		/// to single bytes, giving the same little-endian order as the appending BuildData. Any
		/// other size writes nothing.
		/// </summary>
		public void BuildData(Int32 position, UInt64 value, Int32 size)
		{
			if (position < Int32.MaxValue - 8)
			{
				switch (size)
				{
					case 1:
						this.Items[position] = new ProtocolData(AseBitArray.LOByte((UInt16)value));
						break;
					case 2:
						this.BuildData(position, AseBitArray.LOByte((UInt16)value), 1);
						this.BuildData(position + 1, AseBitArray.HIByte((UInt16)value), 1);
						break;
					case 4:
						this.BuildData(position, AseBitArray.LOWord((UInt32)value), 2);
						this.BuildData(position + 2, AseBitArray.HIWord((UInt32)value), 2);
						break;
					case 8:
						this.BuildData(position, AseBitArray.LOValue(value), 4);
						this.BuildData(position + 4, AseBitArray.HIValue(value), 4);
						break;
					default:
						break;
				}
			}
		}

		public void BuildUInt8Data(Int32 position, Byte value)
		{
			this.BuildData(position, value, 1);
		}

		public void BuildUInt16Data(Int32 position, UInt16 value)
		{
			this.BuildData(position, value, 2);
		}

		public void BuildUInt32Data(Int32 position, UInt32 value)
		{
			this.BuildData(position, value, 4);
		}

#pragma warning disable 612, 618
		protected override void InsertItem(Int32 index, ProtocolData item)
		{
			base.InsertItem(index, item);
			if ((item.WordStatus & WordStatus.Error) != 0)
			{
				ErrorCount += 1;
			}
		}

		protected override void SetItem(Int32 index, ProtocolData item)
		{
			// The replaced word's flag is subtracted before the new one is counted, so swapping an
			// error word for an error word leaves the count unchanged.
			if ((this[index].WordStatus & WordStatus.Error) != 0)
			{
				ErrorCount -= 1;
			}
			base.SetItem(index, item);
			if ((item.WordStatus & WordStatus.Error) != 0)
			{
				ErrorCount += 1;
			}
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			// Clearing drops every item at once, so the count resets instead of being decremented.
			this.ErrorCount = 0;
		}

		protected override void RemoveItem(Int32 index)
		{
			// The flag is read before removal, while the item is still at index.
			if ((this[index].WordStatus & WordStatus.Error) != 0)
			{
				ErrorCount -= 1;
			}
			base.RemoveItem(index);
		}
#pragma warning restore 612, 618

		public Object Clone()
		{
			// Goes through the protected copy constructor, so the clone holds cloned words.
			return new ProtocolDataCollection(this);
		}

		public Boolean Equals(ProtocolDataCollection other)
		{
			if (other == null)
			{
				return false;
			}
			if (this.Count != other.Count)
			{
				return false;
			}
			// Equal only when the counts match and the words match pairwise in order.
			for (Int32 i = 0; i < this.Count; i++)
			{
				if (!this[i].Equals(other[i]))
				{
					return false;
				}
			}
			return true;
		}
	}
}

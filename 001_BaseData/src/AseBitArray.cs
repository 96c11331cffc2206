 /*
  * Stores a growable bit sequence in a byte buffer and reads or writes fields of 1 to 16 bits at a
  * running bit offset, in two layouts. The plain methods treat bit 0 of each byte as its most
  * significant bit; the methods ending in 0 treat it as the least significant. Capacity counts
  * usable bytes, and the buffer keeps 4 spare bytes past it so that field access can work on a
  * whole 32-bit window at the field's byte. BitCount marks how many bits hold data: setters extend
  * it, shifts grow or shrink it, and reads reject bits past it.
  */
 using System;

namespace BaseData
{
	public class AseBitArray : System.ICloneable
	{
		
		/// <summary>
		/// Holds Capacity bytes plus 4 spare bytes; GetBuffer hands out this same array.
		/// </summary>
		private byte[] bitArray;

		/// <summary>
		/// Usable size in bytes, not bits; CheckCapacity multiplies it by 8.
		/// </summary>
		private uint capacity;

		/// <summary>
		/// Number of bits in use, counted from the start of byte 0; it may be below Capacity * 8.
		/// </summary>
		private uint bitCount;

	    
        /// <summary>
        /// Byte array that contains the bit contents
        /// </summary>
        private byte[] BitArray
        {
            get
            {
                return bitArray;
            }
        }

        public uint BitCount
        {
            get
            {
                return bitCount;
            }

            set
            {
                bitCount = value;
            }
        }

        private uint Count
        {
            get
            {
                // Bytes spanned by BitCount, rounded up: 13 bits give (13 + 7) / 8 = 2. The shifts
                // walk only this many bytes.
                return (uint)(BitCount + 7) / 8;
            }
        }

        public uint Capacity
        {
            get
            {
                return capacity;
            }

            set
            {
                // Values of uint.MaxValue - 4 and above are ignored, so value + 4 cannot overflow.
                if (value < uint.MaxValue - 4)
                {
                    // Allocates 4 spare bytes past the new capacity and copies at most value
                    // bytes, so shrinking truncates and the spare bytes come back zeroed.
                    byte[] _tempbitArray = new byte[value + 4];
                    for (int i = 0, n = Math.Min((int)value, BitArray.Length); i < n; i++) _tempbitArray[i] = BitArray[i];
                    bitArray = _tempbitArray;
                    capacity = (uint)value;
                }
            }
        }

        public AseBitArray()
        {
            // Starts with an empty buffer and capacity 0, so Capacity must be set before any field
            // access passes CheckCapacity.
            bitArray = new byte[0];
        }
        

        public AseBitArray(uint size)
        {
            if (size < Int32.MaxValue)
            {
                // Adds the same 4 spare bytes as the Capacity setter.
                bitArray = new byte[size + 4];
            }
            capacity = size;
        }

        public AseBitArray( byte [] bitArray, uint size)
        {
            // The caller's array is kept rather than copied, size becomes Capacity as given, and
            // BitCount starts at 0.
            this.bitArray = bitArray;
            this.capacity = size;
        }

        protected AseBitArray( AseBitArray obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // Deep copy the data buffer
            bitArray = new byte[obj.BitArray.Length];
            for (int i = 0; i < obj.BitArray.Length; i++)
            {
                BitArray[i] = obj.BitArray[i];
            }
            // Runs the Capacity setter, which reallocates once more to capacity + 4 bytes and
            // copies the first capacity bytes of the copy.
            Capacity = obj.Capacity;
            BitCount = obj.BitCount;
        }

		public bool CheckCapacity(uint bitOff)
		{
            // Field access passes bitOff + 32 here, so the 4-byte window starting at the field's
            // byte must fit inside the usable bytes.
            return (bitOff < Capacity * 8);
		}

        public bool CheckOffset(uint bitOff)
        {
            // Checks against the bits in use, while CheckCapacity checks allocated room.
            return (bitOff < BitCount);
        }


        public byte[] GetBuffer()
        {
            // Returns the live buffer, spare bytes included, so writes through it change this
            // instance.
            return BitArray;
        }

        public void Invert()
        {
            // Flips every bit of the first Capacity bytes, including bits past BitCount; the 4
            // spare bytes are left as they are.
            for (int i = 0; i < Capacity; i++)
            {
                BitArray[i] = (byte)~BitArray[i];
            }
        }

        // Invert the bit order
        // EG:
        //      01011100 => 00111010
        private static byte[] nibRev = { 0x0, 0x8, 0x4, 0xC, 0x2, 0xA, 0x6, 0xE, 0x1, 0x9, 0x5, 0xD, 0x3, 0xB, 0x7, 0xF };
        /// <summary>
        /// Mirrors each of the first Capacity bytes through the nibble table. For 0x5C, the low
        /// nibble 0xC maps to 0x3, which becomes the high nibble, and the high nibble 0x5 maps to
        /// 0xA, which becomes the low nibble, giving 0x3A.
        /// </summary>
        public void Reverse()
        {
            for (int i = 0; i < Capacity; i++)
            {
                byte tmp = BitArray[i];
                BitArray[i] = (byte)((nibRev[tmp & 0xF] << 4) | nibRev[tmp >> 4]);
            }
        }

        /// <summary>
        /// Inserts shiftCount zero bits in front of the MSB-first data, moving every bit toward
        /// higher offsets; an empty array is left untouched.
        /// </summary>
        public void RightShift(uint shiftCount)
        {
            if (BitCount == 0)
            {
                return;
            }
            // BitCount grows first so that Count already covers the bytes the bits move into; the
            // byte after the old last byte is folded in with its current contents.
            BitCount += shiftCount;
            while (shiftCount > 0)
            {
                // Works in passes of at most 8 bits because each byte borrows only from its
                // neighbour; a shift of 10 takes a pass of 8, then a pass of 2.
                int _shiftBits = Math.Min(8, (int)shiftCount);
                int _cnt = (int)Count;
                // Walks from the last byte down so each byte still reads its predecessor's
                // unshifted bits, and byte 0 receives zeros at the top. With 8 bits of 0xFF
                // shifted by 3, byte 0 becomes 0x1F and byte 1 gets 0xE0 in its top bits, 11 bits
                // in all.
                for (int i = _cnt - 1; i >= 0; i--)
                {
                    byte tmp = (byte)(BitArray[i] >> _shiftBits);
                    if (i > 0)
                    {
                        tmp |= (byte)(BitArray[i - 1] << (8 - _shiftBits));
                    }
                    BitArray[i] = tmp;
                }
                shiftCount -= (uint)_shiftBits;
            }
        }

        /// <summary>
        /// Same insertion for the LSB-first layout: each byte moves up and takes the top bits of
        /// the byte before it into its low bits, so byte 0 starts with shiftCount zeros in its low
        /// bits.
        /// </summary>
        public void RightShift0(uint shiftCount)
        {
            if (BitCount == 0)
            {
                return;
            }
            BitCount += shiftCount;
            while (shiftCount > 0)
            {
                int _shiftBits = Math.Min(8, (int)shiftCount);
                int _cnt = (int)Count;
                for (int i = _cnt - 1; i >= 0; i--)
                {
                    byte tmp = (byte)(BitArray[i] << _shiftBits);
                    if (i > 0)
                    {
                        tmp |= (byte)(BitArray[i - 1] >> (8 - _shiftBits));
                    }
                    BitArray[i] = tmp;
                }
                shiftCount -= (uint)_shiftBits;
            }
        }

        /// <summary>
        /// Drops the first shiftCount bits of the MSB-first layout. shiftCount must not exceed
        /// BitCount or the uint subtraction wraps. BitCount drops by each pass's bits after the
        /// pass, so every byte of the old count is rewritten and the last takes zeros in its low bits.
        /// </summary>
        public void LeftShift(uint shiftCount)
        {
            if (BitCount == 0)
            {
                return;
            }
            // Example: 12 bits 0xAB 0xC0 shifted by 4 give byte 0 = 0xB0 | 0x0C = 0xBC and byte 1
            // = 0x00, leaving BitCount at 8.
            while (shiftCount > 0)
            {
                int _shiftBits = Math.Min(8, (int)shiftCount);
                uint _cnt = Count;
                for (uint i = 0; i < _cnt; i++)
                {
                    byte tmp = (byte)(BitArray[i] << _shiftBits);
                    if (i + 1 < _cnt)
                    {
                        tmp |= (byte)(BitArray[i + 1] >> (8 - _shiftBits));
                    }
                    BitArray[i] = tmp;
                }
                shiftCount -= (uint)_shiftBits;
                BitCount -= (uint)_shiftBits;
            }
        }

        /// <summary>
        /// Drops the first shiftCount bits of the LSB-first layout. Each byte moves down and takes
        /// the low bits of the next byte into its top, BitCount shrinks after each pass, and
        /// shiftCount must not exceed BitCount, as in LeftShift.
        /// </summary>
        public void LeftShift0(uint shiftCount)
        {
            if (BitCount == 0)
            {
                return;
            }
            while (shiftCount > 0)
            {
                int _shiftBits = Math.Min(8, (int)shiftCount);
                uint _cnt = Count;
                for (uint i = 0; i < _cnt; i++)
                {
                    byte tmp = (byte)(BitArray[i] >> _shiftBits);
                    if (i + 1 < _cnt)
                    {
                        tmp |= (byte)(BitArray[i + 1] << (8 - _shiftBits));
                    }
                    BitArray[i] = tmp;
                }
                shiftCount -= (uint)_shiftBits;
                BitCount -= (uint)_shiftBits;
            }
        }

        /// <summary>
        /// Entry n - 1 holds n low-order one bits, for field lengths 1 to 16: a length of 5 uses
        /// 0x1F.
        /// </summary>
        private static ushort[] maskValue = new ushort[] { 0x01, 0x03, 0x07, 0x0F, 0x1f, 0x3F, 0x7F, 0xFF,
                                                           0x1ff, 0x3ff, 0x7ff, 0xfff, 0x1fff, 0x3fff, 0x7fff, 0xffff};

        /// <summary>
        /// Reads an MSB-first field of bitLength bits at bitOff, returns it in the low bits and
        /// advances bitOff past it; with swap set and 8 or more bits, the two result bytes are
        /// exchanged.
        /// </summary>
        public ushort GetData(ref uint bitOff, uint bitLength, bool swap)
        {
            if (bitLength == 0 ||  bitLength > 16)
            {
                throw new ArgumentOutOfRangeException("bitLength");
            }
            if (bitOff + bitLength > BitCount)
            {
                throw new ArgumentOutOfRangeException("bitOff");
            }
            // The window path reads 4 bytes starting at the field's byte, so 32 bits of room must
            // exist from bitOff.
            if (!CheckCapacity(bitOff + 32))
            {
                throw new ArgumentOutOfRangeException("capacity");
            }

            uint off = Off(bitOff);
            uint bit = Bit(bitOff);

            uint val;
            ushort mask = maskValue[bitLength - 1];
            // Fields that cross a byte boundary go through a 32-bit window; fields inside one byte
            // are read from that byte directly.
            if (Off(bitOff + bitLength - 1) != off)
            {
                // RetrieveData assembles little-endian, so Swap puts byte off in the top 8 bits.
                // For bitOff 5 and length 6, shifting right by 32 - 5 - 6 = 21 leaves bits 5 to 10
                // at the bottom, and mask 0x3F keeps them.
                val = Swap(RetrieveData(off));
                val >>= (int)(32 - bit - bitLength);
                bitOff += bitLength;
                mask &= LOWord(val);
                if (swap && bitLength >= 8)
                {
                    mask = Swap(mask);
                }

                return mask;
            }
            else
            {
                bitOff += bitLength;
                byte tmp = BitArray[off];
                // Eight bits inside one byte means bit is 0, so the whole byte is the value; swap
                // has no effect in this branch.
                if (bitLength == 8)
                {
                    return tmp;
                }
                // Moves the field down to bit 0: with bit 2 and length 3 the shift is 3.
                tmp >>= (int)(8 - bit - bitLength);
                return (ushort)( mask & tmp) ;    
            }   
        }

        /// <summary>
        /// LSB-first counterpart of GetData: the field starts at position bit of byte off, counted
        /// from the least significant end, so the window needs no byte swap.
        /// </summary>
        public ushort GetData0(ref uint bitOff, uint bitLength, bool swap)
        {
            if (bitLength == 0 || bitLength > 16)
            {
                throw new ArgumentOutOfRangeException("bitLength");
            }
            if (bitOff + bitLength > BitCount)
            {
                throw new ArgumentOutOfRangeException("bitOff");
            }
            if (!CheckCapacity(bitOff + 32))
            {
                throw new ArgumentOutOfRangeException("capacity");
            }

            uint off = Off(bitOff);
            uint bit = Bit(bitOff);

            uint val;
            ushort mask = maskValue[bitLength - 1];
            if (Off(bitOff + bitLength - 1) != off)
            {
                val = RetrieveData(off);
                // For bitOff 5 and length 6, shifting right by 5 leaves the top 3 bits of byte 0
                // and the low 3 bits of byte 1 under mask 0x3F.
                val >>= (int)(bit);
                bitOff += bitLength;
                mask &= LOWord(val);
                if (swap && bitLength >= 8)
                {
                    mask = Swap(mask);
                }

                return mask;
            }
            else
            {
                bitOff += bitLength;
                byte tmp = BitArray[off];
                if (bitLength == 8)
                {
                    return tmp;
                }
                tmp >>= (int)(bit);
                return (ushort)(mask & tmp);
            }
        }

        /// <summary>
        /// Writes the low bitLength bits of value as an MSB-first field at bitOff and advances
        /// bitOff; any higher bits of value are masked off.
        /// </summary>
        public void SetData(ushort value, ref uint bitOff, uint bitLength, bool swap)
        {
            if (bitLength == 0 || bitLength > 16)
            {
                throw new ArgumentOutOfRangeException("bitLength");
            }
            // Writing may start exactly at BitCount, which appends.
            if (bitOff > BitCount)
            {
                // this insures that there are no holes in the bitarray
                throw new ArgumentOutOfRangeException("bitOff");
            }
            if (!CheckCapacity(bitOff + 32))
            {
                throw new ArgumentOutOfRangeException("capacity");
            }

            // Update bit counter if we position it past the end
            if (bitOff + bitLength > BitCount) 
            {
                // BitCount only grows here; a write inside the used range leaves it unchanged.
                BitCount = bitOff + bitLength;
            }

            uint off = Off(bitOff);
            uint bit = Bit(bitOff);
            
            uint val, tmp, mask = maskValue[bitLength - 1];
            if ((bitOff + bitLength-1) / 8 != off)
            {
                // Converts the window to big-endian so the field sits where GetData finds it,
                // clears the field's bits, ORs the new ones in, and swaps back before storing all
                // 4 bytes. Bits outside the mask are rewritten unchanged.
                val = Swap(RetrieveData(off));
                if (swap && bitLength >= 8)
                {
                    value = Swap(value);
                }
                tmp = value;
                tmp <<= (int)(32 - bit - bitLength);
                mask <<= (int)(32 - bit - bitLength);
                val &= ~mask;
                val |= (uint)(tmp & mask);
                StoreData(off, Swap(val));
                bitOff += bitLength;
            }
            else
            {
                bitOff += bitLength;
                if (bitLength == 8)
                {
                    // Here bit is 0, so the low byte of value replaces the whole byte.
                    BitArray[off] = LOByte(value);
                    return;
                }
                
                // Moves value and mask to the field's place in the byte, then clears and sets only
                // those bits.
                value <<= (int)(8 - bit - bitLength);
                mask <<= (int)(8 - bit - bitLength);
                BitArray[off] &= (byte)~mask;
                BitArray[off] |= (byte)(value & mask);
            }
        }

        /// <summary>
        /// LSB-first counterpart of SetData, with the same checks and the same BitCount growth; the
        /// field is placed from position bit, counted from the least significant end.
        /// </summary>
        public void SetData0(ushort value, ref uint bitOff, uint bitLength, bool swap)
        {
            if (bitLength == 0 || bitLength > 16)
            {
                throw new ArgumentOutOfRangeException("bitLength");
            }
            if (bitOff > BitCount)
            {
                // this insures that there are no holes in the bitarray
                throw new ArgumentOutOfRangeException("bitOff");
            }
            if (!CheckCapacity(bitOff + 32))
            {
                throw new ArgumentOutOfRangeException("capacity");
            }

            // Update bit counter if we position it past the end
            if (bitOff + bitLength > BitCount)
            {
                BitCount = bitOff + bitLength;
            }

            uint off = Off(bitOff);
            uint bit = Bit(bitOff);

            uint val, tmp, mask = maskValue[bitLength - 1];
            if ((bitOff + bitLength-1)/8  != off)
            {
                bitOff += bitLength;

                val = RetrieveData(off);
                if (swap && bitLength >= 8)
                {
                    value = Swap(value);
                }
                tmp = value;
                // The little-endian window needs no swap: the field and mask move up by bit before
                // the field is cleared and ORed.
                tmp <<= (int)(bit);
                mask <<= (int)(bit);
                val &= ~mask;
                val |= (uint)(tmp & mask);
                StoreData(off, val);
            }
            else
            {
                bitOff += bitLength;
                if (bitLength == 8)
                {
                    BitArray[off] = LOByte(value); 
                    return;
                }
                value <<= (int)(bit);
                mask <<= (int)(bit);
                BitArray[off] &= (byte)~mask;
                BitArray[off] |= (byte)(value & mask);

            }
        }

        public static byte HINib(ushort data)
        {
            return (byte)(data >> 4);
        }

        public static byte LONib(ushort data)
        {
            return (byte)(data & 0xF);
        }

        public static byte HIByte(ushort data)
        {
            return (byte)(data >> 8);
        }

        public static byte LOByte(ushort data)
        {
            return (byte)(data & 0xFF);
        }

        public static ushort HIWord(uint data)
        {
            return (ushort)(data >> 16);
        }

        public static ushort LOWord(uint data)
        {
            return (ushort)(data & 0xFFFF);
        }

        public static uint HIValue(ulong data)
        {
            return (uint)(data >> 32);
        }

        public static uint LOValue(ulong data)
        {
            return (uint)(data & 0xFFFFFFFF);
        }

        /// <summary>
        /// Joins the low nibbles of both arguments, low part first: MakeByte(0x3, 0xA) is 0xA3.
        /// </summary>
        public static byte MakeByte(byte loValue, byte hiValue)
        {
            return (byte)((loValue & 0xF) | ((hiValue & 0xF) << 4));
        }

        public static ushort MakeWord(byte loValue, byte hiValue)
        {
            return (ushort)((loValue & 0xFF) | ((hiValue & 0xFF) << 8));
        }

        public static uint MakeValue(ushort loValue, ushort hiValue)
        {
            return (uint)((loValue & 0xFFFF) | ((hiValue & 0xFFFF) << 16));
        }

        public static ulong MakeValueLong(uint loValue, uint hiValue)
        {
            return (loValue & 0xFFFFFFFFUL) | ((hiValue & 0xFFFFFFFFUL) << 32);
        }

		private static uint Off(uint bitOff)
		{
			// bitOff 13 gives byte 1 here, and Bit gives 5.
			return bitOff >> 3;
		}

		private static uint Bit(uint bitOff)
		{
			return bitOff & 7;
		}

        /// <summary>
        /// Exchanges the two bytes: 0x1234 becomes 0x3412.
        /// </summary>
        private static ushort Swap(ushort val)
        {
            return MakeWord(HIByte(val), LOByte(val));
        }

        /// <summary>
        /// The swapped high word becomes the low word and the swapped low word becomes the high
        /// word, which reverses all 4 bytes: 0x11223344 becomes 0x44332211.
        /// </summary>
        private static uint Swap(uint val)
        {
            return MakeValue(Swap(HIWord(val)), Swap(LOWord(val)));
        }

        /// <summary>
        /// Little-endian read of 4 bytes from idx: the bytes 0x01 0x02 0x03 0x04 give 0x04030201.
        /// </summary>
        private uint RetrieveData(uint idx)
        {
            return MakeValue( MakeWord(BitArray[idx], BitArray[idx + 1]), MakeWord(BitArray[idx + 2], BitArray[idx + 3]));          
        }

        /// <summary>
        /// Inverse of RetrieveData: the lowest byte of data goes to idx.
        /// </summary>
        private void StoreData(uint idx, uint data)
        {
            BitArray[idx] = LOByte((ushort)data);
            BitArray[idx+1]   = HIByte((ushort)data);
            BitArray[idx+2] = LOByte(HIWord(data));
            BitArray[idx + 3] = HIByte(HIWord(data));            
        }

        #region ICloneable Members

        public object Clone()
        {
            // Copies through the protected constructor, so the clone gets its own buffer instead
            // of sharing this one.
            return new AseBitArray(this);
        }

        #endregion
    }
}

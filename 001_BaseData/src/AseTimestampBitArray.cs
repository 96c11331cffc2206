/*
 * Stores 8-bit data frames, each followed in the base buffer by a 16-bit timestamp, so every data
 * byte occupies 24 raw bits. Public offsets and BitCount count data bits only; Bit2Off and Off2Bit
 * translate them to and from raw base offsets, and every base read or write runs on raw offsets.
 * Reads gather data bits across frames while skipping the timestamps, and they return the last
 * frame's timestamp adjusted by the position of the last bit read. SetData0 appends one data byte
 * together with its timestamp.
 */
using System;

namespace BaseData
{
    // 8 bit timestamp bit array;
    public class AseTimestampBitArray : AseBitArray, ICloneable
    {
        /// <summary>
        /// Holds 1000000 divided by the value assigned to BitTime, not the assigned value itself.
        /// </summary>
        private uint bitTime;

        private uint startTime;

        private uint lastTime;

        public uint BitTime
        {
            get
            {
                return bitTime;
            }

            set
            {
                // Integer division: assigning 9600 stores 104, and assigning 0 throws
                // DivideByZeroException.
                bitTime = 1000000 / value;
            }
        }

        public uint StartTime
        {
            get
            {
                return startTime;
            }

            set
            {
                startTime = value;
            }
        }

        public uint LastTime
        {
            get
            {
                return lastTime;
            }

            set
            {
                lastTime = value;
            }
        }

        public new uint BitCount
        {
            get
            {
                // A raw count of 48 (two frames of 24 bits) reads as 16 data bits, and setting 16
                // stores 48.
                return Off2Bit(base.BitCount);
            }

            set
            {
                base.BitCount  = Bit2Off(value);
                // Clearing the count also resets both times.
                if (BitCount == 0)
                {
                    StartTime = 0;
                    LastTime = 0;
                }
            }
        }

        public AseTimestampBitArray() : base()
        {
        }

        public AseTimestampBitArray(uint size) : base(size)
        {
        }

        public AseTimestampBitArray(uint size, uint baud) : base(size)
        {
            BitTime = baud;
        }

        protected AseTimestampBitArray(AseTimestampBitArray obj) : base(obj)
        {
            bitTime = obj.bitTime;
            startTime = obj.startTime;
            lastTime = obj.lastTime;
        }

        /// <summary>
        /// Compares against data bits, not raw bits.
        /// </summary>
        public new bool CheckOffset(uint bitOff)
        {
            return (bitOff < BitCount);
        }

        public ushort GetData(ref uint bitOff, uint bitLength, ref uint timestamp, bool swap)
        {
            ushort data = 0; 

            // now is a raw offset; because 24 is a multiple of 8, now & 7 is still the bit within
            // the current data byte.
            uint now = Bit2Off(bitOff);
            timestamp = 0;
            while (bitLength > 0)
            {
                // Reads no further than the end of the current data byte and appends each piece
                // below the bits read so far.
                uint lenth = Math.Min((8 - (now & 7)), bitLength);
                data <<= (int)lenth;
                data |= base.GetData(ref now, lenth, swap);
                bitLength -= lenth;
 				
                // The timestamp is the 16 bits right after the data byte holding the last bit
                // read, read LSB-first, and each pass overwrites it.
                uint hit = Off2TS(now - 1);
                timestamp = GetData0(ref hit, 16, swap);
                // Reaching a byte boundary lands on the timestamp, so 16 bits are skipped to reach
                // the next data byte.
                if ((now & 7) == 0)
                {
                    now += 16;
                }
            }
            bitOff = Off2Bit(now);

            // Moves the timestamp back by the last bit's index within its byte times BitTime,
            // divided by 100: index 3 with BitTime 104 subtracts 312 / 100 = 3.
            timestamp -= (uint)(((bitOff - 1) & 7) * BitTime) / 100;
            return data;
        }

        public ushort GetData0(ref uint bitOff, uint bitLength, ref uint timestamp, bool swap)
        {
            ushort data = 0;
            uint idx = 0;
            uint now = Bit2Off(bitOff);
            timestamp = 0;
            while (bitLength > 0)
            {
                uint lenth = Math.Min((8 - (now & 7)),  bitLength);
                data |= (ushort)(base.GetData0(ref now, lenth, swap) << (int)idx);
                idx += lenth;
                bitLength -= lenth;

                uint hit = Off2TS(now - 1);
                timestamp = GetData0(ref hit, 16, swap); 
                if ((now & 7) == 0)
                {
                    now += 16;   
                }
            }
            bitOff = Off2Bit(now);
            
            // LSB-first, so the adjustment uses 7 minus the index: a last bit at index 7 subtracts
            // nothing.
            timestamp -= (uint)((7 - ((bitOff-1) & 7)) * BitTime) / 100;
            return data;
        }

        /// <summary>
        /// Sets the data for a N bit frame 
        /// </summary>
        /// <param name="data">8 bit data</param>
        /// <param name="bitOff">bit position</param>
        public void SetData0(ushort data, ref uint bitOff, uint bitLength, ushort timestamp, bool swap)
        {
            // Only whole bytes are accepted, so every frame stays at 24 raw bits.
            if (bitLength != 8)
            {
                throw new ArgumentOutOfRangeException("bitLength", "Parameter bitLength must be eight");
            }

            uint now = Bit2Off(bitOff);
            // Base SetData0 rejects raw offsets past the raw BitCount, so frames append
            // contiguously. bitOff 8 maps to raw 24 and comes back as 16 after 24 raw bits are
            // written.
            SetData0((ushort)data, ref now, bitLength, swap);
            SetData0(timestamp, ref now, 16, swap);
            bitOff = Off2Bit(now);
        }

        public uint ComputeBitTime(uint bits)
        {
            // Uses the stored quotient: 16 bits at BitTime 104 give 1664.
            return bits * BitTime;
        }

        public uint ComputeTotalBitTime()
        {
            // Counts data bits only, so timestamp bits add no time.
            return ComputeBitTime(BitCount);
        }

        private static uint Bit2Off(uint bit)
        {
            // Data bit 10 lies in frame 1 at bit 2, so its raw offset is 1 * 24 + 2 = 26, and
            // Off2Bit(26) gives 10 back.
            uint off = (bit / 8) * 24 + bit % 8;
            return off;
        }

        private static uint Off2Bit(uint bit)
        {
            return (bit / 24) * 8 + bit % 8;
        }

        private static uint Off2TS(uint bit)
        {
            // Start of the byte after the one holding bit; for a raw data bit, that is its frame's
            // timestamp: 25 gives 32.
            return bit /8 * 8 + 8;
        }

        #region ICloneable Members

        /// <summary>
        /// Hides the base Clone. Because ICloneable is listed again, calls through the interface
        /// reach this method, while calls through an AseBitArray reference still produce a plain
        /// AseBitArray.
        /// </summary>
        public new object Clone()
        {
            // Deep Copy the AseTimestampBitArray
            return new AseTimestampBitArray(this);
        }

        #endregion
    }
}

/*
 * Holds one data word: a raw value, a 16-bit timestamp, a word value, a WordStatus and a
 * WordsPerRaw count. The byte constructors store the same byte as both raw and word data. The full
 * constructor takes every field as given. Equality ignores Timestamp, while Clone copies all five
 * fields through a protected copy constructor that subclasses can also use.
 */
using System;

namespace Protocols
{
    public class ProtocolData : IEquatable<ProtocolData>, ICloneable
    {
        private uint rawData;

        private ushort timeStamp;
        private uint wordData;

        private WordStatus wordStatus;
        private int wordsPerRaw;

        public uint RawData
        {
            get { return rawData; }
            set { rawData = value; }
        }

        public ushort Timestamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }

        public uint WordData
        {
            get { return wordData; }
            set { wordData = value; }
        }

        public WordStatus WordStatus
        {
            get { return wordStatus; }
            set { wordStatus = value; }
        }

        public int WordsPerRaw
        {
            get { return wordsPerRaw; }
            set { wordsPerRaw = value; }
        }

        public ProtocolData()
        {
            // Every constructor that chains here starts with WordsPerRaw at 1. The five-argument
            // and copy constructors do not chain, so they take it from their arguments.
            WordsPerRaw = 1;
        }

        public ProtocolData(byte data) : this()
        {
            RawData = data;
            WordStatus = WordStatus.None;
            WordData = data;
        }

        public ProtocolData(byte data, ushort timestamp) : this(data)
        {
            Timestamp = timestamp;
        }

        /// <summary>
        /// Chains to the byte constructor, then replaces WordStatus.None with the given status.
        /// RawData and WordData both stay equal to data.
        /// </summary>
        public ProtocolData(byte data, WordStatus wordStatus) : this(data)
        {
            RawData = data;
            WordStatus = wordStatus;
            WordData = data;
        }

        public ProtocolData(byte data, WordStatus wordStatus, ushort timestamp) : this(data, wordStatus)
        {
            Timestamp = timestamp;
        }

        /// <summary>
        /// There is no range check on wordsPerRaw, so 0 or a negative value is stored as given.
        /// </summary>
        public ProtocolData(uint rawData, ushort timestamp, uint wordData, WordStatus wordStatus, int wordsPerRaw)
        {
            RawData = rawData;
            Timestamp = timestamp;
            WordStatus = wordStatus;
            WordData = wordData;
            WordsPerRaw = wordsPerRaw;
        }

        //protected constructor for clone
        protected ProtocolData(ProtocolData obj)
        {
            RawData = obj.RawData;
            Timestamp = obj.Timestamp;
            WordData = obj.WordData;
            WordStatus = obj.WordStatus;
            WordsPerRaw = obj.WordsPerRaw;
        }

        #region IEquatable Implementation

        /// <summary>
        /// Every field except Timestamp is compared, so new ProtocolData(65, 5) and new
        /// ProtocolData(65, 9) are equal. A null argument returns false.
        /// </summary>
        public bool Equals(ProtocolData other)
        {
            if (other == null)
            {
                return false;
            }
            if (RawData != other.RawData)
            {
                return false;
            }
            if (WordData != other.WordData)
            {
                return false;
            }
            if (WordStatus != other.WordStatus)
            {
                return false;
            }
            if (WordsPerRaw != other.WordsPerRaw)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region ICloneable Implementation

        /// <summary>
        /// Returns a new instance whose fields, Timestamp included, are copied from this one.
        /// </summary>
        public object Clone()
        {
            return new ProtocolData(this);
        }

        #endregion
    }
}

/*
 * A byte list with the change events of ListCollection, plus copy construction, cloning and
 * element-by-element equality.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BaseData
{
	[Serializable]
	public class ByteCollection : ListCollection<byte>, ICloneable, IEquatable<ByteCollection>
	{
		public ByteCollection() : base(new List<byte>())
		{
		}

		/// <summary>
		/// Starts with size zero bytes rather than an empty list of that capacity, so Count equals
		/// size.
		/// </summary>
		public ByteCollection(int size) : base(new List<byte>(new byte[size]))
		{
		}

		public ByteCollection(byte[] value) : base(new List<byte>(value))
		{
		}

		protected ByteCollection(ByteCollection obj) : base(new List<byte>(obj))
		{
		}

		public object Clone()
		{
			return new ByteCollection(this);
		}

		public bool Equals(ByteCollection other)
		{
			if (this.Count != other.Count)
				return false;

			for (int i = 0; i < other.Count; i++)
			{
				if (this[i] != other[i])
					return false;
			}
			return true;
		}
	}

}

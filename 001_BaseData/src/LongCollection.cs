/*
 * A list of int values with change events, cloning and element-by-element equality.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BaseData
{
	[Serializable]
	public class LongCollection : ListCollection<int>, ICloneable, IEquatable<LongCollection>
	{
		public LongCollection() : base(new List<int>())
		{
		}

		public LongCollection(int size) : base(new List<int>(new int[size]))
		{
			// Each slot starts at int.MinValue rather than 0. The SetItem events raised here reach
			// no handler, because none can be attached yet.
			for (int i = 0; i < Count; i++)
				this[i] = int.MinValue;
		}

		protected LongCollection(LongCollection obj) : base(new List<int>(obj))
		{
		}

		public object Clone()
		{
			return new LongCollection(this);
		}

		public bool Equals(LongCollection other)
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

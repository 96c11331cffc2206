/*
 * A list of LongCollection rows whose clone is deep: each row is cloned, and equality compares
 * rows in order with LongCollection.Equals.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BaseData
{
	[Serializable]
	public class LongVectorCollection : ListCollection<LongCollection>, ICloneable, IEquatable<LongVectorCollection>
	{
		public LongVectorCollection() : base(new List<LongCollection>())
		{
		}

		public LongVectorCollection(int size) : base(new List<LongCollection>(size))
		{
		}

		protected LongVectorCollection(LongVectorCollection obj) : base(new List<LongCollection>())
		{
			// Adding cloned rows means changes to a row of the copy never reach the original,
			// unlike copying the list of references.
			foreach (LongCollection item in obj)
				this.Add((LongCollection)item.Clone());
		}

		public object Clone()
		{
			return new LongVectorCollection(this);
		}

		public bool Equals(LongVectorCollection other)
		{
			if (this.Count != other.Count)
				return false;

			for (int i = 0; i < other.Count; i++)
			{
				if (!this[i].Equals(other[i]))
					return false;
			}
			return true;
		}
	}

}

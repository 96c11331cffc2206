/*
 * A list of strings with change events, built from any string sequence or from
 * System.Collections.Specialized.StringCollection, with cloning and equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BaseData
{
	[Serializable]
	public class StringCollection : ListCollection<string>, ICloneable, IEquatable<StringCollection>
	{
		public StringCollection() : base(new List<string>())
		{
		}

		public StringCollection(IEnumerable<string> collection) : base(new List<string>(collection))
		{
		}

		public StringCollection(System.Collections.Specialized.StringCollection collection) : base(new List<string>())
		{
			// Copied one item at a time through Add, because the specialized collection is not an
			// IEnumerable<string>.
			foreach (string item in collection)
				this.Add(item);
		}

		protected StringCollection(StringCollection obj) : base(new List<string>(obj))
		{
		}

		public object Clone()
		{
			return new StringCollection(this);
		}

		public bool Equals(StringCollection other)
		{
			if (this.Count != other.Count)
				return false;

			for (int i = 0; i < other.Count; i++)
			{
				// String != compares by value and ordinally, and two null entries count as equal.
				if (this[i] != other[i])
					return false;
			}
			return true;
		}
	}

}

/*
 * Holds a list of AseTypeDataCollection rows, giving a two-level table. Clone clones each row, and
 * each row clones its own AseTypeData values, so the copy is deep at both levels.
 */
using System.Collections.Generic;
using System;

namespace BaseData
{
	[Serializable]
	public class AseTypeDataVectorCollection : ListCollection<AseTypeDataCollection>, ICloneable
	{
		public AseTypeDataVectorCollection(): base(new List<AseTypeDataCollection>())
		{
		}
		protected AseTypeDataVectorCollection(AseTypeDataVectorCollection obj):base(new List<AseTypeDataCollection>())
		{
			foreach(AseTypeDataCollection atdc in obj)
			{
				Add((AseTypeDataCollection)atdc.Clone());
			}
		}
		#region ICloneable Members

		public object Clone()
		{
			return new AseTypeDataVectorCollection(this);
		}

		#endregion
	}
}

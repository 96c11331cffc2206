/*
 * Holds a list of AseTypeData values; Clone builds a new list from per-element clones, so the copy
 * shares no element objects with the source.
 */
using System.Collections.Generic;
using System;

namespace BaseData
{
	[Serializable]
	public class AseTypeDataCollection : ListCollection<AseTypeData>, ICloneable
	{
		public AseTypeDataCollection():base(new List<AseTypeData>())
		{
		}
		protected AseTypeDataCollection(AseTypeDataCollection obj) : base(new List<AseTypeData>())
		{
			foreach(AseTypeData atd in obj)
			{
				Add((AseTypeData)(atd.Clone()));
			}
		}
		#region ICloneable Members

		public object Clone()
		{
			return new AseTypeDataCollection(this);
		}

		#endregion
	}
}

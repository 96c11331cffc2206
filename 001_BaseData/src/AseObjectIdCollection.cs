/*
 * Serializable list of AseObjectId whose Clone builds a new list and fills it with the Clone() of
 * each id, in the same order.
 */
using System.Collections.Generic;
using System;

namespace BaseData
{
	[Serializable]
	public class AseObjectIdCollection : ListCollection<AseObjectId>, ICloneable
	{
		public AseObjectIdCollection():base(new List<AseObjectId>())
		{
		}

		protected AseObjectIdCollection(AseObjectIdCollection obj) : base(new List<AseObjectId>())
		{
			foreach(AseObjectId id in obj)
			{
				Add((AseObjectId)(id.Clone()));
			}
		}
		#region ICloneable Members

		public object Clone()
		{
			return new AseObjectIdCollection(this);
		}

		#endregion
	}
}

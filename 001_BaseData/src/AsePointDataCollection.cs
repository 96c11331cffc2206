/*
 * A list of AsePointData whose Clone deep-copies the collection, cloning each point in order.
 */
using System;

namespace BaseData
{
	/// <summary>
	/// Contains a collection of AsePointData.
	/// </summary>
	[Serializable]
    public class AsePointDataCollection : ListCollection<AsePointData>, ICloneable
    {
		public AsePointDataCollection() : base()
		{
		}

		protected AsePointDataCollection(AsePointDataCollection obj) : this()
		{
			if (obj == null)
				throw new ArgumentNullException("obj");
			// Clearing ensures that the copy holds only the source's items.
			this.Clear();
			foreach (AsePointData ap in obj)
				this.Add((AsePointData)ap.Clone());
		}

		#region IClonable Members

		public object Clone()
		{
			return new AsePointDataCollection(this);
		}

		#endregion

    }
}

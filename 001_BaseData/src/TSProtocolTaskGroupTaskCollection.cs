/*
 * List of task groups whose Clone copies each group through its own Clone, giving a deep copy down
 * to the tasks.
 */
using System;

namespace BaseData
{
	[Serializable]
	public class TSProtocolTaskGroupTaskCollection : ListCollection<TSProtocolTaskGroup>, ICloneable
	{
		public TSProtocolTaskGroupTaskCollection()
		{
		}
		protected TSProtocolTaskGroupTaskCollection(TSProtocolTaskGroupTaskCollection obj)  : this()
		{
			foreach(TSProtocolTaskGroup task in obj.Items)
			{
				Items.Add((TSProtocolTaskGroup)task.Clone());
			}
		}
		#region ICloneable Members
		public object Clone()
		{
			return new TSProtocolTaskGroupTaskCollection(this);
		}
		#endregion
	}
}

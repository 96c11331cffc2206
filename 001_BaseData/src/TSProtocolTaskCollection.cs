/*
 * Serializable list of protocol tasks, adding nothing to ListCollection.
 */
using System;

namespace BaseData
{
	[Serializable]
	public class TSProtocolTaskCollection : ListCollection<TSProtocolTask>
	{
	}
}

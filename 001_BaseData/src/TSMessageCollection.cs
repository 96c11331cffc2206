/*
 * Serializable ListCollection of TSMessage with no members of its own.
 */
using System;

namespace BaseData
{
	[Serializable]
	public class TSMessageCollection : ListCollection<TSMessage>
	{
	}
}

/*
 * Serializable ListCollection of TSExchange with no members of its own.
 */
using System;

namespace BaseData
{
	[Serializable]
	public class TSExchangeCollection : ListCollection<TSExchange>
	{
	}
}

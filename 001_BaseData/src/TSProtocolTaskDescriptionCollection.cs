/*
 * Serializable list of protocol task descriptions, adding nothing to ListCollection.
 */
using System;

namespace BaseData
{
    [Serializable()]
    public class TSProtocolTaskDescriptionCollection : ListCollection<TSProtocolTaskDescription>
    {
    }
}

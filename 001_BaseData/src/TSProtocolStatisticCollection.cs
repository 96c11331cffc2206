/*
 * A list of protocol statistics whose Clone builds a new list and clones every element into it, so
 * editing a statistic in the clone leaves the source unchanged.
 */
namespace BaseData
{
    [System.SerializableAttribute]
    public class TSProtocolStatisticCollection : ListCollection<TSProtocolStatistic>,
        System.ICloneable
    {
        public TSProtocolStatisticCollection() { }
        protected TSProtocolStatisticCollection(TSProtocolStatisticCollection obj) :
            this()
        {
            foreach (TSProtocolStatistic element in obj.Items)
            {
                Items.Add((TSProtocolStatistic)element.Clone());
            }
        }
        public object Clone() => new TSProtocolStatisticCollection(this);
    }
}

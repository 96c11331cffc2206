/*
 * A ListCollection of IecAPGenericData entries that adds no members of its own.
 */
namespace BaseData
{
    [System.SerializableAttribute]
    public class IecAPGenericDataCollection : ListCollection<IecAPGenericData>
    {
        public IecAPGenericDataCollection()
        {
        }
    }
}

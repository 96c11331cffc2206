/*
 * A ListCollection of TSForceError items that adds no members of its own.
 */
namespace BaseData
{
    [System.SerializableAttribute]
    public class TSForceErrorCollection : ListCollection<TSForceError>
    {
        public TSForceErrorCollection()
        {
        }
    }
}

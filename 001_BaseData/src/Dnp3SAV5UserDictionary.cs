using System.Collections.Generic;
using System.Linq;
using BaseData;
using BaseData.Dnp;

namespace BaseData
{
    /// <summary>
    /// Class that represents a dictionary derived from class <see cref="Dictionary{TKey,TValue}"/> of <see cref="Dnp3SAV5User"/> instances
    /// indexed by the <see cref="uint"/> type.
    /// </summary>
    public class Dnp3SAV5UserDictionary : Dictionary<uint, Dnp3SAV5User>
    {
        /// <summary>
        /// Empty dictionary; adding a duplicate key throws, as Dictionary does.
        /// </summary>
        public Dnp3SAV5UserDictionary()
        { }
    }
}

using System;
using System.Xml.Serialization;

namespace BaseData
{
    /// <summary>
    /// Provides a collection of <see cref="Dnp3SAV5Rtu"/> instances.
    /// </summary>
    /// <remarks>
    /// Class implements the .NET <see cref="ICloneable"/> interface.
    /// </remarks>
    [Serializable()]
    public class Dnp3SAV5RtuCollection : ListCollection<Dnp3SAV5Rtu>, ICloneable
    {
        /// <summary>
        /// Initialises a new instance.
        /// </summary>
        public Dnp3SAV5RtuCollection()
        {
        }

        /// <summary>
        /// Deep copy constructor.
        /// </summary>
        /// <param name="obj">The source object.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="obj"/> argument is a null reference.
        /// </exception>
        protected Dnp3SAV5RtuCollection(Dnp3SAV5RtuCollection obj)
            : this()
        {
            // Each RTU is cloned, so the copy shares no Dnp3SAV5Rtu with the source.
            if (obj == null)
                throw new ArgumentNullException("obj");

            Clear();
            foreach (var item in obj)
                Add(item.Clone() as Dnp3SAV5Rtu);
        }

        #region ICloneable Members

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns>An object that is a copy of this instance.</returns>
        public object Clone()
        {
            return new Dnp3SAV5RtuCollection(this);
        }
        #endregion
    }
}

using System;
using System.Xml.Serialization;

namespace BaseData
{
    /// <summary>
    /// Provides a collection of <see cref="Dnp3SAV5User"/> instances.
    /// </summary>
    /// <remarks>
    /// Class implements the .NET <see cref="ICloneable"/> interface.
    /// </remarks>
    [Serializable()]
    public class Dnp3SAV5UserCollection : ListCollection<Dnp3SAV5User>, ICloneable
    {
        /// <summary>
        /// Initialises a new instance.
        /// </summary>
        public Dnp3SAV5UserCollection()
        {
        }

        /// <summary>
        /// Deep copy constructor.
        /// </summary>
        /// <param name="obj">The source object.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="obj"/> argument is a null reference.
        /// </exception>
        protected Dnp3SAV5UserCollection(Dnp3SAV5UserCollection obj)
            : this()
        {
            // Each user is cloned, so the new collection shares no Dnp3SAV5User with the source.
            if (obj == null)
                throw new ArgumentNullException("obj");

            Clear();
            foreach (var item in obj)
                Add(item.Clone() as Dnp3SAV5User);
        }

        #region ICloneable Members

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns>An object that is a copy of this instance.</returns>
        public object Clone()
        {
            return new Dnp3SAV5UserCollection(this);
        }
        #endregion
    }
}

using System;
using System.Linq;
using BaseData.Misc;
using System.Xml.Serialization;

namespace BaseData
{
    /// <summary>
    /// Binding list of outstation keys for editing in a grid, raising ItemRemoved when a row is
    /// deleted.
    /// </summary>
    public class Dnp3SAV5RtuBindingCollection : BindingListEx<Dnp3SAV5Rtu>
    {
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public Dnp3SAV5RtuBindingCollection()
        {
        }

        /// <summary>
        /// Creates a new <see cref="Dnp3SAV5RtuBindingCollection"/> instance from the specified <see cref="Dnp3SAV5RtuCollection"/> instance.
        /// </summary>
        /// <param name="obj">The source <see cref="Dnp3SAV5RtuCollection"/> instance to clone.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="obj"/> argument is a null reference.
        /// </exception>
        public Dnp3SAV5RtuBindingCollection(Dnp3SAV5RtuCollection obj)
            : this()
        {
            // Items are shared with the source collection, not cloned.
            if (obj == null)
                throw new ArgumentNullException("obj");
            this.Clear();
            foreach (var item in obj)
                this.Add(item);
        }

        /// <summary>
        /// Performs implicit conversion of the <see cref="Dnp3SAV5RtuBindingCollection"/> data type to a <see cref="Dnp3SAV5RtuCollection"/> array containing <see cref="Dnp3SAV5Rtu"/>
        /// instances.
        /// </summary>
        /// <param name="value"><see cref="Dnp3SAV5RtuBindingCollection"/> instance to be cloned.</param>
        /// <returns>The cloned <see cref="Dnp3SAV5RtuCollection"/>.</returns>
        public static implicit operator Dnp3SAV5RtuCollection(Dnp3SAV5RtuBindingCollection value)
        {
            var result = new Dnp3SAV5RtuCollection();
            if (value != null)
                foreach (var item in value)
                    result.Add(item);
            return result;
        }
    }
}

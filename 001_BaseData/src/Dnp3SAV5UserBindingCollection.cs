using System;
using System.Linq;
using BaseData.Misc;
using System.Xml.Serialization;

namespace BaseData
{
    /// <summary>
    /// Provides a binding collection class for displaing Dnp3SAV5User objects in the DataGridView
    /// control referenced by <see cref="UserKeyDataGridViewForm"/> class.
    /// </summary>
    public class Dnp3SAV5UserBindingCollection : BindingListEx<Dnp3SAV5User>
    {
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public Dnp3SAV5UserBindingCollection()
        {
        }

        /// <summary>
        /// Creates a new <see cref="Dnp3SAV5UserBindingCollection"/> instance from the specified <see cref="Dnp3SAV5UserCollection"/> instance.
        /// </summary>
        /// <param name="obj">The source <see cref="Dnp3SAV5UserCollection"/> instance to clone.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="obj"/> argument is a null reference.
        /// </exception>
        public Dnp3SAV5UserBindingCollection(Dnp3SAV5UserCollection obj)
            : this()
        {
            // Items are shared with the source collection, so grid edits reach the same
            // Dnp3SAV5User objects.
            if (obj == null)
                throw new ArgumentNullException("obj");
            this.Clear();
            foreach (var item in obj)
                this.Add(item);
        }

        /// <summary>
        /// Performs implicit conversion of the <see cref="Dnp3SAV5UserBindingCollection"/> data type to a <see cref="Dnp3SAV5UserCollection"/> array containing <see cref="Dnp3SAV5User"/>
        /// instances.
        /// </summary>
        /// <param name="value"><see cref="Dnp3SAV5UserBindingCollection"/> instance to be cloned.</param>
        /// <returns>The cloned <see cref="Dnp3SAV5UserCollection"/>.</returns>
        public static implicit operator Dnp3SAV5UserCollection(Dnp3SAV5UserBindingCollection value)
        {
            var result = new Dnp3SAV5UserCollection();
            if (value != null)
                foreach (var item in value)
                    result.Add(item);
            return result;
        }
    }
}

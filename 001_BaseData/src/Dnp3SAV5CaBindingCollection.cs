using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace BaseData
{
    /// <summary>
    /// Provides a binding collection class for displaing Dnp3SAV5Ca objects in a DataGridView control.
    /// </summary>
    public class Dnp3SAV5CaBindingCollection : BindingList<Dnp3SAV5Ca>
    {
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public Dnp3SAV5CaBindingCollection()
        {
        }

        /// <summary>
        /// Creates a new <see cref="Dnp3SAV5CaBindingCollection"/> instance from the specified <see cref="Dnp3SAV5CaBindingCollection"/> instance.
        /// </summary>
        /// <param name="obj">The source <see cref="Dnp3SAV5CaBindingCollection"/> instance to clone.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="obj"/> argument is a null reference.
        /// </exception>
        public Dnp3SAV5CaBindingCollection(Dnp3SAV5CaBindingCollection obj)
            : this()
        {
            // Copies references only, so both binding lists hold the same Dnp3SAV5Ca objects.
            if (obj == null)
                throw new ArgumentNullException("obj");
            this.Clear();
            foreach (var item in obj)
                this.Add(item);
        }
   }
}

using System;
using System.ComponentModel;
using System.Linq;

namespace BaseData
{
    /// <summary>
    /// Provides a binding collection class for displaing Dnp3SymmetricKey objects in the DataGridView
    /// control referenced by <see cref="UserKeyDataGridViewForm"/> class.
    /// </summary>
    public class Dnp3UserKeyBindingCollection : BindingList<Dnp3SymmetricKey>
    {
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public Dnp3UserKeyBindingCollection()
        {
        }

        /// <summary>
        /// Creates a new <see cref="Dnp3UserKeyBindingCollection"/> instance from the specified <see cref="Dnp3UserKeys"/> instance.
        /// </summary>
        /// <param name="obj">The source <see cref="Dnp3UserKeys"/> instance to clone.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="obj"/> argument is a null reference.
        /// </exception>
        public Dnp3UserKeyBindingCollection(Dnp3UserKeys obj)
            : this()
        {
            // The list holds the same key objects as the source, so edits in the grid change the
            // source keys directly.
            if (obj == null)
                throw new ArgumentNullException("obj");
            this.Clear();
            foreach (var item in obj)
                this.Add(item);
        }

        /// <summary>
        /// Performs implicit conversion of the <see cref="Dnp3UserKeyBindingCollection"/> data type to a <see cref="Dnp3UserKeys"/> collection containing <see cref="Dnp3SymmetricKey"/>
        /// instances.
        /// </summary>
        /// <param name="value"><see cref="Dnp3UserKeyBindingCollection"/> instance to be cloned.</param>
        /// <returns>The cloned <see cref="Dnp3UserKeys"/>.</returns>
        public static implicit operator Dnp3UserKeys(Dnp3UserKeyBindingCollection value)
        {
            var result = new Dnp3UserKeys();
            if (value != null)
                foreach (var item in value)
                    result.Add(item);
            return result;
        }
    }
}

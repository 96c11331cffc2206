using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BaseData
{
    /// <summary>
    /// Class that contains the Certificate Authority (CA) key and the list of user update keys.
    /// The CA key is placed in the <see cref="CertificateAuthorityKey"/> property and the collection of user update keys
    /// is placed in the <see cref="UserUpdateKeys"/> property.
    /// The <see cref="UserUpdateKeys"/> property is a collection type containing instances of the class 
    /// <see cref="Dnp3SymmetricKey"/> referenced by the <see cref="BaseData.Dnp3UserKeys"/> type.
    /// </summary>
    /// <remarks>
    /// Class implements the .NET <see cref="ICloneable"/> interface.
    /// </remarks>
    [Serializable()]
    [XmlType(TypeName = "Dnp3UpdateKeys")]
    public class Dnp3SymmetricKeys : ICloneable
	{
		/// <summary>
		/// Certificate Authority update key of type <see cref="Dnp3SymmetricKey"/>.
		/// </summary>
        public Dnp3SymmetricKey CertificateAuthorityKey { get; set; }


		/// <summary>
		/// Collection of user update keys of type <see cref="Dnp3UserKeys"/>.
        /// Each entry is an update key for a user.
		/// </summary>
        public Dnp3UserKeys UserUpdateKeys { get; set; }

        /// <summary>
        /// Default constructor to create a new instance. Properties are set to defaults.
        /// </summary>
        public Dnp3SymmetricKeys()
        {
            // Starts as an empty list so the copy constructor and callers can use it without a
            // null check; CertificateAuthorityKey stays null until set.
            UserUpdateKeys = new Dnp3UserKeys();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="obj">The source object.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="obj"/> argument is a null reference.
        /// </exception>
        protected Dnp3SymmetricKeys(Dnp3SymmetricKeys obj)
            : this()
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // A null source key is not copied, so the new instance keeps the null left by the
            // default constructor.
            if (obj.CertificateAuthorityKey != null)
                CertificateAuthorityKey = (Dnp3SymmetricKey)obj.CertificateAuthorityKey.Clone();

            UserUpdateKeys.Clear();
            // The clone of the source list is added item by item into a fresh list; whether the
            // items themselves are copied depends on Dnp3UserKeys.Clone. A null source list throws
            // here.
            UserUpdateKeys.AddRange((Dnp3UserKeys)obj.UserUpdateKeys.Clone());
        }

        #region ICloneable Members
        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns>An object that is a copy of this instance.</returns>
        public object Clone()
        {
            return new Dnp3SymmetricKeys(this);
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BaseData
{
    /// <summary>
    /// Dnp3 Secure Authentication Version 5 (SAv5) asymmetric keys class that is a container for each of the key parameters.
    /// </summary>
    /// <remarks>
    /// Class implements the .NET <see cref="ICloneable"/> interface.
    /// </remarks>
    [Serializable()]
    [XmlType(TypeName = "Dnp3AsymmetricKeys")]
    public class Dnp3AsymmetricKeys : ICloneable
    {
        /// <summary>
        /// Property bound to the data entry for the SAv5 Certificate of Authority (CA).
        /// </summary>
        public Dnp3SAV5Ca CAKey { get; set; }

        /// <summary>
        /// Property bound to the data entry for the SAv5 users collection.
        /// </summary>
        public Dnp3SAV5UserCollection Users { get; set; }


        /// <summary>
        /// Property bound to the data entry for the SAv5 remote terminal unit (RTU) collection.
        /// </summary>
        public Dnp3SAV5RtuCollection Rtus { get; set; }

        /// <summary>
        /// Default constructor to create a new instance. Properties are set to defaults.
        /// </summary>
        public Dnp3AsymmetricKeys()
        {
            // Users and Rtus always start as empty collections so the ShouldSerialize methods and
            // the copy constructor can read Count without a null check.
            Users = new Dnp3SAV5UserCollection();

            Rtus = new Dnp3SAV5RtuCollection();

        }

        /// <summary>
        /// Deep copy constructor.
        /// </summary>
        /// <param name="obj">The source object.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="obj"/> argument is a null reference.
        /// </exception>
        protected Dnp3AsymmetricKeys(Dnp3AsymmetricKeys obj)
            : this()
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // Unlike the symmetric key container, the CA key is cloned here, so the copy does not
            // share it with the source.
            if (obj.CAKey != null)
                CAKey = (Dnp3SAV5Ca)obj.CAKey.Clone();

            Users.Clear();
            // Each collection clone copies every user and RTU, so the whole tree is a deep copy. A
            // null Users or Rtus on the source throws.
            Users.AddRange((Dnp3SAV5UserCollection)obj.Users.Clone());

            Rtus.Clear();
            Rtus.AddRange((Dnp3SAV5RtuCollection)obj.Rtus.Clone());
        }

        /// <summary>
        /// XmlSerializer calls these ShouldSerialize methods by name; a null CA key or an empty
        /// list writes no element at all.
        /// </summary>
        public bool ShouldSerializeCAKey()
        {
            return CAKey != null;
        }
        public bool ShouldSerializeUsers()
        {
            return Users.Count > 0;
        }
        public bool ShouldSerializeRtus()
        {
            return Rtus.Count > 0;
        }
        #region ICloneable Members
        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns>An object that is a copy of this instance.</returns>
        public object Clone()
        {
            return new Dnp3AsymmetricKeys(this);
        }
        #endregion

    }
}

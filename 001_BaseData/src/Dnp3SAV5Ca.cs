using System;
using System.Xml.Serialization;

namespace BaseData
{
    /// <summary>
    /// Class that represents the Secure Authentication v5 Certificate Authority (CA) key.
    /// </summary>
    /// <remarks>
    /// Class implements the .NET <see cref="ICloneable"/> interface.
    /// </remarks>
    [Serializable()]
    [XmlType(TypeName = "CAKey")]
    public class Dnp3SAV5Ca : ICloneable
    {
        /// <summary>
        /// Omitted from the XML only when null; an empty string is still written.
        /// </summary>
        [XmlAttribute]
        public string PrivateKeyName { get; set; }

        /// <summary>
        /// Property bound to the data entry for the CA public key.
        /// </summary>
        [XmlAttribute]
        public string PublicKey { get; set; }

        /// <summary>
        /// Default constructor to create a new instance. Properties are set to defaults.
        /// </summary>
        public Dnp3SAV5Ca()
        {
        }

        /// <summary>
        /// Deep copy constructor.
        /// </summary>
        /// <param name="obj">The source object.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="obj"/> argument is a null reference.
        /// </exception>
        protected Dnp3SAV5Ca(Dnp3SAV5Ca obj)
            : this()
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // Both members are strings, so the copy is independent of the source.
            PrivateKeyName = obj.PrivateKeyName;
            PublicKey = obj.PublicKey;
        }

        public bool ShouldSerializePrivateKeyName()
        {
            return PrivateKeyName != null;
        }
        public bool ShouldSerializePublicKey()
        {
            return PublicKey != null;
        }
        #region ICloneable Members
        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns>An object that is a copy of this instance.</returns>
        public object Clone()
        {
            return new Dnp3SAV5Ca(this);
        }
        #endregion
    }
}

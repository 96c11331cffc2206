using System;
using System.Xml.Serialization;

namespace BaseData
{
    /// <summary>
    /// Class that represents a single Secure Authentication v5 (SAv5) remote terminal unit (RTU),
    /// also referred to as an "outstation".
    /// </summary>
    /// <remarks>
    /// Class implements the .NET <see cref="ICloneable"/> interface.
    /// </remarks>
    [Serializable()]
    [XmlType(TypeName = "OutstationKey")]
    public class Dnp3SAV5Rtu : ICloneable
    {
        /// <summary>
        /// Property bound to the data entry for the outstation name.
        /// </summary>
        [XmlAttribute]
        public string RtuName { get; set; }

        /// <summary>
        /// Omitted from the XML only when null; an empty string is still written as an empty
        /// attribute.
        /// </summary>
        [XmlAttribute]
        public string PrivateKeyName { get; set; }

        /// <summary>
        /// Property bound to the data entry for the outstation public key.
        /// </summary>
        [XmlAttribute]
        public string PublicKey { get; set; }

        /// <summary>
        /// Default constructor to create a new instance. Properties are set to defaults.
        /// </summary>
        public Dnp3SAV5Rtu()
        {
        }

        /// <summary>
        /// Constructor that initialises the RTU name.
        /// Other properties are set to default values.
        /// </summary>
        /// <param name="rtuName">The remote terminal unit (RTU) name.</param>
        public Dnp3SAV5Rtu(string rtuName)
            : this()
        {
            RtuName = rtuName;
        }

        /// <summary>
        /// Deep copy constructor.
        /// </summary>
        /// <param name="obj">The source object.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="obj"/> argument is a null reference.
        /// </exception>
        protected Dnp3SAV5Rtu(Dnp3SAV5Rtu obj)
            : this()
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // All members are strings, so this copy is independent of the source.
            RtuName = obj.RtuName;
            PrivateKeyName = obj.PrivateKeyName;
            PublicKey = obj.PublicKey;
        }

        /// <summary>
        /// Only null suppresses these attributes, unlike Dnp3SAV5User, where an empty string also
        /// suppresses them.
        /// </summary>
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
            return new Dnp3SAV5Rtu(this);
        }
        #endregion
        }
    }

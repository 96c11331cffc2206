using System;
using System.Xml.Serialization;
using BaseData.Misc;
using BaseData.Dnp;

namespace BaseData
{
    /// <summary>
    /// Class that represents a single Secure Authentication v5 (SAv5) user.
    /// </summary>
    /// <remarks>
    /// Class implements the .NET <see cref="ICloneable"/> interface.
    /// </remarks>
    [Serializable()]
    public class Dnp3SAV5User : ICloneable
    {
        /// <summary>
        /// Property bound to the data entry for the remote terminal unit (RTU) name.
        /// </summary>
        [XmlAttribute]
        public string RtuName { get; set; }

        /// <summary>
        /// Property bound to the data entry for the user id (16 bit decimal).
        /// </summary>
        [XmlAttribute]
        public ushort User { get; set; }

        /// <summary>
        /// Property bound to the data entry for the user name.
        /// </summary>
        [XmlAttribute]
        public string UserName { get; set; }

        /// <summary>
        /// Property bound to the data entry for the user key expiry date.
        /// </summary>
        [XmlAttribute]
        public DateTime UserExpiry { get; set; }

        /// <summary>
        /// Property bound to the data entry for the user access permission role.
        /// </summary>
        [XmlAttribute]
        public UserRole UserRole { get; set; }

        /// <summary>
        /// Property bound to the data entry for the user association of role.
        /// </summary>
        [XmlAttribute]
        public string UserAor { get; set; }

        /// <summary>
        /// Left empty or null, this attribute is omitted from the XML by
        /// ShouldSerializePrivateKeyName.
        /// </summary>
        [XmlAttribute]
        public string PrivateKeyName { get; set; }

        /// <summary>
        /// Property bound to the data entry for the user public key.
        /// </summary>
        [XmlAttribute]
        public string PublicKey { get; set; }

        /// <summary>
        /// Default constructor to create a new instance. Properties are set to defaults.
        /// </summary>
        public Dnp3SAV5User()
        {
            // Default expiry is one year before DateTime.MaxValue, which leaves room to add time
            // later without overflow.
            UserExpiry = DateTime.MaxValue.AddYears(-1);
            UserRole = UserRole.Viewer;
        }

        /// <summary>
        /// Constructor that initialises the RTU name, user id and user name.
        /// Other properties are set to default values.
        /// </summary>
        /// <param name="rtuName">The remote terminal unit (RTU) name.</param>
        /// <param name="user">The user id (16 bit decimal).</param>
        /// <param name="userName">User name.</param>
        public Dnp3SAV5User(string rtuName, ushort user, string userName)
            : this()
        {
            RtuName = rtuName;
            User = user;
            UserName = userName;
        }

        /// <summary>
        /// userExpiry is a count of days from now; for example, 30 gives the current local time
        /// plus 30 days.
        /// </summary>
        public Dnp3SAV5User(string rtuName, ushort user, string userName,
            ushort userExpiry, UserRole userRole, string userAor, string publicKey)
            : this(rtuName, user, userName)
        {
            // DateTime.Now is local time, so the stored expiry depends on the clock and time zone
            // at construction.
            UserExpiry = DateTime.Now + new TimeSpan(userExpiry, 0, 0, 0);
            UserRole = userRole;
            UserAor = userAor;
            PublicKey = publicKey;
        }

        /// <summary>
        /// Deep copy constructor.
        /// </summary>
        /// <param name="obj">The source object.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="obj"/> argument is a null reference.
        /// </exception>
        protected Dnp3SAV5User(Dnp3SAV5User obj)
            : this()
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // All members are strings, a ushort, a DateTime or an enum, so copying them by value
            // gives an independent copy.
            RtuName = obj.RtuName;
            User = obj.User;
            UserName = obj.UserName;
            UserExpiry = obj.UserExpiry;
            UserRole = obj.UserRole;
            UserAor = obj.UserAor;
            PrivateKeyName = obj.PrivateKeyName;
            PublicKey = obj.PublicKey;
        }

        /// <summary>
        /// Empty and null are both omitted here, while the RTU and CA classes omit only null, so an
        /// empty string is still written there.
        /// </summary>
        public bool ShouldSerializePrivateKeyName()
        {
            return !string.IsNullOrEmpty(PrivateKeyName);
        }
        public bool ShouldSerializePublicKey()
        {
            return !string.IsNullOrEmpty(PublicKey);
        }
        #region ICloneable Members
        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns>An object that is a copy of this instance.</returns>
        public object Clone()
        {
            return new Dnp3SAV5User(this);
        }
        #endregion
    }
}

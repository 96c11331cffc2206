using System;
using System.Collections.Generic;
using BaseData.Dnp;
using System.Xml.Serialization;
using System.ComponentModel;

namespace BaseData
{
	/// <summary>
	/// Represents authentication information
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "Authentication")]
	public class DnpAuthentication  : ICloneable
	{
        /// <summary>
        /// The fields that are not value types start as null; the public constructor replaces them
        /// with empty objects.
        /// </summary>
        UInt32 sequenceNumber = default(UInt32);
        UInt16 userNumber = default(UInt16);
        UInt16 associationId = default(UInt16);
		bool authenticationValid = default(bool);
		Byte reason = default(Byte);
        UpdateKeyStatus keyStatus = default(UpdateKeyStatus);
        KeyWrapAlgorithm keyWrapAlgorithm = default(KeyWrapAlgorithm);
        MacAlgorithm hmacAlgorithm = default(MacAlgorithm);
		ByteVector challengeData = default(ByteVector);
		ByteVector hmacValue = default(ByteVector);
        KeyChangeMethod keyChangeMethod = default(KeyChangeMethod);
		UserRoleInfo userRoleInfo = default(UserRoleInfo);
		ByteVector controlSessionKey = default(ByteVector);
		ByteVector monitorSessionKey = default(ByteVector);
		ByteVector keyStatusObject = default(ByteVector);

		/// <summary>
		/// Initialize a new instance of the DnpAuthentication class
		/// </summary>
		public DnpAuthentication()
		{
			// These objects are created up front so the copy constructor can call Clone on them
			// without a null check, for any instance built this way.
			ChallengeData = new ByteVector();
			HmacValue = new ByteVector();
			// Starts as true to match the DefaultValue attribute, so a fresh instance writes no
			// AuthenticationValid attribute to XML.
			AuthenticationValid = true;
			UserRoleInfo = new UserRoleInfo();
            ControlSessionKey = new ByteVector();
            MonitorSessionKey = new ByteVector();
			KeyStatusObject = new ByteVector();
		}

		/// <summary>
		/// Initialize a new instance of the DnpAuthentication class
		/// </summary>
		/// <param name="obj">Initialize class for the specified object</param>
		protected DnpAuthentication(DnpAuthentication obj)
		{
			// A null source is rejected before any member is read.
			if (obj == null) throw new ArgumentNullException("obj");

			SequenceNumber = obj.SequenceNumber;
			UserNumber = obj.UserNumber;
			AssociationId = obj.AssociationId;
			KeyStatus = obj.KeyStatus;
			KeyWrapAlgorithm = obj.KeyWrapAlgorithm;
			HmacAlgorithm = obj.HmacAlgorithm;
			// Byte vectors are cloned rather than shared, so changing the copy's buffers leaves
			// the source alone.
			ChallengeData = (ByteVector)obj.ChallengeData.Clone();
			HmacValue = (ByteVector)obj.HmacValue.Clone();
			AuthenticationValid = obj.AuthenticationValid;
			Reason = obj.Reason;
			KeyChangeMethod = obj.KeyChangeMethod;
			// The role information is deep-copied through its own Clone method.
			UserRoleInfo = (UserRoleInfo)obj.UserRoleInfo.Clone();
            ControlSessionKey = (ByteVector)obj.ControlSessionKey.Clone();
            MonitorSessionKey = (ByteVector)obj.MonitorSessionKey.Clone();
			KeyStatusObject = (ByteVector)obj.KeyStatusObject.Clone();
		}

		/// <summary>
		/// Sequence number
		/// </summary>
		[System.ComponentModel.DefaultValue(typeof(UInt32), "0")]
		[XmlAttribute]
		public UInt32 SequenceNumber
		{
			get
			{ return sequenceNumber; }
			set
			{ sequenceNumber = value; }
		}

		/// <summary>
		/// User number
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof(UInt16), "0")]
		public UInt16 UserNumber
		{
			get
			{ return userNumber; }
            set
            { userNumber = value; }
		}

		/// <summary>
		/// Association Id
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof(UInt16), "0")]
		public UInt16 AssociationId
		{
			get
			{ return associationId; }
			set
			{ associationId = value; }
		}

		/// <summary>
		/// Authentication valid state
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof(Boolean), "true")]
		public Boolean AuthenticationValid
		{
			get
			{ return authenticationValid; }
			set
			{ authenticationValid = value; }
		}

		/// <summary>
		/// Reason for disallowing operation
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof(Byte), "0")]
		public Byte Reason
		{
			get
			{ return reason; }
			set
			{ reason = value; }
		}

		/// <summary>
		/// Update key status
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof(UpdateKeyStatus), "None")]
		public UpdateKeyStatus KeyStatus
		{
			get
			{ return keyStatus; }
			set
			{ keyStatus = value; }
		}

		/// <summary>
		/// Key wrap algorith
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof(KeyWrapAlgorithm), "None")]
        public KeyWrapAlgorithm KeyWrapAlgorithm
		{
			get
			{ return keyWrapAlgorithm; }
			set
			{ keyWrapAlgorithm = value; }
		}

		/// <summary>
		/// Authentication hmac algorith
		/// </summary>
		[XmlAttribute]
        [DefaultValue(typeof(MacAlgorithm), "None")]
        public MacAlgorithm HmacAlgorithm
		{
			get
			{ return hmacAlgorithm; }
			set
			{ hmacAlgorithm = value; }
		}

		/// <summary>
		/// Challenge data
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public ByteVector ChallengeData
		{
			get
			{ return challengeData; }
			set
			{ challengeData = value; }
		}

		/// <summary>
		/// Hmac authentication value
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public ByteVector HmacValue
		{
			get
			{ return hmacValue; }
			set
			{ hmacValue = value; }
		}

		/// <summary>
		/// Stores the session control key
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public ByteVector ControlSessionKey
		{
			get
			{ return controlSessionKey; }
			set
			{ controlSessionKey = value; }
		}

		/// <summary>
		/// Stores the session monitor key
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public ByteVector MonitorSessionKey
		{
			get
			{ return monitorSessionKey; }
			set
			{ monitorSessionKey = value; }
		}

		/// <summary>
		/// Represent the object 120 - key status request
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public ByteVector KeyStatusObject
		{
			get
			{ return keyStatusObject; }
			set
			{ keyStatusObject = value; }
		}

		/// <summary>
		/// Key change method
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof(KeyChangeMethod), "None")]
		public KeyChangeMethod KeyChangeMethod
		{
			get 
			{ return keyChangeMethod; }
			set 
			{ keyChangeMethod = value; }
		}

		/// <summary>
		/// Store valid user number and role that was receive in the user status
		/// change response.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public UserRoleInfo UserRoleInfo
		{
			get 
			{ return userRoleInfo; }
			set 
			{ userRoleInfo = value; }
		}

		#region [ ICloneable Members ]

		/// <summary>
		/// Create a copy of the object
		/// </summary>
		/// <returns>Return a copy of the object</returns>
		public object Clone()
		{
			return new DnpAuthentication(this);
		}

		#endregion
	}

	/// <summary>
	/// Role and certificate details for one user. The public constructors leave every byte vector
	/// and the role list non-null.
	/// </summary>
	public class UserRoleInfo : ICloneable
	{
		ByteVector name = default(ByteVector);
		ByteVector publicKey = default(ByteVector);
		List<UserRole> roleIds = default(List<UserRole>);
		string areaOfResponsibility = default(string);
		int revision = default(int);
		string roleDefinition = default(string);
		UserStatusOperation operation = default(UserStatusOperation);
		int sequence = default(Int32);
		ByteVector certificate = default(ByteVector);
		CertificateType certificateType = default(CertificateType);
		string rtuName = default(string);

		/// <summary>
		/// Stores the name
		/// </summary>
		public ByteVector Name
		{
			get
			{ return this.name; }
			set
			{ this.name = value; }
		}

		/// <summary>
		/// Stores the public key information - user certificate public key
		/// </summary>
		public ByteVector PublicKey
		{
			get 
			{ return this.publicKey; }
			set 
			{ this.publicKey = value; }
		}

		/// <summary>
		/// Stores the millisecond, relative to the receipt of the response message by the client
		/// when it becomes invalid
		/// </summary>
		public UInt16 Expiry
		{
			// Expiry is measured in milliseconds; as a UInt16 it ranges from 0 to 65535.
			get;
			set;
		}

		/// <summary>
		/// Stores the list of role ids
		/// </summary>
		public List<UserRole> RoleIds
		{
			get 
			{ return this.roleIds; }
			set 
			{ this.roleIds = value; }
		}

		/// <summary>
		/// Stores "area of responsibility"
		/// </summary>
		public string AreaOfResponsibility
		{
			get 
			{ return this.areaOfResponsibility; }
			set 
			{ this.areaOfResponsibility = value; }
		}

		/// <summary>
		/// Stores the integer value of 3 that corresponds to section 7.3 (and
		/// associated section 7.4 of IEC 62351-8.
		/// </summary>
		public int Revision
		{
			get 
			{ return this.revision; }
			set 
			{ this.revision = value; }
		}

		/// <summary>
		/// Stores the union of section 7.4 of IEC62351-8 (version 3)
		/// </summary>
		public string RoleDefinition
		{
			get 
			{ return this.roleDefinition; }
			set 
			{ this.roleDefinition = value; }
		}

		/// <summary>
		/// Stores the status of the user status change operation
		/// </summary>
		public UserStatusOperation Operation
		{
			get 
			{ return this.operation; }
			set 
			{ this.operation = value; }
		}

		/// <summary>
		/// Stores the sequence which indicates that a partial update has taken place
		/// </summary>
		public int Sequence
		{
			get 
			{ return this.sequence; }
			set 
			{ this.sequence = value; }
		}

		/// <summary>
		/// Stores the certificate type
		/// </summary>
		public CertificateType CertificateType
		{
			get { return this.certificateType; }
			set { this.certificateType = value; }
		}

		/// <summary>
		/// Stores the certificate
		/// </summary>
		public ByteVector Certificate
		{
			get { return this.certificate; }
			set { this.certificate = value; }
		}

		/// <summary>
		/// Stores the name relative to the RTU b which it is specific
		/// </summary>
		public string RtuName
		{
			get { return this.rtuName; }
			set { this.rtuName = value; }
		}

		/// <summary>
		/// Construct a new instance of the UserRoleInfo class
		/// </summary>
		public UserRoleInfo()
		{
			// The reference fields are filled here so the copy constructor can clone them without
			// null checks.
			this.CertificateType = CertificateType.Id;
			this.Name = new ByteVector();
			this.PublicKey = new ByteVector();
			this.Certificate = new ByteVector();
			this.RoleIds = new List<UserRole>();
			this.RoleDefinition = "IEC62351-8";
		}

		/// <summary>
		/// Construct a new instance of the UserRoleInfo class
		/// </summary>
		/// <param name="roleIds">UserRole class</param>
		/// <param name="areaOfResponsibility">Specified the area of responsibility</param>
		/// <param name="revision">Specified the revision number</param>
		/// <param name="operation">Specified the user status operation</param>
		/// <param name="sequence">Specified the sequence number</param>
		public UserRoleInfo(List<UserRole> roleIds, string areaOfResponsibility, int revision, UserStatusOperation operation, int sequence)
			: this()
		{
			// The list passed in is stored by reference and replaces the empty list created by
			// this(), so later changes to it by the caller show up here.
			this.RoleIds = roleIds;
			this.AreaOfResponsibility = areaOfResponsibility;
			this.Revision = revision;
			// Sets the same fixed definition text that this() already assigned.
			this.RoleDefinition = "IEC62351-8";	
			this.Operation = operation;
			this.Sequence = sequence;
		}

		/// <summary>
		/// Initialize a new instance of the UserRoleInfo class
		/// </summary>
		/// <param name="obj">Initialize class for the specified object</param>
		protected UserRoleInfo(UserRoleInfo obj)
		{
			// A null source is rejected before any member is read.
			if (obj == null) throw new ArgumentNullException("obj");

			this.Name = (ByteVector)obj.Name.Clone();
			this.PublicKey = (ByteVector)obj.PublicKey.Clone();
			this.Expiry = obj.Expiry;
			
			// A new list is built so that adding to or removing from either list does not affect
			// the other. The UserRole items themselves are copied as they are.
			this.RoleIds = new List<UserRole>();
			foreach (var val in obj.RoleIds)
			{
				this.RoleIds.Add(val);
			}
			this.AreaOfResponsibility = obj.AreaOfResponsibility;
			this.Revision = obj.Revision;
			this.RoleDefinition = obj.RoleDefinition;
			this.Operation = obj.Operation;
			this.Sequence = obj.Sequence;
			this.CertificateType = obj.CertificateType;
			// The certificate vector is assigned rather than cloned, so the copy and the source
			// refer to the same object.
			this.Certificate = obj.Certificate;
			this.RtuName = obj.RtuName;
		}

		/// <summary>
		/// Create a copy of the object
		/// </summary>
		/// <returns>Return a copy of the object</returns>
		public object Clone()
		{
			return new UserRoleInfo(this);
		}
	}
}

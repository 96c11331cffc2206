/*
 * Holds the DNP3 secure authentication settings as one object that a property grid shows as an
 * expandable node and that XmlSerializer stores mostly as XML attributes. The default constructor
 * supplies the starting values, and `Clone` passes this instance to the protected copy
 * constructor. That constructor first runs the default constructor and then overwrites every
 * setting, so the copy gets its own function-code list and its own statistics collection. The Test
 * flags and `ProtocolStatistics` are marked XmlIgnore, so they exist only in memory and in clones,
 * never in saved XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using BaseData.Dnp;

namespace BaseData
{
	/// <summary>
	/// Secure Authentication Configuration.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof (ExpandableObjectConverter))]
	public class DnpSecureAuthenticationOptions : ICloneable
	{
		#region Public Constructors

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public DnpSecureAuthenticationOptions()
		{
			// Each value set here equals the DefaultValue attribute on its property, for example
			// 900 for SessionKeyInterval and 1 for User. XmlSerializer leaves out attributes equal
			// to their DefaultValue and does not restore them on load. A loaded object therefore
			// keeps whatever this constructor set. If a value here and its attribute disagree, a
			// save and reload silently turns the attribute's value into this one.
			this.Version = AuthenticationVersion.V2;
			this.SessionKeyInterval = 900;
			this.SessionKeyChangeCount = 1000;
			this.MaxErrorCount = 2;
			this.User = 1;
			// Both collections are created here because their properties have no setter. Every
			// later access, including the copy constructor and XmlSerializer filling
			// OptionalFunctionCodes, works on these instances in place.
			this.optionalFunctionCodes = new ListCollection<APFunction>();
			this.protocolStatistics = new TSProtocolStatisticCollection();
			this.HmacAlgorithm = MacAlgorithm.HMacSha1Serial;
			this.KeyWrapAlgorithm = KeyWrapAlgorithm.Aes128;
			this.KeyStorageProvider = "Microsoft Software Key Storage Provider";
		}

		#endregion

		#region Protected Constructors

		/// <summary>
		/// Construct a new instance of this object based on another
		/// object of the same type.
		/// </summary>
		/// <param name="obj">A previously defined object of the same type ot
		/// use as the basis for this new instance.</param>
		/// <exception cref="ArgumentNullException">Thrown if
		/// <paramref name="obj"/> is a null reference.</exception>
		protected DnpSecureAuthenticationOptions(DnpSecureAuthenticationOptions obj) : this()
		{
			// The check runs only after the chained default constructor has built a full default
			// object, so a null argument costs that work before the exception is thrown.
			if (obj == null)
				throw new ArgumentNullException("obj");

			// Every public setting is copied, including the XmlIgnore test flags. A clone
			// therefore keeps test flags that a save-and-reload would reset to false.
			this.Enabled = obj.Enabled;
			this.Version = obj.Version;
			this.SessionKeyInterval = obj.SessionKeyInterval;
			this.SessionKeyChangeCount = obj.SessionKeyChangeCount;
			this.AggressiveMode = obj.AggressiveMode;
			this.KeyChangeMethod = obj.KeyChangeMethod;
			this.HmacAlgorithm = obj.HmacAlgorithm;
			this.KeyWrapAlgorithm = obj.KeyWrapAlgorithm;
			this.MaxErrorCount = obj.MaxErrorCount;
			this.User = obj.User;
			// The list built by this() is already empty, so Clear only makes sure the copy holds
			// exactly the source's entries. AddRange fills this instance's own list, so adding or
			// removing codes on the copy leaves the source's list unchanged.
			this.optionalFunctionCodes.Clear();
			this.optionalFunctionCodes.AddRange(obj.OptionalFunctionCodes);
			// The collection from this() is replaced by a clone of the source's statistics, so the
			// two objects never share one collection.
			this.protocolStatistics = (TSProtocolStatisticCollection) obj.ProtocolStatistics.Clone();
			this.KeyStorageProvider = obj.KeyStorageProvider;
			// UserCertificates, like KeyStorageProvider, Version and KeyChangeMethod, is an
			// auto-property and has no entry in the field list.
			this.UserCertificates = obj.UserCertificates;
			this.TestNoKeyChange = obj.TestNoKeyChange;
			this.TestInvalidSessionKeyKeyStatus = obj.TestInvalidSessionKeyKeyStatus;
			this.TestInvalidSessionKeyHMAC = obj.TestInvalidSessionKeyHMAC;
			this.TestInvalidKeyStatus = obj.TestInvalidKeyStatus;
			this.TestInvalidChallenge = obj.TestInvalidChallenge;
			this.TestInvalidAggressive = obj.TestInvalidAggressive;
		}

		#endregion

		#region Field Members

		/// <summary>
		/// Backing fields for the properties that use explicit accessors. Properties without a
		/// field here, such as Version, KeyChangeMethod, KeyStorageProvider and UserCertificates,
		/// are auto-properties.
		/// </summary>
		private bool enabled;
		private uint sessionKeyInterval;
		private uint sessionKeyChangeCount;
		private bool aggressiveMode;
		private uint maxErrorCount;
		private uint user;
		/// <summary>
		/// Assigned only by the constructors; no property setter exposes it.
		/// </summary>
		private ListCollection<APFunction> optionalFunctionCodes;
		private TSProtocolStatisticCollection protocolStatistics;
		private KeyWrapAlgorithm keyWrapAlgorithm;
		private MacAlgorithm hmacAlgorithm;
		/// <summary>
		/// The six test flags start as false and are excluded from XML. They are set only through
		/// their properties or copied by the copy constructor.
		/// </summary>
		private bool testNoKeyChange;
		private bool testInvalidSessionKeyKeyStatus;
		private bool testInvalidSessionKeyHMAC;
		private bool testInvalidKeyStatus;
		private bool testInvalidChallenge;
		private bool testInvalidAggressive;

		#endregion

		#region Public Properties

		/// <summary>
		/// Enable / Disable the authentication feature.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (bool), "false")]
		[Category("DNP 3.0 Secure Authentication Options")]
		[Description("Enable Secure Authentication.")]
		[DisplayName("Authentication Enabled")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public bool Enabled
		{
			// Enabled has no constructor assignment, so a new object starts with it off, which
			// matches its DefaultValue of false.
			get { return this.enabled; }
			set { this.enabled = value; }
		}

		/// <summary>
		/// Secure Authentication Version.
		/// </summary>
		[XmlAttribute]
		[Category("DNP 3.0 Secure Authentication Options")]
		[Description("Enter Authentication Version.")]
		[DefaultValue(typeof (AuthenticationVersion), "2")]
		[DisplayName("Authentication Version")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public AuthenticationVersion Version { get; set; }

		/// <summary>
		/// Session Key Interval (seconds).
		/// </summary>
		[XmlAttribute]
		[Category("DNP 3.0 Secure Authentication Options")]
		[Description("Enter the session key change interval in seconds.")]
		[DefaultValue(typeof (uint), "900")]
		[DisplayName("Session Key Change Interval")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public uint SessionKeyInterval
		{
			// Seconds between session key changes; a new object uses 900 unless it is changed here
			// or loaded from XML.
			get { return this.sessionKeyInterval; }
			set { this.sessionKeyInterval = value; }
		}

		/// <summary>
		/// Session Key Change Count.
		/// </summary>
		[XmlAttribute]
		[Category("DNP 3.0 Secure Authentication Options")]
		[Description("Enter the session key change count.")]
		[DefaultValue(typeof (uint), "1000")]
		[DisplayName("Session Key Change Count")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public uint SessionKeyChangeCount
		{
			// Kept separately from SessionKeyInterval; the constructor sets it to 1000.
			get { return this.sessionKeyChangeCount; }
			set { this.sessionKeyChangeCount = value; }
		}

		/// <summary>
		/// Aggressive Mode.
		/// </summary>
		[XmlAttribute]
		[Category("DNP 3.0 Secure Authentication Options")]
		[DefaultValue(typeof (bool), "false")]
		[DisplayName("Aggressive Mode")]
		[Description("Enable Aggressive Mode.")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public bool AggressiveMode
		{
			get { return this.aggressiveMode; }
			set { this.aggressiveMode = value; }
		}

		/// <summary>
		/// Max Error Count.
		/// </summary>
		[XmlAttribute]
		[Description("Enter the maximum error count.")]
		[Category("DNP 3.0 Secure Authentication Options")]
		[DefaultValue(typeof (uint), "2")]
		[DisplayName("Max Error Count")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public uint MaxErrorCount
		{
			// The constructor starts this at 2, matching its DefaultValue attribute.
			get { return this.maxErrorCount; }
			set { this.maxErrorCount = value; }
		}

		/// <summary>
		/// User.
		/// </summary>
		[XmlAttribute]
		[Category("DNP 3.0 Secure Authentication Options")]
		[Description("Enter the authenticated user number.")]
		[DefaultValue(typeof (uint), "1")]
		[DisplayName("User")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public uint User
		{
			// The constructor sets 1, matching DefaultValue; loading XML that leaves the attribute
			// out keeps 1.
			get { return this.user; }
			set { this.user = value; }
		}

		/// <summary>
		/// Set of optional function codes that always trigger an authentication request.
		/// </summary>
		[Category("DNP 3.0 Secure Authentication Options")]
		[Description("Enter the optional critical function codes.")]
		[DisplayName("Optional Function Codes")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public ListCollection<APFunction> OptionalFunctionCodes
		{
			// Getter only: callers and XmlSerializer change the contents of this list, never the
			// list itself. Because the property is not XmlIgnore, its entries are written as child
			// elements rather than attributes.
			get { return this.optionalFunctionCodes; }
		}

		/// <summary>
		/// Update Key Change Method.
		/// </summary>
		[XmlAttribute]
		[Category("DNP 3.0 Secure Authentication Options")]
		[Description("Select the update key change method.")]
		[DefaultValue(typeof (KeyChangeMethod), "None")]
		[DisplayName("Key Change Method")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public KeyChangeMethod KeyChangeMethod { get; set; }

		/// <summary>
		/// HMAC algorithm to use for challenging and authenticating.
		/// </summary>
		[XmlAttribute]
		[Category("DNP 3.0 Secure Authentication Options")]
		[Description("Select the MAC algorithm.")]
		[DefaultValue(typeof (MacAlgorithm), "HMacSha1Serial")]
		[DisplayName("MAC Algorithm")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public MacAlgorithm HmacAlgorithm
		{
			// Starts as HMacSha1Serial from the constructor, matching its DefaultValue.
			get { return this.hmacAlgorithm; }
			set { this.hmacAlgorithm = value; }
		}

		/// <summary>
		/// AES128 key wrap algorithm.
		/// </summary>
		[XmlAttribute]
		[Category("DNP 3.0 Secure Authentication Options")]
		[Description("Select the key wrap algorithm.")]
		[DefaultValue(typeof (KeyWrapAlgorithm), "Aes128")]
		[DisplayName("Key Wrap Algorithm")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public KeyWrapAlgorithm KeyWrapAlgorithm
		{
			// Starts as Aes128 from the constructor, matching its DefaultValue.
			get { return this.keyWrapAlgorithm; }
			set { this.keyWrapAlgorithm = value; }
		}

		/// <summary>
		/// Secure authentication statistics.
		/// </summary>
		[XmlIgnore]
		[Category("DNP 3.0 Secure Authentication Options")]
		[Description("Security Statistics Definitions.")]
		[DisplayName("Protocol Statistics")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public TSProtocolStatisticCollection ProtocolStatistics
		{
			// Getter only and XmlIgnore, so statistics are never saved or loaded. They move
			// between objects only through the clone made in the copy constructor.
			get { return this.protocolStatistics; }
		}

		/// <summary>
		/// Key Storage Provider.
		/// </summary>
		[XmlAttribute]
		[Browsable(false)]
		[Advanced(true)]
		[Category("DNP3 Options")]
		[Description("CNG Key Storage Provider.")]
		[DefaultValue(typeof (string), "Microsoft Software Key Storage Provider")]
		[DisplayName("Key Storage Provider")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public string KeyStorageProvider { get; set; }

		/// <summary>
		/// Flag to determine if user certificates will be available.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (bool), "false")]
		[DisplayName("User Certificates")]
		[Description("Enable Import of User Certificate.")]
		[Category("DNP 3.0 Secure Authentication Options")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public bool UserCertificates { get; set; }

		/// <summary>
		/// Test Setting.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		[Description("Test: Invalid Key Status.")]
		[DisplayName("Test: Invalid Key Status")]
		[Category("DNP 3.0 Secure Authentication Options")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public bool TestInvalidKeyStatus
		{
			// Unlike the other test flags, this one is Browsable(false), so the property grid
			// hides it; code can still set it and clones still carry it.
			get { return this.testInvalidKeyStatus; }
			set { this.testInvalidKeyStatus = value; }
		}

		/// <summary>
		/// Test Setting.
		/// </summary>
		[XmlIgnore]
		[Browsable(true)]
		[Description("Test: No Key Change.")]
		[DisplayName("Test: No Key Change")]
		[Category("DNP 3.0 Secure Authentication Options")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public bool TestNoKeyChange
		{
			// Shown in the grid but XmlIgnore, so a value chosen there lasts only for the object's
			// lifetime and its clones.
			get { return this.testNoKeyChange; }
			set { this.testNoKeyChange = value; }
		}

		/// <summary>
		/// Test Setting.
		/// </summary>
		[XmlIgnore]
		[Browsable(true)]
		[Description("Test: Invalid Session Key (Key Status).")]
		[DisplayName("Test: Invalid Session Key")]
		[Category("DNP 3.0 Secure Authentication Options")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public bool TestInvalidSessionKeyKeyStatus
		{
			// Like the other test flags, this value is not saved to XML and is carried over only
			// by Clone.
			get { return this.testInvalidSessionKeyKeyStatus; }
			set { this.testInvalidSessionKeyKeyStatus = value; }
		}

		/// <summary>
		/// Test Setting.
		/// </summary>
		[XmlIgnore]
		[Browsable(true)]
		[Description("Test: Invalid Session Key (MAC).")]
		[DisplayName("Test: Invalid Session Key MAC")]
		[Category("DNP 3.0 Secure Authentication Options")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public bool TestInvalidSessionKeyHMAC
		{
			// Like the other test flags, this value is not saved to XML and is carried over only
			// by Clone.
			get { return this.testInvalidSessionKeyHMAC; }
			set { this.testInvalidSessionKeyHMAC = value; }
		}
		/// <summary>
		/// Test Setting.
		/// </summary>
		[XmlIgnore]
		[Browsable(true)]
		[Description("Test: Invalid Challenge.")]
		[DisplayName("Test: Invalid Challenge")]
		[Category("DNP 3.0 Secure Authentication Options")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public bool TestInvalidChallenge
		{
			// Like the other test flags, this value is not saved to XML and is carried over only
			// by Clone.
			get { return this.testInvalidChallenge; }
			set { this.testInvalidChallenge = value; }
		}

		/// <summary>
		/// Test Setting.
		/// </summary>
		[XmlIgnore]
		[Browsable(true)]
		[Description("Test: Invalid Aggressive Mode Challenge.")]
		[DisplayName("Test: Invalid Aggressive")]
		[Category("DNP 3.0 Secure Authentication Options")]
		[ProtocolSpecific("DNP3 Serial", "DNP3 LAN/WAN")]
		public bool TestInvalidAggressive
		{
			// Like the other test flags, this value is not saved to XML and is carried over only
			// by Clone.
			get { return this.testInvalidAggressive; }
			set { this.testInvalidAggressive = value; }
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Make a new copy of this object.
		/// </summary>
		/// <returns>A new instance of this object containing the same
		/// values as this one.</returns>
		public object Clone()
		{
			// Returns a new instance from the copy constructor. Its function-code list and
			// statistics collection are separate objects from this one's.
			return new DnpSecureAuthenticationOptions(this);
		}

		#endregion
	}
}

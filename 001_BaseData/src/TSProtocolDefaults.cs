/* TSProtocolDefaults.cs */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Xml.Serialization;
using VisualHint.SmartPropertyGrid;

namespace BaseData
{
	/// <summary>
	/// Defines the TSProtocolDefaults type. 
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "TSProtocolDefaults")]
	public class TSProtocolDefaults : ICloneable, IEquatable<TSProtocolDefaults>
	{
		#region Private header variables

		private int bitsPerWord;
		
		private int validationLength;
		
		private int messageLengthOffset;
		
		private int messageLengthSize;
		
		private int messageLengthBias;
		
		private int messageLengthFactor;
		
		private int messageFunctionOffset;
		
		private uint messageFunctionMask;
		
		private int componentValueIndex;
		
		private int componentControlIndex;
		
		private int componentPointIndex;
		
		private int componentSetpointIndex;
		
		private int componentStartIndex;
		
		private ProtocolDefaultProperties protocolProperties;
		
		private int protocolUnique;
		
		private int mcdOffset;
		
		private PointHeaders pointHeaderMask;

		private int bitsPerCommWord;
		
		private StopBitsType stopBits;
		
		private ParityType parity;

		private int firstControlPoint;
		
		private int firstDigitalPoint;
		
		private int firstAnalogPoint;
		
		private int firstPulsePoint;
		
		private int firstMcdPoint;
		
		private int analogOutputLow;
		
		private int analogOutputHigh;
		
		private AnalogType analogType;
		
		private AnalogType pulseType;

		private int securityInit;
		
		private int securityPolynomial;
		
		private bool securityHighFirst;

		private uint port;
		
		private uint sslPort;
		
		private ServerModes serverMode;
		
		private ClientModes clientMode;

		private bool securityType;
		
		#endregion

		#region Public header properties

		/// <summary>
		/// Gets or sets the communications "bits per word" value.
		/// </summary>
		/// <value>The communications "bits per word" value.</value>
		[XmlAttribute]
		[Description("Bits per word")]
		[Browsable(false)]
		[System.ComponentModel.DefaultValue(typeof(int), "8")]
		[Advanced(true)]
		[System.ComponentModel.Category("Communication")]
		[System.ComponentModel.DisplayName("Bits per Word")]
		public int BitsPerWord
		{
		  // Kept as a separate field from BitsPerCommWord. Both default to 8 and are serialized
		  // independently.
		  get { return bitsPerWord; }
		  set { bitsPerWord = value; }
		}

		#region BitsPerCommWord Public header property
		/// <summary>
		/// Gets or sets the number of bits per communications word.
		/// </summary>
		/// <value>The number of bits per communications word.</value>
		[Description("Select number of bits per communication word.")]
		[Category("Communication")]
		[System.ComponentModel.DisplayName("Bits per Communications Word")]
		[System.ComponentModel.DefaultValue(typeof(int), "8")]
		[XmlAttribute]
		[Advanced(true)]
		[Browsable(false)]
		public int BitsPerCommWord
		{
			get { return bitsPerCommWord; }
			set { bitsPerCommWord = value; }
		}
		#endregion

		#region StopBits Public header property
		/// <summary>
		/// Gets or sets the number of end bits to be transmitted at the end of a character.
		/// </summary>
		/// <value>The number of stop bits.</value>
		[Description("Select number of stop bits.")]
		[Category("Communication")]
		[System.ComponentModel.DisplayName("Stop Bits")]
		[System.ComponentModel.DefaultValue(typeof(StopBitsType), "Zero")]
		[XmlAttribute]
		[Advanced(true)]
		[Browsable(false)]
		public StopBitsType StopBits
		{
			get { return stopBits; }
			set { stopBits = value; }
		}
		#endregion

		#region Parity Public header property
		/// <summary>
		/// Gets or sets the type of  parity error-checking protocol.
		/// </summary>
		/// <value>The parity.</value>
		[Description("Select parity type.")]
		[Category("Communication")]
		[System.ComponentModel.DisplayName("Parity Type")]
		[System.ComponentModel.DefaultValue(typeof(ParityType), "None")]
		[XmlAttribute]
		[Advanced(true)]
		[Browsable(false)]
		public ParityType Parity
		{
			get { return parity; }
			set { parity = value; }
		}
		#endregion

		#region Port Public header property
		/// <summary>
		/// Gets or sets the port.
		/// </summary>
		/// <value>The port.</value>
		[System.ComponentModel.DisplayName("Port Number")]
		[XmlAttribute]
		[System.ComponentModel.Category("LAN Communication")]
		[System.ComponentModel.Description("Enter the protocols port number.")]
		[System.ComponentModel.DefaultValue(typeof(uint), "0")]
		public uint Port
		{
			// These are unsigned, so a negative port cannot be stored. There is no range check, so
			// values above 65535 are accepted here.
			get { return port; }
			set { port = value; }
		}
		#endregion

		#region SslPort Public header property
		/// <summary>
		/// Gets or sets the SSL port.
		/// </summary>
		/// <value>The SSL port.</value>
		[Category("LAN Communication")]
		[System.ComponentModel.DisplayName("SSL Port Number")]
		[XmlAttribute]
		[System.ComponentModel.Description("Enter the protocols SSL port number.")]
		[System.ComponentModel.DefaultValue(typeof(uint), "0")]
		public uint SslPort
		{
			get { return sslPort; }
			set { sslPort = value; }
		}
		#endregion

		#region ServerMode Public header property
		/// <summary>
		/// Gets or sets the server source port mode.
		/// </summary>
		/// <value>The server mode.</value>
		[Category("LAN Communication")]
		[System.ComponentModel.Description("Server mode")]
		[XmlAttribute]
		[Browsable(false)]
		[System.ComponentModel.DefaultValue(typeof(ServerModes), "None")]
		public ServerModes ServerMode
		{
			get { return serverMode; }
			set { serverMode = value; }
		}
		#endregion

		#region ClientMode Public header property
		/// <summary>
		/// Gets or sets the client connection mode.
		/// </summary>
		/// <value>The client mode.</value>
		[System.ComponentModel.DisplayName("Client Connection Mode")]
		[XmlAttribute]
		[Description("Enter the client connection mode.")]
		[Browsable(false)]
		[ProtocolSpecific(new[] { "DNP3 LAN/WAN" })]
		[PropertyValueDisplayedAs(new[] { "Stream", "SSL Stream", "Datagram" })]
		[System.ComponentModel.DefaultValue(typeof(ClientModes), "Stream")]
		[System.ComponentModel.Category("LAN Communication")]
		public ClientModes ClientMode
		{
			// This is hidden from the standard grid by Browsable(false). Its display names and the
			// protocol restriction are given to the SmartPropertyGrid attributes, which read them
			// separately.
			get { return clientMode; }
			set { clientMode = value; }
		}
		#endregion

		#region ValidationLength Public header property
		/// <summary>
		/// Gets or sets the validation length.
		/// </summary>
		/// <value>The length of the validation.</value>
		[Advanced(true)]
		[Category("Message Parsing")]
		[Browsable(false)]
		[Description("Validation length")]
		[System.ComponentModel.DisplayName("Validation Length")]
		[XmlAttribute]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		public int ValidationLength
		{
      get { return validationLength; }
			set { validationLength = value; }
		}
		#endregion

		#region MessageLengthOffset Public header property
		/// <summary>
		/// Gets or sets the message length offset.
		/// </summary>
		/// <value>The message length offset.</value>
		[Category("Message Parsing")]
		[System.ComponentModel.DisplayName("Message Length Offset")]
		[Description("Message length field offset within message")]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		[Browsable(false)]
		[Advanced(true)]
		[XmlAttribute]
		public int MessageLengthOffset
		{
      get { return messageLengthOffset; }
			set { messageLengthOffset = value; }
		}
		#endregion

		#region MessageLengthSize Public header property
		/// <summary>
		/// Gets or sets the size of the message length.
		/// </summary>
		/// <value>The size of the message length.</value>
		[Category("Message Parsing")]
		[System.ComponentModel.DisplayName("Message Length Size")]
		[Description("Message length field size")]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		[XmlAttribute]
		[Browsable(false)]
		[Advanced(true)]
		public int MessageLengthSize
		{
			get { return messageLengthSize; }
			set { messageLengthSize = value; }
		}
		#endregion

		#region MessageLengthBias Public header property
		/// <summary>
		/// Gets or sets the message length bias.
		/// </summary>
		/// <value>The message length bias.</value>
		[Category("Message Parsing")]
		[System.ComponentModel.DisplayName("Message Length Bias")]
		[Description("Message length bias")]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		[XmlAttribute]
		[Browsable(false)]
		[Advanced(true)]
		public int MessageLengthBias
		{
      get { return messageLengthBias; }
			set { messageLengthBias = value; }
		}
		#endregion

		#region MessageLengthFactor Public header property
		/// <summary>
		/// Gets or sets the message length factor.
		/// </summary>
		/// <value>The message length factor.</value>
		[Category("Message Parsing")]
		[System.ComponentModel.DisplayName("Message Length Factor")]
		[Description("Message length factor")]
		[System.ComponentModel.DefaultValue(typeof(int), "1")]
		[XmlAttribute]
		[Browsable(false)]
		[Advanced(true)]
		public int MessageLengthFactor
		{
      get { return messageLengthFactor; }
			set { messageLengthFactor = value; }
		}
		#endregion

		#region MessageFunctionOffset Public header property
		/// <summary>
		/// Gets or sets the message function offset.
		/// </summary>
		/// <value>The message function offset.</value>
		[Category("Message Parsing")]
		[System.ComponentModel.DisplayName("Message Function Offset")]
		[Description("Message function field offset within message")]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		[XmlAttribute]
		[Browsable(false)]
		[Advanced(true)]
		public int MessageFunctionOffset
		{
      get { return messageFunctionOffset; }
			set { messageFunctionOffset = value; }
		}
		#endregion

		#region MessageFunctionMask Public header property
		/// <summary>
		/// Gets or sets the message function mask.
		/// </summary>
		/// <value>The message function mask.</value>
		[Category("Message Parsing")]
		[System.ComponentModel.DisplayName("Message Function Mask")]
		[Description("Message function field mask")]
		[System.ComponentModel.DefaultValue(typeof(uint), "0")]
		[XmlAttribute]
		[Browsable(false)]
		[Advanced(true)]
		public uint MessageFunctionMask
		{
      // The mask is a uint, so it can hold all 32 bits without a sign. It defaults to 0.
      get { return messageFunctionMask; }
			set { messageFunctionMask = value; }
		}
		#endregion

		#region ProtocolUnique Public header property
		/// <summary>
		/// Gets or sets the protocol unique.
		/// </summary>
		/// <value>The protocol unique.</value>
		[Category("Message Parsing")]
		[System.ComponentModel.DisplayName("Protocol Unique")]
		[Description("Protocol unique value")]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		[XmlAttribute]
		[Browsable(false)]
		[Advanced(true)]
		public int ProtocolUnique
		{
      get { return protocolUnique; }
			set { protocolUnique = value; }
		}
		#endregion

		#region McdOffset Public header property
		/// <summary>
		/// Gets or sets the MCD offset.
		/// </summary>
		/// <value>The MCD offset.</value>
		[Category("Message Parsing")]
		[System.ComponentModel.DisplayName("MCD Offset")]
		[Description("MCD parsing offset")]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		[XmlAttribute("MCDOffset")]
		[Browsable(false)]
		[Advanced(true)]
		public int McdOffset
		{
      // The XML attribute name is "MCDOffset", which differs in case from the property name.
      // Existing files depend on that spelling.
      get { return mcdOffset; }
			set { mcdOffset = value; }
		}
		#endregion

		#region PointHeaderMask Public header property
		/// <summary>
		/// Gets or sets A header format.
		/// </summary>
		/// <value>A header format.</value>
		[Category("Message Parsing")]
		[System.ComponentModel.DisplayName("Point Header Mask")]
		[Description("Point value display headers")]
		[XmlAttribute]
		[Browsable(false)]
		[Advanced(true)]
		[Editor(typeof(BaseData.UITypeEditors.FlagEnumUIEditor), typeof(UITypeEditor))]
		public PointHeaders PointHeaderMask
		{
      // No DefaultValue attribute is declared, so this attribute is always written, including when
      // no flags are set.
      get { return pointHeaderMask; }
			set { pointHeaderMask = value; }
		}
		#endregion

		#region ProtocolFlags Public header property
		/// <summary>
		/// Gets or sets the protocol flags.
		/// </summary>
		/// <value>The protocol flags.</value>
		[XmlAttribute("ProtocolFlag")]
		[Category("Message Parsing")]
		[Editor(typeof(BaseData.UITypeEditors.FlagEnumUIEditor), typeof(UITypeEditor))]
		[System.ComponentModel.DisplayName("Protocol Flags")]
		[Description("Protocol flags")]
		[Browsable(false)]
		[Advanced(true)]
		public ProtocolDefaultProperties ProtocolProperties
		{
		  // Serialized under the attribute name "ProtocolFlag", not the property name. Renaming
		  // that attribute would stop existing files from loading this value.
		  get { return protocolProperties; }
		  set { protocolProperties = value; }
		}
		#endregion

		#region ComponentValueIndex Public header property
		/// <summary>
		/// Gets or sets the index of the component value.
		/// </summary>
		/// <value>The index of the component value.</value>
		[Category("Component Indexes")]
		[Browsable(false)]
		[Description("Value component index")]
		[XmlAttribute("ComponentValueIdx")]
		[System.ComponentModel.DefaultValue(typeof(int), "4")]
		[System.ComponentModel.DisplayName("Component Value Index")]
		[Advanced(true)]
		public int ComponentValueIndex
		{
      // The XML attribute name is shortened to "ComponentValueIdx". The other component index
      // properties follow the same pattern.
      get { return componentValueIndex; }
			set { componentValueIndex = value; }
		}
		#endregion

		#region ComponentControlIndex Public header property
		/// <summary>
		/// Gets or sets the index of the component control.
		/// </summary>
		/// <value>The index of the component control.</value>
		[Category("Component Indexes")]
		[Description("Control point component index")]
		[XmlAttribute("ComponentControlIdx")]
		[Browsable(false)]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		[System.ComponentModel.DisplayName("Component Control Index")]
		[Advanced(true)]
		public int ComponentControlIndex
		{
      get { return componentControlIndex; }
			set { componentControlIndex = value; }
		}
		#endregion

		#region ComponentPointIndex Public header property
		/// <summary>
		/// Gets or sets the index of the component point.
		/// </summary>
		/// <value>The index of the component point.</value>
		[Category("Component Indexes")]
		[Description("Point component index")]
		[XmlAttribute("ComponentPointIdx")]
		[Browsable(false)]
		[System.ComponentModel.DefaultValue(typeof(int), "3")]
		[System.ComponentModel.DisplayName("Component Point Index")]
		[Advanced(true)]
		public int ComponentPointIndex
		{
      get { return componentPointIndex; }
			set { componentPointIndex = value; }
		}
		#endregion

		#region ComponentSetpointIndex Public header property
		/// <summary>
		/// Gets or sets the index of the component setpoint.
		/// </summary>
		/// <value>The index of the component setpoint.</value>
		[Category("Component Indexes")]
		[Description("Setpoint component index")]
		[XmlAttribute("ComponentSetpointIdx")]
		[Browsable(false)]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		[System.ComponentModel.DisplayName("Component Setpoint Index")]
		[Advanced(true)]
		public int ComponentSetpointIndex
		{
      get { return componentSetpointIndex; }
			set { componentSetpointIndex = value; }
		}
		#endregion

		#region ComponentStartIndex Public header property
		/// <summary>
		/// Gets or sets the index of the component start.
		/// </summary>
		/// <value>The index of the component start.</value>
		[Category("Component Indexes")]
		[Description("Start component index")]
		[XmlAttribute("ComponentStartIdx")]
		[Browsable(false)]
		[System.ComponentModel.DefaultValue(typeof(int), "5")]
		[System.ComponentModel.DisplayName("Component Start Index")]
		[Advanced(true)]
		public int ComponentStartIndex
		{
      get { return componentStartIndex; }
			set { componentStartIndex = value; }
		}
		#endregion

		#region FirstControlPoint Public header property
		/// <summary>
		/// Gets or sets the first control point.
		/// </summary>
		/// <value>The first control point.</value>
		[Category("First Point Id")]
		[System.ComponentModel.DisplayName("First Control Point")]
		[Description("First control point Id.")]
		[XmlAttribute]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		public int FirstControlPoint
		{
      get { return firstControlPoint; }
			set { firstControlPoint = value; }
		}
		#endregion

		#region FirstDigitalPoint Public header property
		/// <summary>
		/// Gets or sets the first digital point.
		/// </summary>
		/// <value>The first digital point.</value>
		[Category("First Point Id")]
		[System.ComponentModel.DisplayName("First Digital Point")]
		[Description("First digital point Id.")]
		[XmlAttribute]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		public int FirstDigitalPoint
		{
      get { return firstDigitalPoint; }
			set { firstDigitalPoint = value; }
		}
		#endregion

		#region FirstAnalogPoint Public header property
		/// <summary>
		/// Gets or sets the first analog point.
		/// </summary>
		/// <value>The first analog point.</value>
		[Category("First Point Id")]
		[System.ComponentModel.DisplayName("First Analog Point")]
		[Description("First analog point Id.")]
		[XmlAttribute]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		public int FirstAnalogPoint
		{
      get { return firstAnalogPoint; }
			set { firstAnalogPoint = value; }
		}
		#endregion

		#region FirstPulsePoint Public header property
		/// <summary>
		/// Gets or sets the first pulse point.
		/// </summary>
		/// <value>The first pulse point.</value>
		[Category("First Point Id")]
		[System.ComponentModel.DisplayName("First Pulse Point")]
		[Description("First pulse point Id.")]
		[XmlAttribute]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		public int FirstPulsePoint
		{
      get { return firstPulsePoint; }
			set { firstPulsePoint = value; }
		}
		#endregion

		#region FirstMcdPoint Public header property
		/// <summary>
		/// Gets or sets the first MCD point.
		/// </summary>
		/// <value>The first MCD point.</value>
		[Category("First Point Id")]
		[System.ComponentModel.DisplayName("First MCD Point")]
		[Description("First MCD point Id.")]
		[XmlAttribute]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		public int FirstMcdPoint
		{
      get { return firstMcdPoint; }
			set { firstMcdPoint = value; }
		}
		#endregion

		#region AnalogOutputLow Public header property
		/// <summary>
		/// Gets or sets the analog output low.
		/// </summary>
		/// <value>The analog output low.</value>
		[Category("Analog Output Control")]
		[System.ComponentModel.DisplayName("Analog Output Low")]
		[Description("Analog Output Low Value")]
		[XmlAttribute]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		public int AnalogOutputLow
		{
      get { return analogOutputLow; }
			set { analogOutputLow = value; }
		}
		#endregion

		#region AnalogOutputHigh Public header property
		/// <summary>
		/// Gets or sets the analog output high.
		/// </summary>
		/// <value>The analog output high.</value>
		[Category("Analog Output Control")]
		[System.ComponentModel.DisplayName("Analog Output High")]
		[Description("Analog Output High Value")]
		[XmlAttribute]
		[System.ComponentModel.DefaultValue(typeof(int), "4095")]
		public int AnalogOutputHigh
		{
      get { return analogOutputHigh; }
			set { analogOutputHigh = value; }
		}
		#endregion

		#region AnalogType Public header property
		/// <summary>
		/// Gets or sets the analog type.
		/// </summary>
		/// <value>The analog type.</value>
		[Category("Data Formats")]
		[System.ComponentModel.DisplayName("Analog Raw Format")]
		[Description("Enter the analog raw format.")]
		[XmlAttribute]
		[System.ComponentModel.DefaultValue(typeof(AnalogType), "TwosCompliment")]
		public AnalogType AnalogType
		{
      get { return analogType; }
			set { analogType = value; }
		}
		#endregion

		#region PulseType Public header property
		/// <summary>
		/// Gets or sets the type of the pulse.
		/// </summary>
		/// <value>The type of the pulse.</value>
		[Category("Data Formats")]
		[System.ComponentModel.DisplayName("Pulse Raw Format")]
		[Description("Enter the pulse raw format.")]
		[XmlAttribute]
		[System.ComponentModel.DefaultValue(typeof(AnalogType), "Unsigned")]
		public AnalogType PulseType
		{
      get { return pulseType; }
			set { pulseType = value; }
		}
		#endregion

		#region SecurityInit Public header property
		/// <summary>
		/// Gets or sets the security init.
		/// </summary>
		/// <value>The security init.</value>
		[Category("Security")]
		[Description("Initial security value")]
		[XmlAttribute]
		[Browsable(false)]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		[System.ComponentModel.DisplayName("Security Initial Value")]
		[Advanced(true)]
		public int SecurityInit
		{
      get { return securityInit; }
			set { securityInit = value; }
		}
		#endregion

		#region SecurityPolynomial Public header property
		/// <summary>
		/// Gets or sets the security polynomial.
		/// </summary>
		/// <value>The security polynomial.</value>
		[Category("Security")]
		[System.ComponentModel.DisplayName("Security Polynomial")]
		[Description("Security polynomial")]
		[XmlAttribute]
		[Browsable(false)]
		[System.ComponentModel.DefaultValue(typeof(int), "0")]
		[Advanced(true)]
		public int SecurityPolynomial
		{
      get { return securityPolynomial; }
			set { securityPolynomial = value; }
		}
		#endregion

		#region SecurityHighFirst Public header property
		/// <summary>
		/// Gets or sets a value indicating whether [security high first].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [security high first]; otherwise, <c>false</c>.
		/// </value>
		[Category("Security")]
		[System.ComponentModel.DisplayName("Security High First")]
		[Description("Security order")]
		[XmlAttribute]
		[Browsable(false)]
		[System.ComponentModel.DefaultValue(typeof(bool), "true")]
		[Advanced(true)]
		public bool SecurityHighFirst
		{
      get { return securityHighFirst; }
			set { securityHighFirst = value; }
		}
		#endregion

    #region SecurityType Public header property
    /// <summary>
    /// Gets or sets the type of the security.
    /// </summary>
    /// <value>The type of the security.</value>
    [System.ComponentModel.DefaultValue(typeof(bool), "false")]
    [XmlAttribute]
    public bool SecurityType
    {
      // This has no Category, DisplayName or Browsable attribute, so a grid shows it under its
      // default grouping. It still takes part in serialization, copying and comparison.
      get { return securityType; }
      set { securityType = value; }
    }
  #endregion
		#endregion

		#region Constructor(s)
		/// <summary>
		/// Initializes a new instance of the <see cref="TSProtocolDefaults"/> class.
		/// </summary>
		public TSProtocolDefaults()
		{
			// Each value set here has to match the DefaultValue attribute on its property.
			// XmlSerializer leaves out any attribute whose value equals that DefaultValue, and on
			// reading it restores only the attributes it finds, so a mismatch would silently
			// change a saved value when it is loaded again. For example, AnalogOutputHigh is
			// written only when it differs from 4095.
			StopBits = StopBitsType.Zero;
			BitsPerWord = 8;
			BitsPerCommWord = 8;
			// The factor starts at 1, unlike the other length fields, which start at 0.
			MessageLengthFactor = 1;
			// The component index defaults (value 4, point 3, start 5) match their DefaultValue
			// attributes and are never checked against each other for clashes.
			ComponentValueIndex = 4;
			ComponentPointIndex = 3;
			ComponentStartIndex = 5;
			// The this qualifier and the namespace prefix are needed because the property has the
			// same name as the AnalogType enum type.
			this.AnalogType = BaseData.AnalogType.TwosCompliment;
			PulseType = BaseData.AnalogType.Unsigned;
			// The declared output range defaults to 0 to 4095. Nothing here checks that low is at
			// most high.
			AnalogOutputHigh = 4095;
			// The default here is true, so a saved SecurityHighFirst="false" is always written
			// out, because it differs from the declared default.
			SecurityHighFirst = true;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="obj">The source object</param>
		protected TSProtocolDefaults(TSProtocolDefaults obj)
			: this()
		{
			// Walks the public properties of the runtime type (GetType()), not of
			// TSProtocolDefaults alone, so obj must be at least as derived as this or GetValue
			// throws TargetException. Clone passes this, which keeps the two types matched here.
			foreach (PropertyInfo info in GetType().GetProperties())
			{
				// Any property whose type implements ICloneable is deep copied; the
				// case-insensitive lookup matches the interface name regardless of its case.
				Type t = info.PropertyType.GetInterface("ICloneable", true);
				if (t != null)
				{
					// A null reference value is skipped, so the property keeps whatever the
					// default constructor set rather than becoming null.
					var c = (ICloneable)info.GetValue(obj, null);
					if (c != null)
					{
						// A Clone that returns null also leaves the default in place.
						object co = c.Clone();

						if (co != null)
						{
							// An ArgumentException from SetValue (for example a read-only
							// property, or a clone whose type the property cannot accept) is
							// swallowed, and the property keeps its default.
							try
							{
								info.SetValue(this, co, null);
							}
							catch (ArgumentException)
							{
							}
						}
					}
				}
				else
				{
					// Value types, enums and other non-cloneable types are copied as they are.
					// Unlike the branch above, a read-only property here makes SetValue throw, and
					// so does an indexed property, since no index is passed.
					info.SetValue(this, info.GetValue(obj, null), null);
				}
			}
		}
		#endregion

		#region ICloneable Members
		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>
		/// A new object that is a copy of this instance.
		/// </returns>
		public object Clone()
		{
			// Copies through the protected copy constructor, which copies every public property of
			// the runtime type, so a derived class's own properties are copied too; but the object
			// returned is always a plain TSProtocolDefaults, never the derived type.
			return new TSProtocolDefaults(this);
		}
		#endregion

		#region IEquatable<TSProtocolDefaults> Members
		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>
		/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
		/// </returns>
		public bool Equals(TSProtocolDefaults other)
		{
			// A null argument is simply unequal; it never throws.
			if (other == null) return false;

			// Compares every instance field of the runtime type, public and private, so fields a
			// derived class adds also take part. GetFields without DeclaredOnly and with the
			// runtime type still leaves out private fields declared on a base type.
			var fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

			foreach (FieldInfo info in fields)
			{
				// Calls Equals on this instance's field value, so a reference-typed field that is
				// null here throws NullReferenceException. The fields of this class are all value
				// types or enums, so the call is safe for them as they stand. Reference fields use
				// their own Equals, which is reference identity unless it is overridden.
				if (!info.GetValue(this).Equals(info.GetValue(other)))
					return false;
			}

			// Equals(object) and GetHashCode are not overridden, so hashed collections and
			// object.Equals still use reference identity and ignore this comparison.
			return true;
		}
		#endregion
	}
}

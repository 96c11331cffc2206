using System;
using System.ComponentModel;
using System.Xml.Serialization;
using VisualHint.SmartPropertyGrid;

namespace BaseData.Dnp
{
	/// <summary>
	/// DNP3 User defined attribute for User Quality types
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class QualityAttribute : Attribute
	{
		/// <summary>
		/// Holds the quality name given to the constructor; it cannot be changed after
		/// construction.
		/// </summary>
		private string quality = default(string);

		/// <summary>
		/// Initialize a new instance of the QuailityAttribute class
		/// </summary>
		/// <param name="quality">Quailty name</param>
		public QualityAttribute(string quality)
		{
			this.quality = quality;
		}

		/// <summary>
		/// Return the quality name
		/// </summary>
		public string Quality
		{
			get
			{ return quality; }
		}
	}

	/// <summary>
	/// DNP3 User defined attribute for AuthenticationClass types
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class AuthenticationClassAttribute : Attribute
	{
		/// <summary>
		/// Unlike QualityAttribute, this value can also be reassigned through the public setter.
		/// </summary>
		private AuthenticationClass authenticationClass = default(AuthenticationClass);

		/// <summary>
		/// User defined attribute for AuthenticationClass types
		/// </summary>
		/// <param name="authenticationClass">AuthenticationClass types</param>
		public AuthenticationClassAttribute(AuthenticationClass authenticationClass)
		{
			this.AuthenticationClass = authenticationClass;
		}

		/// <summary>
		/// AuthenticationClass types
		/// </summary>
		public AuthenticationClass AuthenticationClass
		{
			get
			{ return authenticationClass; }
			set
			{ authenticationClass = value; }
		}
	}

	/// <summary>
	/// DNP3 User defined attribute for Version types
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class VersionAttribute : Attribute
	{
		/// <summary>
		/// The version can also be reassigned through the public setter after construction.
		/// </summary>
		private uint version = default(uint);

		/// <summary>
		/// User defined attribute for Version types
		/// </summary>
		/// <param name="version">Version types</param>
		public VersionAttribute(uint version)
		{
			Version = version;
		}

		/// <summary>
		/// Version types
		/// </summary>
		public uint Version
		{
			get
			{ return version; }
			set
			{ version = value; }
		}
	}



	/// <summary>
	/// Data class represent Transport Control
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class TPControl : ICloneable
	{
		/// <summary>
		/// Stores the binary number of this object
		/// </summary>
		private byte tPControl = default(byte);

		/// <summary>
		/// Construct a new instance of the TPControl class
		/// </summary>
		public TPControl()
		{ }

		/// <summary>
		/// Construct a new instance of the TPControl class
		/// </summary>
		/// <param name="control">Initialize the binary number</param>
		public TPControl(byte control)
		{
			tPControl = control;
		}

		/// <summary>
		/// Construct a new instance of the TPControl class
		/// </summary>
		/// <param name="obj">Initialize class for the specified object</param>
		protected TPControl(TPControl obj)
		{
			tPControl = obj.tPControl;
		}

		/// <summary>
		/// Provides transport FIN states to this object
		/// </summary>
		[Description("Transport FIN")]
		public bool Fin
		{
			get
			{ return ((tPControl & 0x80) == 0x80); }
			set
			{
				// Clears only bit 7 so the FIR and sequence bits are kept, then sets it again when
				// requested.
				tPControl &= 0x7F;
				if (value)
				{ tPControl |= 0x80; }
			}
		}

		/// <summary>
		/// Provides transport FIR states to this object
		/// </summary>
		[Description("Transport FIR")]
		public bool Fir
		{
			get
			{ return ((tPControl & 0x40) == 0x40); }
			set
			{
				// Clears only bit 6 so FIN and the sequence bits survive the assignment.
				tPControl &= 0xBF;
				if (value)
				{ tPControl |= 0x40; }
			}
		}

		/// <summary>
		/// Provides transport sequnce number to this object
		/// </summary>
		[Description("Transport sequence number")]
		public byte Sequence
		{
			get
			{ return (byte)(tPControl & 0x3F); }
			set
			{
				// Clears the old sequence while leaving bits 6 and 7 in place before the new value
				// is merged in.
				tPControl &= 0xC0;
				tPControl |= (byte)(value & 0x3F);
			}
		}

		/// <summary>
		/// Enable an implict cast  this object
		/// </summary>
		/// <param name="value">Represent this object</param>
		/// <returns>Return a binary number that represent this object</returns>
		public static implicit operator byte(TPControl value)
		{
			// Gives back the raw byte unchanged, so a caller can write the object straight into a
			// frame buffer.
			return (value.tPControl);
		}

		/// <summary>
		/// Convert an instance of this class to a native Int64 value
		/// </summary>
		/// <param name="value">Caller specification class instance</param>
		/// <returns>The Int64 values</returns>
		public static Int64 ToByte(TPControl value)
		{
			// Goes through the implicit byte operator; the result is widened to Int64 and is
			// always in the range 0 to 255.
			return (byte)value;
		}
		#region [ ICloneable Members ]

		/// <summary>
		/// Create a copy of the object
		/// </summary>
		/// <returns>Return a copy of the object</returns>
		public object Clone()
		{
			// Copies the whole byte, so later changes to either object leave the other untouched.
			return new TPControl(this);
		}

		#endregion
	}

	/// <summary>
	/// Data class represents Application control
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class APControl : ICloneable
	{
		/// <summary>
		/// Stores the binary number of this object
		/// </summary>
		private byte aPControl = default(byte);

		/// <summary>
		/// Construct a new instance of the APControl class
		/// </summary>
		public APControl()
		{}

		/// <summary>
		/// Construct a new instance of the APControl class
		/// </summary>
		/// <param name="apControl">Initialize the binary number</param>
		public APControl(byte apControl)
		{ aPControl = apControl; }

		/// <summary>
		/// Construct a new instance of the APControl class
		/// </summary>
		/// <param name="obj">Initialize class for the specified object</param>
		protected APControl(APControl obj)
		{ aPControl = obj.aPControl; }

		/// <summary>
		/// Provides application FIR states to this object
		/// </summary>
		[Description("Application FIR")]
		public bool Fir
		{
			get
			{ return ((aPControl & 0x80) == 0x80); }
			set
			{
				// Clears bit 7 before the optional set, so assigning false always leaves the bit
				// at zero.
				aPControl &= 0x7F;
                if (value)
                { aPControl |= 0x80; }
			}
		}

		/// <summary>
		/// Provides application FIN states to this object
		/// </summary>
		[Description("Application FIN")]
		public bool Fin
		{
			get
			{ return ((aPControl & 0x40) == 0x40); }
			set
			{
				// Bit 6 holds FIN here, while in TPControl the same position holds FIR.
				aPControl &= 0xBF;
                if (value)
                { aPControl |= 0x40; }
			}
		}

		/// <summary>
		/// Provides application con states to this object
		/// </summary>
		[Description("Application confirm")]
		public bool Con
		{
			get
			{ return ((aPControl & 0x20) == 0x20); }
			set
			{
				// Clears the confirm bit (bit 5) while leaving the other bits as they are.
				aPControl &= 0xDF;
                if (value)
				{ aPControl |= 0x20; }
			}
		}

		/// <summary>
		/// Provides application uns states to this object
		/// </summary>
		[Description("Application unsolicited")]
		public bool Uns
		{
			get
			{ return ((aPControl & 0x10) == 0x10); }
			set
			{
				// Clears the unsolicited bit (bit 4) while leaving the other bits as they are.
				aPControl &= 0xEF;
                if (value)
				{ aPControl |= 0x10; }
			}
		}

		/// <summary>
		/// Provides aplication sequnce number to this object
		/// </summary>
		[Description("Application sequence number")]
		public byte Sequence
		{
			// The sequence is four bits wide, so the result is always in the range 0 to 15.
			get
			{ return (byte)(aPControl & 0x0F); }
			set
			{
				aPControl &= 0xF0;
				// The value is masked to four bits, so a larger value wraps around. For example,
				// 17 is stored as 1, and the flag bits are never disturbed.
				aPControl |= (byte)(value & 0x0F);
			}
		}

		/// <summary>
		/// Enable an implict cast  this object
		/// </summary>
		/// <param name="value">Represent this object</param>
		/// <returns>Return a binary number that represent this object</returns>
		public static implicit operator byte(APControl value)
		{
			return (value.aPControl);
		}

		/// <summary>
		/// Convert an instance of this class to a native Int64 value
		/// </summary>
		/// <param name="value">Caller specification class instance</param>
		/// <returns>The Int64 values</returns>
        public static Int64 ToByte(APControl value)
		{
			// Widens the raw byte returned by the implicit operator to Int64.
			return (byte)value;
		}

		#region [ ICloneable Members ]

		/// <summary>
		/// Create a copy of the object
		/// </summary>
		/// <returns>Return a copy of the object</returns>
		public object Clone()
		{
			// Copies the whole byte, so later changes to either object leave the other untouched.
			return new APControl(this);
		}

		#endregion
	}

	/// <summary>
	/// Data class represents Application Qualifier
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class APQualifier : ICloneable, IEquatable<APQualifier>
	{
		/// <summary>
		/// Stores the binary number of this object
		/// </summary>
		private byte apQualifier = default(byte);

		/// <summary>
		/// Construct a new instance of the APQualifier class
		/// </summary>
        public APQualifier()
		{ }

		/// <summary>
		/// Construct a new instance of the APQualifier class
		/// </summary>
		/// <param name="index">Prefix number</param>
		/// <param name="code">Range number</param>
        public APQualifier(ObjectPrefixCode index, RangeSpecifierCode code)
		{
			// The two codes occupy separate bits, so the order of these two assignments does not
			// change the resulting byte.
			PrefixCode = index;
			RangeCode = code;
		}

		/// <summary>
		/// Construct a new instance of the APQualifier class
		/// </summary>
		/// <param name="apQualifier">Initialize the binary number</param>
        public APQualifier(byte apQualifier)
		{ this.apQualifier = apQualifier; }

		/// <summary>
		/// Construct a new instance of the APQualifier class
		/// </summary>
		/// <param name="obj">Initialize class for the specified object</param>
        protected APQualifier(APQualifier obj)
		{ apQualifier = obj.apQualifier; }

		/// <summary>
		/// Provides reserved states to this object
		/// </summary>
		[Description("Qualifier R (Reserved)")]
		[Browsable(false)]
		public bool Reserved
		{
			get
			{ return ((apQualifier & 0x80) == 0x80); }
			set
			{
				// Clears bit 7 and sets it again only when requested, leaving the prefix and range
				// bits alone.
				apQualifier &= 0x7F;
				if (value)
				{ apQualifier |= 0x80; }
			}
		}

		/// <summary>
		/// Provides prefix number to this object
		/// </summary>
		[Description("Object Prefix Code")]
        public ObjectPrefixCode PrefixCode
		{
            get
            {
                // Shifts the three prefix bits down to 0 to 7. For example, 0x28 gives prefix 2.
                return (ObjectPrefixCode)((apQualifier & 0x70) >> 4);
            }
            set
            {
                // 0x8F keeps the reserved bit and the range nibble and clears only bits 4 to 6.
                apQualifier &= 0x8F;
                // The value is masked to three bits before the shift, so a code above 7 cannot
                // spill into the reserved bit. For example, prefix 2 becomes 0x20.
                apQualifier |= (byte)(((byte)value & 0x07) << 4);
            }
		}

		/// <summary>
		/// Provides range number to this object
		/// </summary>
		[Description("Range Specifier Code")]
        public RangeSpecifierCode RangeCode
		{
            get
            {
                // The range code is the low nibble, so it is always in the range 0 to 15.
                return (RangeSpecifierCode)(apQualifier & 0x0F);
            }
			set
			{
				// Clears only the low nibble, which keeps the prefix and reserved bits.
				apQualifier &= 0xF0;
				apQualifier |= (byte)((byte)value & 0x0F);
			}
		}

		/// <summary>
		/// Each of these preset qualifiers builds a new instance on every read. A caller can
		/// therefore change the returned object without affecting later reads of the same preset.
		/// </summary>
		public static APQualifier SS8
		{
            get
            {
                return new APQualifier(ObjectPrefixCode.Index0, RangeSpecifierCode.Range8);
            }
		}

		public static APQualifier SS16
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Index0, RangeSpecifierCode.Range16);
			}
		}

		public static APQualifier SS32
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Index0, RangeSpecifierCode.Range32);
			}
		}

		public static APQualifier All
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Index0, RangeSpecifierCode.All);
			}
		}

		/// <summary>
		/// The names of the presets that follow pair a prefix code with a single-value range code
		/// of 8, 16 or 32 bits, in the order they are passed to the constructor.
		/// </summary>
		public static APQualifier SF08
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Index0, RangeSpecifierCode.Single8);
			}
		}

		public static APQualifier SF18
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Index1, RangeSpecifierCode.Single8);
			}
		}

		public static APQualifier SF28
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Index2, RangeSpecifierCode.Single8);
			}
		}

		public static APQualifier SF48
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Index4, RangeSpecifierCode.Single8);
			}
		}

		public static APQualifier SF016
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Index0, RangeSpecifierCode.Single16);
			}
		}

		public static APQualifier SF116
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Index1, RangeSpecifierCode.Single16);
			}
		}

		public static APQualifier SF216
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Index2, RangeSpecifierCode.Single16);
			}
		}

		public static APQualifier SF416
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Index4, RangeSpecifierCode.Single16);
			}
		}

		public static APQualifier SF032
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Index0, RangeSpecifierCode.Single32);
			}
		}

		public static APQualifier SF132
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Index1, RangeSpecifierCode.Single32);
			}
		}

		public static APQualifier SF232
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Index2, RangeSpecifierCode.Single32);
			}
		}

		public static APQualifier SF432
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Index4, RangeSpecifierCode.Single32);
			}
		}

		/// <summary>
		/// The presets that follow combine an object-size prefix with the Variable range code.
		/// </summary>
		public static APQualifier OV8V
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Object1, RangeSpecifierCode.Variable);
			}
		}

		public static APQualifier VAR2
		{
			get
			{
                return new APQualifier(ObjectPrefixCode.Object2, RangeSpecifierCode.Variable);
			}
        }

        /// <summary>
        /// Enable an implict cast  this object
        /// </summary>
        /// <param name="value">Represent this object</param>
        /// <returns>Return a binary number that represent this object</returns>
        public static implicit operator byte(APQualifier value)
        {
            // Gives back the raw qualifier byte, including the reserved bit.
            return (value.apQualifier);
        }

        /// <summary>
        /// Convert an instance of this class to a native Int64 value
        /// </summary>
        /// <param name="value">Caller specification class instance</param>
        /// <returns>The Int64 values</returns>
        public static Int64 ToByte(APQualifier value)
        {
            // Widens the raw qualifier byte to Int64.
            return (byte)value;
        }

		#region [ ICloneable Members ]

		/// <summary>
		/// Create a copy of the object
		/// </summary>
		/// <returns>Return a copy of the object</returns>
		public object Clone()
		{
			return new APQualifier(this);
		}

		#endregion

        #region [ IEquatable Members ]

        /// <summary>
        /// Compares two instances of the APQualifier class to determine if they are the same.
        /// </summary>
        /// <param name="other">The other instance of the APQualifier to compare.</param>
        /// <returns>true if the two instances are the same, otherwise false.</returns>
        public bool Equals(APQualifier other)
        {
            // Compares only the prefix and range codes, so two qualifiers that differ only in the
            // reserved bit count as equal.
            return (this.PrefixCode == other.PrefixCode && this.RangeCode == other.RangeCode);
        }

        #endregion
	}

	#region [ Quality Data Object ]

	/// <summary>
	/// Represents mapping information for a Binary Input
	/// </summary>
	[Serializable]
	[Description("Binary Input with quality descriptor")]
	[TypeConverter(typeof(QualityTypeConverter<BIQuality>))]
	public class BIQuality : IQuality, ICloneable
	{
		/// <summary>
		/// Internal variable to store Binary Input quality
		/// </summary>
		private byte biQuality = default(byte);

		/// <summary>
		/// Construct a new instance of the BIQuality class
		/// </summary>
		public BIQuality()
		{ }

		/// <summary>
		/// Construct a new instance of the BIQuality class
		/// </summary>
		/// <param name="state">State information</param>
		/// <param name="quality">Quality of binary input information</param>
		public BIQuality(bool state, APObjDIQualities quality)
		{
			// State and Quality touch separate bits, so setting one never undoes the other.
			State = state;
			Quality = quality;
		}

		/// <summary>
		/// Construct a new instance of the BIQuality class
		/// </summary>
		/// <param name="quality">Specified the binary value</param>
		public BIQuality(byte quality)
		{
			// Stores the byte as given, including bit 6, which the properties do not expose.
			biQuality = quality;
		}

		/// <summary>
		/// Construct a new instance of the BIQuality class
		/// </summary>
		/// <param name="obj">Initialize class for the specified object</param>
		protected BIQuality(BIQuality obj)
		{
			biQuality = obj.biQuality;
		}

		/// <summary>
		/// State information
		/// </summary>
		[Browsable(false)]
		[Description("State information")]
		public bool State
		{
			get
			{ return ((biQuality & 0x80) != 0); }
			set
			{
				// Clears only the state bit, which keeps the quality flags and bit 6.
				biQuality &= 0x7F;
				if (value)
				{ biQuality |= 0x80; }
			}
		}

		/// <summary>
		/// Quality of Binary Input information
		/// </summary>
		[Description("Quality of Binary Input information")]
		[PropertyValueDisplayedAs("On-line", "Restart", "Communications lost", "Remote forced data", "Local forced data", "Chatter filter")]
		public APObjDIQualities Quality
		{
			get
			{ return (APObjDIQualities)(biQuality & 0x3F); }
			set
			{
				// 0xC0 keeps the state bit and bit 6 while the six quality bits are replaced.
				biQuality &= 0xC0;
				// Flag bits above 0x3F in the value are dropped rather than allowed to overwrite
				// the state.
				biQuality |= (byte)((byte)value & 0x3F);
			}
		}

		/// <summary>
		/// Enable an implict cast  this object
		/// </summary>
		/// <param name="value">Represent this object</param>
		/// <returns>Return a binary number that represent this object</returns>
		public static implicit operator byte(BIQuality value)
		{
			// Returns the whole byte, so the state bit travels along with the quality flags.
			return (value.biQuality);
		}

		/// <summary>
		/// Convert an instance of this class to a native Int64 value
		/// </summary>
		/// <param name="value">Caller specification class instance</param>
		/// <returns>The Int64 values</returns>
		public static Int64 ToByte(BIQuality value)
		{
			return (byte)value;
		}

		#region [ ICloneable Members ]

		/// <summary>
		/// Create a copy of the object instance
		/// </summary>
		/// <returns>Return a copy of the object</returns>
		public object Clone()
		{
			return new BIQuality(this);
		}

		#endregion

		#region [ IQuailty Member ]

		/// <summary>
		/// Exposes the full raw byte, including the state bit and not just the quality flags.
		/// </summary>
		byte IQuality.Quality
		{
			get
			{ return biQuality; }
		}

		#endregion
	}

	/// <summary>
	/// Represents mapping information for a Digital Output Status
	/// </summary>
	[Serializable]
	[Description("Digital Output Status with quality descriptor")]
	[TypeConverter(typeof(QualityTypeConverter<DosQuality>))]
	public class DosQuality : IQuality, ICloneable
	{
		/// <summary>
		/// Internal variable to store Digital Output Status quality
		/// </summary>
		private byte dosQuality = default(byte);

		/// <summary>
		/// Construct a new instance of the DosQuality class
		/// </summary>
		public DosQuality()
		{ }

		/// <summary>
		/// Construct a new instance of the DosQuality class
		/// </summary>
		/// <param name="state">State information</param>
		/// <param name="quality">Quality of digital output status point information</param>
		public DosQuality(bool state, APObjDosQualities quality)
		{
			// State and Quality touch separate bits, so the order of these assignments does not
			// matter.
			State = state;
			Quality = quality;
		}

		/// <summary>
		/// Construct a new instance of the DosQuality class
		/// </summary>
		/// <param name="quality">Specified the binary value</param>
		public DosQuality(byte quality)
		{
			dosQuality = quality;
		}

		/// <summary>
		/// Construct a new instance of the DosQuality class
		/// </summary>
		/// <param name="obj">Initialize class for the specified object</param>
		protected DosQuality(DosQuality obj)
		{
			dosQuality = obj.dosQuality;
		}

		/// <summary>
		/// State information
		/// </summary>
		[Browsable(false)]
		[Description("State information")]
		public bool State
		{
			get
			{ return ((dosQuality & 0x80) != 0); }
			set
			{
				// Clears only the state bit, which keeps the quality flags and bits 5 and 6.
				dosQuality &= 0x7F;
				if (value)
				{ dosQuality |= 0x80; }
			}
		}

		/// <summary>
		/// Quality of Digital Output Status information
		/// </summary>
		[Description("Quality of Digital Output Status information")]
		[PropertyValueDisplayedAs("On-line", "Restart", "Communications lost", "Remote forced data", "Local forced data")]
		public APObjDosQualities Quality
		{
			get
			{ return (APObjDosQualities)(dosQuality & 0x1F); }
			set
			{
				// 0xE0 keeps bits 5 to 7, so the state is preserved while the quality bits are
				// replaced.
				dosQuality &= 0xE0;
				// Any flag above 0x1F in the value is dropped.
				dosQuality |= (byte)((byte)value & 0x1F);
			}
		}

		/// <summary>
		/// Enable an implict cast this object
		/// </summary>
		/// <param name="value">Represent this object</param>
		/// <returns>Return a binary number that represent this object</returns>
		public static implicit operator byte(DosQuality value)
		{
			return (value.dosQuality);
		}

		/// <summary>
		/// Convert an instance of this class to a native Int64 value
		/// </summary>
		/// <param name="value">Caller specification class instance</param>
		/// <returns>The Int64 values</returns>
		public static Int64 ToByte(DosQuality value)
		{
			return (byte)value;
		}

		#region [ ICloneable Members ]

		/// <summary>
		/// Create a copy of the object instance
		/// </summary>
		/// <returns>Return a copy of the object</returns>
		public object Clone()
		{
			return new DosQuality(this);
		}

		#endregion

		#region [ IQuailty Member ]

		/// <summary>
		/// Returns the full raw byte, state bit included.
		/// </summary>
		byte IQuality.Quality
		{
			get
			{ return dosQuality; }
		}

		#endregion
	}

	/// <summary>
	/// Represents mapping information for a Binary Counter
	/// </summary>
	[Serializable]
	[Description("Binary Counter with quality descriptor")]
	[TypeConverter(typeof(QualityTypeConverter<BCQuality>))]
	public class BCQuality : IQuality, ICloneable
	{
		/// <summary>
		/// Internal variable to store Binary Counter quality
		/// </summary>
		private byte bcQuality = default(byte);

		/// <summary>
		/// Construct a new instance of the BCQuality class
		/// </summary>
		public BCQuality()
		{ }

		/// <summary>
		/// Construct a new instance of the BCQuality class
		/// </summary>
		/// <param name="quality">Quality of binary counter information</param>
		public BCQuality(APObjPIQualities quality)
		{ Quality = quality; }

		/// <summary>
		/// Construct a new instance of the BCQuality class
		/// </summary>
		/// <param name="quality">Specified the binary value</param>
		public BCQuality(byte quality)
		{ bcQuality = quality; }

		/// <summary>
		/// Construct a new instance of the BCQuality class
		/// </summary>
		/// <param name="obj">Initialize class for the specified object</param>
		protected BCQuality(BCQuality obj)
		{ bcQuality = obj.bcQuality; }


		/// <summary>
		/// Quality of Binary Counter information
		/// </summary>
		[Description("Quality of Binary Counter information")]
		[PropertyValueDisplayedAs("On-line", "Restart", "Communications lost", "Remote forced data", "Local forced data", "Roll-over", "Reference check")]
		public APObjPIQualities Quality
		{
			get
			{ return (APObjPIQualities)(bcQuality & 0x3F); }
			set
			{
				// 0xC0 keeps the two top bits, which are only reachable through the byte
				// constructor or the raw conversion.
				bcQuality &= 0xC0;
				bcQuality |= (byte)((byte)value & 0x3F);
			}
		}

		/// <summary>
		/// Enable an implict cast this object
		/// </summary>
		/// <param name="value">Represent this object</param>
		/// <returns>Return a binary number that represent this object</returns>
		public static implicit operator byte(BCQuality value)
		{ return (value.bcQuality); }

		/// <summary>
		/// Convert an instance of this class to a native Int64 value
		/// </summary>
		/// <param name="value">Caller specification class instance</param>
		/// <returns>The Int64 values</returns>
		public static Int64 ToByte(BCQuality value)
		{
			return (byte)value;
		}

		#region [ ICloneable Members ]

		/// <summary>
		/// Create a copy of the object instance
		/// </summary>
		/// <returns>Return a copy of the object</returns>
		public object Clone()
		{ return new BCQuality(this); }

		#endregion

		#region [ IQuailty Member ]

		/// <summary>
		/// Returns the raw byte, including the two top bits that the Quality property does not
		/// expose.
		/// </summary>
		byte IQuality.Quality
		{
			get
			{ return bcQuality; }
		}

		#endregion
	}

	/// <summary>
	/// Represents mapping information for a Analog Input
	/// </summary>
	[Serializable]
	[Description("Analog Input with quality descriptor")]
	[TypeConverter(typeof(QualityTypeConverter<AIQuality>))]
	public class AIQuality : IQuality, ICloneable
	{
		/// <summary>
		/// Internal variable to store Analog Input quality
		/// </summary>
		private byte aiQuality = default(byte);

		/// <summary>
		/// Construct a new instance of the AIQuality class
		/// </summary>
		public AIQuality()
		{ }


		/// <summary>
		/// Construct a new instance of the AIQuality class
		/// </summary>
		/// <param name="quality">Quality analog input quality</param>
		public AIQuality(APObjAIQualities quality)
		{ Quality = quality; }

		/// <summary>
		/// Construct a new instance of the AIQuality class
		/// </summary>
		/// <param name="quality">Specified the binary value</param>
		public AIQuality(byte quality)
		{ aiQuality = quality; }

		/// <summary>
		/// Construct a new instance of the AIQuality class
		/// </summary>
		/// <param name="obj">Initialize class for the specified object</param>
		protected AIQuality(AIQuality obj)
		{ aiQuality = obj.aiQuality; }


		/// <summary>
		/// Quality of Analog Input information
		/// </summary>
		[Description("Quality of Analog Input information")]
		[PropertyValueDisplayedAs("On-line", "Restart", "Communications lost", "Remote forced data", "Local forced data", "Over-range", "Reference check")]
		public APObjAIQualities Quality
		{
			get
			{ return (APObjAIQualities)(aiQuality & 0x7F); }
			set
			{
				// Keeps only bit 7 before the new quality bits are merged in.
				aiQuality &= 0x80;
				// Masking to 0x7F means a value with the top bit set cannot change the preserved
				// bit 7.
				aiQuality |= (byte)((byte)value & 0x7F);
			}
		}

		/// <summary>
		/// Enable an implict cast this object
		/// </summary>
		/// <param name="value">Represent this object</param>
		/// <returns>Return a binary number that represent this object</returns>
		public static implicit operator byte(AIQuality value)
		{ return (value.aiQuality); }

		/// <summary>
		/// Convert an instance of this class to a native Int64 value
		/// </summary>
		/// <param name="value">Caller specification class instance</param>
		/// <returns>The Int64 values</returns>
		public static Int64 ToByte(AIQuality value)
		{
			return (byte)value;
		}

		#region [ ICloneable Members ]

		/// <summary>
		/// Create a copy of the object instance
		/// </summary>
		/// <returns>Return a copy of the object</returns>
		public object Clone()
		{ return new AIQuality(this); }

		#endregion

		#region [ IQuailty Member ]

		/// <summary>
		/// Returns the raw byte, bit 7 included.
		/// </summary>
		byte IQuality.Quality
		{
			get
			{ return aiQuality; }
		}

		#endregion
	}

	/// <summary>
	/// Represents mapping information for a Analog Output Status
	/// </summary>
	[Serializable]
	[Description("Analog Output Status with quality descriptor")]
	[TypeConverter(typeof(QualityTypeConverter<AosQuality>))]
	public class AosQuality : IQuality, ICloneable
	{
		/// <summary>
		/// Internal variable to store Analog Output Status quality
		/// </summary>
		private byte aosQuality = default(byte);

		/// <summary>
		/// Construct a new instance of the AosQuality class
		/// </summary>
		public AosQuality()
		{ }

		/// <summary>
		/// Construct a new instance of the AosQuality class
		/// </summary>
		/// <param name="quality">Quality of analog output decimal information</param>
		public AosQuality(APObjAosQualities quality)
		{ Quality = quality; }

		/// <summary>
		/// Construct a new instance of the AosQuality class
		/// </summary>
		/// <param name="quality">Specified the binary value</param>
		public AosQuality(byte quality)
		{ aosQuality = quality; }

		/// <summary>
		/// Construct a new instance of the AosQuality class
		/// </summary>
		/// <param name="obj">Initialize class for the specified object</param>
		protected AosQuality(AosQuality obj)
		{ aosQuality = obj.aosQuality; }


		/// <summary>
		/// Quality of Analog Output Status information
		/// </summary>
		[Description("Quality of Analog Input information")]
		[PropertyValueDisplayedAs("On-line", "Restart", "Communications lost", "Remote forced data")]
		public APObjAosQualities Quality
		{
			get
			{ return (APObjAosQualities)(aosQuality & 0x0F); }
			set
			{
				// 0xF0 keeps the upper nibble while the four quality bits are replaced.
				aosQuality &= 0xF0;
				// Flags above 0x0F in the value are dropped.
				aosQuality |= (byte)((byte)value & 0x0F);
			}
		}

		/// <summary>
		/// Enable an implict cast this object
		/// </summary>
		/// <param name="value">Represent this object</param>
		/// <returns>Return a binary number that represent this object</returns>
		public static implicit operator byte(AosQuality value)
		{ return (value.aosQuality); }

		/// <summary>
		/// Convert an instance of this class to a native Int64 value
		/// </summary>
		/// <param name="value">Caller specification class instance</param>
		/// <returns>The Int64 values</returns>
		public static Int64 ToByte(AosQuality value)
		{
			return (byte)value;
		}

		#region [ ICloneable Members ]

		/// <summary>
		/// Create a copy of the object instance
		/// </summary>
		/// <returns>Return a copy of the object</returns>
		public object Clone()
		{ return new AosQuality(this); }

		#endregion

		#region [ IQuailty Member ]

		/// <summary>
		/// Returns the raw byte, including the upper nibble that the Quality property does not
		/// expose.
		/// </summary>
		byte IQuality.Quality
		{
			get
			{ return aosQuality; }
		}

		#endregion
	}

	#endregion
}

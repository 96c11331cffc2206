/*
 * Represents one data point as an identifier plus a current value, optional upper and lower bound
 * values, relay control, authentication and file-operation settings. Every public constructor
 * first runs the parameterless one, so any part it does not set is a fresh default object rather
 * than null. Most constructors then clone the given id, set its point type and build the value
 * from a primitive, an optional quality and an optional timestamp. String properties let a
 * property grid edit the values as text, with "None" meaning an absent bound. Clone goes through
 * the protected copy constructor, and equality looks only at id, value and relay control.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace BaseData
{
	/// <summary>
	/// AsePointData contains the point id and its current property settings.
	/// </summary>
	[Serializable]
	public class AsePointData : ICloneable, IEquatable<AsePointData>
	{
        /// <summary>
        /// Backing fields for the public properties; the parameterless constructor fills all five,
        /// and the copy constructor expects them to be non-null on its source.
        /// </summary>
        private AseObjectId pointId;
        private AseTypeData pointData;
        private DnpRelayControl pointRelayControl;
        private DnpAuthentication pointAuthentication;
        private DnpFileOperations pointFileOperations;

        /// <summary>
        /// ExpandableObjectConverter lets a property grid open the id into its own sub-properties;
        /// relay control and authentication below work the same way.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AseObjectId PointId
        {
            get { return pointId; }
            set { pointId = value; }
        }

        /// <summary>
        /// Hidden from the grid because ValueString edits the same value as text; it stays visible
        /// to XML serialization, which is what persists the value.
        /// </summary>
        [Browsable(false)]
        public AseTypeData PointData
        {
            get { return pointData; }
            set { pointData = value; }
        }

        /// <summary>
        /// XmlIgnore keeps the text form out of the XML, so the value is stored only once, through
        /// PointData. The getter formats PointData with a new TSDisplayString on every read, and
        /// the setter assigns whatever TSDisplayString.ConvertString returns to PointData.
        /// </summary>
        [XmlIgnore]
        [DisplayName("PointData")]
        public string ValueString
        {
            get { TSDisplayString dspString = new TSDisplayString();  return dspString.ConvertValue(PointData).ToString(); }
            set { PointData = TSDisplayString.ConvertString(value); }
        }

        /// <summary>
        /// Optional upper bound; null means no bound, and ShouldSerializePointDataMax then keeps it
        /// out of the XML.
        /// </summary>
        [Browsable ( false )]
        public AseTypeData PointDataMax { get; set; }

        [DisplayName("PointDataMax")]
        [XmlIgnore]
        public string ValueStringMax
        {
            // A null bound is shown as the text "None" rather than formatted, which matches the
            // setter below so the text round-trips.
            get { if ( PointDataMax == null ) return "None";TSDisplayString dspString = new TSDisplayString(); return dspString.ConvertValue(PointDataMax).ToString(); }
            // Only the exact, case-sensitive text "None" clears the bound; any other text,
            // including "none", is handed to ConvertString. For example, typing "None" sets
            // PointDataMax to null, and the getter then shows "None" again.
            set { if ( value == "None" ) PointDataMax = null; else PointDataMax = TSDisplayString.ConvertString(value); }
        }

        /// <summary>
        /// Optional lower bound, handled like PointDataMax: null means absent and is not
        /// serialized.
        /// </summary>
        [Browsable ( false )]
        public AseTypeData PointDataMin { get; set; }

        [DisplayName ( "PointDataMin" )]
        [XmlIgnore]
        public string ValueStringMin
        {
            get { if ( PointDataMin == null ) return "None";TSDisplayString dspString = new TSDisplayString(); return dspString.ConvertValue(PointDataMin).ToString(); }
            set
            {
                // Same rule as the upper bound: only the exact text "None" clears it.
                if ( value == "None" )
                    PointDataMin = null;
                else
                    PointDataMin = TSDisplayString.ConvertString(value);
            }
        }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public DnpRelayControl PointRelayControl
        {
            get { return pointRelayControl; }
            set { pointRelayControl = value; }
        }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public DnpAuthentication PointAuthentication
        {
            get { return pointAuthentication; }
            set { pointAuthentication = value; }
        }

        /// <summary>
        /// Neither shown in the grid nor written to XML, so after XML deserialization this holds
        /// the default object from the parameterless constructor, whatever it held before saving.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public DnpFileOperations PointFileOperations
        {
            get { return pointFileOperations; }
            set { pointFileOperations = value; }
        }

        /// <summary>
        /// Creates a default object for each part except the two bounds, which stay null. Every
        /// other public constructor chains here first, so parts they do not assign keep these
        /// defaults.
        /// </summary>
        public AsePointData()
		{
            PointId = new AseObjectId();
            PointData = new AseTypeData();
            PointRelayControl = new DnpRelayControl();
            PointAuthentication = new DnpAuthentication();
            PointFileOperations = new DnpFileOperations();
        }
		/// <summary>
		/// Clones all three arguments, so none of them may be null, and the point type is whatever
		/// the given id already carries.
		/// </summary>
		public AsePointData(AseObjectId pointId, AseTypeData pointData, DnpRelayControl pointRelayControl) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointData = (AseTypeData)pointData.Clone();
            this.PointRelayControl = (DnpRelayControl)pointRelayControl.Clone();
		}
		/// <summary>
		/// The id is cloned and the type is set on that clone, but pointData is stored as passed,
		/// so the caller and this point share the same value object.
		/// </summary>
		public AsePointData(AseObjectId pointId, PointType pointType, AseTypeData pointData) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = pointData;
		}
		/// <summary>
		/// Same as above, except that the relay control is cloned; pointData is still shared with
		/// the caller.
		/// </summary>
		public AsePointData(AseObjectId pointId, PointType pointType, AseTypeData pointData, DnpRelayControl pointRelayControl) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
			this.PointData = pointData;
            this.PointRelayControl = (DnpRelayControl)pointRelayControl.Clone();
		}
		/// <summary>
		/// Sets only the id, the type and the relay control; PointData keeps the default value from
		/// the parameterless constructor.
		/// </summary>
		public AsePointData(AseObjectId pointId, PointType pointType, DnpRelayControl pointRelayControl) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointRelayControl = (DnpRelayControl)pointRelayControl.Clone();
		}

		/// <summary>
		/// The primitive overloads from here on share one pattern: clone the id, set the point type
		/// on the clone, and let the matching AseTypeData constructor wrap the value, passing
		/// quality through when it is given.
		/// </summary>
		public AsePointData(AseObjectId pointId, PointType pointType, Int16 value16) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value16);
		}
		public AsePointData(AseObjectId pointId, PointType pointType, Int16 value16, UInt64 quality) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value16, quality);
		}
        /// <summary>
        /// The DateTime overloads also wrap the time in a VelroNex and assign it to the new value's
        /// Timestamp after the value has been built.
        /// </summary>
        public AsePointData(AseObjectId pointId, PointType pointType, Int16 value16, UInt64 quality, DateTime dateTime)
            : this()
        {
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value16, quality);
            this.PointData.Timestamp = new VelroNex(dateTime);
        }
		public AsePointData(AseObjectId pointId, PointType pointType, Int32 value32) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value32);
		}
		public AsePointData(AseObjectId pointId, PointType pointType, Int32 value32, UInt64 quality) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value32, quality);
		}
        public AsePointData(AseObjectId pointId, PointType pointType, Int32 value32, UInt64 quality, DateTime dateTime)
            : this()
        {
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value32, quality);
            this.PointData.Timestamp = new VelroNex(dateTime);
        }
		public AsePointData(AseObjectId pointId, PointType pointType, Int64 value64) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value64);
		}
		public AsePointData(AseObjectId pointId, PointType pointType, Int64 value64, UInt64 quality) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value64, quality);
		}
        public AsePointData(AseObjectId pointId, PointType pointType, Int64 value64, UInt64 quality, DateTime dateTime)
            : this()
        {
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value64, quality);
            this.PointData.Timestamp = new VelroNex(dateTime);
        }
		public AsePointData(AseObjectId pointId, PointType pointType, float value32) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value32);
		}
		public AsePointData(AseObjectId pointId, PointType pointType, float value32, UInt64 quality) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value32, quality);
		}
        public AsePointData(AseObjectId pointId, PointType pointType, float value32, UInt64 quality, DateTime dateTime)
            : this()
        {
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value32, quality);
            this.PointData.Timestamp = new VelroNex(dateTime);
        }
		public AsePointData(AseObjectId pointId, PointType pointType, double value64) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value64);
		}
		public AsePointData(AseObjectId pointId, PointType pointType, double value64, UInt64 quality) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value64, quality);
        }
        public AsePointData(AseObjectId pointId, PointType pointType, double value64, UInt64 quality, DateTime dateTime)
            : this()
        {
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value64, quality);
            this.PointData.Timestamp = new VelroNex(dateTime);
        }
		public AsePointData(AseObjectId pointId, PointType pointType, UInt16 value16) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value16);
		}
		public AsePointData(AseObjectId pointId, PointType pointType, UInt16 value16, UInt64 quality) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value16, quality);
		}
        public AsePointData(AseObjectId pointId, PointType pointType, UInt16 value16, UInt64 quality, DateTime dateTime)
            : this()
        {
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value16, quality);
            this.PointData.Timestamp = new VelroNex(dateTime);
        }
		public AsePointData(AseObjectId pointId, PointType pointType, UInt32 value32) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value32);
		}
		public AsePointData(AseObjectId pointId, PointType pointType, UInt32 value32, UInt64 quality) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value32, quality);
		}
        public AsePointData(AseObjectId pointId, PointType pointType, UInt32 value32, UInt64 quality, DateTime dateTime)
            : this()
        {
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value32, quality);
            this.PointData.Timestamp = new VelroNex(dateTime);
        }
		public AsePointData(AseObjectId pointId, PointType pointType, UInt64 value64) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
			this.PointData = new AseTypeData(value64);
		}
		public AsePointData(AseObjectId pointId, PointType pointType, UInt64 value64, UInt64 quality) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value64, quality);
		}
        public AsePointData(AseObjectId pointId, PointType pointType, UInt64 value64, UInt64 quality, DateTime dateTime)
            : this()
        {
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value64, quality);
            this.PointData.Timestamp = new VelroNex(dateTime);
        }
		public AsePointData(AseObjectId pointId, PointType pointType, string value) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value);
		}
        /// <summary>
        /// Carries only a time: the value is the integer 0, and the given DateTime becomes its
        /// timestamp.
        /// </summary>
        public AsePointData(AseObjectId pointId, PointType pointType, DateTime dateTime)
            : this()
        {
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(0);
            this.PointData.Timestamp = new VelroNex(dateTime);
        }
        /// <summary>
        /// An Int32 value with a timestamp but no quality argument, unlike the other timestamped
        /// overloads.
        /// </summary>
        public AsePointData(AseObjectId pointId, PointType pointType, Int32 value32, DateTime dateTime) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointData = new AseTypeData(value32);
            this.PointData.Timestamp = new VelroNex(dateTime);
		}

        /// <summary>
        /// The authentication object is stored as passed, not cloned; PointData and relay control
        /// keep their defaults.
        /// </summary>
        public AsePointData(AseObjectId pointId, PointType pointType, DnpAuthentication authentication) : this()
        {
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointAuthentication = authentication;
        }

		public AsePointData(AseObjectId pointId, PointType pointType, DnpFileOperations fileOperations) : this()
		{
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointFileOperations = fileOperations;
		}

        /// <summary>
        /// Both settings objects are stored by reference, so the caller and this point share them.
        /// </summary>
        public AsePointData(AseObjectId pointId, PointType pointType, DnpAuthentication authentication, DnpFileOperations fileOperations)
            : this()
        {
            this.PointId = (AseObjectId)pointId.Clone();
            this.PointId.PointType = pointType;
            this.PointAuthentication = authentication;
            this.PointFileOperations = fileOperations;
        }

		/// <summary>
		/// Deep copy used by Clone. It does not chain to the parameterless constructor, so obj must
		/// have a non-null id, value, relay control, authentication and file operations; a null in
		/// any of them throws NullReferenceException at its Clone call. Only the two bounds are
		/// checked for null, and they stay null in the copy when absent.
		/// </summary>
		protected AsePointData(AsePointData obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");
			this.PointId = (AseObjectId)obj.PointId.Clone();
			this.PointData = (AseTypeData)obj.PointData.Clone();
            if ( obj.PointDataMax != null )
                this.PointDataMax = (AseTypeData)obj.PointDataMax.Clone();
            if ( obj.PointDataMin != null )
                this.PointDataMin = (AseTypeData)obj.PointDataMin.Clone();
			this.PointRelayControl = (DnpRelayControl)obj.PointRelayControl.Clone();
            this.PointAuthentication = (DnpAuthentication)obj.PointAuthentication.Clone();
            this.PointFileOperations = (DnpFileOperations)obj.PointFileOperations.Clone();
		}

        /// <summary>
        /// Used for SPG property grid to enable serialization
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializePointDataMax ()
        {
            // XmlSerializer also honours the ShouldSerialize naming pattern, so a null bound is
            // left out of the XML and stays null on load.
            return PointDataMax != null;
        }

        /// <summary>
        /// Used for SPG property grid to enable serialization
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializePointDataMin ()
        {
            return PointDataMin != null;
        }

		public object Clone()
		{
			// The copy's parts are all cloned by the copy constructor, including any bounds, so
			// changing the copy leaves this point untouched.
			return new AsePointData(this);
		}
		#region IEquatable<AsePointData> Members

        /// <summary>
        /// Compares id, value and relay control in that order and stops at the first difference.
        /// Bounds, authentication and file operations are not compared, so two points that differ
        /// only there are equal.
        /// </summary>
        public bool Equals(AsePointData other)
        {
            if (other == null) return false;

            if (!PointId.Equals(other.PointId)) return false;
            // The cast to object selects AseTypeData's Equals(object) overload.
            if (!PointData.Equals((object)other.PointData)) return false;
            if (!PointRelayControl.Equals(other.PointRelayControl)) return false;

            return true;
        }

		#endregion

		#region IEquatable<AsePointData> Members

		public override bool Equals(object obj)
        {
            // The as cast yields null for a null argument or any other type, so both give false
            // without comparing any fields.
            AsePointData ap = obj as AsePointData;
            return ap != null && this.Equals(ap);
    
		}

		public override int GetHashCode()
		{
            // Only PointData feeds the hash, so equal points get equal hashes as long as
            // AseTypeData's own Equals and GetHashCode agree. Replacing PointData changes the
            // hash, so avoid doing that while the point is held in a hashed collection.
            return PointData.GetHashCode();
		}

		#endregion

    }
}

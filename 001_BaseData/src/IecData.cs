using System;
using BaseData.Iec101;
using System.Xml.Serialization;
using System.ComponentModel;

namespace BaseData
{
    /// <summary>
    /// Base of the serializable task descriptions. The XmlInclude list names every derived type, so
    /// that XmlSerializer can read and write a derived description through a base-typed reference.
    /// A new subclass that is not added to this list cannot be serialized that way.
    /// </summary>
    [XmlType(TypeName = "Description"),
    Serializable,
    XmlInclude(typeof(Iec101TaskDescription)),
    XmlInclude(typeof(Iec104TaskDescription)),
    XmlInclude(typeof(Dnp3TaskDescription))]
    public class TSProtocolTaskDescription : ICloneable
    {
        /// <summary>
        /// Null unless it is set. The DefaultValue of "" on Name only keeps an empty name out of
        /// the XML. It does not initialise this field.
        /// </summary>
        private string name;

        public TSProtocolTaskDescription()
            : base()
        {
        }

        /// <summary>
        /// Copy constructor that Clone and derived copy constructors use. Each level copies only
        /// its own fields and calls the base level first, so the order of the chain matters.
        /// </summary>
        protected TSProtocolTaskDescription(TSProtocolTaskDescription obj)
            : this()
        {
            this.Name = obj.Name;
        }

        /// <summary>
        /// Name
        /// </summary>
        [XmlAttribute]
        [DefaultValue(typeof(string), "")]
        public string Name
        {
            get { return this.name; }

            set { this.name = value; }
        }

        /// <summary>
        /// Each subclass overrides this to call its own copy constructor. Without that override, a
        /// clone would lose its runtime type and the fields the subclass adds.
        /// </summary>
        public virtual object Clone()
        {
            return new TSProtocolTaskDescription(this);
        }
    }

    /// <summary>
    /// IecData contains all the variables for entering the Iec101 and Iec104 protocols.
    /// </summary>
    [Serializable]
    public class IecTaskDescription : TSProtocolTaskDescription, ICloneable
    {
        /// <summary>
        /// Type Identification.
        /// </summary>
        private TypeIdentification typeIdentifier;
        /// <summary>
        /// Variable Structure Qualifier.
        /// </summary>
        private Vsq vsq;
        /// <summary>
        /// Cause of transmission.
        /// </summary>
        private Cot cot;
        /// <summary>
        /// Cause of transmission Origin.
        /// </summary>
        private byte cotOrigin;
        /// <summary>
        /// Common address of ASDU.
        /// </summary>
        private uint coa;
        /// <summary>
        /// Application Objects.
        /// </summary>
        private IecAPObjectCollection applicationObjects;

        /// <summary>
        /// Type identifier
        /// </summary>
        [XmlIgnore]
        [XmlAttribute]
        [Description("Type Identification.")]
        [DisplayName("Type Identifier")]
        [DefaultValue(typeof(TypeIdentification), "M_Not_Defined")]
        public TypeIdentification TypeIdentifier
        {
            get { return this.typeIdentifier; }
            set { this.typeIdentifier = value; }
        }

        /// <summary>
        /// Type identifier
        /// </summary>
        [XmlAttribute]
        [DisplayName("Type Identifier")]
        [Description("Type Identification.")]
        [Browsable(false)]
        [DefaultValue(typeof(byte), "0")]
        public byte TypeId
        {
            // The byte form of TypeIdentifier, and the one written to XML, because TypeIdentifier
            // itself is XmlIgnore. The cast does not check the value, so a byte with no named enum
            // member still round-trips unchanged.
            get { return (byte)this.typeIdentifier; }
            set { this.typeIdentifier = (TypeIdentification)value; }
        }

        /// <summary>
        /// Variable Structure Qualifier
        /// </summary>
        [XmlIgnore]
        [XmlAttribute]
        [Description("Variable Structure Qualifier.")]
        [DisplayName("Variable Structure Qualifier")]
        public Vsq Vsq
        {
            get { return this.vsq; }
            set { this.vsq = value; }
        }

        /// <summary>
        /// SQ
        /// </summary>
        [XmlAttribute]
        [DefaultValue(typeof(bool), "false")]
        [Browsable(false)]
        public bool SQ
        {
            // Reads and writes through Vsq. This assumes Vsq is not null, which the constructors
            // set up. Assigning null to Vsq makes this property throw.
            get { return this.Vsq.SQ; }
            set { this.Vsq.SQ = value; }
        }

        /// <summary>
        /// Number of information objects
        /// </summary>
        [XmlAttribute]
        [DefaultValue(typeof(byte), "0")]
        [Browsable(false)]
        public byte Number
        {
            // Stored inside Vsq, so it shares the same backing object as SQ. Setting a new Vsq
            // replaces both values at once.
            get { return this.Vsq.Number; }
            set { this.Vsq.Number = value; }
        }

        /// <summary>
        /// Cause of transmission
        /// </summary>
        [XmlIgnore]
        [XmlAttribute]
        [Description("Cause of transmission.")]
        [DisplayName("Cause of Transmission")]
        public Cot Cot
        {
            get { return this.cot; }
            set { this.cot = value; }
        }

        /// <summary>
        /// Positive of negative confirmation
        /// </summary>
        [XmlAttribute]
        [DefaultValue(typeof(bool), "false")]
        [Browsable(false)]
        public bool PN
        {
            // PN, Test and Cause are all flattened from Cot so that they serialize as separate
            // attributes. Each of them requires Cot to be non-null.
            get { return Cot.PN; }
            set { Cot.PN = value; }
        }

        /// <summary>
        /// Test
        /// </summary>
        [XmlAttribute]
        [DefaultValue(typeof(bool), "false")]
        [Browsable(false)]
        public bool Test
        {
            get { return Cot.Test; }
            set { Cot.Test = value; }
        }

        /// <summary>
        /// Cause
        /// </summary>
        [XmlAttribute]
        [DefaultValue(typeof(Cause), "NotDefined")]
        [Browsable(false)]
        public Cause Cause
        {
            get { return Cot.Cause; }
            set { Cot.Cause = value; }
        }

        /// <summary>
        /// Cause of transmission Originator Address
        /// </summary>
        [XmlAttribute]
        [Description("Cause of transmission origin.")]
        [DisplayName("COT Origin")]
        [DefaultValue(typeof(byte), "0")]
        public byte CotOrigin
        {
            get { return this.cotOrigin; }
            set { this.cotOrigin = value; }
        }

        /// <summary>
        /// Common address
        /// </summary>
        [XmlAttribute]
        [Description("Common address of ASDU.")]
        [DisplayName("Common Address")]
        [DefaultValue(typeof(uint), "0")]
        public uint Coa
        {
            get { return this.coa; }
            set { this.coa = value; }
        }

        /// <summary>
        /// Application Objects
        /// </summary>
        [XmlElement(ElementName = "APObject")]
        [Description("Application Objects.")]
        [DisplayName("Application Objects")]
        public IecAPObjectCollection ApplicationObjects
        {
            // This property is get-only, but XmlSerializer still fills it on load by adding items
            // to the existing collection. That only works because every constructor assigns the
            // collection.
            get { return this.applicationObjects; }
        }

        /// <summary>
        /// File Name for operation.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public string LocalFileName { get; set; }

        /// <summary>
        /// Operation type.  True = Read, False = Write
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public bool ReadOperation { get; set; }

        /// <summary>
        /// Construction
        /// </summary>
        public IecTaskDescription()
        {
            // Vsq and Cot must exist before any flattened property such as SQ, Number, PN, Test or
            // Cause is used, either by XmlSerializer or by the property grid.
            TypeIdentifier = TypeIdentification.M_Not_Defined;
            Vsq = new Vsq();
            Cot = new Cot();
            applicationObjects = new IecAPObjectCollection();
            LocalFileName = string.Empty;
        }


        /// <summary>
        /// IEC data construction
        /// </summary>
        /// <param name="typeIdentifier">Type identifier</param>
        /// <param name="vsq">Variable structure qualifier</param>
        /// <param name="cot">Cause of transmission</param>
        /// <param name="cotOrigin">COT Originator address</param>
        /// <param name="coa">Common address of ASDU</param>
        /// <param name="applicationObjects">Application objects</param>
        public IecTaskDescription(TypeIdentification typeIdentifier, Vsq vsq, Cot cot, byte cotOrigin,
            uint coa, IecAPObjectCollection applicationObjects)
            : this()
        {
            // The arguments are stored as given, without copying. The caller's Vsq, Cot and
            // collection become shared with this object, and a null argument replaces the default
            // that this() created.
            TypeIdentifier = typeIdentifier;
            Vsq = vsq;
            Cot = cot;
            CotOrigin = cotOrigin;
            Coa = coa;
            this.applicationObjects = applicationObjects;
        }

        /// <summary>
        /// Construrtion from another object
        /// </summary>
        /// <param name="obj">IECDATA object</param>
        protected IecTaskDescription(IecTaskDescription obj)
            : base((TSProtocolTaskDescription)obj)
        {
            TypeIdentifier = obj.TypeIdentifier;
            // Vsq, Cot and the object collection are cloned rather than shared. Editing a copy
            // therefore leaves the source unchanged. LocalFileName and ReadOperation are not
            // copied, so a clone starts with an empty file name and a read flag of false.
            Vsq = (Vsq)obj.Vsq.Clone();
            Cot = (Cot)obj.Cot.Clone();
            CotOrigin = obj.CotOrigin;
            Coa = obj.Coa;
            this.applicationObjects = (IecAPObjectCollection)obj.applicationObjects.Clone();
        }

        /// <summary>
        /// Clone the IECData object. 
        /// </summary>
        /// <returns>IECData object.</returns>
        public override object Clone()
        {
            return new IecTaskDescription(this);
        }
    }

    /// <summary>
    /// IEC 101 data.
    /// </summary>
    [Serializable]
    public class Iec101TaskDescription : IecTaskDescription, ICloneable
    {
        /// <summary>
        /// Datalink Function
        /// </summary>
        private DLFunction dataLinkFunction;

        /// <summary>
        /// Datalink Function
        /// </summary>
        [XmlAttribute]
        [Description("Datalink function.")]
        [DisplayName("Datalink Function")]
        public DLFunction DataLinkFunction
        {
            get { return dataLinkFunction; }
            set { dataLinkFunction = value; }
        }

        /// <summary>
        /// Construction
        /// </summary>
        public Iec101TaskDescription()
        {
        }


        /// <summary>
        /// IEC 101 data construction
        /// </summary>
        /// <param name="dlFunction">Datalink Function</param>
        /// <param name="typeIdentifier">Type identifier</param>
        /// <param name="vsq">Variable structure qualifier</param>
        /// <param name="cot">Cause of transmission</param>
        /// <param name="cotOrigin">COT Originator address</param>
        /// <param name="coa">Common address of ASDU</param>
        /// <param name="applicationObjects">Application objects</param>
        public Iec101TaskDescription(DLFunction dlFunction, TypeIdentification typeIdentifier, Vsq vsq, Cot cot,
            byte cotOrigin, uint coa, IecAPObjectCollection applicationObjects)
            : base(typeIdentifier, vsq, cot, cotOrigin, coa, applicationObjects)
        {
            DataLinkFunction = dlFunction;
        }

        /// <summary>
        /// Construrtion from another object
        /// </summary>
        /// <param name="obj">Iec101TaskDescription object</param>
        protected Iec101TaskDescription(Iec101TaskDescription obj)
            : base((IecTaskDescription)obj)
        {
            // The base copy constructor has already deep-copied the IEC fields. Only the data link
            // function added by this level is copied here.
            DataLinkFunction = obj.DataLinkFunction;
        }

        /// <summary>
        /// Clone the IECData object. 
        /// </summary>
        /// <returns>IECData object.</returns>
        public override object Clone()
        {
            return new Iec101TaskDescription(this);
        }
    }
}

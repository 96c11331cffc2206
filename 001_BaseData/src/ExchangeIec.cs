/*
 * Models one IEC exchange as a TSExchange extended with data link fields (frame type, control,
 * length), ASDU header fields, a binding list of information objects and a collection of unmapped
 * AP data. Control, type id, VSQ and COT each live in one field reached through two properties: a
 * byte form that XmlSerializer writes as an attribute, and an object form marked XmlIgnore for use
 * in code. The constructors chain from general to specific. Each one adds defaults, element
 * values, link function or ASDU header on top of the one it calls. Clone goes through a copy
 * constructor that rebuilds the header objects from their bytes and clones every information
 * object.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing.Design;
using BaseData.Iec101;

namespace BaseData
{
    /// <summary>
    /// ExchangeIec class
    /// </summary>
    [Serializable, XmlInclude(typeof(ExchangeIec103)),
    XmlInclude(typeof(ExchangeIec104)), XmlType(TypeName = "TSExchangeIEC")]
    public class ExchangeIec : TSExchange, ICloneable
    {
        /// <summary>
        /// Data Link frame type
        /// </summary>
        private FrameType dlFrame;
        /// <summary>
        /// Data Link control
        /// </summary>
        private IecDLControl dlControl;
        /// <summary>
        /// Data Link length
        /// </summary>
        private uint dlLength;
        /// <summary>
        /// ASDU type Id
        /// </summary>
        private byte apTypeIdentification;
        /// <summary>
        /// APSDU Vsq
        /// </summary>
        private Vsq apVsq;
        /// <summary>
        /// ASDU cause of transmission
        /// </summary>
        private Cot apCot;
        /// <summary>
        /// ASDU cause of transmission origin address
        /// </summary>
        private uint apCotOrigin;
        /// <summary>
        /// ASDU common address
        /// </summary>
        private uint apCoa;
        /// <summary>
        /// ASDY class (RTU Simulation)
        /// </summary>
        private uint apClass;
        /// <summary>
        /// Interrogate value
        /// </summary>
        private bool apInterrogate;
        /// <summary>
        /// Binding list object collection
        /// </summary>
        private IecAPObjectBindingList apObjects;
        /// <summary>
        /// Unmapped AP data.
        /// </summary>
        private LongCollection apData;

        /// <summary>
        /// Data Link frame type
        /// </summary>
        [XmlAttribute, Browsable(false), Category("Data Link Layer"),
        Description("Data Link frame type")]
        public FrameType DLFrame
        {
            get
            {
                return dlFrame;
            }

            set
            {
                dlFrame = value;
            }
        }

        /// <summary>
        /// Data Link control
        /// </summary>
        [XmlAttribute, Browsable(false)]
        public byte DLControl
        {
            // Byte form of the control field, written as an XML attribute. The setter builds a new
            // IecDLControl from the byte, so a reference obtained earlier through DLControls no
            // longer follows the field after this assignment.
            get { return (byte)dlControl; }
            set { dlControl = new IecDLControl(value); }
        }

        /// <summary>
        /// Data link control.
        /// </summary>
        [XmlIgnore, Browsable(false), Category("Data Link Layer"),
        Description("Data Link control")]
        public IecDLControl DLControls
        {
            get
            {
                return dlControl;
            }

            set
            {
                dlControl = value;
            }
        }

        /// <summary>
        /// Data Link length
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public uint DLLength
        {
            get
            {
                // DLLength is XmlIgnore, so an XML save and load drops it, but Clone keeps it
                // through the copy constructor.
                return dlLength;
            }

            set
            {
                dlLength = value;
            }
        }

        /// <summary>
        /// ASDU type Id
        /// </summary>
        [XmlAttribute("APTypeId"), Browsable(false),
        Category("Application Service Data Unit (ASDU)"),
        Description("ASDU type Id"), DisplayName("Type Id")]
        [DefaultValue(typeof(byte), "0")]
        public byte APTypeIdentification
        {
            get
            {
                // Same backing byte as TypeIdentification. This is the form that gets serialized,
                // under the attribute name APTypeId.
                return apTypeIdentification;
            }

            set
            {
                apTypeIdentification = value;
            }
        }

        /// <summary>
        /// ASDU type Id
        /// </summary>
        [XmlIgnore, Browsable(false),
        Category("Application Service Data Unit (ASDU)"),
        Description("ASDU type Id"), DisplayName("Type Id")]
        [DefaultValue(typeof(TypeIdentification), "M_Not_Defined")]
        public TypeIdentification TypeIdentification
        {
            // Plain enum cast: every byte converts, including values that match no named
            // TypeIdentification member. Setting the enum stores only its byte value.
            get { return (TypeIdentification)apTypeIdentification; }
            set { apTypeIdentification = (byte)value; }
        }

        /// <summary>
        /// ASDU variable structure qualifier
        /// </summary>
        [XmlAttribute, Browsable(false),
        Category("Application Service Data Unit (ASDU)"),
        Description("ASDU variable structure qualifier"),
        DisplayName("Variable Structure Qualifier"), DefaultValue(typeof(byte), "0")]
        public byte APVsq
        {
            get
            {
                return (byte)apVsq;
            }

            set
            {
                // Replaces apVsq with a new Vsq built from the byte, as DLControl does for the
                // control field. The copy constructor relies on this to give the clone its own
                // Vsq.
                apVsq = new Vsq(value);
            }
        }

        /// <summary>
        /// ASDU variable structure qualifier
        /// </summary>
        [XmlIgnore, Browsable(false), DefaultValue(typeof(byte), "0"),
        Category("Application Service Data Unit (ASDU)"), DisplayName("Variable Structure Qualifier"),
        Description("ASDU variable structure qualifier")]
        public Vsq Vsq
        {
            get
            {
                return apVsq;
            }

            set
            {
                apVsq = value;
            }
        }

        /// <summary>
        /// ASDU cause of transmission
        /// </summary>
        [XmlAttribute, Browsable(false), Description("ASDU cause of transmission"),
        DisplayName("Cause of Transmission"), DefaultValue(typeof(byte), "0"),
        Category("Application Service Data Unit (ASDU)")]
        public byte APCot
        {
            get
            {
                return (byte)apCot;
            }
            set
            {
                // A new Cot is created from the byte rather than the existing instance being
                // updated, so the copy constructor gets a separate Cot here too.
                apCot = new Cot(value);
            }
        }

        /// <summary>
        /// ASDU cause of transmission
        /// </summary>
        [XmlIgnore, Browsable(false),
        Category("Application Service Data Unit (ASDU)"),
        DisplayName("Cause of Transmission"), Description("ASDU cause of transmission"),
        DefaultValue(typeof(byte), "0")]
        public Cot Cot
        {
            get
            {
                return apCot;
            }

            set
            {
                apCot = value;
            }
        }

        /// <summary>
        /// ASDU cause of transmission origin address
        /// </summary>
        [XmlAttribute, Browsable(false), Description("ASDU cause of transmission originator address"),
        DisplayName("Originator Address"), DefaultValue(typeof(uint), "0"),
        Category("Application Service Data Unit (ASDU)")]
        public uint APCotOrigin
        {
            get
            {
                return apCotOrigin;
            }

            set
            {
                apCotOrigin = value;
            }
        }

        /// <summary>
        /// ASDU common address
        /// </summary>
        [XmlAttribute, Browsable(false), Description("ASDU common address"),
        DefaultValue(typeof(uint), "2147483648"),
        Category("Application Service Data Unit (ASDU)"), DisplayName("Common Address")]
        public uint APCoa
        {
            get
            {
                return apCoa;
            }

            set
            {
                apCoa = value;
            }
        }

        /// <summary>
        /// ASDY class (RTU Simulation)
        /// </summary>
        [XmlAttribute, Browsable(false),
        Category("Application Service Data Unit (ASDU)"),
        DisplayName("Object Class"), DefaultValue(typeof(uint), "0"),
        Description("ASDU class (RTU Simulation)")]
        public uint APClass
        {
            get
            {
                return apClass;
            }

            set
            {
                apClass = value;
            }
        }

        /// <summary>
        /// Interrogate value
        /// </summary>
        [XmlAttribute, ExchangeGui("Interrogate"), DisplayName("Interrogate"),
        Category("Flags"), DefaultValue(typeof(bool), "false"),
        Description("Include in an interrogation reponse.")]
        public bool APInterrogate
        {
            get
            {
                // This is the only property declared in this class without Browsable(false), and
                // it carries ExchangeGui and the Flags category like the flag properties of
                // TSExchange.
                return apInterrogate;
            }

            set
            {
                apInterrogate = value;
            }
        }

        /// <summary>
        /// IEC object list
        /// </summary>
        [Browsable(false), Category("Application Service Data Unit (ASDU)"),
        DisplayName("Information Objects"),
        Description("Information Objects")]
        public IecAPObjectBindingList APObjects
        {
            get
            {
                // There is no setter, so within one exchange the same list instance is returned on
                // every get. XmlSerializer fills a getter-only collection by adding items to this
                // existing list.
                return apObjects;
            }
        }

        /// <summary>
        /// ASDU information objects list associated with the exchange.
        /// </summary>
        [XmlIgnore, Browsable(false),
        Category("Application Service Data Unit (ASDU)"),
        TypeConverter(typeof(ExpandableObjectConverter))]
        public AseTypeDataCollection APObjectData
        {
            get
            {
                // Builds a fresh collection on every get from each object's Data, in list order.
                // Editing the returned collection changes nothing until it is assigned back
                // through the setter.
                AseTypeDataCollection collection = new AseTypeDataCollection();
                if (APObjects != null)
                {
                    foreach (IecAPObject apObject in APObjects)
                    {
                        collection.Add(apObject.Data);
                    }
                }
                return collection;
            }

            set
            {
                // Assigns items to objects by position. Extra items are dropped, and missing ones
                // leave later objects unchanged. For example, with 3 objects a 5-item value sets
                // objects 0 to 2 and ignores the last two, while a 1-item value sets only object
                // 0.
                int addex = 0;
                foreach (AseTypeData item in value)
                {
                    if (addex < APObjects.Count)
                    {
                        APObjects[addex++].Data = item;
                    }
                }
            }
        }

        /// <summary>
        /// ASDU information object addresses
        /// </summary>
        [XmlIgnore, Browsable(false), Description("ASDU information object addresses"),
        Category("Application Service Data Unit (ASDU)")]
        public LongCollection APObjectAddress
        {
            get
            {
                LongCollection collection = new LongCollection();
                if (APObjects != null)
                {
                    foreach (IecAPObject apObject in APObjects)
                    {
                        // Address is narrowed to int for the collection, and the setter casts it
                        // back to uint. With unchecked arithmetic, an address of 4294967295
                        // appears here as -1, then goes through long in the setter and returns as
                        // 4294967295.
                        collection.Add((int)apObject.Address);
                    }
                }
                return collection;
            }

            set
            {
                int addex = 0;
                long address;
                foreach (int item in value)
                {
                    address = item;
                    // Positional in the same way as the APObjectData setter: only the first
                    // APObjects.Count addresses are applied.
                    if (addex < APObjects.Count)
                    {
                        APObjects[addex++].Address = (uint)address;
                    }
                }
            }
        }

        /// <summary>
        /// ASDU information object increments (RTU Simulation)
        /// </summary>
        [XmlIgnore, Browsable(false),
        Description("ASDU information object increments (RTU Simulation)"),
        Category("Application Service Data Unit (ASDU)"),
        TypeConverter(typeof(ExpandableObjectConverter))]
        public AseTypeDataCollection APObjectIncrement
        {
            get
            {
                // Same snapshot pattern as APObjectData, reading each object's Increment instead
                // of its Data.
                AseTypeDataCollection collection = new AseTypeDataCollection();
                if (APObjects != null)
                {
                    foreach (IecAPObject apObject in APObjects)
                    {
                        collection.Add(apObject.Increment);
                    }
                }
                return collection;
            }

            set
            {
                // Positional copy with the same rules as the APObjectData setter. Surplus
                // increments are ignored, and objects past the end of value keep their increment.
                int i = 0;
                foreach (AseTypeData inc in value)
                {
                    if (i < APObjects.Count)
                    {
                        APObjects[i++].Increment = inc;
                    }
                }
            }
        }

        /// <summary>
        /// AP data
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public LongCollection APData
        {
            get
            {
                // APData is XmlIgnore, so unmapped AP data is kept in memory and copied by Clone
                // but not written to XML.
                return apData;
            }

            set
            {
                apData = value;
            }
        }

        /// <summary>
        /// ExchangeIec constructor
        /// </summary>
        public ExchangeIec()
            : base()
        {
            // initialize DL and AP members
            DLFrame = FrameType.FixedStart;
            // The object-form setters are used so control, VSQ and COT start as fresh default
            // instances instead of null. Later constructors modify these instances.
            DLControls = new IecDLControl();
            Vsq = new Vsq();
            Cot = new Cot();
            // This matches the DefaultValue declared on APCoa, so XmlSerializer leaves the
            // attribute out while the common address keeps this initial value.
            APCoa = 2147483648u;
            // The field is set directly because APObjects has no setter.
            apObjects = new IecAPObjectBindingList();
            APData = new LongCollection();
        }

        /// <summary>
        /// ExchangeIec constructor
        /// </summary>
        /// <param name="dlFrame">Data Link frame type</param>
        public ExchangeIec(FrameType dlFrame)
            : this()
        {
            // create default values and elements
            Values.Clear();
            // Values is emptied and refilled with six slots of int.MinValue, the same fill the
            // TSExchange constructor uses for its value slots.
            for (int i = 0; i < 6; ++i)
            {
                Values.Add(int.MinValue);
            }
            // One request element followed by one response element. ElementSequence therefore
            // splits Items into two single-element sequences.
            Items.Add(new TSExchangeElement(
                Direction.Req, ExchangeElementType.Constant, 0, 1));
            Items.Add(new TSExchangeElement(
                Direction.Rsp, ExchangeElementType.Constant, 0, 1));

            // initialize framing
            DLFrame = dlFrame;
        }

        /// <summary>
        /// ExchangeIec constructor
        /// </summary>
        /// <param name="dlFrame">Data Link frame type</param>
        /// <param name="prm">PRM value</param>
        /// <param name="dlFunction">function typr</param>
        public ExchangeIec(FrameType dlFrame, bool prm, DLFunction dlFunction)
            : this(dlFrame)
        {
            // This runs after this(dlFrame), so Prm and Function are set on the IecDLControl
            // created by the parameterless constructor.
            DLControls.Prm = prm;
            DLControls.Function = dlFunction;
            // Fcv is set only for the three listed request functions and only when Prm is true.
            // Prm true with ReqClass2 sets Fcv. Prm false with ReqClass2, or any other function,
            // leaves Fcv as the new IecDLControl had it.
            switch (DLControls.Function)
            {
                case DLFunction.ReqUserDataConfirm:
                case DLFunction.ReqClass1:
                case DLFunction.ReqClass2:
                    if (DLControls.Prm)
                    {
                        DLControls.Fcv = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// ExchangeIec constructor
        /// </summary>
        /// <param name="typeIdentification">ASDU type id</param>
        /// <param name="vsq">ASDU variable structure qualifier</param>
        /// <param name="cot">ASDY cause of transmission</param>
        public ExchangeIec(TypeIdentification typeIdentification, Vsq vsq, Cot cot)
            : this(FrameType.VariableStop, true, DLFunction.ReqUserDataConfirm)
        {
            // initialize dl and ASDU members
            TypeIdentification = typeIdentification;
            // The chained constructors have already applied the VariableStop frame, Prm true and
            // ReqUserDataConfirm, so Fcv is also set. Only the ASDU type, VSQ and COT are
            // overwritten here.
            Vsq = vsq;
            Cot = cot;
        }

        /// <summary>
        /// Initializing IECExchange with another IECExchange
        /// </summary>
        /// <param name="obj">IECExchange object</param>
        protected ExchangeIec(ExchangeIec obj)
            : base((TSExchange)obj)
        {
            // initialize DL and AP members
            DLFrame = obj.dlFrame;
            // Control, VSQ and COT are copied through their byte properties, whose setters create
            // new objects, so the clone does not hold obj's instances of them.
            DLControl = obj.DLControl;
            DLLength = obj.DLLength;
            APTypeIdentification = obj.APTypeIdentification;
            APVsq = obj.APVsq;
            APCot = (byte)obj.apCot;
            APCotOrigin = obj.APCotOrigin;
            APCoa = obj.APCoa;
            APClass = obj.APClass;
            APInterrogate = obj.apInterrogate;
            // The clone gets a new list filled with clones of each information object. The two
            // exchanges hold separate lists and separate object instances, so adding or removing
            // objects on one leaves the other alone.
            apObjects = new IecAPObjectBindingList();
            foreach (IecAPObject item in obj.APObjects)
            {
                APObjects.Add((IecAPObject)item.Clone());
            }
            // Unmapped AP data is cloned too. This requires obj.apData to be non-null, which every
            // constructor here provides.
            APData = (LongCollection)obj.apData.Clone();
        }

        /// <summary>
        /// Add an IEC object to the exchange.
        /// </summary>
        /// <param name="iecObject">IECObject</param>
        public void AddObject(IecAPObject iecObject)
        {
            // Appends at the end, so the object takes the next position used by the positional
            // setters of APObjectData, APObjectAddress and APObjectIncrement.
            APObjects.Add(iecObject);
        }

        /// <summary>
        /// Clone the IECExchange
        /// </summary>
        /// <returns>IECExchange object</returns>
        public override object Clone()
        {
            // The copy constructor first runs the TSExchange copy constructor, which clones Values
            // and each element in Items. It then copies the IEC link and ASDU fields and the
            // information objects.
            return new ExchangeIec(this);
        }
    }
}

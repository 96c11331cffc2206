using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using VisualHint.SmartPropertyGrid;

namespace BaseData
{
    /// <summary>
    /// Represents component attributes for managing user displayed information
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "Component")]
    public class TSComponent : ICloneable
    {
        #region Private Data Members

        private string           name;              // Component name
        private uint             wordsPer;          // Re-grouping factor
        private uint             mask;              // End of element masking

        private DisplayFormat   displayFormat;         // Format (Byte array only)
        private ComponentFormat format;                // Apply formatting
        private ComponentInversions inversion;         // Formatting
        private ComponentAddress address;              // Attribute extraction

        private LongCollection shiftValue;      // Shifting
        private uint shiftIndex;                // This data is NOT serialized

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the component name
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets the component group length
        /// </summary>
        [XmlAttribute]
        [DefaultValue(typeof(uint), "0")]
        public uint WordsPer
        {
            get { return wordsPer; }
            set { wordsPer = value; }
        }

        /// <summary>
        /// Gets or sets the component offset mask
        /// </summary>
        [XmlAttribute]
        [DefaultValue(typeof(uint), "0")]
        public uint Mask
        {
            get { return mask; }
            set { mask = value; }
        }

        /// <summary>
        /// Gets or sets the component display format
        /// </summary>
        [XmlAttribute]
        [DefaultValue(DisplayFormat.Positive)]
        public DisplayFormat DisplayFormat
        {
            get { return displayFormat; }
            set { displayFormat = value; }
        }

        /// <summary>
        /// Gets or sets the component attribite to extract
        /// </summary>
        [XmlAttribute(AttributeName = "Format")]
        [DefaultValue(ComponentFormat.Normal)]
        public ComponentFormat Format
        {
            get { return format; }
            set { format = value; }
        }

        /// <summary>
        /// Gets or sets the component attribite to extract
        /// </summary>
        [XmlAttribute(AttributeName = "FormatFlag")]
        [DefaultValue(ComponentInversions.None)]
        public ComponentInversions Inversion
        {
            get { return inversion; }
            set { inversion = value; }
        }

        /// <summary>
        /// Gets or sets the component attribite to extract
        /// </summary>
        [XmlAttribute(AttributeName = "Attribute")]
        [DefaultValue(ComponentAddress.None)]
        public ComponentAddress Address
        {
            get { return address; }
            set { address = value; }
        }

        /// <summary>
        /// Gets or sets the visibility state of component name
        /// </summary>
        [XmlAttribute]
        [DefaultValue(typeof(bool), "true")]
        public bool Visible
        {
            get; set;
        }

        /// <summary>
        /// Gets the value used history for this shift setting
        /// </summary>
        [XmlIgnore]
        public LongCollection ShiftValue
        {
            get { return shiftValue; }
        }

        /// <summary>
        /// Gets or sets the current shift index being modified
        /// </summary>
        [XmlIgnore]
        public uint ShiftIndex
        {
            get { return shiftIndex; }
            set { shiftIndex = value; }
        }

        #endregion

        #region Serialized Shift Interface

        /// <summary>
        /// Gets or sets the component shift factor
        /// </summary>
        [XmlAttribute]
        [DefaultValue(typeof(uint), "0")]
        public int Shift1
        {
            // Shift1 and Shift2 are the XML form of the first two ShiftValue entries. They rely on
            // the constructor having added two entries, and a list with fewer entries makes these
            // accessors throw.
            get { return shiftValue[0]; }
            set { shiftValue[0] = value; }
        }

        /// <summary>
        /// Gets or sets the component shift factor
        /// </summary>
        [XmlAttribute]
        [DefaultValue(typeof(uint), "0")]
        public int Shift2
        {
            get { return shiftValue[1]; }
            set { shiftValue[1] = value; }
        }

        #endregion

        #region Interface

        /// <summary>
        /// Construct the class object and initialize data members
        /// </summary>
        public TSComponent()
        {
            Name = null;
            WordsPer = 0;
            Mask = 0;
            DisplayFormat = DisplayFormat.Positive;
            Format = ComponentFormat.Normal;
            Inversion = ComponentInversions.None;
            Address = ComponentAddress.None;
            Visible = true;

            shiftValue = new LongCollection();
            // Exactly two shift entries are created to back Shift1 and Shift2.
            for (uint t = 0; t < 2; ++t)
            {
                ShiftValue.Add(0);
            }
        }

        /// <summary>
        /// Copy protected Constructor
        /// </summary>
        protected TSComponent(TSComponent obj)
        {
            Name = obj.Name;
            WordsPer = obj.WordsPer;
            Mask = obj.Mask;
            DisplayFormat = obj.DisplayFormat;
            Format = obj.Format;
            Inversion = obj.Inversion;
            Address = obj.Address;
            Visible = obj.Visible;
            // ShiftIndex is copied even though it is not written to XML.
            ShiftIndex = obj.ShiftIndex;

            // The shift history is copied value by value, so the clone and the source never share
            // one list.
            shiftValue = new LongCollection();
            foreach (int value in obj.ShiftValue)
            {
                ShiftValue.Add(value);
            }
        }

        /// <summary>
        /// Fetch the component names
        /// </summary>
        public string[] GetNames()
        {
            string delimeter = "/";
            char[] delimeters = delimeter.ToCharArray();
            // Name holds one or more names separated by '/'. For example, "A/B" gives {"A","B"}. A
            // null Name, which is the constructor default, makes this throw.
            return Name.Split(delimeters);
        }

        /// <summary>
        /// Fetch the indexed component name
        /// </summary>
        public string GetDualName(int index)
        {
            string[] names = GetNames();
            // An index past the last name gives an empty string, but a negative index is not
            // checked and throws.
            if (index >= names.Length) { return string.Empty; }
            return names[index];
        }

        /// <summary>
        /// Locate the index for the specified name
        /// </summary>
        public int GetDualIndex(string dualName)
        {
            if (dualName == null)
                throw new ArgumentNullException("dualName");

            string[] names = GetNames();
            for (int i = 0; i < names.Length; ++i)
            {
                if (names[i] == dualName) { return i; }
            }
            // Int32.MinValue means the name was not found. It is never a valid index.
            return Int32.MinValue;
        }

        /// <summary>
        /// To make a copy of this object
        /// </summary>
        public object Clone()
        {
            return new TSComponent(this);
        }

        #endregion
    }


    /// <summary>
    /// Represents a collection of component objects
    /// </summary>
    [Serializable]
    public class TSComponentCollection : ListCollection<TSComponent>, ICloneable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TSComponentCollection class.
        /// </summary>
        public TSComponentCollection()
            : base(new List<TSComponent>())
        {
        }

        /// <summary>
        /// Copy Constructor.
        /// </summary>
        protected TSComponentCollection(TSComponentCollection obj)
            : base(new List<TSComponent>())
        {
            foreach (TSComponent element in obj)
            {
                Add((TSComponent)element.Clone());
            }
        }

        #endregion

        #region Interface

        /// <summary>
        /// Creates a copy of this object
        /// </summary>
        public object Clone()
        {
            return new TSComponentCollection(this);
        }

        #endregion
    }

    /// <summary>
    /// Represents a raw data element within a protocol message
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "RawElement")]
    public class MessageRawElement : ICloneable
    {
        #region Private Data Members

        private ulong rawValue;               // Raw data element value
        private BaseData.Messages.LineStatus status;   // Untimely data values
        private int referenceIndex;           // Reference start index
        private int referenceCount;           // Consecutive reference count

        #endregion

        #region Interface

        /// <summary>
        /// Gets or sets the raw value element
        /// </summary>
        [XmlAttribute]
        public ulong RawValue
        {
            get { return rawValue; }
            set { rawValue = value; }
        }

        /// <summary>
        /// Gets or sets the raw value element status
        /// </summary>
        [XmlAttribute]
        [DefaultValue(typeof(BaseData.Messages.LineStatus), "None")]
        public BaseData.Messages.LineStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Gets or sets the element reference index
        /// </summary>
        [XmlAttribute]
        public int ReferenceIndex
        {
            get { return referenceIndex; }
            set { referenceIndex = value; }
        }

        /// <summary>
        /// Gets or sets the element reference count
        /// </summary>
        [XmlAttribute]
        public int ReferenceCount
        {
            get { return referenceCount; }
            set { referenceCount = value; }
        }

        /// <summary>
        /// Constructs object and initializes data members
        /// </summary>
        public MessageRawElement()
        {

        }

        /// <summary>
        /// Constructs object and initializes data members
        /// </summary>
        public MessageRawElement(ulong value, BaseData.Messages.LineStatus status,
                        int referenceIndex, int referenceCount)
        {
            this.RawValue = value;
            this.Status = status;
            this.ReferenceIndex = referenceIndex;
            this.ReferenceCount = referenceCount;
        }

        /// <summary>
        /// Copy protected Constructor.
        /// </summary>
        protected MessageRawElement(MessageRawElement obj)
        {
            if (obj == null) { throw new ArgumentNullException("obj"); }
            RawValue = obj.RawValue;
            Status = obj.Status;
            ReferenceIndex = obj.ReferenceIndex;
            ReferenceCount = obj.ReferenceCount;
        }

        /// <summary>
        /// To make a copy of this object
        /// </summary>
        public object Clone()
        {
            return new MessageRawElement(this);
        }

        #endregion
    }


    /// <summary>
    /// Represents a parsed bit element
    /// </summary>
    [Serializable]
    public class MessageRawElementCollection : ListCollection<MessageRawElement>
    {
        #region Interface

        /// <summary>
        /// Construct the object and initializes data elements
        /// </summary>
        public MessageRawElementCollection()
        {
        }

        #endregion
    }


    /// <summary>
    /// Represents a data element within a protocol message
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "ParsedElement")]
    public class MessageParsedElement : ICloneable
    {
        #region Private Data Members

        private BaseData.Messages.ElementType parsedType;               // Parsed data element type
        private BaseData.Messages.ElementDisplay display;   // Display index
        private BaseData.Messages.ElementFormats format;   // Display format
        private AseTypeData parsedValue;                   // Parsed data element value
        private AseObjectId objectId;
        private int referenceIdx;             // Reference start index
        private int referenceCount;           // Consecutive reference count

        #endregion

        #region Interface

        /// <summary>
        /// Gets or sets the parsed data element type
        /// </summary>
        [XmlAttribute]
        [Category("Data Element Properties")]
        [Description("Data element type")]
        public BaseData.Messages.ElementType ParsedType
        {
            get { return parsedType; }
            set { parsedType = value; }
        }

        /// <summary>
        /// Gets or sets the parsed data element value
        /// </summary>
        [Category("Data Element Properties")]
        [Description("Data element value")]
        public AseTypeData ParsedValue
        {
            get { return parsedValue; }
            set { parsedValue = value; }
        }

        /// <summary>
        /// Gets or sets the parsed data element value display type
        /// </summary>
        [Category("Data Element Properties")]
        [Description("Data element display type")]
        [XmlAttribute]
        [DefaultValue(typeof(BaseData.Messages.ElementDisplay), "Default")]
        public BaseData.Messages.ElementDisplay Display
        {
            get { return display; }
            set { display = value; }
        }

        /// <summary>
        /// Gets or sets the parsed data element value format
        /// </summary>
        [XmlAttribute]
        [Category("Data Element Properties")]
        [Description("Data element display format")]
        [DefaultValue(typeof(BaseData.Messages.ElementFormats), "None")]
        public BaseData.Messages.ElementFormats Format
        {
            get { return format; }
            set { format = value; }
        }

        /// <summary>
        /// Gets or sets the element point information
        /// </summary>
        public AseObjectId ObjectId
        {
            get { return objectId; }
            set { objectId = value; }
        }

        /// <summary>
        /// Gets or sets the element reference index
        /// </summary>
        [XmlAttribute]
        [Browsable(false)]
        [Category("Data Element Properties")]
        [Description("Data element raw reference index")]
        public int ReferenceIndex
        {
            get { return referenceIdx; }
            set { referenceIdx = value; }
        }

        /// <summary>
        /// Gets or sets the element reference count
        /// </summary>
        [XmlAttribute]
        [Browsable(false)]
        [Category("Data Element Properties")]
        [Description("Data element raw reference count")]
        public int ReferenceCount
        {
            get { return referenceCount; }
            set { referenceCount = value; }
        }

        /// <summary>
        /// Constructs the class object and sets data members
        /// </summary>
        public MessageParsedElement()
        {

        }

        /// <summary>
        /// Constructs the class object and sets data members
        /// </summary>
        public MessageParsedElement(BaseData.Messages.ElementType type, BaseData.Messages.ElementDisplay display, BaseData.Messages.ElementFormats format, AseTypeData value, AseObjectId objectId, int referenceIndex, int referenceCount)
        {
            this.ParsedType = type;
            this.Display = display;
            this.Format = format;
            this.ParsedValue = value;
            this.ObjectId = objectId;
            this.ReferenceIndex = referenceIndex;
            this.ReferenceCount = referenceCount;
        }

        /// <summary>
        /// Copy Constructor.
        /// </summary>
        protected MessageParsedElement(MessageParsedElement obj)
        {
            if (obj == null) { throw new ArgumentNullException("obj"); }
            ParsedType = obj.ParsedType;
            // ParsedValue and ObjectId are deep-cloned, so both must be non-null on the source or
            // the copy throws.
            ParsedValue = (AseTypeData)obj.ParsedValue.Clone();
            Display = obj.Display;
            Format = obj.Format;
            ObjectId = (AseObjectId)obj.ObjectId.Clone();
            ReferenceIndex = obj.ReferenceIndex;
            ReferenceCount = obj.ReferenceCount;
        }

        /// <summary>
        /// To make a copy of this object
        /// </summary>
        public object Clone()
        {
            return new MessageParsedElement(this);
        }

        #endregion
    }


    /// <summary>
    /// Represents a collection of MessageDataElement objects
    /// </summary>
    [Serializable]
    public class MessageParsedElementCollection : ListCollection<MessageParsedElement>
    {
        #region Interface

        /// <summary>
        /// Construct the object and initializes data elements
        /// </summary>
        public MessageParsedElementCollection()
        {
        }

        #endregion
    }


    /// <summary>
    /// Represents an application message
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(TSExchangeMessage))]
    [XmlType(TypeName = "Message")]
    public class TSMessage : ICloneable
    {
        #region Private Data Members

        private BaseData.Messages.MessageType messageType;     // Message type

        private BaseData.Messages.MessageDirection direction;  // Message direction

        private VelroNex startTime;  // Message time stamp
        private VelroNex endTime;    // Message time stamp 
        /// <summary>
        /// NonSerialized affects only binary serialization. The XML serializer still writes
        /// ResponseTime through its public property.
        /// </summary>
        [NonSerialized]
        private VelroNexSpan responseTime; // Master/slave response time

        private int errorCode;          // Message error code
        private string name;            // Message name
        private BaseData.Messages.MessageIcon displayIcon;     // Message display icon
        private int function;           // Message user function
        private bool displayable;       // Message display filter

        private bool causeEvent;       // Event flag
        private ulong protocolData;       // Protocol data

        #endregion

        #region Interface

        /// <summary>
        /// Gets or sets the message type
        /// </summary>
        [XmlAttribute]
        [Description("Message type")]
        [Category("Message Properties")]
        public BaseData.Messages.MessageType MessageType
        {
            get { return messageType; }
            set { messageType = value; }
        }

        /// <summary>
        /// Gets or sets the message direction
        /// </summary>
        [XmlAttribute]
        [Description("Message direction")]
        [Category("Message Properties")]
        public BaseData.Messages.MessageDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        /// <summary>
        /// Gets or sets the message start time
        /// </summary>
        [Description("Message start time")]
        [Category("Message Properties")]
        public VelroNex StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        /// <summary>
        /// Gets or sets the message end time
        /// </summary>
        [Description("Message end time")]
        [Category("Message Properties")]
        public VelroNex EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }

        /// <summary>
        /// Gets or sets the message master/slave response time
        /// </summary>
        [Description("Message response time")]
        [Category("Message Properties")]
        public VelroNexSpan ResponseTime
        {
            get { return responseTime; }
            set { responseTime = value; }
        }

        /// <summary>
        /// Gets or sets the message error code
        /// </summary>
        [XmlAttribute]
        [Description("Message error code")]
        [Category("Message Properties")]
        [DefaultValue(typeof(int), "0")]
        public int ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        /// <summary>
        /// Gets or sets the message name
        /// </summary>
        [XmlAttribute]
        [Description("Message name")]
        [Category("Message Properties")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets the message display icon
        /// </summary>
        [XmlAttribute]
        [Description("Message icon")]
        [Category("Message Properties")]
        [DefaultValue(typeof(BaseData.Messages.MessageIcon), "Default")]
        public BaseData.Messages.MessageIcon DisplayIcon
        {
            get { return displayIcon; }
            set { displayIcon = value; }
        }

        /// <summary>
        /// Gets or sets the protocol function assoicated with this message
        /// </summary>
        [XmlAttribute]
        [Description("Message function")]
        [Category("Message Properties")]
        [DefaultValue(typeof(int), "0")]
        public int Function
        {
            get { return function; }
            set { function = value; }
        }

        /// <summary>
        /// Gets or sets the message display displayable flag
        /// </summary>
        [XmlAttribute]
        [Description("Message displayable")]
        [Category("Message Properties")]
        [DefaultValue(typeof(bool), "true")]
        public bool Displayable
        {
            get { return displayable; }
            set { displayable = value; }
        }

        /// <summary>
        /// Gets or sets the message event flag
        /// </summary>
        [XmlAttribute]
        [Description("Message event flag (contains event data)")]
        [Category("Message Properties")]
        [DefaultValue(typeof(bool), "false")]
        public bool CauseEvent
        {
            get { return causeEvent; }
            set { causeEvent = value; }
        }

        /// <summary>
        /// Gets or sets the message protocol unique data
        /// </summary>
        [XmlAttribute]
        [Description("Message protocol unique data")]
        [Category("Message Properties")]
        [DefaultValue(typeof(ulong), "0")]
        public ulong ProtocolData
        {
            get { return protocolData; }
            set { protocolData = value; }
        }

        /// <summary>
        /// Gets or sets the message information
        /// </summary>
        [XmlIgnore()]
        [Browsable(false)]
        public object Tag { get; set; }

        /// <summary>
        /// Constructs the class object and initializes data members
        /// </summary>
        public TSMessage()
        {
            MessageType = BaseData.Messages.MessageType.Message;
            Direction = BaseData.Messages.MessageDirection.MasterSlave;
            Displayable = true;
            StartTime = new VelroNex();
            EndTime = new VelroNex();
            ResponseTime = new VelroNexSpan();
        }

        /// <summary>
        /// Constructs the class object and initializes data members
        /// </summary>
        public TSMessage(BaseData.Messages.MessageType type)
            : this()
        {
            MessageType = type;
        }

        /// <summary>
        /// Copy protected Constructor.
        /// </summary>
        protected TSMessage(TSMessage obj)
            : this()
        {
            // The base constructor has already set the defaults. These lines overwrite them with
            // the source values. Tag is not copied.
            MessageType = obj.MessageType;
            Direction = obj.Direction;
            // The time values are cloned so that edits to the copy never change the original
            // message. They must be non-null on the source.
            StartTime = (VelroNex)obj.StartTime.Clone();
            EndTime = (VelroNex)obj.EndTime.Clone();
            ResponseTime = (VelroNexSpan)obj.ResponseTime.Clone();
            ErrorCode = obj.ErrorCode;
            Name = obj.Name;
            DisplayIcon = obj.DisplayIcon;
            Function = obj.Function;
            Displayable = obj.Displayable;
            CauseEvent = obj.CauseEvent;
            ProtocolData = obj.ProtocolData;
        }

        /// <summary>
        /// To make a copy of this object
        /// </summary>
        public virtual object Clone()
        {
            return new TSMessage(this);
        }
        #endregion
    }


    /// <summary>
    /// Represents an application message with exchange packet data
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "ExchangeMessage")]
    public class TSExchangeMessage : TSMessage, ICloneable
    {
        #region Private Data Members

        private MessageRawElementCollection rawElement; // Raw data element
        private MessageParsedElementCollection parsedElement; // Parsed data element
        private LongCollection valueVector;      // Collected value list

        #endregion

        #region Interface

        /// <summary>
        /// Gets the raw data element vector
        /// </summary>
        [XmlElement("RawElement")]
        [Description("Message raw elements")]
        [Category("Message Properties")]
        public MessageRawElementCollection RawElements
        {
            get { return rawElement; }
        }

        /// <summary>
        /// Gets the parsed elements
        /// </summary>
        [XmlElement("ParsedElement")]
        [Description("Message parsed elements")]
        [Category("Message Properties")]
        public MessageParsedElementCollection ParsedElements
        {
            get { return parsedElement; }
        }

        /// <summary>
        /// Gets the collected value vector
        /// </summary>
        [Description("Message value elements")]
        [Category("Message Properties")]
        public LongCollection ValueVector
        {
            get { return valueVector; }
        }


        /// <summary>
        /// Constructs the class object and initializes data members
        /// </summary>
        public TSExchangeMessage()
        {
            // The base constructor runs first and has already set these times. Here they are set
            // again to fresh instances.
            StartTime = new VelroNex();
            EndTime = new VelroNex();
            valueVector = new LongCollection();
            rawElement = new MessageRawElementCollection();
            parsedElement = new MessageParsedElementCollection();
        }

        /// <summary>
        /// Constructs the class object and initializes data members
        /// </summary>
        public TSExchangeMessage(BaseData.Messages.MessageType type)
            : this()
        {
            MessageType = type;
        }

        /// <summary>
        /// Copy protected Constructor.
        /// </summary>
        protected TSExchangeMessage(TSExchangeMessage obj)
            : base(obj)
        {
            // The base copy constructor has already cloned these times. Cloning them again here
            // only replaces them with fresh copies.
            StartTime = (VelroNex)obj.StartTime.Clone();
            EndTime = (VelroNex)obj.EndTime.Clone();

            // The element lists come from the parameterless constructor and are empty at this
            // point. Clear keeps that true before the deep copy.
            RawElements.Clear();
            foreach (MessageRawElement each in obj.RawElements)
            {
                RawElements.Add((MessageRawElement)each.Clone());
            }

            ParsedElements.Clear();
            foreach (MessageParsedElement each in obj.ParsedElements)
            {
                ParsedElements.Add((MessageParsedElement)each.Clone());
            }
            // The clone of ValueVector is cast to LongCollection, so the clone must return that
            // type.
            valueVector = (LongCollection)obj.ValueVector.Clone();
        }

        /// <summary>
        /// To make a copy of this object
        /// </summary>
        public override object Clone()
        {
            return new TSExchangeMessage(this);
        }

        /// <summary>
        /// Begin iterator for RawElements collection
        /// </summary>
        public static int BeginRawElement()
        {
            // Begin/End pairs give a half-open range [0, Count) for index loops. Begin is static
            // because it is always zero.
            return 0;
        }

        /// <summary>
        /// End iterator for RawElements collection
        /// </summary>
        public int EndRawElement()
        {
            return RawElements.Count;
        }

        /// <summary>
        /// Begin iterator for Parsed Elements collection
        /// </summary>
        public static int BeginParseElement()
        {
            return 0;
        }

        /// <summary>
        /// End interator for raw value list
        /// </summary>
        public int EndParseElement()
        {
            return ParsedElements.Count;
        }

        /// <summary>
        /// Appends a new raw data element
        /// </summary>
        /// <param name="value">Raw data value element</param>
        /// <param name="status">Raw data element status</param>
        /// <param name="referenceIndex">Reference start index</param>
        /// <param name="referenceCount">Consecutive reference element count</param>
        /// <param name="adjust">Flag to update consective element references</param>
        /// <returns>true if append successful, otherwise false</returns>
        public bool AppendRaw(ulong value, BaseData.Messages.LineStatus status,
                        int referenceIndex, int referenceCount, bool adjust)
        {
            MessageRawElement element = new MessageRawElement(value, status, referenceIndex, referenceCount);

            if (adjust)
            {
                // With adjust set, every raw element that shares referenceIndex and has a nonzero
                // count takes the new count, so the whole group agrees on its length. The new
                // element is added after this pass and is not part of it.
                for (int i = RawElements.Count - 1; i >= 0; --i)
                {
                    if (RawElements[i].ReferenceIndex != referenceIndex) continue;
                    if (RawElements[i].ReferenceCount == 0) continue;
                    RawElements[i].ReferenceCount = referenceCount;
                }
            }

            // This always appends, so raw order is arrival order, and the method always returns
            // true.
            RawElements.Add(element);

            return true;
        }

        /// <summary>
        /// Sets the raw data element to new values
        /// </summary>
        /// <param name="index">Raw data elemement index</param>
        /// <param name="value">Raw data value element</param>
        /// <param name="status">Raw data element status</param>
        /// <returns>true if new values are set, otherwise false</returns>
        public bool SetRawValues(int index, ulong value, BaseData.Messages.LineStatus status)
        {
            // Out of range indexes, including negative ones, return false and leave the element
            // unchanged.
            if ((index < 0) || index >= RawElements.Count) { return false; }
            RawElements[index].RawValue = value;
            RawElements[index].Status = status;
            return true;
        }

        /// <summary>
        /// Get raw data element value
        /// </summary>
        /// <param name="index">Raw element index</param>
        /// <returns>Raw data element reference</returns>
        public MessageRawElement GetRawValues(int index)
        {
            // An out of range index gives null. The returned element is the live instance, so
            // changes made to it affect this message.
            if ((index < 0) || index >= RawElements.Count) { return null; }
            return RawElements[index];
        }

        /// <summary>
        /// Fetch the raw element reference
        /// </summary>
        /// <param name="index">Raw element index for reference</param>
        /// <param name="referenceIndex">Real reference starting index returned</param>
        /// <param name="referenceCount">Consecutive reference count returned</param>
        /// <returns>true if success, otherwise false</returns>
        public bool GetRawReference(int index, ref int referenceIndex, ref int referenceCount)
        {
            if ((index < 0) || index >= rawElement.Count) { return false; }
            referenceIndex = rawElement[index].ReferenceIndex;
            referenceCount = rawElement[index].ReferenceCount;
            return true;
        }


        /// <summary>
        /// Appends a new parsed elemnet
        /// </summary>
        /// <param name="index">Insertion index for the parsed element</param>
        /// <param name="value">Parsed data value element</param>
        /// <param name="objectId">The data point index</param>
        /// <param name="type">Parsed data element type</param>
        /// <param name="display">Display display index</param>
        /// <param name="format">Display format</param>
        /// <param name="referenceIndex">Reference start index</param>
        /// <param name="referenceCount">Consecutive reference element count</param>
        /// <param name="adjust">Flag to update consective element references</param>
        /// <returns>true if append successful, otherwise false</returns>
        public bool AppendParsed(int index, AseTypeData value, AseObjectId objectId,
                                 BaseData.Messages.ElementType type, BaseData.Messages.ElementDisplay display, BaseData.Messages.ElementFormats format,
                                 int referenceIndex, int referenceCount, bool adjust)
        {
            MessageParsedElement element =
                    new MessageParsedElement(type, display, format,
                                    value, objectId, referenceIndex, referenceCount);

            if (adjust)
            {
                // With adjust set, every parsed element that starts at the same reference index
                // and has a nonzero count takes the new count. This keeps all members of one
                // reference group reporting the same span. Elements with a zero count are never
                // touched.
                for (int i = parsedElement.Count - 1; i >= 0; --i)
                {
                    if (parsedElement[i].ReferenceIndex != referenceIndex) continue;
                    if (parsedElement[i].ReferenceCount == 0) continue;
                    parsedElement[i].ReferenceCount = referenceCount;
                }
            }


            // A negative index skips storing the element, but the adjust pass above has already
            // run and true is still returned.
            if (index >= 0)
            {
                // An index at or beyond the end appends, so no existing parsed references move and
                // the raw elements are left alone.
                if (index >= parsedElement.Count)
                {
                    parsedElement.Add(element);
                }
                else
                {
                    // Inserting shifts every parsed element at or after index up by one, so raw
                    // references into that range move too. A raw reference equal to the new last
                    // index is set back to index. For example, with 4 parsed elements and an
                    // insert at 1 there are now 5, and a raw reference of 4 becomes 1 while
                    // references of 1 to 3 become 2 to 4.
                    parsedElement.Insert(index, element);
                    for (int i = 0; i < rawElement.Count; ++i)
                    {
                        // Raw references below the insertion point still name the same parsed
                        // element and stay unchanged.
                        if (rawElement[i].ReferenceIndex < index) continue;
                        // Raw elements with a zero reference count are left unchanged even when
                        // their index falls in the shifted range.
                        if (rawElement[i].ReferenceCount == 0) continue;
                        if (rawElement[i].ReferenceIndex == parsedElement.Count - 1)
                            rawElement[i].ReferenceIndex = index;
                        else
                            rawElement[i].ReferenceIndex += 1;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the parsed data element to new values
        /// </summary>
        /// <param name="index">Parsed data element index</param>
        /// <param name="value">Raw data value element</param>
        /// <param name="objectId">The data point index</param>
        /// <param name="type">Parsed data element type</param>
        /// <param name="display">Display display index</param>
        /// <param name="format">Display display format</param>
        /// <returns>true if new values are set, otherwise false</returns>
        public bool SetParsedValues(int index, BaseData.Messages.ElementType type, AseTypeData value,
                                    AseObjectId objectId, BaseData.Messages.ElementDisplay display, BaseData.Messages.ElementFormats format)
        {
            if ((index < 0) || index >= parsedElement.Count) { return false; }
            parsedElement[index].ParsedType = type;
            // The value and object id are stored by reference, not cloned, so the caller shares
            // these instances with the element.
            parsedElement[index].ParsedValue = value;
            parsedElement[index].ObjectId = objectId;
            parsedElement[index].Display = display;
            parsedElement[index].Format = format;
            return true;
        }

        /// <summary>
        /// Get parsed data element value
        /// </summary>
        /// <param name="index">Parsed data element index</param>
        /// <returns>Parsed data element reference</returns>
        public MessageParsedElement GetParsedValues(int index)
        {
            // Like GetRawValues, this returns null when out of range and otherwise the live
            // element.
            if ((index < 0) || index >= parsedElement.Count) { return null; }
            return parsedElement[index];
        }

        /// <summary>
        /// Get parsed data element value
        /// </summary>
        /// <param name="index">Parsed data element index</param>
        /// <returns>Parsed data value</returns>
        public AseTypeData GetParsedValue(int index)
        {
            if ((index < 0) || index >= parsedElement.Count) { return null; }
            return parsedElement[index].ParsedValue;
        }

        /// <summary>
        /// Fetch the parsed element reference
        /// </summary>
        /// <param name="index">Parsed element index for reference</param>
        /// <param name="referenceIndex">Real reference starting index returned</param>
        /// <param name="referenceCount">Consecutive reference count returned</param>
        /// <returns>true if success, otherwise false</returns>
        public bool GetParsedReference(int index, ref int referenceIndex, ref int referenceCount)
        {
            if ((index < 0) || index >= parsedElement.Count) { return false; }
            referenceIndex = parsedElement[index].ReferenceIndex;
            referenceCount = parsedElement[index].ReferenceCount;
            return true;
        }

        /// <summary>
        /// Collects the object ids and values of the data point elements
        /// </summary>
        /// <param name="objectIdVector">Returned data point object ids</param>
        /// <param name="values">Returned parsed data values</param>
        public void FindObjectValues(AseObjectIdCollection objectIdVector, AseTypeDataCollection values)
        {
            foreach (MessageParsedElement parsed in ParsedElements)
            {
                // Only these point-bearing element types are collected. Every other type is
                // skipped, and both output lists stay index-aligned because they are always added
                // to together.
                switch (parsed.ParsedType)
                {
                    case BaseData.Messages.ElementType.Analog:
                    case BaseData.Messages.ElementType.Digital:
                    case BaseData.Messages.ElementType.Pulse:
                    case BaseData.Messages.ElementType.XAnalog:
                    case BaseData.Messages.ElementType.XDigital:
                    case BaseData.Messages.ElementType.XPulse:
                    case BaseData.Messages.ElementType.Points:
                    case BaseData.Messages.ElementType.Exception:
                    case BaseData.Messages.ElementType.Mcd:
                    case BaseData.Messages.ElementType.XMcd:
                    case BaseData.Messages.ElementType.Soe:
                        // Both collections are appended to and never cleared, so results add to
                        // whatever the caller passed in.
                        objectIdVector.Add(parsed.ObjectId);
                        values.Add(parsed.ParsedValue);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Dump basic data for debugging
        /// </summary>
        public void Dump()
        {
            Console.WriteLine("");
            Console.WriteLine("Parsed:");
            for (int i = 0; i != ParsedElements.Count; ++i)
            {
                int referenceIndex = 0;
                int referenceCount = 0;
                GetParsedReference(i, ref referenceIndex, ref referenceCount);
                MessageParsedElement element = GetParsedValues(i);
                // The cast to long relies on an explicit conversion defined on AseTypeData.
                Console.WriteLine("    {0} {1} {2}   {3} {4} {5} {6} {7}", i, referenceIndex, referenceCount,
                    element.ParsedType, (long)element.ParsedValue, element.ObjectId.PointId, element.Display, element.Format);
            }
            Console.WriteLine("Raw:");
            for (int i = 0; i != RawElements.Count; ++i)
            {
                int referenceIndex = 0;
                int referenceCount = 0;
                GetRawReference(i, ref referenceIndex, ref referenceCount);
                // This prints the raw value in hexadecimal with the format item {1,02:X}.
                Console.WriteLine("    {0} {1,02:X} {2} {3}", i, RawElements[i].RawValue, referenceIndex, referenceCount);
            }
        }
        #endregion
    }


    /// <summary>
    /// Represents list options for customizing display behavior
    /// </summary>
    public class MessageListOptions : ICloneable
    {
        #region Interface

        /// <summary>
        /// Gets the message insertion auto expand level
        /// </summary>
        [PropertyFeel("editupdown")]
        [Description("Message insertion auto expand level")]
        [Category("Appearance")]
        public uint AutoExpandLevel
        {
            get { return autoExpandLevel; }
            set { autoExpandLevel = value; }
        }
        private uint autoExpandLevel;

        /// <summary>
        /// Gets the maximum capacity of message list
        /// </summary>
        [DisplayName("Message List Capacity")]
        [Description("The number of messages retained in internal message list. Exit and restart to effect any change.")]
        [PropertyValidator(typeof(PropertyValidatorMinMax), 1, 2000)]
        [Category("Capacity")]
        public int MessageCapacity
        {
            get { return messageCapacity; }
            set { messageCapacity = value; }
        }
        private int messageCapacity;

        /// <summary>
        /// Constructs the object and initializes data elements
        /// </summary>
        public MessageListOptions()
        {
        }

        /// <summary>
        /// Copy Constructor.
        /// </summary>
        protected MessageListOptions(MessageListOptions obj)
        {
            // Only these two settings exist, so the copy is complete.
            if (obj == null) { throw new ArgumentNullException("obj"); }
            AutoExpandLevel = obj.AutoExpandLevel;
            MessageCapacity = obj.MessageCapacity;
        }

        /// <summary>
        /// To make a copy of this object
        /// </summary>
        public object Clone()
        {
            return new MessageListOptions(this);
        }
        #endregion
    }


    /// <summary>
    /// Represents a message file definition
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "MessageFile")]
    public class TSMessageFileDef
    {

        #region Private Data Members

        private TSInformation information;
        private TSOptions options;
        private TSPointInfo pointInfo;
        private TSMessageCollection messages;

        #endregion

        #region Interface
        /// <summary>
        /// Gets/Sets the information object
        /// </summary>
        public TSInformation Information
        {
            get { return information; }
            set { information = value; }
        }

        /// <summary>
        /// Gets/Sets the protocol options
        /// </summary>
        public TSOptions Options
        {
            get { return options; }
            set { options = value; }
        }

        /// <summary>
        /// Gets/Sets the protocol point informatoin
        /// </summary>
        public TSPointInfo PointInfo
        {
            get { return pointInfo; }
            set { pointInfo = value; }
        }

        /// <summary>
        /// Gets the protocol messages
        /// </summary>
        [XmlElement("Message")]
        public TSMessageCollection Messages
        {
            // The collection has a getter only. XmlSerializer fills the existing instance made in
            // the constructor, so that instance must always be created.
            get { return messages; }
        }

        /// <summary>
        /// Constructs the object and initializes data members
        /// </summary>
        public TSMessageFileDef()
        {
            // The fields are set both directly and through the properties, with the same effect,
            // since the setters only store the value.
            information = new TSInformation();
            Options = new TSOptions();
            PointInfo = new TSPointInfo();
            messages = new TSMessageCollection();
        }

        /// <summary>
        /// Constructs the object and initializes data members
        /// </summary>
        public TSMessageFileDef(TSOptions options, TSPointInfo pointInfo, TSMessageCollection messages, TSInformation information)
        {
            // The arguments are stored by reference without copies or null checks, so the caller
            // and this definition share the same objects.
            this.information = information;
            Options = options;
            PointInfo = pointInfo;
            this.messages = messages;
        }

        #endregion
    }


    /// <summary>
    /// Represents a message list definition
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "MessageList")]
    public class TSMessageListDef
    {
        #region Private Data Members

        private TSMessageCollection messages;

        #endregion

        #region Interface

        /// <summary>
        /// Gets the exchange messages
        /// </summary>
        [XmlElement("Message")]
        public TSMessageCollection Messages
        {
            get { return messages; }
        }

        /// <summary>
        /// Constructs the object and initializes data members
        /// </summary>
        public TSMessageListDef()
        {
            // This instance is the one XmlSerializer appends "Message" elements to when reading.
            messages = new TSMessageCollection();
        }

        /// <summary>
        /// Constructs the object and initializes data members
        /// </summary>
        public TSMessageListDef(TSMessageCollection messages)
        {
            // The passed collection is shared, not copied, and it may be null.
            this.messages = messages;
        }

        #endregion
    }



    /// <summary>
    /// Represents a property attribute for advanced options
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AdvancedAttribute : Attribute
    {
        #region Private Data Members

        private bool advanced;

        #endregion

        #region Interface

        /// <summary>
        /// Gets whether this property is for an advanced option
        /// </summary>
        public bool Advanced { get { return advanced; } }


        /// <summary>
        /// Constructs the class object and initializes data members
        /// </summary>
        public AdvancedAttribute(bool advanced)
        {
            // The flag is fixed at construction because the attribute exposes it as read-only.
            this.advanced = advanced;
        }

        #endregion
    }
}

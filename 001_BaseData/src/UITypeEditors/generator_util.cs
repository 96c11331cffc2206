using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BaseData.Dnp;
using BaseData.Messages;
using BaseData.UITypeEditors;

namespace BaseData.UITypeEditors
{
    /// <summary>
    /// Pairs a flag value with the caption a checked list box shows for it; ToString returns the
    /// caption so the list can display the item directly.
    /// </summary>
    public class FlagCheckedListBoxItem
    {
        #region members

        private Int32 flagValue;
        private String caption;

        #endregion

        #region ctor

        public FlagCheckedListBoxItem(Int32 value, String caption)
        {
            flagValue = value;
            this.caption = caption;
        }

        #endregion

        #region members

        /// <summary>
        /// Overrides String representation of this FlagCheckedListBoxItem
        /// </summary>
        /// <returns>String to display in checkedlistbox to represent this FlagCheckedListBoxItem</returns>
        public override String ToString()
        {
            return caption;
        }

        /// <summary>
        /// Whether or not this FlagCheckedListBoxItem is an independant flag
        /// (or possibly a composite of flags).
        ///
        /// '... & (... - 1)' is a bit twiddle to check for power of 2,
        /// which then means it's a distinct flag and not a composition of flags.
        /// 
        /// Subtracting one from a power of two gives a number that is all the bits before
        /// the single set bit of the power of two (i.e. 1000 - 1 = 0111) and ANDing
        /// the two gives zero, while any composite of flags would give a non-zero value.
        /// </summary>
        public bool IsFlag
        {
            // A value of 0 also passes this test, so an item with value 0 counts as an independent
            // flag. Example: 4 & 3 = 0, so 4 is a flag; 6 & 5 = 4, so 6 is a composite.
            get { return (flagValue & (flagValue - 1)) == 0; }
        }

        /// <summary>
        /// Whether or not this FlagCheckedListBoxItem can participate
        /// in the composition of the passed FlagCheckedListBoxItem.
        /// </summary>
        /// <param name="composite">FlagCheckedListBoxItem with which to test composition</param>
        /// <returns>Returns whether or not this flag can partipate in the cmposition of the specified FlagCheckedListBoxItem.</returns>
        public bool IsMemberFlag(FlagCheckedListBoxItem composite)
        {
            // True only when this item is a single flag and all of its bits are set in the
            // composite. Example: flag 2 is a member of 6, but flag 1 is not. A zero-valued item
            // counts as a member of any composite. The composite must be non-null.
            return IsFlag && ((flagValue & composite.flagValue) == flagValue);
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets/Sets FlagValue for this FlagCheckedListBoxItem
        /// </summary>
        public Int32 FlagValue
        {
            get { return flagValue; }
            set { flagValue = value; }
        }

        /// <summary>
        /// Gets/Sets String representation of this FlagCheckedListBoxItem
        /// </summary>
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        #endregion
    }
}




namespace BaseData
{
    /// <summary>
    /// This class is used to support the line analyzer plotting
    /// function.  This class defines one data point.
    /// </summary>
    public class LineAnalyzerDataPoint : IEquatable<LineAnalyzerDataPoint>, System.ICloneable
    {
        #region members

        private double xValue;
        private uint yValue;

        #endregion

        #region properties

        /// <summary>
        /// Gets and sets the X value.  The X value corresponds
        /// to the timestamp of the data point.
        /// </summary>
        public double XValue
        {
            set { xValue = value; }
            get { return xValue; }
        }

        /// <summary>
        /// Gets and sets the Y value.  The Y value corresponds
        /// to the actual "value" of the data point.
        /// </summary>
        public uint YValue
        {
            set { yValue = value; }
            get { return yValue; }
        }

        #endregion

        #region ctor

        /// <summary>
        /// Default constructor
        /// </summary>
        public LineAnalyzerDataPoint()
        {
        }

        /// <summary>
        /// Parameterized constructor to assign specific values
        /// </summary>
        /// <param name="horizontalValue">the horizontal value of the point</param>
        /// <param name="verticalValue">the vertical value of the point</param>
        public LineAnalyzerDataPoint(double horizontalValue, uint verticalValue)
        {
            XValue = horizontalValue;
            YValue = verticalValue;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="obj">the LineAnalyzerDataPoint to initialize from</param>
        protected LineAnalyzerDataPoint(LineAnalyzerDataPoint obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            XValue = obj.XValue;
            YValue = obj.YValue;
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Creates a copy of the LineAnalyzerDataPoint
        /// </summary>
        /// <returns>the copy of the LineAnalyzerDataPoint</returns>
        public object Clone()
        {
            // Returns a new point holding the same X and Y values, built through the protected
            // copy constructor.
            return new LineAnalyzerDataPoint(this);
        }

        #endregion

        #region IEquatable<LineAnalyzerDataPoint> Members

        /// <summary>
        /// Checks to see if two LineAnalyzerDataPoint's are the same.
        /// </summary>
        /// <param name="other">the LineAnalyzerDataPoint to compare with</param>
        /// <returns>the value whether they are the same</returns>
        public bool Equals(LineAnalyzerDataPoint other)
        {
            if (other == null)
            {
                return false;
            }
            // Points match when X is exactly equal and Y differs by at most 1. Both Y values are
            // widened to long so that subtracting two uints cannot wrap: 3 - 5 gives -2 rather
            // than 4294967294. Matching is not transitive, since 5 matches 6 and 6 matches 7 but 5
            // does not match 7.
            if ((XValue == other.XValue) &&
                (Math.Abs((long)YValue - (long)other.YValue) <= 1))
            {
                return true;
            }
            return false;
        }

        #endregion
    }

    /// <summary>
    /// This class is a collection of LineAnalyzerDataPoints
    /// used when plotting that data in the line analyzer function.
    /// </summary>
    public class LineAnalyzerDataPointCollection : ListCollection<LineAnalyzerDataPoint>, System.ICloneable
    {
        #region ctor

        /// <summary>
        /// Default constructor
        /// </summary>
        public LineAnalyzerDataPointCollection() : base(new List<LineAnalyzerDataPoint>())
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="obj">the copy of the object</param>
        protected LineAnalyzerDataPointCollection(LineAnalyzerDataPointCollection obj) : base(new List<LineAnalyzerDataPoint>())
        {
            foreach (LineAnalyzerDataPoint element in obj)
            {
                // Each point is cloned, so the copy shares no point objects with the source.
                Add((LineAnalyzerDataPoint)(element.Clone()));
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Provides mechanism to create a copy of this object.
        /// </summary>
        /// <returns>the copy of the LineAnalyzerDataPointCollection</returns>
        public object Clone()
        {
            return new LineAnalyzerDataPointCollection(this);
        }

        #endregion
    }

    /// <summary>
    /// This class is used to store analyzer data.  The analyzer data consists
    /// of collections of lines that represent various time-series data.  The
    /// lines are comprised of multiple objects that each define data points.
    /// Each data point has two members, which are meant to represent a value
    /// on the horizontal axis and an actual value on the vertical axis
    /// (i.e. a data point can be something like 12:15:04.123, 2.8).
    /// </summary>
    public class TSLineAnalyzerData : System.ICloneable
    {
        #region members

        private List<LineAnalyzerDataPointCollection> analyzerData;

        /// <summary>
        /// This is a per-line cap. AddDataPoint silently drops points once a line holds this many.
        /// </summary>
        private const int MaxDataPoints = 2000;

        /// <summary>
        /// Gets and sets the AnalyzerData
        /// </summary>
        private List<LineAnalyzerDataPointCollection> AnalyzerData
        {
            set { analyzerData = value; }
            get { return analyzerData; }
        }
        #endregion

        #region events

        /// <summary>
        /// Defines a method that will be called when data is 
        /// added and needs to be refreshed, or cleared and 
        /// needs to be refreshed.
        /// </summary>
        public event EventHandler Refresh;

        /// <summary>
        /// Defines a method that will be called when the analyzer 
        /// is triggered or auto-triggered.  For instance, this 
        /// could be used to show a dialog.
        /// </summary>
        public event EventHandler Trigger;
        #endregion

        #region ctor

        /// <summary>
        /// Empty constructor.  Defaults to four "lines" of data.
        /// </summary>
        public TSLineAnalyzerData()
        {
            // Four lines are created up front, so on an instance built here only indexes 0 to 3
            // are accepted by AddDataPoint and AnalyzerDataPoints.
            AnalyzerData = new List<LineAnalyzerDataPointCollection>(4);
            for (int i = 0; i < 4; i++)
            {
                AnalyzerData.Add(new LineAnalyzerDataPointCollection());
            }
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="obj">The TSLineAnalyzerData to copy</param>
        protected TSLineAnalyzerData(TSLineAnalyzerData obj)
        {
            // The copy gets the same number of lines as the source, and each line's points are
            // cloned. Handlers attached to Refresh and Trigger are not carried over to the copy.
            AnalyzerData = new List<LineAnalyzerDataPointCollection>(obj.AnalyzerData.Count);
            for (int i = 0; i < obj.AnalyzerData.Count; i++)
			{
                AnalyzerData.Add((LineAnalyzerDataPointCollection)obj.AnalyzerData[i].Clone());
			}
        }

        #endregion

        #region public functions

        /// <summary>
        /// This is used to add a data point to the collection of this 
        /// LineAnalyzerData object.
        /// 
        /// Note: The index can be from 0 to 3.  Only up to four elements will 
        /// ever be stored (since by default there are only four lines defined).
        /// 
        /// New data is only packed if it differes from the last data point in the 
        /// specified index.
        /// </summary>
        /// <param name="index">the index into the collection of LineAnalyzerGraphs</param>
        /// <param name="verticalValue">the Y point being added</param>
        /// <param name="horizontalValue">the X value being added</param>
        public void AddDataPoint(int index, uint verticalValue, double horizontalValue)
        {
            // An index past the last line is ignored without error.
            if (index >= AnalyzerData.Count)
            {
                return;
            }

            // A full line keeps its first MaxDataPoints points. Later points are dropped, not
            // rotated in.
            if (AnalyzerData[index].Count >= MaxDataPoints)
            {
                return;
            }

            LineAnalyzerDataPoint point = new LineAnalyzerDataPoint(horizontalValue, verticalValue);
            // Only the last stored point is compared, so a repeated value is dropped only when it
            // directly follows itself. Because Equals lets Y differ by 1, a point at the same X
            // with Y changed by 1 is also dropped.
            if ((AnalyzerData[index].Count > 0) &&
                (AnalyzerData[index][AnalyzerData[index].Count - 1].Equals(point)))
            {
                // no need to add, since the values are the same
                return;
            }
            // Adding does not raise Refresh; callers raise it when they want the plot redrawn.
            AnalyzerData[index].Add(point);
        }

        /// <summary>
        /// Gets the LineAnalyzerGraphPointCollection for the specific graph.
        /// 
        /// Note: The index can be from 0 to 3.  Only up to four elements will 
        /// ever be retrieved (since by default there are only four lines defined).
        /// </summary>
        /// <param name="index">the index of the line to get</param>
        /// <returns>the DataPointCollection for the specified line</returns>
        public LineAnalyzerDataPointCollection AnalyzerDataPoints(int index)
        {
            // Returns null rather than throwing for an index past the last line.
            if (index >= AnalyzerData.Count)
            {
                return null;
            }

            // This is the stored collection itself, so changes made through it affect this object.
            return AnalyzerData[index];
        }

        /// <summary>
        /// Clears all of the data on all of the lines
        /// </summary>
        public void Clear()
        {
            foreach (LineAnalyzerDataPointCollection collection in AnalyzerData)
            {
                collection.Clear();
            }

            // Refresh is raised once after every line has been emptied, not once per line.
            OnRaiseRefreshEvent();
        }
        #endregion

        #region event handlers

        /// <summary>
        /// Raises the Refresh event.
        /// </summary>
        public void OnRaiseRefreshEvent()
        {
            if (Refresh != null)
            {
                Refresh(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises the Trigger event.
        /// </summary>
        public void OnRaiseTriggerEvent()
        {
            // Nothing in this class raises Trigger itself; it fires only when a caller invokes
            // this method.
            if (Trigger != null)
            {
                Trigger(this, new EventArgs());
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Create a copy of this object.
        /// </summary>
        /// <returns>the copy</returns>
        public object Clone()
        {
            return new TSLineAnalyzerData(this);
        }

        #endregion
    }
}

namespace BaseData
{
    /// <summary>
    /// Holds the link-layer fields of a DNP message, read by position from the parsed elements of a
    /// TSExchangeMessage.
    /// </summary>
    public class DataLinkLayer : System.ICloneable
    {
        private uint length;
        private IecDLControl control;
        private uint destinationAddress;
        private uint sourceAddress;

        /// <summary>
        /// Gets and sets the length, which contains the number of bytes 
        /// in the entire message.
        /// </summary>
        public uint Length
        {
            set { length = value; }
            get { return length; }
        }

        /// <summary>
        /// Gets and sets the control octet from the data link layer
        /// </summary>
        public IecDLControl Control
        {
            set { control = value; }
            get { return control; }
        }

        /// <summary>
        /// Gets and sets the destination address
        /// </summary>
        public uint DestinationAddress
        {
            set { destinationAddress = value; }
            get { return destinationAddress; }
        }

        /// <summary>
        /// Gets and sets the source address
        /// </summary>
        public uint SourceAddress
        {
            set { sourceAddress = value; }
            get { return sourceAddress; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public DataLinkLayer()
        {
            // Only this constructor guarantees a non-null Control. The message constructor can
            // leave it null.
            Control = new IecDLControl();
        }

        /// <summary>
        /// Constructor that takes a TSExchangeMessage to initialize the layer
        /// </summary>
        /// <param name="msg">The TSExchangeMessage to initialize from</param>
        public DataLinkLayer(TSExchangeMessage msg)
        {
            if (msg == null)
            {
                throw new System.ArgumentNullException("msg");
            }

            // Control
            if (msg.ParsedElements.Count > 1)
            {
                // Element 0 is not read. Each field is read only when the message has enough
                // parsed elements; a missing field keeps its default, and Control stays null when
                // there are fewer than two elements. The value is taken as ulong and then narrowed
                // to a byte, so any higher bits are dropped without a check.
                Control = new IecDLControl((byte)(ulong)msg.ParsedElements[1].ParsedValue);
            }

            // Length
            if (msg.ParsedElements.Count > 2)
            {
                Length = (uint)(ulong)msg.ParsedElements[2].ParsedValue;
            }

            // Destination Address
            if (msg.ParsedElements.Count > 3)
            {
                DestinationAddress = (uint)(ulong)msg.ParsedElements[3].ParsedValue;
            }

            // Source Address
            if (msg.ParsedElements.Count > 4)
            {
                SourceAddress = (uint)(ulong)msg.ParsedElements[4].ParsedValue;
            }
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="obj">The copy object</param>
        protected DataLinkLayer(DataLinkLayer obj)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException("obj");
            }
            Length = obj.Length;
            // Control is cloned, so the copy and the source never share one control object.
            Control = (IecDLControl)(obj.Control.Clone());
            DestinationAddress = obj.DestinationAddress;
            SourceAddress = obj.SourceAddress;
        }

        #region ICloneable Members

        /// <summary>
        /// Create a copy of this object.
        /// </summary>
        /// <returns>the copy</returns>
        public object Clone()
        {
            return new DataLinkLayer(this);
        }

        #endregion
    }

    /// <summary>
    /// Holds the transport-layer control octet of a DNP message, read from parsed element 5.
    /// </summary>
    public class TransportLayer : System.ICloneable
    {
        #region properties

        private TPControl control;

        /// <summary>
        /// Gets and sets the control octet from the transport layer
        /// </summary>
        public TPControl Control
        {
            set { control = value; }
            get { return control; }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public TransportLayer()
        {
            Control = new TPControl();
        }

        /// <summary>
        /// Constructor that takes a TSExchangeMessage to initialize the layer
        /// </summary>
        /// <param name="msg">The TSExchangeMessage to initialize from</param>
        public TransportLayer(TSExchangeMessage msg)
        {
            if (msg == null)
            {
                throw new System.ArgumentNullException("msg");
            }

            // Control
            if (msg.ParsedElements.Count > 5)
            {
                // Control is set only when element 5 exists. Otherwise it stays null, unlike with
                // the default constructor, which always creates one.
                Control = new TPControl((byte)(ulong)msg.ParsedElements[5].ParsedValue);
            }
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="obj">The copy object</param>
        protected TransportLayer(TransportLayer obj)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException("obj");
            }
            // The control is cloned rather than shared with the source.
            Control = obj.Control == null ? null : (TPControl)(obj.Control.Clone());
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Create a copy of this object.
        /// </summary>
        /// <returns>the copy</returns>
        public object Clone()
        {
            return new TransportLayer(this);
        }

        #endregion
    }

    /// <summary>
    /// Holds the application-layer function, control, internal indications and object headers of a
    /// DNP message, read from parsed element 6 onward.
    /// </summary>
    public class ApplicationLayer : System.ICloneable
    {
        #region properties

        private APFunction function;
        private APControl control;
        private Indications indications;
        private DnpAPObjectCollection objects;

        /// <summary>
        /// Gets and sets the function octet from the application layer
        /// </summary>
        public APFunction Function
        {
            set { function = value; }
            get { return function; }
        }

        /// <summary>
        /// Gets and sets the control octet from the application layer
        /// </summary>
        public APControl Control
        {
            set { control = value; }
            get { return control; }
        }

        /// <summary>
        /// Gets and sets the IIN octets from the application layer
        /// </summary>
        public Indications Indications
        {
            set { indications = value; }
            get { return indications; }
        }

        /// <summary>
        /// Gets the collection of APObjects
        /// </summary>
        public DnpAPObjectCollection Objects
        {
            get { return objects; }
        }
        #endregion

        #region constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public ApplicationLayer()
        {
            Control = new APControl();
            objects = new DnpAPObjectCollection();
        }

        /// <summary>
        /// Constructor that takes a TSExchangeMessage to initialize the layer
        /// </summary>
        /// <param name="msg">The TSExchangeMessage to initialize from</param>
        public ApplicationLayer(TSExchangeMessage msg) :
            this()
        {
            // this() has already created Control and Objects at this point, so fields missing from
            // the message keep those defaults.
            if (msg == null)
            {
                throw new System.ArgumentNullException("msg");
            }

            // Function
            if (msg.ParsedElements.Count > 6)
            {
                // Function keeps its default value when the message has seven or fewer parsed
                // elements.
                Function = (APFunction)(int)(ulong)msg.ParsedElements[6].ParsedValue;
            }

            // Control
            if (msg.ParsedElements.Count > 7)
            {
                Control = new APControl((byte)(ulong)msg.ParsedElements[7].ParsedValue);
            }

            // objects start at 8, unless 8 holds the IIN bytes
            int index = 8;

            // Indications
            if ((msg.Direction == MessageDirection.SlaveMaster) &&
                (msg.ParsedElements.Count > 8))
            {
                // Element 8 is consumed as the IIN octets only for slave-to-master messages. For
                // master-to-slave messages, element 8 is examined as a possible object header
                // instead.
                Indications = (Indications)(int)(ulong)msg.ParsedElements[8].ParsedValue;
                index++; // skip 8, we already got the IIN bytes
            }

            while (index < msg.ParsedElements.Count)
            {
                // An object header starts at a Data element whose point id is 0. Any other element
                // is stepped over one at a time until a header is found.
                if ((msg.ParsedElements[index].ParsedType == ElementType.Data) &&
                    (msg.ParsedElements[index].ObjectId.PointId == 0))
                {

                    // Each header consumes the group, variation and qualifier elements in that
                    // order, then one or two range elements depending on the qualifier.
                    DnpAPObject obj = new DnpAPObject();

                    // Group Type
                    obj.GroupType = (APObjectType)(int)(ulong)msg.ParsedElements[index++].ParsedValue;

                    // Variation
                    obj.Variation = (int)(long)msg.ParsedElements[index++].ParsedValue;

                    // Qualifier
                    obj.Qualifier = new APQualifier((byte)(ulong)msg.ParsedElements[index++].ParsedValue);

                    // Range and address codes read two elements into Range1 and Range2, while
                    // single and variable codes read one into Range1. Any other code reads no
                    // range elements, so scanning resumes right after the qualifier. Example: a
                    // Range8 header starting at element 9 reads elements 9 to 13, and scanning
                    // resumes at 14.
                    switch (obj.Qualifier.RangeCode)
                    {
                        // Index is a range of indexes
                        case RangeSpecifierCode.Range8:
                        case RangeSpecifierCode.Range16:
                        case RangeSpecifierCode.Range32:
                        case RangeSpecifierCode.Address8:
                        case RangeSpecifierCode.Address16:
                        case RangeSpecifierCode.Address32:

                            // Range1
                            obj.Range1 = (uint)(ulong)msg.ParsedElements[index++].ParsedValue;

                            // Range2
                            obj.Range2 = (uint)(ulong)msg.ParsedElements[index++].ParsedValue;
                                break;
                        // Index is a single item
                        case RangeSpecifierCode.Single8:
                        case RangeSpecifierCode.Single16:
                        case RangeSpecifierCode.Single32:
                        case RangeSpecifierCode.Variable:

                            // Range1
                            obj.Range1 = (uint)(ulong)msg.ParsedElements[index++].ParsedValue;
                            break;
                    }
                    // Objects are added in the order their headers appear in the message.
                    Objects.Add(obj);
                }
                else
                {
                    index++;
                }
            }
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="obj">The copy object</param>
        protected ApplicationLayer(ApplicationLayer obj)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException("obj");
            }

            // This constructor does not chain to this(), so every field is set here. Control and
            // each object are cloned rather than shared.
            Function = obj.Function;
            Control = (APControl)(obj.Control.Clone());
            Indications = obj.Indications;

            // Objects has no setter, so the collection is built directly in the field before items
            // are added.
            objects = new DnpAPObjectCollection();
            foreach (DnpAPObject item in obj.Objects)
            {
                Objects.Add((DnpAPObject)(item.Clone()));
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Create a copy of this object.
        /// </summary>
        /// <returns>the copy</returns>
        public object Clone()
        {
            return new ApplicationLayer(this);
        }

        #endregion
    }

    /// <summary>
    /// A captured message split into its DNP link, transport and application layers. A layer not
    /// present in the message is left null.
    /// </summary>
    public class TSMessageDnp : TSMessage, System.ICloneable
    {
        #region properties

        private DataLinkLayer dataLink;
        private TransportLayer transport;
        private ApplicationLayer application;

        /// <summary>
        /// Gets and sets the data link layer
        /// </summary>
        public DataLinkLayer DataLink
        {
            set { dataLink = value; }
            get { return dataLink; }
        }

        /// <summary>
        /// Gets and sets the transport layer
        /// </summary>
        public TransportLayer Transport
        {
            set { transport = value; }
            get { return transport; }
        }

        /// <summary>
        /// Gets and sets the application layer
        /// </summary>
        public ApplicationLayer Application
        {
            set { application = value; }
            get { return application; }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public TSMessageDnp()
        {
        }

        /// <summary>
        /// Constructor that takes a TSExchangeMessage to initialize the DNP exchange message.
        /// </summary>
        /// <param name="msg">the TSExchangeMessage to use to initialize basic message</param>
        public TSMessageDnp(TSExchangeMessage msg)
            : base(msg)
        {
            if (msg == null)
            {
                throw new System.ArgumentNullException("msg");
            }

            // The link layer is always built; with few parsed elements its fields keep their
            // defaults.
            DataLink = new DataLinkLayer(msg);

            // With exactly five elements, Transport is created but its Control stays null, since
            // TransportLayer reads element 5 only when more than five elements exist.
            if (msg.ParsedElements.Count >= 5)
            {
                Transport = new TransportLayer(msg);
            }

            // With exactly six elements, Application exists with the default Function and Control
            // and no objects.
            if (msg.ParsedElements.Count >= 6)
            {
                Application = new ApplicationLayer(msg);
            }
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="obj">The copy object</param>
        protected TSMessageDnp(TSMessageDnp obj)
            : base(obj)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException("obj");
            }
            // Any layer may be null, so each one is cloned only when present; otherwise the copy
            // keeps null.
            DataLink = obj.DataLink == null ? null : (DataLinkLayer)(obj.DataLink.Clone());
            Transport = obj.Transport == null ? null : (TransportLayer)(obj.Transport.Clone());
            Application = obj.Application == null ? null : (ApplicationLayer)(obj.Application.Clone());
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Create a copy of this object.
        /// </summary>
        /// <returns>the copy</returns>
        public object Clone()
        {
            return new TSMessageDnp(this);
        }

        #endregion
    }
}

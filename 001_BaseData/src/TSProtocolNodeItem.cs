using System;
using System.Collections.Generic;

namespace BaseData
{
    /// <summary>
    /// This class is used to store each element of a ProtocolNode.  Hence, it
    /// is the basic element of the ProtocolNodeCollection.
    /// </summary>
    public class TSProtocolNodeItem : System.ICloneable
    {
        #region members

        private ProtocolNodeItemTypes itemNodeType;
        private int itemIndent;
        private int fieldSize;
        private TSMessage message;
        private int parsedEntry;
        private int parsedEntryLength;
        private uint parsedEntryType;
        private int fieldIndex;
        private LongCollection fieldMasks;
        private int rawEntry;
        private int rawEntryLength;
        private uint valueOffset;

        #endregion

        #region properties

        /// <summary>
        /// Gets/sets the type of this element.
        /// </summary>
        public ProtocolNodeItemTypes ItemNodeType
        {
            set { itemNodeType = value; }
            get { return itemNodeType; }
        }

        /// <summary>
        /// Gets/sets the indent value of this element.
        /// </summary>
        public int ItemIndent
        {
            set { itemIndent = value; }
            get { return itemIndent; }
        }


        /// <summary>
        /// Gets/sets the field size of this element.
        /// </summary>
        public int FieldSize
        {
            set { fieldSize = value; }
            get { return fieldSize; }
        }

        /// <summary>
        /// Gets/sets the message of this element. 
        /// </summary>
        public TSMessage Message
        {
            set { message = value; }
            get { return message; }
        }

        /// <summary>
        /// Gets/sets the physical offset into the unified view of the parsed, byte entries of the configured, protocol.
        /// </summary>
        public int ParsedEntry
        {
            set { parsedEntry = value; }
            get { return parsedEntry; }
        }

        /// <summary>
        /// Gets/sets the ParsedEntry length.
        /// </summary>
        public int ParsedEntryLength
        {
            set { parsedEntryLength = value; }
            get { return parsedEntryLength; }
        }

        /// <summary>
        /// Gets/sets whether or not this is a global "parsedEntryType" 
        /// or a local "parentEntryType".
        /// </summary>
        public uint ParsedEntryType
        {
            set { parsedEntryType = value; }
            get { return parsedEntryType; }
        }

        /// <summary>
        /// FieldMasks is an array of LonegCollection of element masks for selecting 
        ///     all bits in a field,
        ///     a set of similar fields grouped together,
        ///     an independant field,
        ///     a composite field in which its member fields must be acted upon independantly.
        /// </summary>
        public LongCollection FieldMasks
        {
        	// FieldMasks has no setter, so only the constructors assign it. The default
        	// constructor and the two shorter constructors start it empty.
        	get {return fieldMasks; }
        }

        /// <summary>
        /// The FieldIndex indicates which index this item references in the FieldMasks collection, corresponding 
        /// to the item's mask.
        /// </summary>
        public int FieldIndex
        {
        	get {return fieldIndex; }
        	set {fieldIndex = value; }
        }

        /// <summary>
        /// Gets/Sets the RawEntry.
        /// </summary>
        public int RawEntry
        {
            get { return rawEntry; }
            set { rawEntry = value; }
        }

        /// <summary>
        /// Gets/Sets the RawEntryLength
        /// </summary>
        public int RawEntryLength
        {
            get { return rawEntryLength; }
            set { rawEntryLength = value; }
        }

        /// <summary>
        /// Gets/Sets the ValueOffset
        /// </summary>
        public uint ValueOffset
        {
            get { return valueOffset; }
            set { valueOffset = value; }
        }

        #endregion

        #region ctor

        /// <summary>
        /// default ctor
        /// </summary>
        public TSProtocolNodeItem()
        {
            // RawEntry and RawEntryLength stay 0 here, while the three-argument constructor sets
            // RawEntry to -1.
            fieldMasks = new LongCollection();
            Message = new TSMessage();
        }

        /// <summary>
        /// ctor requiring a parameter for each property.
        /// </summary>
        /// <param name="itemType">Node type</param>
        /// <param name="itemIndent">indent value</param>
        /// <param name="message">message</param>
        public TSProtocolNodeItem(ProtocolNodeItemTypes itemType, int itemIndent,
                                           TSMessage message)
        {
            ItemNodeType = itemType;
            ItemIndent = itemIndent;
            Message = message;
            // These defaults describe a single parsed entry at offset 0 with type 29. FieldSize,
            // FieldIndex and ValueOffset stay 0.
            ParsedEntry = 0;
            ParsedEntryLength = 1;
            ParsedEntryType = 29;

            // RawEntry is -1 with length 0 here, unlike the default constructor, which leaves
            // RawEntry at 0.
            RawEntry = -1;
            RawEntryLength = 0;
            
            fieldMasks = new LongCollection(); // no field masks
        }

        /// <summary>
        /// ctor requiring a parameter for each property.
        /// </summary>
        /// <param name="itemType">Node type</param>
        /// <param name="itemIndent">indent value</param>
        /// <param name="message">message</param>
        /// <param name="parsedEntry">parsed entry</param>
        /// <param name="parsedEntryLength">parsed entry length</param>
        /// <param name="parsedEntryType">parsed entry type</param>
        /// <param name="rawEntry">raw entry</param>
        /// <param name="rawEntryLength">raw entry length</param>
        /// <param name="valueOffset">value offset</param>
        public TSProtocolNodeItem(ProtocolNodeItemTypes itemType, int itemIndent,
                                           TSMessage message, int parsedEntry, int parsedEntryLength, uint parsedEntryType, 
                                           int rawEntry, int rawEntryLength, uint valueOffset)
        {
            ItemNodeType = itemType;
            ItemIndent = itemIndent;
            // The message is kept by reference, not cloned.
            Message = message;
            ParsedEntry = parsedEntry;
            ParsedEntryLength = parsedEntryLength;
            ParsedEntryType = parsedEntryType;

            RawEntry = rawEntry;
            RawEntryLength = rawEntryLength;
            ValueOffset = valueOffset;
            
            // FieldSize and FieldIndex stay 0, and no field masks are attached.
            fieldMasks = new LongCollection();
        }

        /// <summary>
        /// ctor requiring a parameter for each property.
        /// </summary>
        /// <param name="itemType">Node type</param>
        /// <param name="itemIndent">indent value</param>
        /// <param name="message">message</param>
        /// <param name="parsedEntry">parsed entry</param>
        /// <param name="parsedEntryLength">parsed entry length</param>
        /// <param name="parsedEntryType">parsed entry type</param>
        /// <param name="fieldSize">field size</param>
        /// <param name="fieldIndex">field index</param>
        /// <param name="fieldMasks">field masks</param>
        /// <param name="rawEntry">raw entry</param>
        /// <param name="rawEntryLength">raw entry length</param>
        /// <param name="valueOffset">value offset</param>
        public TSProtocolNodeItem(ProtocolNodeItemTypes itemType, int itemIndent,
                                           TSMessage message, int parsedEntry, int parsedEntryLength, uint parsedEntryType, 
                                           int fieldSize, int fieldIndex, LongCollection fieldMasks,
                                           int rawEntry, int rawEntryLength, uint valueOffset)
        {
            ItemNodeType = itemType;
            ItemIndent = itemIndent;
            Message = message;

            ParsedEntry = parsedEntry;
            ParsedEntryLength = parsedEntryLength;
            ParsedEntryType = parsedEntryType;

            FieldSize = fieldSize;
            FieldIndex = fieldIndex;
            // The caller's collection is kept by reference, so later changes to it show through
            // FieldMasks, and passing null leaves FieldMasks null.
            this.fieldMasks = fieldMasks;

            RawEntry = rawEntry;
            RawEntryLength = rawEntryLength;
            ValueOffset = valueOffset;
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="obj">object to clone</param>
        protected TSProtocolNodeItem(TSProtocolNodeItem obj)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException("obj");
            }
            ItemNodeType = obj.ItemNodeType;
            ItemIndent = obj.ItemIndent;
            FieldSize = obj.FieldSize;
            ParsedEntry = obj.ParsedEntry;
            // ParsedEntryLength is written through its field while the rest go through setters;
            // the result is the same because the setters only store the value.
            parsedEntryLength = obj.ParsedEntryLength;
            ParsedEntryType = obj.ParsedEntryType;
            FieldIndex = obj.FieldIndex;

            RawEntry = obj.RawEntry;
            RawEntryLength = obj.RawEntryLength;
            ValueOffset = obj.ValueOffset;

            // Message and FieldMasks are cloned rather than shared, so both must be non-null on
            // the source item.
            Message = (TSMessage)(obj.Message.Clone());
            fieldMasks = (LongCollection)(obj.FieldMasks.Clone());
        }

        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        /// <returns>the copy</returns>
        public object Clone()
        {
            return new TSProtocolNodeItem(this);
        }
        #endregion
    }

    /// <summary>
    /// A list of protocol node items. Its copy constructor clones every item, so a cloned
    /// collection shares no items with the source.
    /// </summary>
    public class TSProtocolNodeItemCollection : ListCollection<TSProtocolNodeItem>, System.ICloneable
    {
        #region ctor
        /// <summary>
        /// Default constructor
        /// </summary>
        public TSProtocolNodeItemCollection() : base(new List<TSProtocolNodeItem>())
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="obj">the copy</param>
        protected TSProtocolNodeItemCollection(TSProtocolNodeItemCollection obj) : base(new List<TSProtocolNodeItem>())
        {
            foreach (TSProtocolNodeItem element in obj)
            {
                // Items are cloned in order, so the copy keeps the original ordering.
                Add((TSProtocolNodeItem)(element.Clone()));
            }
        }
        #endregion
        #region ICloneable Members

        public object Clone()
        {
            return new TSProtocolNodeItemCollection(this);
        }

        #endregion
    }
}

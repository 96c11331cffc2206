using System;
using System.Xml.Serialization;
using System.ComponentModel;
using BaseData.Iec101;
using System.Windows.Forms;


namespace BaseData
{
    /// <summary>
    /// Represents object of the Application Service Data Unit (ASDU).
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "IECAPObject")]
    public class IecAPObject : ICloneable
    {
        /// <summary>
        /// Data and Increment start as zero values in the default constructor, so they are not null
        /// unless set to null later.
        /// </summary>
        private AseTypeData data;
        private AseTypeData increment;
        private uint address;

        /// <summary>
        /// Object Value
        /// </summary>
        [DisplayName("Value")]
        [Description("Object Value")]
        [Category("Application Service Data Unit (ASDU)")]
        public AseTypeData Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Object Increment
        /// </summary>
        [DisplayName("Increment")]
        [Description("Object Increment")]
        [Category("Application Service Data Unit (ASDU)")]
        public AseTypeData Increment
        {
            get { return increment; }
            set { increment = value; }
        }

        /// <summary>
        /// Object Address
        /// </summary>
            [XmlAttribute]
        [DisplayName("Address")]
        [Description("Object Address")]
        [Category("Application Service Data Unit (ASDU)")]
        [DefaultValue(typeof(uint), "0")]
        public uint Address
        {
            get { return address; }
            set { address = value; }
        }


        /// <summary>
        /// File operation of the object.
        /// </summary>
        /// <remarks>
        /// FileOperation is used in combination with FileName and Length attributes of the F_FR_NA_1 object.
        /// FileOperation has to be assigned individually for each object. For this reason it is neither included in the 
        /// constructor nor the Clone methode.
        /// </remarks>
        [DisplayName("FileOperation")]
        [Description("File Operations")]
        [Category("Application Service Data Unit (ASDU)")]
        public IecFileOperation FileOperation { get; set; }

        /// <summary>
        /// Increment starts at zero, so the overloads that take no increment leave it at zero.
        /// </summary>
        public IecAPObject()
        {
            Data = new AseTypeData(0L);
            Increment = new AseTypeData(0L);
        }

        /// <summary>
        /// Chaining to this() first builds a zero Data, which is then replaced by the given value.
        /// </summary>
        public IecAPObject(AseTypeData value)
            : this()
        {
            Data = value;
        }

        public IecAPObject(AseTypeData value, uint address)
            : this(value)
        {
            Address = address;
        }

        /// <summary>
        /// The chain runs this(), then sets Data, then Address, and only then Increment, so every
        /// field ends up with the caller's value.
        /// </summary>
        public IecAPObject(AseTypeData value, AseTypeData increment,uint address)
            : this(value,address)
        {
            Increment = increment;
        }

        public IecAPObject(AseTypeData value, uint address, IecFileOperation fileOperation)
            : this(value,address)
        {
            FileOperation = fileOperation;
        }
        
        /// <summary>
        /// This() runs before the null check and allocates default values that are then replaced by
        /// the copies.
        /// </summary>
        protected IecAPObject(IecAPObject obj)
            : this()
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            this.Address = obj.Address;
            // Data and Increment are cloned rather than shared, so editing a copy in the grid does
            // not change the original; either being null throws here.
            this.Data = (AseTypeData)obj.Data.Clone();
            this.Increment = (AseTypeData)obj.Increment.Clone();
        }

        public object Clone()
        {
            return new IecAPObject(this);
        }
    }

    /// <summary>
    /// Represents a collection of <see cref="IecAPObject"/> object.
    /// </summary>
    [Serializable]
    public class IecAPObjectCollection : ListCollection<IecAPObject>, ICloneable
    {
        /// <summary>
        /// The collection holds the same item type as the binding list below; both copy deeply by
        /// cloning each item.
        /// </summary>
        public IecAPObjectCollection() 
        { }
        
        protected IecAPObjectCollection(IecAPObjectCollection obj)
            : this()
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // Each item is cloned so the new collection shares no objects with the source; a null
            // item throws here.
            foreach (IecAPObject item in obj)
                this.Add((IecAPObject)item.Clone());
        }

        public object Clone()
        {
            return new IecAPObjectCollection(this);
        }
    }

    /// <summary>
    /// A BindingList version of the object list, raising list-change events for data binding, with
    /// the same deep copy behaviour.
    /// </summary>
    [Serializable]
    public class IecAPObjectBindingList : System.ComponentModel.BindingList<IecAPObject>, ICloneable
    {
        public IecAPObjectBindingList()
        { }

        protected IecAPObjectBindingList(IecAPObjectBindingList obj)
            : this()
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // Cloning each item keeps the copied list from sharing objects with the source; a null
            // item throws.
            foreach (IecAPObject item in obj)
                this.Add((IecAPObject)item.Clone());
        }

        public object Clone()
        {
            return new IecAPObjectBindingList(this);
        }
    }

    /// <summary>
    /// Holds the file name, section name and length for an object; it is serialized as XML
    /// attributes.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "FileOperation")]
    public class IecFileOperation : ICloneable
    {

        /// <summary>
        /// Gets or sets the name od the file.
        /// </summary>
        /// <remarks>
        /// FileName is used in combination with a FileOperation and length of the F_FR_NA_1 object.
        /// FileName and length has to be assigned individually for each object. For this reason it is neither included in the 
        /// constructor nor the Clone methode.
        /// </remarks>
        [XmlAttribute]
        [DefaultValue(Iec101.FileNames.Transparent)]
        public Iec101.FileNames FileName { get; set; }


        /// <summary>
        /// Gets or sets the name of the section in case that file.FileName corresponds to Sof.SectionFile or Eof.SectionFile.
        /// </summary>
        /// <remarks>
        /// SectionName is used in combination with a FileOperation and FileName of the F_FR_NA_1 object.
        /// SectionName has to be assigned individually for each object. For this reason it is neither included in the 
        /// constructor nor the Clone methode.
        /// </remarks>
        [XmlAttribute]
        [DefaultValue(typeof(byte), "0")]
        public byte SectionName { get; set; }


        /// <summary>
        /// Gets or sets number of bytes in a file or out of a section.
        /// </summary>
        /// <remarks>
        /// Length is used in combination with a FileName and FielOperation of the F_FR_NA_1 object.
        /// Length has to be assigned individually for each object. For this reason it is neither included in the 
        /// constructor nor the Clone methode.
        /// </remarks>
        [XmlAttribute]
        [DefaultValue(typeof(uint), "0")]
        public uint Length {get; set;}

        /// <summary>
        /// FileName is set to match its DefaultValue, so a default object writes no FileName
        /// attribute.
        /// </summary>
        public IecFileOperation()
        {
            FileName = Iec101.FileNames.Transparent;
        }

        /// <summary>
        /// SectionName stays 0 here, which matches its DefaultValue and is therefore left out of
        /// the XML.
        /// </summary>
        public IecFileOperation(Iec101.FileNames fileName, uint length)
        {
            FileName = fileName;
            Length = length;
        }

        public IecFileOperation(Iec101.FileNames fileName, byte sectionName, uint length)
        {
            FileName = fileName;
            SectionName = sectionName;
            Length = length;
        }

        /// <summary>
        /// All three fields are value types, so copying them is enough for an independent clone.
        /// </summary>
        protected IecFileOperation(IecFileOperation obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            this.FileName = obj.FileName;
            this.SectionName = obj.SectionName;
            this.Length = obj.Length;
        }

        public object Clone()
        {
            return new IecFileOperation(this);
        }
    }
}

/*
 * Holds the ASDU fields of one exchange on top of the fields inherited from ExchangeIec, in a
 * shape that serves both XML storage and a property grid. Scalar fields are XML attributes whose
 * DefaultValue matches the value a new object starts with, so fields left unchanged are not
 * written to the file. Compound values appear twice, as an object for the grid (Gin) and as a
 * packed number for XML (APGin), and both use one backing field. Generic data entries are kept in
 * one collection, and four read-only views are rebuilt from it on each read. Clone goes through
 * the protected copy constructor, which copies every scalar field declared here and builds new
 * collections.
 */
namespace BaseData
{
    [System.SerializableAttribute]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "TSExchangeIEC103")]
    public class ExchangeIec103 : ExchangeIec, System.ICloneable
    {
        /// <summary>
        /// Each byte, ushort and float attribute from here through APGin has DefaultValue 0, which
        /// matches the zero a new object starts with. XmlSerializer writes an attribute only when
        /// its value differs from that default, so untouched fields do not appear in the XML, and a
        /// missing attribute reads back as 0.
        /// </summary>
        [System.ComponentModel.DefaultValue(typeof(ushort), "0")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DescriptionAttribute("Enter information object relative time.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.ComponentModel.DisplayNameAttribute("RET")]
        public ushort APRet { get => apRet; set => apRet = value; }
        [System.ComponentModel.DefaultValue(typeof(ushort), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object fault number.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("FAN")]
        public ushort APFan { get => apFan; set => apFan = value; }
        [System.ComponentModel.DefaultValue(typeof(byte), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object scan number.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("SCN")]
        public byte APScn { get => apScn; set => apScn = value; }
        [System.ComponentModel.DefaultValue(typeof(byte), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object supplementary information.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("SIN")]
        public byte APSin { get => apSin; set => apSin = value; }
        [System.ComponentModel.DefaultValue(typeof(byte), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object return information identifier.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("RII")]
        public byte APRii { get => apRii; set => apRii = value; }
        [System.ComponentModel.DefaultValue(typeof(byte), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object type of order.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("TOO")]
        public byte APToo { get => apToo; set => apToo = value; }
        [System.ComponentModel.DefaultValue(typeof(byte), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object type of distrubance values.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("TOV")]
        public byte APTov { get => apTov; set => apTov = value; }
        [System.ComponentModel.DefaultValue(typeof(byte), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object actual channel.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("ACC")]
        public byte APAcc { get => apAcc; set => apAcc = value; }
        [System.ComponentModel.DefaultValue(typeof(ushort), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object number of grid faults.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("NOF")]
        public ushort APNof { get => apNof; set => apNof = value; }
        [System.ComponentModel.DefaultValue(typeof(byte), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object number of channels.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("NOC")]
        public byte APNoc { get => apNoc; set => apNoc = value; }
        [System.ComponentModel.DefaultValue(typeof(ushort), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object number information elements of a channel.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("NOE")]
        public ushort APNoe { get => apNoe; set => apNoe = value; }
        /// <summary>
        /// The XML attribute keeps the short name APInt while the property is called APInterval, so
        /// changing the attribute argument changes the file format.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("APInt")]
        [System.ComponentModel.DefaultValue(typeof(ushort), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object interval between information elements.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.ComponentModel.DisplayNameAttribute("INT")]
        public ushort APInterval { get => apInt; set => apInt = value; }
        /// <summary>
        /// APNot and APTap have no Category, Description or DisplayName, so a property grid lists
        /// them under their property names in its default category.
        /// </summary>
        [System.ComponentModel.DefaultValue(typeof(byte), "0")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte APNot { get => apNot; set => apNot = value; }
        [System.ComponentModel.DefaultValue(typeof(ushort), "0")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ushort APTap { get => apTap; set => apTap = value; }
        [System.ComponentModel.DefaultValue(typeof(byte), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object number of relevant disturbance values per ASDU.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("NDV")]
        public byte APNdv { get => apNdv; set => apNdv = value; }
        [System.ComponentModel.DefaultValue(typeof(ushort), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object number of the ASDU first information element.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("NFE")]
        public ushort APNfe { get => apNfe; set => apNfe = value; }
        /// <summary>
        /// The three float fields use the same zero default, so a value of 0.0 is left out of the
        /// XML just as the integer fields are.
        /// </summary>
        [System.ComponentModel.DefaultValue(typeof(float), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object rated primary value.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("RPV")]
        public float APRpv { get => apRpv; set => apRpv = value; }
        [System.ComponentModel.DefaultValue(typeof(float), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object rated secondary value.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("RSV")]
        public float APRsv { get => apRsv; set => apRsv = value; }
        [System.ComponentModel.DefaultValue(typeof(float), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object reference factor.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("RFA")]
        public float APRfa { get => apRfa; set => apRfa = value; }
        [System.ComponentModel.DefaultValue(typeof(byte), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object number of generic datasets.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("NGD")]
        public byte APNgd { get => apNgd; set => apNgd = value; }
        [System.ComponentModel.DefaultValue(typeof(byte), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object number of descriptive elements.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("NDE")]
        public byte APNde { get => apNde; set => apNde = value; }
        [System.ComponentModel.DefaultValue(typeof(byte), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter information object number of generic identifications.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("NOG")]
        public byte APNog { get => apNog; set => apNog = value; }
        /// <summary>
        /// Serialized form of the generic identification number. The getter packs the Gin through
        /// its implicit conversion, with Group in the low byte and Entry in the high byte, and
        /// reads 0 if Gin is null. The setter replaces the Gin object with a new one, so a Gin
        /// reference taken earlier no longer follows this property. Example: Group 5 and Entry 10
        /// read as 0x0A05 (2565).
        /// </summary>
        [System.ComponentModel.DefaultValue(typeof(ushort), "0")]
        [System.ComponentModel.DescriptionAttribute("Enter generic identification number.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DisplayNameAttribute("GIN")]
        public ushort APGin { get => (ushort)gin; set => gin = new Iec103.Gin(value); }

        /// <summary>
        /// Object view of the same field, for the property grid. XML skips it because APGin already
        /// stores the value, and assigning null here makes APGin read 0.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.ComponentModel.DescriptionAttribute("Enter generic identification number.")]
        [System.ComponentModel.DisplayNameAttribute("GIN")]
        public Iec103.Gin Gin { get => gin; set => gin = value; }

        /// <summary>
        /// Get-only collection created in the constructor. When reading, XmlSerializer fills the
        /// existing instance through Add, so deserialization relies on the constructor having
        /// created it.
        /// </summary>
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.ComponentModel.DescriptionAttribute("Enter single disturbance value.")]
        [System.ComponentModel.DisplayNameAttribute("SDV")]
        public LongCollection APSdvCollection => apSdv;
        /// <summary>
        /// Generic data entries, also get-only and serialized as child elements; the four
        /// collection views below read from this list.
        /// </summary>
        public IecAPGenericDataCollection APGenericDataCollection => genericDataCollection;
        /// <summary>
        /// Builds a fresh collection on every read, holding each entry's packed GIN. Editing the
        /// returned collection does not change the entries, and XML skips this property so the data
        /// is not written twice.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LongCollection APGinCollection
        {
            get
            {
                LongCollection collection = new LongCollection();
                // The null check returns an empty collection if the backing list is missing; every
                // constructor in this class creates that list.
                if (APGenericDataCollection != null)
                {
                    // Entries are visited in list order, so index i of the result matches entry i
                    // of APGenericDataCollection.
                    foreach (IecAPGenericData element in APGenericDataCollection)
                    {
                        collection.Add(element.APGin);
                    }
                }
                return collection;
            }
        }
        /// <summary>
        /// Follows the same pattern as APGinCollection, collecting each entry's APKod byte.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LongCollection APKodCollection
        {
            get
            {
                LongCollection collection = new LongCollection();
                if (APGenericDataCollection != null)
                {
                    foreach (IecAPGenericData element in APGenericDataCollection)
                    {
                        collection.Add(element.APKod);
                    }
                }
                return collection;
            }
        }
        /// <summary>
        /// Collects each entry's description packed by the Gdd conversion: data type in bits 0–7,
        /// size in bits 8–15, number in bits 16–22 and the continuation flag in bit 23.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LongCollection APGddCollection
        {
            get
            {
                LongCollection collection = new LongCollection();
                if (APGenericDataCollection != null)
                {
                    foreach (IecAPGenericData element in APGenericDataCollection)
                    {
                        collection.Add((int)element.APGdd);
                    }
                }
                return collection;
            }
        }
        /// <summary>
        /// Collects each entry's Gid object, in list order, rather than a packed number.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public AseTypeDataCollection APGidCollection
        {
            get
            {
                AseTypeDataCollection collection = new AseTypeDataCollection();
                if (APGenericDataCollection != null)
                {
                    foreach (IecAPGenericData element in APGenericDataCollection)
                    {
                        collection.Add(element.Gid);
                    }
                }
                return collection;
            }
        }
        /// <summary>
        /// APInf and APFun default to int.MinValue instead of 0. The constructor sets the same
        /// value, so a new object writes neither attribute, and a file without them reads back as
        /// int.MinValue.
        /// </summary>
        [System.ComponentModel.DefaultValue(typeof(int), "-2147483648")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DescriptionAttribute("Select information object identifier information number.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.ComponentModel.DisplayNameAttribute("Information Number")]
        public int APInf { get => apInf; set => apInf = value; }
        [System.ComponentModel.DefaultValue(typeof(int), "-2147483648")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DescriptionAttribute("Select information object identifier function type.")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.ComponentModel.DisplayNameAttribute("Function Type")]
        public int APFun { get => apFun; set => apFun = value; }
        /// <summary>
        /// Sets the two int fields to their DefaultValue and creates the SDV collection, the Gin
        /// and the generic data collection. The get-only collections must exist here, both for
        /// deserialization and for the copy constructor, which enumerates them.
        /// </summary>
        public ExchangeIec103()
        {
            APFun = -2147483648;
            APInf = -2147483648;
            apSdv = new LongCollection();
            Gin = new Iec103.Gin();
            genericDataCollection = new IecAPGenericDataCollection();
        }
        /// <summary>
        /// Copy constructor used by Clone. ExchangeIec copies the base part first, and then each
        /// scalar field is copied by value.
        /// </summary>
        protected ExchangeIec103(ExchangeIec103 obj) :
            base(obj)
        {
            if (obj == null) { throw new System.ArgumentNullException(nameof(obj)); }
            APFun = obj.APFun;
            APInf = obj.APInf;
            APRet = obj.APRet;
            APFan = obj.APFan;
            APScn = obj.APScn;
            APSin = obj.APSin;
            APRii = obj.APRii;
            APToo = obj.APToo;
            APTov = obj.APTov;
            APAcc = obj.APAcc;
            APNof = obj.APNof;
            APNoc = obj.APNoc;
            APNoe = obj.APNoe;
            APInterval = obj.APInterval;
            APNot = obj.APNot;
            APTap = obj.APTap;
            APNdv = obj.APNdv;
            APNfe = obj.APNfe;
            APRpv = obj.APRpv;
            APRsv = obj.APRsv;
            APRfa = obj.APRfa;
            APNog = obj.APNog;
            APNgd = obj.APNgd;
            APNde = obj.APNde;
            // A new SDV collection is built and filled element by element, so adding to or
            // removing from the clone's list leaves the source list unchanged.
            apSdv = new LongCollection();
            foreach (int element in obj.APSdvCollection)
            {
                APSdvCollection.Add(element);
            }
            Gin = obj.Gin;
            // Each generic data entry is cloned through IecAPGenericData.Clone, which also
            // replaces the entry's Gin, Gdd and Gid with their clones, so the clone's entries can
            // be edited separately from the source.
            genericDataCollection = new IecAPGenericDataCollection();
            foreach (IecAPGenericData element in obj.APGenericDataCollection)
            {
                APGenericDataCollection.Add((IecAPGenericData)element.Clone());
            }
        }
        /// <summary>
        /// Overrides ExchangeIec's Clone so that a clone of this type keeps its ASDU fields;
        /// callers receive an object and cast it back.
        /// </summary>
        public override object Clone() => new ExchangeIec103(this);

        /// <summary>
        /// Backing fields. Each property reads and writes one of them directly with no range check,
        /// so any byte, ushort or float value is accepted.
        /// </summary>
        private int apFun;
        private int apInf;
        private ushort apRet;
        private ushort apFan;
        private byte apScn;
        private byte apSin;
        private byte apRii;
        private byte apToo;
        private byte apTov;
        private byte apAcc;
        private ushort apNof;
        private byte apNoc;
        private ushort apNoe;
        private ushort apInt;
        private byte apNot;
        private ushort apTap;
        private byte apNdv;
        private ushort apNfe;
        private float apRpv;
        private float apRsv;
        private float apRfa;
        private byte apNgd;
        private byte apNde;
        private byte apNog;
        private LongCollection apSdv;
        /// <summary>
        /// A single Gin field backs both the Gin and APGin properties.
        /// </summary>
        private Iec103.Gin gin;
        private IecAPGenericDataCollection genericDataCollection;
    }
}

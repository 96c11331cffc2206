/*
 * Holds one generic data entry made of a Gin, a Kod, a Gdd and a Gid. The grid edits the object
 * properties, while XML stores Gin, Kod and Gdd as packed attributes through the hidden APGin,
 * APKod and APGdd properties, which share their backing fields. Gid is written as its own element.
 * Clone replaces each reference part with a clone.
 */
namespace BaseData
{
    [System.SerializableAttribute]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "APGenericData")]
    public class IecAPGenericData : System.ICloneable
    {
        [System.ComponentModel.DisplayNameAttribute("GIN")]
        [System.ComponentModel.DescriptionAttribute("Generic identification number")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        public Iec103.Gin Gin { get => gin; set => gin = value; }

        [System.ComponentModel.DescriptionAttribute("Kind of Description")]
        [System.ComponentModel.DisplayNameAttribute("KOD")]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Iec103.Kod Kod { get => kod; set => kod = value; }

        [System.ComponentModel.DisplayNameAttribute("GDD")]
        [System.ComponentModel.DescriptionAttribute("Generic Data Description")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        public Iec103.Gdd Gdd { get => gdd; set => gdd = value; }

        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.ComponentModel.DescriptionAttribute("Generic Identification Data")]
        [System.ComponentModel.DisplayNameAttribute("GID")]
        public AseTypeData Gid { get => gid; set => gid = value; }

        /// <summary>
        /// The getter packs the current Gin, reading 0 if it is null. The setter replaces it with a
        /// new Gin, so a Gin obtained earlier stops following this entry.
        /// </summary>
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.ComponentModel.DescriptionAttribute("Generic identification number")]
        [System.ComponentModel.DisplayNameAttribute("GIN")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ushort APGin { get => gin; set => gin = new Iec103.Gin(value); }

        /// <summary>
        /// Round-trips the Kod through its byte value. Any byte is accepted, including values that
        /// Kod has no name for.
        /// </summary>
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.ComponentModel.DescriptionAttribute("Kind of Description")]
        [System.ComponentModel.DisplayNameAttribute("KOD")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte APKod { get => (byte)kod; set => kod = (Iec103.Kod)value; }

        /// <summary>
        /// Packs and unpacks through the Gdd conversion, so the XML value uses Gdd's bit layout.
        /// </summary>
        [System.ComponentModel.CategoryAttribute("Application Service Data Unit (ASDU)")]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.ComponentModel.DescriptionAttribute("Generic Data Description")]
        [System.ComponentModel.DisplayNameAttribute("GDD")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint APGdd { get => gdd; set => gdd = new Iec103.Gdd(value); }

        /// <summary>
        /// Creates non-null Gin, Gdd and Gid objects so the packed getters and Clone can read them;
        /// Kod stays at its zero value.
        /// </summary>
        public IecAPGenericData()
        {
            Gin = new Iec103.Gin();
            Gdd = new Iec103.Gdd();
            Gid = new AseTypeData(0);
        }
        /// <summary>
        /// Stores the given references as they are, without copying them.
        /// </summary>
        public IecAPGenericData(Iec103.Gin gin, Iec103.Kod kod, Iec103.Gdd gdd, AseTypeData gid)
        {
            Gin = gin;
            Kod = kod;
            Gdd = gdd;
            Gid = gid;
        }
        /// <summary>
        /// Runs the parameterless constructor first and then replaces every part: Gin, Gdd and Gid
        /// become their Clone results, and Kod is copied by value.
        /// </summary>
        protected IecAPGenericData(IecAPGenericData obj) :
            this()
        {
            if (obj == null) { throw new System.ArgumentNullException(nameof(obj)); }
            Gin = (Iec103.Gin)obj.Gin.Clone();
            Kod = obj.Kod;
            Gdd = (Iec103.Gdd)obj.Gdd.Clone();
            Gid = (AseTypeData)obj.Gid.Clone();
        }
        public object Clone() => new IecAPGenericData(this);

        private Iec103.Gin gin;
        private Iec103.Kod kod;
        private Iec103.Gdd gdd;
        private AseTypeData gid;
    }
}

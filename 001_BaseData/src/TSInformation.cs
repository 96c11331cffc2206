/*
 * Carries descriptive build text, file details and two counters. Both constructors set the same
 * starting values except for the three build strings, which the second constructor fills from an
 * assembly version and a date. The strings, the serial number and the file fields are XML
 * attributes hidden from the property grid, and the counters are never written to XML. Clone
 * copies every property.
 */
namespace BaseData
{
    [System.SerializableAttribute]
    public class TSInformation : System.ICloneable
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.BrowsableAttribute(false)]
        public string BuildVersion { get; set; }

        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BuildCode { get; set; }

        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BuildDate { get; set; }

        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LicenseType { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.BrowsableAttribute(false)]
        public int SerialNumber { get; set; }

        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FileName { get; set; }

        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime FileDate { get; set; }

        /// <summary>
        /// These counters are not serialized, so after loading from XML both keep the -1 set by the
        /// parameterless constructor.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int MessageCount { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int ExchangeCount { get; set; }
        /// <summary>
        /// Sets the build strings to empty, LicenseType to None, and SerialNumber and both counters
        /// to -1; FileDate takes the current local time.
        /// </summary>
        public TSInformation()
        {
            BuildVersion = "";
            BuildCode = "";
            BuildDate = "";
            LicenseType = "None";
            SerialNumber = -1;
            FileName = "";
            FileDate = System.DateTime.Now;
            ExchangeCount = MessageCount = -1;
        }
        public TSInformation(System.Reflection.Assembly assembly, System.DateTime buildDate)
        {
            BuildVersion = "Software Version: " + assembly.GetName().Version.Major.ToString() + '.' +
                assembly.GetName().Version.Minor.ToString();
            BuildCode = "Build Code: " + assembly.GetName().Version.Build.ToString() + '.' +
                assembly.GetName().Version.MinorRevision.ToString();
            BuildDate = "Build Date: " + buildDate.ToString("dd-MMM-yyyy");
            LicenseType = "None";
            SerialNumber = -1;
            FileName = "";
            FileDate = System.DateTime.Now;
            ExchangeCount = MessageCount = -1;
        }
        /// <summary>
        /// Copies each property; all of them are strings or value types.
        /// </summary>
        protected TSInformation(TSInformation obj)
        {
            if (obj == null) { throw new System.ArgumentNullException(nameof(obj)); }
            BuildVersion = obj.BuildVersion;
            BuildCode = obj.BuildCode;
            BuildDate = obj.BuildDate;
            LicenseType = obj.LicenseType;
            SerialNumber = obj.SerialNumber;
            FileName = obj.FileName;
            FileDate = obj.FileDate;
            ExchangeCount = obj.ExchangeCount;
            MessageCount = obj.MessageCount;
        }
        public object Clone() => new TSInformation(this);
    }
}

using System;
using System.Xml.Serialization;
using BaseData.Iec101;
using System.ComponentModel;

namespace BaseData
{
    /// <summary>
    /// IEC-104 data
    /// </summary>
    [Serializable]
    public class Iec104TaskDescription : IecTaskDescription, ICloneable
    {
        /// <summary>
        /// Data link type
        /// </summary>
        private BaseData.Iec104.UFormatTypes dataLinkType;

        /// <summary>
        /// Data link type
        /// </summary>
        [XmlAttribute]
        [Description("Datalink type.")]
        [DisplayName("Datalink Type")]
        [DefaultValue(typeof(BaseData.Iec104.UFormatTypes), "None")]
        public BaseData.Iec104.UFormatTypes DataLinkType
        {
            // Serialized as the enum name. The DefaultValue of None keeps that value out of the
            // XML.
            get { return dataLinkType; }
            set { dataLinkType = value; }
        }

        /// <summary>
        /// Construction
        /// </summary>
        public Iec104TaskDescription()
        {
        }

        
        /// <summary>
        /// IEC 104 data construction
        /// </summary>
        /// <param name="dataLinkType">Data link type</param>
        public Iec104TaskDescription(BaseData.Iec104.UFormatTypes dataLinkType)
            : this()
        {
            // The IEC fields keep the defaults from the base constructor: an undefined type, a new
            // Vsq and Cot, and an empty object collection.
            DataLinkType = dataLinkType;
        }

        /// <summary>
        /// IEC 104 data construction
        /// </summary>
        /// <param name="dataLinkType">Data link type</param>
        /// <param name="typeIdentifier">Type identifier</param>
        /// <param name="vsq">Variable structure qualifier</param>
        /// <param name="cot">Cause of transmission</param>
        /// <param name="cotOrigin">COT Originator address</param>
        /// <param name="coa">Common address of ASDU</param>
        /// <param name="applicationObjects">Application objects</param>
        public Iec104TaskDescription(BaseData.Iec104.UFormatTypes dataLinkType, TypeIdentification typeIdentifier,
            Vsq vsq, Cot cot, byte cotOrigin, uint coa, IecAPObjectCollection applicationObjects)
            : base(typeIdentifier, vsq, cot, cotOrigin, coa, applicationObjects)
        {
            DataLinkType = dataLinkType;
        }

        /// <summary>
        /// Construrtion from another object
        /// </summary>
        /// <param name="obj">Iec104TaskDescription object</param>
        protected Iec104TaskDescription(Iec104TaskDescription obj)
            : base((IecTaskDescription)obj)
        {
            // The base copy constructor has already deep-copied the shared IEC fields. Only the
            // data link type added by this level is copied here.
            DataLinkType = obj.DataLinkType;
        }

        /// <summary>
        /// Clone the IECData object. 
        /// </summary>
        /// <returns>IECData object.</returns>
        public override object Clone()
        {
            return new Iec104TaskDescription(this);
        }
    }
}

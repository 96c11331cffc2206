/*
 * Adds the DNP3 fields of an exchange on top of TSExchange. XML attributes control how it is
 * serialized, and grid attributes control how it is shown. The default constructor starts every
 * collection empty. Clone calls the copy constructor, which copies the TSExchange part first, then
 * the scalar fields, and then takes the Clone() of each of the four collections.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using BaseData.Dnp;

namespace BaseData
{
    /// <summary>
    /// Message exchange for DNP3: the transport sequence range, the application control and
    /// function, and the object values, increments and indexes of the fragment.
    /// </summary>
    [Serializable, XmlType(TypeName = "TSExchangeDNP")]
    public class ExchangeDnp : TSExchange, ICloneable
    {
        private uint tpStart;
        private uint tpStop;
        private byte apControl;
        private APFunction apFunction;
        private AseTypeDataVectorCollection apObjValue;
        private AseTypeDataVectorCollection apObjIncrement;
        private LongVectorCollection apObjIndex;
        private LongCollection apData;

        /// <summary>
        /// XmlAttribute writes the transport range as an attribute of the TSExchangeDNP element,
        /// not as a child element; Category and Description place it in the property grid.
        /// </summary>
        [XmlAttribute, Category("Transport Layer"), Description("First transport sequence")]
        public uint TPStart { get { return tpStart; } set { tpStart = value; } }

        [XmlAttribute, Category("Transport Layer"), Description("Last transport sequence")]
        public uint TPStop { get { return tpStop; } set { tpStop = value; } }

        /// <summary>
        /// Hidden from the property grid but still written as an XML attribute.
        /// </summary>
        [XmlAttribute, Browsable(false)]
        public byte APControl { get { return apControl; } set { apControl = value; } }

        [XmlAttribute, Category("Application Layer"), Description("Application function")]
        public APFunction APFunction { get { return apFunction; } set { apFunction = value; } }

        /// <summary>
        /// The collections carry no XmlAttribute, so they are written as child elements, and
        /// Browsable(false) keeps them out of the grid.
        /// </summary>
        [Browsable(false)]
        public AseTypeDataVectorCollection APObjValue { get { return apObjValue; } set { apObjValue = value; } }

        [Browsable(false)]
        public AseTypeDataVectorCollection APObjIncrement { get { return apObjIncrement; } set { apObjIncrement = value; } }

        [Browsable(false)]
        public LongVectorCollection APObjIndex { get { return apObjIndex; } set { apObjIndex = value; } }

        /// <summary>
        /// Unmapped AP data.
        /// </summary>
        [Browsable(false)]
        public LongCollection APData { get { return apData; } set { apData = value; } }

        public ExchangeDnp()
        {
            apObjValue = new AseTypeDataVectorCollection();
            apObjIncrement = new AseTypeDataVectorCollection();
            apObjIndex = new LongVectorCollection();
            apData = new LongCollection();
        }

        /// <summary>
        /// base(obj) copies the TSExchange part before the DNP3 fields are set here.
        /// </summary>
        protected ExchangeDnp(ExchangeDnp obj) : base(obj)
        {
            TPStart = obj.TPStart;
            TPStop = obj.TPStop;
            APControl = obj.APControl;
            APFunction = obj.APFunction;
            APObjValue = (AseTypeDataVectorCollection)obj.APObjValue.Clone();
            APObjIncrement = (AseTypeDataVectorCollection)obj.APObjIncrement.Clone();
            APObjIndex = (LongVectorCollection)obj.APObjIndex.Clone();
            APData = (LongCollection)obj.APData.Clone();
        }

        /// <summary>
        /// Overrides the base Clone so that a cloned exchange keeps its DNP3 type and fields.
        /// </summary>
        public override object Clone() => new ExchangeDnp(this);
    }
}

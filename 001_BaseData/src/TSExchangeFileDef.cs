/*
 * Groups a TSInformation, a TSOptionData and a TSExchangeCollection into one serializable object
 * whose XML type name is TSMonFile. The parameterless constructor, which XmlSerializer requires,
 * creates all three parts. The other constructor stores the given references without null checks.
 */
using System.Xml.Serialization;

namespace BaseData
{
    [XmlType(TypeName = "TSMonFile"), System.Serializable()]
    public class TSExchangeFileDef
    {
        TSInformation information;
        public TSInformation Information
        {
            get { return this.information; }
            set { this.information = value; }
        }

        TSOptionData optionData;
        public TSOptionData OptionData
        {
            get { return this.optionData; }
            set { this.optionData = value; }
        }

        /// <summary>
        /// Get-only: XmlSerializer fills a read-only collection property by adding items to the
        /// instance the constructor created.
        /// </summary>
        TSExchangeCollection exchanges;
        public TSExchangeCollection Exchanges
        {
            get { return this.exchanges; }
        }

        public TSExchangeFileDef()
        {
            this.information = new TSInformation();
            this.OptionData = new TSOptionData();
            this.exchanges = new TSExchangeCollection();
        }

        public TSExchangeFileDef(TSOptionData optionData, TSExchangeCollection exchanges, TSInformation information)
        {
            this.information = information;
            this.OptionData = optionData;
            this.exchanges = exchanges;
        }
    }
}

/*
 * Serializable XML type named TSOptions that extends TSEntry; Clone builds a copy through the
 * protected constructor taking a TSEntry.
 */
using System;

namespace BaseData
{
    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName="TSOptions")]
    public class TSOptions : TSEntry
    {
        public TSOptions()
        {}

        protected TSOptions(TSEntry entry) : base(entry)
        {

        }

        public object Clone()
        {
            return new TSOptions(this);
        }
    }
}

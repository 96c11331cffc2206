using System;

namespace BaseData
{
    /// <summary>
    /// Base of the option entries of a file: the description of a user-defined protocol and its
    /// components, which the exchange engine (Protocols.MProtocol) works from.
    /// </summary>
    [Serializable]
    public class TSEntry
    {
        public TSProtocolDefaults ProtocolDefaults { get; set; }

        public TSComponentCollection Components { get; set; }

        public TSEntry()
        {
            ProtocolDefaults = new TSProtocolDefaults();
            Components = new TSComponentCollection();
        }

        protected TSEntry(TSEntry entry)
        {
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            ProtocolDefaults = (TSProtocolDefaults)entry.ProtocolDefaults.Clone();
            Components = (TSComponentCollection)entry.Components.Clone();
        }
    }
}

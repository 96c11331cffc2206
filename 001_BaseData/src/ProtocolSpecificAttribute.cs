using System;

namespace BaseData
{
    /// <summary>
    /// This sets a flag whether the setting should only show
    /// up for specific protocols.  A protocol must support this
    /// attribute to use it.
    /// </summary>
    [AttributeUsage(
       AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ProtocolSpecificAttribute : Attribute
    {
        private ListCollection<string> protocols;

        public ListCollection<string> Protocols
        {
            get { return protocols; }
        }

        public ProtocolSpecificAttribute(params string[] protocolsSpecific)
        {
            // The given names are wrapped in a ListCollection. Protocols has no setter, so only
            // this constructor supplies the names.
            protocols = new ListCollection<string>(protocolsSpecific);
        }
    }
}

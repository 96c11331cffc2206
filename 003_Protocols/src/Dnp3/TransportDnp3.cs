/*
 * Holds the data link and transport control values for a DNP3 transport segment, and copies both
 * deeply when cloned.
 */
using System;

namespace Protocols.Dnp3
{
    public class TransportDnp3 : System.ICloneable
    {
        #region Properties
        public DataLinkDnp DataLink { get; set; }
        public BaseData.Dnp.TPControl TransportControl { get; set; }
        #endregion

        #region Constructors
        public TransportDnp3() { }
        public TransportDnp3(DataLinkDnp dataLink)
        {
            this.DataLink = dataLink;
        }

        public TransportDnp3(DataLinkDnp dataLink, BaseData.Dnp.TPControl transportControl)
            : this(dataLink)
        {
            this.TransportControl = transportControl;
        }

        /// <summary>
        /// Makes a deep copy through each property's own Clone, so DataLink and TransportControl
        /// must both be non-null; an object built with the parameterless constructor throws here.
        /// </summary>
        protected TransportDnp3(TransportDnp3 obj)
        {
            this.DataLink = (DataLinkDnp) obj.DataLink.Clone();
            this.TransportControl = (BaseData.Dnp.TPControl) obj.TransportControl.Clone();
        }
        #endregion

        #region interface ICloneable Members

        public object Clone()
        {
            return new TransportDnp3(this);
        }
        #endregion
    }
}

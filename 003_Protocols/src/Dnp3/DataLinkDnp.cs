/*
 * Extends the IEC data link frame with DNP3 16-bit destination and source addresses, which the
 * copy constructor carries into clones, and picks the remote station's address by the frame's
 * direction bit.
 */
using BaseData;
using Protocols.Iec;

namespace Protocols.Dnp3
{
    public class DataLinkDnp : DataLinkIec
    {
        public ushort Destination { get; set; }
        public ushort Source { get; set; }

        public DataLinkDnp()
            : base()
        {
        }

        public DataLinkDnp(Frame frame)
            : base(frame)
        {
        }

        public DataLinkDnp(Frame frame, IecDLControl dlControl)
            : base(frame, dlControl)
        {
        }

        protected DataLinkDnp(DataLinkDnp obj)
            : base(obj)
        {
            Destination = obj.Destination;
            Source = obj.Source;
        }

        public ushort RtuId()
        {
            return DLControl.Dir ? Destination : Source;
        }

        

        /// <summary>
        /// Declared with new rather than override, so Clone called through a DataLinkIec reference
        /// runs the base version instead.
        /// </summary>
        public new object Clone()
        {
            return new DataLinkDnp(this);
        }
    }
}

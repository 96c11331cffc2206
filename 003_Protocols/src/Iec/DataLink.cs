/*
 * Wraps an IEC frame in a link-layer object at three levels: the frame alone, then the link
 * control field, then a numeric link address. Each level's protected copy constructor chains to
 * its base and copies its own members, and each Clone override calls the copy constructor of its
 * own type, so cloning returns an object of the runtime type.
 */
using System;

using BaseData;

namespace Protocols.Iec
{
    public class DataLink : ICloneable
    {
        private Frame frame;

        public Frame Frame
        {
            get { return frame; }
            set { frame = value; }
        }

        public DataLink() {}

        public DataLink(Frame frame)
        {
            Frame = frame;
        }

        protected DataLink(DataLink obj)
        {
            // A null Frame stays null; otherwise the copy holds the result of Frame.Clone, not the
            // source's reference.
            Frame = obj.Frame == null ? null : (Frame) obj.Frame.Clone();
        }

        public virtual Object Clone()
        {
            return new DataLink(this);
        }
    }

    public class DataLinkIec : DataLink
    {
        public IecDLControl DLControl { get; set; }

        public DataLinkIec() { }

        public DataLinkIec(Frame frame) : base(frame) {}

        public DataLinkIec(Frame frame, IecDLControl dlControl) 
            : this(frame)
        {
            DLControl = dlControl;
        }

        protected DataLinkIec(DataLinkIec obj)
            : base(obj)
        {
            // DLControl is treated like Frame: null stays null, otherwise its Clone result is
            // stored.
            DLControl = obj.DLControl == null ? null : (IecDLControl)obj.DLControl.Clone();
        }

        public override Object Clone()
        {
            return new DataLinkIec(this);
        }

    }

    public class DataLinkIec101 : DataLinkIec
    {
        public UInt32 Address { get; set; }

        public DataLinkIec101() { }

        public DataLinkIec101(Frame frame) : base(frame) {}

        public DataLinkIec101(Frame frame, IecDLControl dlControl) 
            : base(frame, dlControl) {}

        protected DataLinkIec101(DataLinkIec101 obj)
            : base(obj)
        {
            // Address is a value type, so plain assignment gives the copy its own value.
            Address = obj.Address;
        }

        public override Object Clone()
        {
            return new DataLinkIec101(this);
        }
    }
}

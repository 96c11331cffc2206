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
            // The copy constructor calls Clone on the frame, so a DataLink with a null Frame
            // cannot be cloned and throws here.
            Frame = (Frame) obj.Frame.Clone();
        }

        public Object Clone()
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
            // DLControl is cloned with no null check, so cloning a DataLinkIec built without a
            // control field throws.
            DLControl = (IecDLControl)obj.DLControl.Clone();
        }

        /// <summary>
        /// Clone is hidden with new, not overridden, so the copy type depends on the static type of
        /// the reference it is called through.
        /// </summary>
        public new Object Clone()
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
            // Address is copied after the base constructors have cloned the frame and the control
            // field.
            Address = obj.Address;
        }

        public new Object Clone()
        {
            return new DataLinkIec101(this);
        }
    }
}

/*
 * Holds the data, its length and a caller context for an asynchronous send or receive, so
 * completion handlers get back what the caller passed in. Subclasses add exchange details, and the
 * receive path fills Data lazily.
 */
namespace Protocols.Communication
{
    public class AsynchState
    {
        private object context;
        private object data;
        private int length;

        public AsynchState()
        {
        }

        public AsynchState(object data, int count)
        {
            this.Data = data;
            this.Length = count;
        }

        public AsynchState(object data, int count, object context) : this(data, count)
        {
            this.Context = context;
        }

        /// <summary>
        /// Returns null when Data is not a byte array, such as a ProtocolDataCollection, because of
        /// the as cast.
        /// </summary>
        public byte[] GetDataBuffer()
        {
            return (this.Data as byte[]);
        }

        public object Context
        {
            get
            {
                return this.context;
            }
            set
            {
                this.context = value;
            }
        }

        public object Data
        {
            get
            {
                return this.data;
            }
            set
            {
                this.data = value;
            }
        }

        public int Length
        {
            get
            {
                return this.length;
            }
            set
            {
                this.length = value;
            }
        }
    }
}

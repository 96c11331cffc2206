using System;
using System.Collections.Generic;
using BaseData.Messages;

namespace Protocols.Communication
{
    /// <summary>
    /// The NetStream class is used by the RawetherCover and TcpStream classes to 
    /// store data that is received before the statement has been executing 
    /// and requires that the receiver buffer (or frame buffer) is null (hence receive() 
    /// is not yet called). This means that some data will be missed 
    /// (e.g. overrun in case of serial port). For this reason all received data is 
    /// stored in a list as sort of a (fifo) stream buffer. 
    /// This class provides functions for adding data to and removing data from this list.
    /// </summary>
    class NetStream
    {
        #region Variables
        #endregion

        #region Properties
        /// <summary>
        /// This property is the direction of this trigger and is used to control the 
        /// sending and receiving of messages.
        /// </summary>
        public MessageDirection Direction { get; set; }

        /// <summary>
        /// The Stream property is the list that contains the data read.
        /// </summary>
        List<byte> Stream { get; set; }

        /// <summary>
        /// The Count property is the number of items contained in the Stream.
        /// </summary>
        public int Count { get { return Stream.Count; } }
        #endregion

        #region Construction
        /// <summary>
        /// This default constructor is used to create a NetStream class.
        /// It constructs the private variables.
        /// </summary>
        public NetStream()
        {
            // Construct the class
            Stream = new List<byte>();
        }
        #endregion
        #region Destruction
        #endregion

        #region External Functions
        /// <summary>
        /// The Purge function is used to purge the list. 
        /// </summary>
        public void Purge()
        {
            // Locking on the same instance as AddData and RemoveData keeps a purge from
            // interleaving with a partial copy or append running on another thread.
            lock (this)
            {
                // The Stream is set to idle.
                Direction = MessageDirection.None;

                // The stream is purged. 
                Stream.Clear();
            }
        }
        #endregion
        #region Internal Functions
        /// <summary>
        /// The AddData method is used to add data containted in the 
        /// buffer to the end of the list. This function is called from the 
        /// Receive_Data function.
        /// </summary>
        /// <param name="data">contains the data read</param>
        public void AddData(byte[] data)
        {
            // A null array throws inside AddRange; an empty array leaves the list and Count
            // unchanged.
            lock (this)
            {
                Stream.AddRange(data);
            }
        }

        /// <summary>
        /// The RemoveData function is used to return the requested number of bytes and
        /// remove them from the list. If fewer bytes than requested are available,
        /// null is returned and the list is left unchanged.
        /// </summary>
        /// <param name="count">is the number of bytes to remove from the list.</param>
        public byte[] RemoveData(int count)
        {
            lock (this)
            {
                // A request larger than the buffered count returns null without consuming
                // anything, so the caller can retry once more bytes arrive. A count of zero
                // returns an empty array, and a negative count throws.
                if (count <= Stream.Count)
                {
                    byte[] retval = new byte[count];

                    // The copy must come before RemoveRange. With the lock held, no AddData can
                    // slip in between, so the bytes returned are exactly the ones removed.
                    Stream.CopyTo(0, retval, 0, count);
                    Stream.RemoveRange(0, count);

                    return retval;
                }
                return null;
            }
        }
        #endregion
    }
}

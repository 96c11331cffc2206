/*
 * Builds and parses frames whose user bytes are protected by an 8-bit additive checksum:
 * single-byte Ack and Nack frames, fixed frames carrying AddressSize + 1 bytes, and variable
 * frames whose length byte is written twice. Send wraps the caller's bytes in start, checksum and
 * stop bytes and hands the stream to PortMonitor under LockObject. ParseFrame walks received bytes
 * in the same layout and copies the user bytes into userData. Both directions pass each user byte
 * through Chk8, so the parser recomputes the same sum the sender wrote. When bytes are missing,
 * ParseFrame returns null and reports through moreData how many more it needs.
 */
using System;
using BaseData.Messages;
using BaseData;
using Protocols.Communication;

namespace Protocols.Iec
{
    public class IecFrameType12 : IecFrameType
    {
        /// <summary>
        /// Last byte of every fixed and variable frame; ParseFrame returns null with a FrameError
        /// notification when the byte at that position differs.
        /// </summary>
        private const int IecFrameStop = 0x16;

        private int addressSize;
        public int AddressSize
        {
            get { return addressSize; }
            set { addressSize = value; }
        }

        /// <summary>
        /// AddressSize fixes the fixed-frame shape: Send requires length equal to AddressSize + 1,
        /// and ParseFrame waits for AddressSize + 4 bytes (start, data, checksum, stop).
        /// </summary>
        public IecFrameType12(int addressSize)
        {
            AddressSize = addressSize;
        }

        public override bool Send(FrameType frameType, ProtocolDataCollection dataCollection, int length, object context)
        {
            if (null == dataCollection)
            {
                throw new ArgumentNullException("dataCollection");
            }
            // length must lie in 1..255 and within dataCollection, so it fits in the variable
            // frame's single length byte. The check runs for every frame type, so Ack and Nack
            // callers must still pass a non-empty collection.
            if ((length <= 0) || (length > dataCollection.Count) || (length > 0xFF))
            {
                throw new ArgumentOutOfRangeException("length", "Parameter length must be positive and less that dataCollection length or 255");
            }

            // The checksum starts at zero and only user bytes are added to it, so start, length
            // and stop bytes stay outside the sum.
            byte chk = 0;
            ProtocolDataCollection localStream = new ProtocolDataCollection();

            switch (frameType)
            {
                case FrameType.Ack:
                    localStream.Add(new ProtocolData(0xE5));
                    break;
                case FrameType.Nack:
                    localStream.Add(new ProtocolData(0xA2));
                    break;
                case FrameType.Fixed:
                    // A fixed frame has no length byte, so its size is implied: with AddressSize 2
                    // the caller passes 3 bytes and the stream becomes start, 3 data bytes,
                    // checksum, stop, 6 bytes in all.
                    if (length != AddressSize + 1)
                    {
                        throw new ArgumentOutOfRangeException("length", "Parameter length incorrect value for fixed frame type");
                    }

                    localStream.Add(new ProtocolData(0x10));
                    for (int index = 0; index < length; index++)
                    {
                        StoreProtocolData(localStream, dataCollection[index], ref chk);
                    }
                    localStream.Add(new ProtocolData(chk));
                    localStream.Add(new ProtocolData(IecFrameStop));
                    break;
                case FrameType.Variable:
                    // Variable header is start byte, length twice, start byte again; ParseFrame
                    // rejects a frame whose two length bytes differ or whose fourth byte is not
                    // 0x68.
                    localStream.Add(new ProtocolData(0x68));
                    localStream.Add(new ProtocolData((byte)length));
                    localStream.Add(new ProtocolData((byte)length));
                    localStream.Add(new ProtocolData(0x68));
                    for (int index = 0; index < length; index++)
                    {
                        StoreProtocolData(localStream, dataCollection[index], ref chk);
                    }
                    localStream.Add(new ProtocolData(chk));
                    localStream.Add(new ProtocolData(IecFrameStop));
                    break;
                default:
                    break;
            }

            // The null check and the send both run inside LockObject; the AsynchState carries the
            // caller's collection, length and context with the send rather than the framed stream.
            lock (LockObject)
            {
                if (null != PortMonitor)
                {
                    return (PortMonitor.Send(localStream, localStream.Count, new AsynchState(dataCollection, length, context)));
                }
            }

            // Returns false without sending when no PortMonitor is attached.
            return (false);
        }

        /// <summary>
        /// This frame type has no settable parameters; every name returns false.
        /// </summary>
        public override bool SetParameter(string parameter, object value)
        {
            return false;
        }

        /// <summary>
        /// Returns a Frame once frameData holds a whole frame, or null otherwise. Once handled is
        /// true, no branch here writes moreData or raises a notification, so only the first
        /// conclusion reached is reported.
        /// </summary>
        protected override Frame ParseFrame(ProtocolDataCollection userData, ProtocolDataCollection frameData, 
            VelroNex startTime, VelroNex endTime, ref int moreData, ref bool handled)
        {
            Frame frame = new Frame(frameData);
            int index = 0;
            byte chk = 0;            

            if (frameData.Count < 1)
            {
                if (false == handled)
                {
                    handled = true;
                    // moreData is the number of bytes still missing, here 1 because the buffer is
                    // empty.
                    moreData = 1 - frameData.Count;
                }
                return (null);
            }
            // The leading byte itself is cast to FrameType, so its numeric value chooses the case;
            // a value matching no case returns null without a notification.
            FrameType frameType = (FrameType)(frameData[index++].WordData);
            frame.FrameType = frameType;
            switch (frameType)
            {
                // Ack and Nack carry no payload; userData receives 0x00 for Ack and 0x01 for Nack
                // so the caller can tell them apart from the data alone.
                case FrameType.Ack:
                    userData.Add(new ProtocolData(0x00));
                    break;
                case FrameType.Nack:
                    userData.Add(new ProtocolData(0x01));
                    break;
                case FrameType.Fixed:
                    // Fixed frames need AddressSize + 4 bytes; with AddressSize 1 and 3 bytes
                    // received, moreData becomes 2.
                    if (frameData.Count < AddressSize + 4)
                    {
                        if (false == handled)
                        {
                            handled = true;
                            moreData = AddressSize + 4 - frameData.Count;
                        }
                        return (null);
                    }

                    frame.Length = (byte)(AddressSize + 1);
                    for (int i = 0; i < frame.Length; i++)
                    {
                        userData.Add(RetrieveProtocolData(frameData, index++, ref chk));
                    }
                    // A checksum mismatch only flags the frame as in error; the frame is still
                    // returned with its user bytes.
                    if (CheckChk8(frameData, index++, ref chk) == false)
                    {
                        frame.Error = true;
                    }
                    // A wrong stop byte is treated as a framing failure: null is returned, unlike
                    // a checksum mismatch.
                    if ((byte)frameData[index++].WordData != IecFrameStop)
                    {
                        if (false == handled)
                        {
                            handled = true;
                            RaiseNotification(this, new NotifyEventArgs(NotificationType.FrameError, frameData));
                        }
                        return (null);
                    }
                    break;
                case FrameType.Variable:
                    // The first four bytes hold both length copies and the second start byte, so
                    // all four must arrive before the header can be checked.
                    if (frameData.Count < 4)
                    {
                        if (false == handled)
                        {
                            handled = true;
                            moreData = 4 - frameData.Count;
                        }
                        return (null);
                    }

                    frame.Length = (byte)frameData[index++].WordData;
                    // Both length copies must agree; otherwise a FrameError is raised and nothing
                    // is returned.
                    if (frame.Length != ((byte)frameData[index++].WordData))
                    {
                        if (false == handled)
                        {
                            handled = true;
                            RaiseNotification(this, new NotifyEventArgs(NotificationType.FrameError, frameData));
                        }
                        return (null);
                    }
                    if ((byte)frameData[index++].WordData != 0x68)
                    {
                        if (false == handled)
                        {
                            handled = true;
                            RaiseNotification(this, new NotifyEventArgs(NotificationType.FrameError, frameData));
                        }
                        return (null); 
                    }
                    // The whole frame is length + 6 bytes: four header bytes, the user bytes,
                    // checksum and stop. For length 3 and a 7-byte buffer, moreData becomes 2.
                    if (frameData.Count < frame.Length + 6)
                    {
                        if (false == handled)
                        {
                            handled = true;
                            moreData = frame.Length + 6 - frameData.Count;
                        }
                        return (null);
                    }
                    for (int i = 0; i < frame.Length; i++)
                    {
                        userData.Add(RetrieveProtocolData(frameData, index++, ref chk));
                    }
                    if (CheckChk8(frameData, index++, ref chk) == false)
                    {
                        frame.Error = true;
                    }
                    if ((byte)frameData[index++].WordData != IecFrameStop)
                    {
                        if (false == handled)
                        {
                            handled = true;
                            RaiseNotification(this, new NotifyEventArgs(NotificationType.FrameError, frameData));
                        }
                        return (null);
                    }

                    break;
                default:
                    return (null);
            }      

            return (frame);
        }

        /// <summary>
        /// Appends the byte and folds it into the running checksum in one step, so Send cannot add
        /// a user byte without summing it.
        /// </summary>
        private static void StoreProtocolData(ProtocolDataCollection dataCollection, ProtocolData protocolData, ref byte chk)
        {
            dataCollection.Add(protocolData);
            chk = Chk8((byte)protocolData.WordData, chk);
        }

        /// <summary>
        /// Reading counterpart of StoreProtocolData: returns the element at index and adds it to
        /// chk, keeping the parse sum in step with the send sum.
        /// </summary>
        private static ProtocolData RetrieveProtocolData(ProtocolDataCollection dataCollection, int index, ref byte chk)
        {
            ProtocolData protocolData = dataCollection[index];
            chk = Chk8((byte)protocolData.WordData, chk);
            return (protocolData);
        }

        /// <summary>
        /// Marks the checksum element with SecurityWord, and also with Security when it differs
        /// from chk. chk is reset to zero in both outcomes, ready for the next frame.
        /// </summary>
        private static bool CheckChk8(ProtocolDataCollection dataCollection, int index, ref byte chk)
        {
            dataCollection[index].WordStatus |= WordStatus.SecurityWord;
            if ((byte)dataCollection[index].WordData != chk)
            {
                dataCollection[index].WordStatus |= WordStatus.Security;
                chk = 0x00;
                return (false);
            }
            chk = 0x00;
            return (true);
        }

        /// <summary>
        /// Plain sum modulo 256: the byte cast drops carries, so 0x80 + 0x90 gives 0x10.
        /// </summary>
        private static byte Chk8(byte value, byte chk)
        {
            return ((byte)(chk + value));
        }
    }
}

/*
 * Reads Ethernet packets from a Rawether adapter through a chain of asynchronous requests and
 * reports each one through PacketReceived. The constructor starts a dedicated thread that blocks
 * on an AutoResetEvent. BeginRead signals it to post one BeginGetPacket, and each completion in
 * ReadPacketComplete raises the event and then posts the next read. EndRead sets Exit, signals the
 * same event and joins the thread.
 */
using System;
using PcaUsa.Ethernet;
using PcaUsa.Rawether;
using PcaUsa.Rawether.Adapters;
using PcaUsa.Rawether.Exceptions;
using System.Threading;

namespace Protocols.Communication
{
    class RawetherCover
    {
        #region Filter
        #endregion

        #region Internal Data

        #endregion

        #region Properties



        private int ReadCount { get; set; }

        private AdapterObject adapter;
        private AdapterObject Adapter
        {
            get { return adapter; }
            set { adapter = value; }
        }

        /// <summary>
        /// Built once in the constructor, so every BeginGetPacket, whether posted from the thread
        /// or from the callback, reuses the same delegate.
        /// </summary>
        private AsyncCallback readCallback;
        private AsyncCallback ReadCallback
        {
            get { return readCallback; }
            set { readCallback = value; }
        }

        private Thread rawetherThread;
        private Thread RawetherThread
        {
            get { return rawetherThread; }
            set { rawetherThread = value; }
        }

        /// <summary>
        /// Each Set releases one WaitOne, and several Sets made before the thread waits collapse
        /// into a single wake-up.
        /// </summary>
        private AutoResetEvent rawetherThreadEvent;
        private AutoResetEvent RawetherThreadEvent
        {
            get { return rawetherThreadEvent; }
            set { rawetherThreadEvent = value; }
        }

        private bool exit;
        private bool Exit
        {
            get { return exit; }
            set { exit = value; }
        }
        #endregion

        #region Event Handlers
        public event EventHandler<PacketEventArgs> PacketReceived;
        #endregion

        #region Construction
        /// <summary>
        /// The thread starts at once but posts no read until BeginRead or EndRead signals it.
        /// </summary>
        public RawetherCover(AdapterObject adapter)
        {
            Adapter = adapter;
            ReadCallback = new AsyncCallback(ReadPacketComplete);
            RawetherThreadEvent = new AutoResetEvent(false);
            RawetherThread = new Thread(RawetherThreadProc);
            RawetherThread.Start();
        }
        #endregion

        #region Destruction
        #endregion

        #region External Functions
        public void BeginRead()
        {
            rawetherThreadEvent.Set();
        }

        /// <summary>
        /// Exit is set before the signal so the woken thread breaks out instead of posting another
        /// read; Join then blocks the caller until the thread has returned.
        /// </summary>
        public void EndRead()
        {
            Exit = true;
            rawetherThreadEvent.Set();
            rawetherThread.Join();
        }

        #endregion

        #region Internal Functions
        private void ReadPacketComplete(IAsyncResult ar)
        {
            try
            {
                if (Adapter != null && Adapter.IsOpen)
                {
                    EthernetPacket packet =
                        (EthernetPacket)Adapter.EndGetPacket(ar);

                    // A null or empty packet ends the chain, and no further read is posted until
                    // BeginRead is called again.
                    if (packet != null && packet.TotalLength > 0)
                    {
                        if (PacketReceived != null)
                        {
                            PacketReceived(this, new PacketEventArgs(packet, null));
                        }

                        // The next read is posted only after the handlers return, so the next
                        // packet is not requested until the current one has been handled.
                        Adapter.BeginGetPacket(ReadCallback, null);
                    }
                }
            }
            catch (AdapterIOException e)
            {
                // The error is only written to the console and no new read is posted, so reading
                // stops.
                System.Console.WriteLine(e.Message);
            }
        }

        private void RawetherThreadProc()
        {
            while (true)
            {
                this.rawetherThreadEvent.WaitOne();

                if (this.Exit == true)
                {
                    break;
                }

                this.Adapter.BeginGetPacket(this.ReadCallback, null);
            }
        }
        #endregion
    }

    /// <summary>
    /// Carries one received packet; RawetherCover always passes a null context.
    /// </summary>
    public class PacketEventArgs : EventArgs
    {
        #region Variables
        #endregion

        #region Properties
        private EthernetPacket packet;
        public EthernetPacket Packet
        {
            get { return packet; }
            set { packet = value; }
        }

        private object context;
        public object Context
        {
            get { return context; }
            set { context = value; }
        }
        #endregion

        #region Construction
        public PacketEventArgs(EthernetPacket packet, object context)
        {
            Packet = packet;
            Context = context;
        }
        #endregion
    }
}

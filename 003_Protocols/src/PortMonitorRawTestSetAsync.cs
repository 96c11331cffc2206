/*
 * Translates between bytes and a raw stream of asynchronous serial line bits from a test set. The
 * connect method stores the baud rate, data bits, parity and stop bits and derives RawLength from
 * them before handing off to the base class, so both ConvertRaw overloads must run only after it.
 * The decoder scans for start bits, reads each character and flags parity or framing errors. The
 * encoder writes each byte with the same framing the decoder checks, so the two round-trip.
 */
using System;
using BaseData;

namespace Protocols
{
    public class PortMonitorRawTestSetAsync : PortMonitorRawTestSet
    {
        #region Private Fields

        private uint dataBits;

        private System.IO.Ports.Parity parity;

        private System.IO.Ports.StopBits stopBits;

        /// <summary>
        /// Number of bits in one whole character frame, as computed by CalculateRawLength; the
        /// decoder uses it to tell whether enough bits remain to read a full character.
        /// </summary>
        private uint rawLength;

        #endregion

        #region Protected Properties
        /// <summary>
        /// Gets or sets the data bits.
        /// </summary>
        /// <value>The data bits.</value>
        protected uint DataBits
        {
            get { return this.dataBits; }
            set { this.dataBits = value; }
        }

        /// <summary>
        /// Gets or sets the parity.
        /// </summary>
        /// <value>The parity.</value>
        protected System.IO.Ports.Parity Parity
        {
            get { return this.parity; }
            set { this.parity = value; }
        }

        /// <summary>
        /// Gets or sets the stop bits.
        /// </summary>
        /// <value>The stop bits.</value>
        protected System.IO.Ports.StopBits StopBits
        {
            get { return this.stopBits; }
            set { this.stopBits = value; }
        }

        /// <summary>
        /// Gets or sets the length of the raw.
        /// </summary>
        /// <value>The length of the raw.</value>
        protected uint RawLength
        {
            get { return this.rawLength; }
            set { this.rawLength = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="PortMonitorRawTestSetAsync"/> class.
        /// </summary>
        public PortMonitorRawTestSetAsync()
            : base(false, false)
        {
        }

        /// <summary>
        /// Connects the serial raw async test set.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="rcvDirection">The RCV direction.</param>
        /// <param name="carrier">The carrier.</param>
        /// <param name="baudRate">The baud rate.</param>
        /// <param name="dataBits">The data bits.</param>
        /// <param name="parity">The parity.</param>
        /// <param name="stopBits">The stop bits.</param>
        /// <param name="preXmt">The pre XMT.</param>
        /// <param name="postXmt">The post XMT.</param>
        /// <param name="markFavor">The mark favor.</param>
        /// <param name="squelch">The squelch.</param>
        /// <param name="idle1">The idle1.</param>
        /// <param name="idle2">The idle2.</param>
        /// <returns></returns>
        public override bool ConnectSerialRawAsyncTestSet(string name, BaseData.Messages.MessageDirection rcvDirection, BaseData.CarrierOption carrier, int baudRate, int dataBits, System.IO.Ports.Parity parity, System.IO.Ports.StopBits stopBits, uint preXmt, uint postXmt, MarkFavor markFavor, uint squelch, byte idle1, byte idle2)
        {
            this.BaudRate = (uint)baudRate;
            // The product is scaled by the baud rate per thousand, so preXmt is a count of
            // thousandths of a second turned into bit times: preXmt 10 at 9600 baud gives 10 *
            // 9600 / 1000 = 96 bits. The uint times int product is computed as long, so it does
            // not overflow before the division.
            this.PreXmtBits = (uint)(preXmt * baudRate / 1000);
            this.PostXmtBits = (uint)(postXmt * baudRate / 1000);
            this.MarkFavor = markFavor;
            this.Parity = parity;
            this.DataBits = (uint)dataBits;
            this.StopBits = stopBits;
            // This must follow the three assignments above, because CalculateRawLength reads
            // DataBits, Parity and StopBits.
            this.RawLength = this.CalculateRawLength();
            return base.ConnectSerialRawAsyncTestSet(name, rcvDirection, carrier, baudRate, 
                dataBits, parity, stopBits, preXmt, postXmt, markFavor, squelch, idle1, idle2);
        }
        #endregion

        #region Send/Receive Data
        #region Convert to Raw Data
        /// <summary>
        /// Converts the raw.
        /// </summary>
        /// <param name="bitArray">The bit array.</param>
        /// <param name="position">The position.</param>
        /// <param name="dataCollection">The data collection.</param>
        /// <returns></returns>
        protected override uint ConvertRaw(AseTimestampBitArray bitArray, uint position, ProtocolDataCollection dataCollection)
        {
            ushort startBit = 1;
            ushort parity;
            ushort endBits;
            uint firstPosition = 0;
            // Each pass decodes one character; the loop ends when the bits run out, when no start
            // bit is found, or when the last character is incomplete.
            while (bitArray.CheckOffset(position))
            {
                int idleBits = 0;
                startBit = 1;
                // Idle line bits are 1; this scan consumes them until a 0 start bit appears.
                while (bitArray.CheckOffset(position))
                {
                    startBit = bitArray.GetData0(ref position, 1, ref firstPosition, false);
                    if (startBit == 0)
                    {
                        // Stepping back leaves position on the start bit, so the length check
                        // below counts the whole frame from it.
                        position -= 1;
                        break;
                    }
                    idleBits += 1;
                }
                // The bits ran out while the line was idle, so there is nothing more to decode and
                // the consumed position is returned.
                if (startBit != 0)
                {
                    break;
                }
                // When a partial character is left, position is returned still pointing at its
                // start bit, so a later call with more bits starts from there. Example: RawLength
                // 11, BitCount 100, position 95 leaves 5 bits, fewer than 11, so 95 is returned.
                if (this.RawLength > (bitArray.BitCount - position))
                {
                    return position;
                }
                // This skips the start bit that the idle scan left in place.
                position += 1;
                byte data = (byte)bitArray.GetData0(ref position, this.DataBits, ref firstPosition, false);
                WordStatus status = WordStatus.None;
                switch (this.Parity)
                {
                    case System.IO.Ports.Parity.Even:
                        parity = bitArray.GetData0(ref position, 1, ref firstPosition, false);
                        // XOR with the 0 or 1 parity bit flips bit 0, so the ones count checked is
                        // data plus parity together. An error is flagged when CalculateParity is
                        // true for that sum, which is the same test the encoder uses to choose the
                        // bit it writes.
                        if (PortMonitorRawAsync.CalculateParity((ushort)(data ^ parity)))
                        {
                            status = status | WordStatus.Parity;
                        }
                        break;
                    case System.IO.Ports.Parity.Odd:
                        parity = bitArray.GetData0(ref position, 1, ref firstPosition, false);
                        if (!PortMonitorRawAsync.CalculateParity((ushort)(data ^ parity)))
                        {
                            status = status | WordStatus.Parity;
                        }
                        break;
                    case System.IO.Ports.Parity.Mark:
                        parity = bitArray.GetData0(ref position, 1, ref firstPosition, false);
                        // Mark parity requires the bit to be 1 and Space parity requires it to be
                        // 0. With Parity.None no parity bit is read at all.
                        if (parity == 0)
                        {
                            status = status | WordStatus.Parity;
                        }
                        break;
                    case System.IO.Ports.Parity.Space:
                        parity = bitArray.GetData0(ref position, 1, ref firstPosition, false);
                        if (parity != 0)
                        {
                            status = status | WordStatus.Parity;
                        }
                        break;
                }
                switch (this.StopBits)
                {
                    case System.IO.Ports.StopBits.One:
                    case System.IO.Ports.StopBits.OnePointFive:
                        // One and OnePointFive both read a single stop bit, which must be 1;
                        // anything else sets the Frame flag.
                        endBits = bitArray.GetData0(ref position, 1, ref firstPosition, false);
                        if (endBits != 1)
                        {
                            status = status | WordStatus.Frame;
                        }
                        break;
                    case System.IO.Ports.StopBits.Two:
                        endBits = bitArray.GetData0(ref position, 2, ref firstPosition, false);
                        // Two stop bits are read together as a 2-bit value, and both must be 1,
                        // which gives 3.
                        if (endBits != 3)
                        {
                            status = status | WordStatus.Frame;
                        }
                        break;
                }
                // A character that fails its checks is still added, with its status flags set. The
                // firstPosition value that GetData0 filled through the ref is narrowed to ushort
                // and passed as the word's timestamp.
                dataCollection.Add(new ProtocolData((byte)data, status, (ushort)firstPosition));
            }
            return position;
        }

        /// <summary>
        /// Converts to raw.
        /// </summary>
        /// <param name="bitArray">The bit array.</param>
        /// <param name="position">The position.</param>
        /// <param name="dataCollection">The data collection.</param>
        /// <returns></returns>
        protected override uint ConvertRaw(AseBitArray bitArray, uint position, ProtocolDataCollection dataCollection, int length)
        {
            // Only the first length entries of dataCollection are encoded. position advances
            // through the ref of each SetData0 call.
            for (int i = 0; i < length; i++)
            {
                byte data = (byte)dataCollection[i].WordData;
                //Start bits
                bitArray.SetData0(0, ref position, 1, false);
                //Data
                bitArray.SetData0(data, ref position, this.DataBits, false);
                switch (this.Parity)
                {
                    case System.IO.Ports.Parity.Even:
                        // Even writes 1 when CalculateParity(data) is true, while Odd writes the
                        // opposite, matching the decoder's checks.
                        bitArray.SetData0((ushort)(PortMonitorRawAsync.CalculateParity(data) ? 1 : 0), ref position, 1, false);
                        break;
                    case System.IO.Ports.Parity.Odd:
                        bitArray.SetData0((ushort)(PortMonitorRawAsync.CalculateParity(data) ? 0 : 1), ref position, 1, false);
                        break;
                    case System.IO.Ports.Parity.Mark:
                        bitArray.SetData0(1, ref position, 1, false);
                        break;
                    case System.IO.Ports.Parity.Space:
                        bitArray.SetData0(0, ref position, 1, false);
                        break;
                    default:
                        break;
                }
                switch (this.StopBits)
                {
                    case System.IO.Ports.StopBits.One:
                    case System.IO.Ports.StopBits.OnePointFive:
                        bitArray.SetData0(1, ref position, 1, false);
                        break;
                    case System.IO.Ports.StopBits.Two:
                        // Writing 3 in two bits puts two 1 stop bits on the line.
                        bitArray.SetData0(3, ref position, 2, false);
                        break;
                }
            }
            // The returned position is just past the last bit written, so a caller can keep
            // appending from there.
            return position;
        }

        /// <summary>
        /// Calculates the length of the raw.
        /// </summary>
        /// <returns></returns>
        protected override uint CalculateRawLength()
        {
            // The result depends on the three settings stored by the connect method, so it is only
            // meaningful after they are assigned.
            return PortMonitorRawAsync.AsyncRawLength(this.DataBits, this.Parity, this.StopBits);
        }
        #endregion
        #endregion
    }
}

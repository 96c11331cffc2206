/*
 * Frames bytes as asynchronous serial characters inside raw bit arrays: a 0 start bit, the data
 * bits, an optional parity bit, then stop bits written as 1s. ConnectSerialRawAsync stores the
 * line settings that both ConvertRaw overloads and CalculateRawLength read, so it must run before
 * either conversion. The decoder scans a timestamped bit array for start bits and adds one
 * ProtocolData per complete frame, flagging parity and framing errors. The encoder writes the same
 * frame layout from a collection.
 */
using System.IO.Ports;
using BaseData;

namespace Protocols
{
  //----------------------------------------------------------------------------
  public class PortMonitorRawAsync : PortMonitorRaw
  {
    //--------------------------------------------------------------------------
    private uint dataBits;
    /// <summary>
    /// Line settings stored by ConnectSerialRawAsync and read by both ConvertRaw overloads and
    /// CalculateRawLength.
    /// </summary>
    protected uint DataBits
    {
      get { return dataBits; }
      set { dataBits = value; }
    }

    private Parity parity;
    protected Parity Parity
    {
      get { return parity; }
      set { parity = value; }
    }

    private StopBits stopBits;
    protected StopBits StopBits
    {
      get { return stopBits; }
      set { stopBits = value; }
    }

    //--------------------------------------------------------------------------
    public PortMonitorRawAsync()
      : base(false, false)
    {
    }

    //--------------------------------------------------------------------------
    public override bool ConnectSerialRawAsync(string name,
      BaseData.Messages.MessageDirection rcvDirection, CarrierOption carrier,
      int baudRate, int dataBits, Parity parity, StopBits stopBits,
      uint preXmt, uint postXmt, MarkFavor markFavor, uint squelch,
      byte idle1, byte idle2)
    {
      BaudRate = (uint)baudRate;
      // Converts pre- and post-transmit times from milliseconds to bit counts in 64-bit
      // arithmetic, truncating any remainder; for example, 10 ms at 9600 baud gives 10 * 9600 /
      // 1000 = 96 bits.
      PreXmtBits = (uint)((long)preXmt * baudRate / 1000);
      PostXmtBits = (uint)((long)postXmt * baudRate / 1000);
      MarkFavor = markFavor;
      Parity = parity;
      DataBits = (uint)dataBits;
      StopBits = stopBits;

      return base.ConnectSerialRawAsync(name, rcvDirection, carrier, baudRate,
        dataBits, parity, stopBits, preXmt, postXmt, markFavor, squelch, idle1, idle2);
    }

    //--------------------------------------------------------------------------
    public static uint AsyncRawLength(uint dataBits, Parity parity, StopBits stopBits)
    {
      // Starts at 1 for the start bit; Parity.None and StopBits.None add nothing, and 1.5 stop
      // bits count as one whole bit. For example, 8 data bits with Even parity and One stop bit
      // give 8 + 1 + 1 + 1 = 11.
      uint length = 1;
      switch (parity)
      {
        case Parity.Odd:
        case Parity.Even:
        case Parity.Mark:
        case Parity.Space:
          length++;
          break;
      }

      switch (stopBits)
      {
        case StopBits.One:
        case StopBits.OnePointFive:
          length++;
          break;
        case StopBits.Two:
          length += 2;
          break;
      }

      return (uint)(dataBits + length);
    }

    //---------------------------------------------------------------------------
    public static bool CalculateParity(ushort data)
    {
      bool[] np = new bool[]
      {
        false, true, true, false, true, false, false, true,
        true, false, false, true, false, true, true, false 
      };

      // XOR-folding the word to a byte and then to a nibble keeps the parity of the set-bit count,
      // so the 16-entry table indexed by the final 4-bit value answers for all 16 input bits.
      byte parity = (byte)(AseBitArray.LOByte(data) ^ AseBitArray.HIByte(data));
      parity = (byte)(AseBitArray.LONib(parity) ^
        AseBitArray.HINib(parity));

      return np[parity];
    }
    
    //--------------------------------------------------------------------------
    protected override uint ConvertRaw(AseTimestampBitArray bitArray, 
      uint position, ProtocolDataCollection dataCollection)
    {
      // Frame length from the current settings, used to refuse a start bit whose frame would run
      // past the end of the array.
      uint bitsNeeded = CalculateRawLength();
      // Positions count data bits, so the array is read past each byte's timestamp.
      uint timestamp = 0;

      // Look for transitions to 0.
      while (bitArray.CheckOffset(position))
      {
        // Skips idle 1 bits one at a time; on reading a 0, the position steps back one so it
        // points at the start bit itself.
        int count = 0;
        ushort bit = 1;
        while (bitArray.CheckOffset(position))
        {
          bit = bitArray.GetData0(ref position, 1, ref timestamp, false);
          if (bit == 0)
          {
            position--;
            break;
          }
          count++;
        }

        // With no start bit before the end of the data, the end position is returned.
        if (bit != 0)
          return position;

        // For an incomplete frame, the start bit's position is returned, so those bits are not
        // consumed.
        if (bitsNeeded > (bitArray.BitCount - position))
          return position;

        // Skips the start bit; GetData0 then advances position past each field it reads.
        position++;
        byte data = (byte)bitArray.GetData0(ref position, DataBits, ref timestamp, false);
        
        WordStatus status = WordStatus.None;
        switch (Parity)
        {
          // The received parity bit is XORed into bit 0 of the data, so one CalculateParity call
          // covers both the data and the parity bit; Odd below flags the opposite result.
          case Parity.Even:
          {
            ushort parity = bitArray.GetData0(ref position, 1, ref timestamp, false);
            if (CalculateParity((ushort)(data ^ parity)))
              status |= WordStatus.Parity;
          }
          break;

          case Parity.Odd:
          {
            ushort parity = bitArray.GetData0(ref position, 1, ref timestamp, false);
            if (!CalculateParity((ushort)(data ^ parity)))
              status |= WordStatus.Parity;
          }
          break;

          // Mark and Space need no calculation: the bit must be 1 or 0 respectively.
          case Parity.Mark:
          {
            ushort parity = bitArray.GetData0(ref position, 1, ref timestamp, false);
            if (parity == 0)
              status |= WordStatus.Parity;
          }
          break;

          case Parity.Space:
          {
            ushort parity = bitArray.GetData0(ref position, 1, ref timestamp, false);
            if (parity != 0)
              status |= WordStatus.Parity;
          }
          break;
        }

        // Stop bits must be all 1s: a single bit equal to 1, or two bits read together equal to 3
        // (binary 11). A bad stop field only flags Frame, and the byte is still added.
        switch (StopBits)
        {
          case StopBits.One:
          case StopBits.OnePointFive:
            {
              ushort stop = bitArray.GetData0(ref position, 1, ref timestamp, false);
              if (stop != 1)
                status |= WordStatus.Frame;
            }
            break;

          case StopBits.Two:
            {
              ushort stop = bitArray.GetData0(ref position, 2, ref timestamp, false);
              if (stop!= 3)
                status |= WordStatus.Frame;
            }
            break;
        }

        dataCollection.Add(new ProtocolData(data, status));
      }

      return position;
    }

    //--------------------------------------------------------------------------
    protected override uint ConvertRaw(AseBitArray bitArray, uint position,
      ProtocolDataCollection dataCollection, int length)
    {
      // Encodes the first length entries in order, each as a 0 start bit, DataBits bits of the low
      // byte of WordData, the parity bit and the stop bits. It returns the position where the next
      // frame would begin.
      for (int i = 0; i < length; i++)
      {
        byte data = (byte)(dataCollection[i].WordData);

        bitArray.SetData0((ushort)0, ref position, 1, false);
        bitArray.SetData0((ushort)data, ref position, DataBits, false);
        switch (Parity)
        {
          case Parity.Even:
            // Even writes 1 when CalculateParity(data) is true, and Odd writes the inverse bit.
            bitArray.SetData0((ushort)(CalculateParity((ushort)data) ? 1 : 0), 
              ref position, 1, false);
            break;

          case Parity.Odd:
            bitArray.SetData0((ushort)(CalculateParity((ushort)data) ? 0 : 1), 
              ref position, 1, false);
            break;

          case Parity.Mark:
            bitArray.SetData0((ushort)1, ref position, 1, false);
            break;

          case Parity.Space:
            bitArray.SetData0((ushort)0, ref position, 1, false);
            break;

          case Parity.None:
            break;
        }

        switch (StopBits)
        {
          case StopBits.One:
          case StopBits.OnePointFive:
              // One and 1.5 stop bits both produce a single 1 bit, and Two writes 3 into a 2-bit
              // field, matching the counts in AsyncRawLength.
              bitArray.SetData0((ushort)1, ref position, 1, false);
              break;
          case StopBits.Two:
              bitArray.SetData0((ushort)3, ref position, 2, false);
              break;
        }
      }

      return position;
    }


    //--------------------------------------------------------------------------
    protected override uint CalculateRawLength()
    {
      // Before ConnectSerialRawAsync sets the fields, they hold their defaults (0 data bits,
      // Parity.None, StopBits.None), which gives a length of 1.
      return AsyncRawLength(DataBits, Parity, StopBits);
    }
  }
}

namespace Protocols.Iec;

using BaseData;
using BaseData.Iec104;

/// <summary>
/// This is the IEC 60870-5-104 DataLink Class
/// </summary>
public class DataLinkIec104 : DataLink
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DataLinkIec104"/> class.
    /// </summary>
    public DataLinkIec104() : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DataLinkIec104"/> class.
    /// </summary>
    /// <param name="frame">A frame associated with the data link</param>
    public DataLinkIec104(Frame frame) : base(frame)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DataLinkIec104"/> class.
    /// </summary>
    /// <param name="frame">Frame associated with the data link</param>
    /// <param name="control">Control value from the received frame</param>
    public DataLinkIec104(Frame frame, uint control)
        : base(frame)
    {
        // The received control value is stored whole: NS in the low word and NR in the high one.
        Control = control;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DataLinkIec104"/> class.
    /// </summary>
    /// <param name="obj">A DataLinkIec104 object that is being cloned</param>
    protected DataLinkIec104(DataLinkIec104 obj) : base(obj)
    {
        Control = obj.Control;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// 16-bit control field
    /// </summary>
    public uint Control { get; set; }

    /// <summary>
    /// Gets the type of control (I-format, S-format, or U-format) from the uint Control (16-bits).
    /// </summary>
    public ControlFormat ControlType
    {
        get
        {
            // Bit 0 clear means an I-format frame; with bit 0 set, bit 1 tells U-format (set)
            // apart from S-format (clear). For example, 0x07 is U-format and 0x01 is S-format.
            if ((Control & (uint)1) == 0)
            {
                return ControlFormat.IFormat;
            }

            if ((Control & (uint)2) != 0)
            {
                return ControlFormat.UFormat;
            }

            return ControlFormat.SFormat;
        }
    }

    /// <summary>
    /// Gets the NS field from the uint Control (16-bits).
    /// </summary>
    public ushort NS
    {
        // The send sequence number sits in the low word above bit 0. For example, a low word of
        // 0x000A gives NS = 5.
        get { return (ushort)(AseBitArray.LOWord(Control) >> 1); }
    }

    /// <summary>
    /// Gets the NR field from the uint Control (16-bits).
    /// </summary>
    public ushort NR
    {
        // The receive sequence number is taken the same way from the high word, shifted right past
        // its own bit 0.
        get { return (ushort)(AseBitArray.HIWord(Control) >> 1); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether StartDTAct flag is on.
    /// </summary>
    public bool StartDTAct
    {
        // StartDTAct is bit 2 (0x04), StartDTCon is bit 3, and the following flags use bits 4 to 7
        // in the same order.
        get { return (Control & 0x04u) == 0x04u; }
        set
        {
            // Each setter clears its single bit before it may set it again, so assigning false
            // leaves the other U-format function bits as they were.
            Control &= 0xFBu;
            if (value)
            {
                Control |= 0x04u;
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether StartDTCon flag is on.
    /// </summary>
    public bool StartDTCon
    {
        get { return (Control & 0x08u) == 0x08u; }
        set
        {
            Control &= 0xF7u;
            if (value)
            {
                Control |= 0x08u;
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether StopDTAct flag is on.
    /// </summary>
    public bool StopDTAct
    {
        get { return (Control & 0x10u) == 0x10u; }
        set
        {
            Control &= 0xEFu;
            if (value)
            {
                Control |= 0x10u;
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether StopDTCon flag is on.
    /// </summary>
    public bool StopDTCon
    {
        get { return (Control & 0x20u) == 0x20u; }
        set
        {
            Control &= 0xDFu;
            if (value)
            {
                Control |= 0x20u;
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether TestFRAct flag is on.
    /// </summary>
    public bool TestFRAct
    {
        get { return (Control & 0x40u) == 0x40u; }
        set
        {
            Control &= 0xBFu;
            if (value)
            {
                Control |= 0x40u;
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether TestFRCon flag is on.
    /// </summary>
    public bool TestFRCon
    {
        get { return (Control & 0x80u) == 0x80u; }
        set
        {
            Control &= 0x7Fu;
            if (value)
            {
                Control |= 0x80u;
            }
        }
    }
    #endregion Properties

    #region IClonable Interface

    /// <summary>
    /// Copies the current object to an object of type DataLinkIec104.
    /// </summary>
    /// <returns>returns a DataLinkIec104 object</returns>
    public override object Clone()
    {
        return new DataLinkIec104(this);
    }
    #endregion IClonable Interface
}

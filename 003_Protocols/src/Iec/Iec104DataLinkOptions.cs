namespace Protocols.Iec;

/// <summary>
/// IEC 60870-5-104 Data Link Options
/// </summary>
public class Iec104DataLinkOptions : IecDataLinkOptions
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Iec104DataLinkOptions"/> class.
    /// </summary>
    public Iec104DataLinkOptions()
    {
        // Without arguments, the timers are T1 = 15, T2 = 10 and T3 = 30, with K = 12
        // unacknowledged frames allowed before sending stops and an acknowledgement after W = 8
        // received frames.
        T1 = 15;
        T2 = 10;
        T3 = 30;
        K = 12;
        W = 8;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Iec104DataLinkOptions"/> class.
    /// </summary>
    /// <param name="stationType">Station type</param>
    /// <param name="monitor">Monitoring state</param>
    /// <param name="responseTimeout">amount of time to wait for ack or nak</param>
    /// <param name="t1">Sets time out of send or test APDU</param>
    /// <param name="t2">Sets maximum time for acknowledging APDU</param>
    /// <param name="t3">Sets time out when no messages are sent or received</param>
    /// <param name="k">Sets the maximum number of un-acknowledged APDU the module can have</param>
    /// <param name="w">Sets the number of APDU received before acknowledging</param>
    public Iec104DataLinkOptions(StationType stationType, bool monitor, long responseTimeout, ushort t1, ushort t2, ushort t3, ushort k, ushort w) : base(stationType, monitor, true, true, responseTimeout)
    {
        // Direction is true only for a primary station and false for any other station type.
        Direction = this.StationType == StationType.Primary;
        // The values are stored exactly as given, with no check on their range or on how K relates
        // to W.
        T1 = t1;
        T2 = t2;
        T3 = t3;
        K = k;
        W = w;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets or sets timeout of send or test APDU
    /// </summary>
    public ushort T1 { get; set; }

    /// <summary>
    /// Gets or sets maximum time for acknowledging APDU
    /// </summary>
    public ushort T2 { get; set; }

    /// <summary>
    /// Gets or sets timeout when no messages are sent or received
    /// </summary>
    public ushort T3 { get; set; }

    /// <summary>
    /// Gets or sets maximum number of un-acknowledged APDU the module can have
    /// </summary>
    public ushort K { get; set; }

    /// <summary>
    /// Gets or sets number of APDU received before acknowledging
    /// </summary>
    public ushort W { get; set; }
    #endregion Properties
}

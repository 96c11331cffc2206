/*
 * Enumerates element kinds numbered 0 to 28 without gaps, with None at zero and Unknown last.
 * Several kinds have X-prefixed or Out-suffixed counterparts, such as Analog, XAnalog and
 * AnalogOut.
 */
namespace BaseData.Messages
{
    public enum ElementType
    {
        None = 0,
        Constant = 1,
        Data = 2,
        Analog = 3,
        Digital = 4,
        Pulse = 5,
        XAnalog = 6,
        XDigital = 7,
        XPulse = 8,
        Points = 9,
        Exception = 10,
        Optional = 11,
        NoSecurity = 12,
        Block = 13,
        Repeat = 14,
        FillIn = 15,
        OptionId = 16,
        Mcd = 17,
        XMcd = 18,
        Link = 19,
        DigitalOut = 20,
        AnalogOut = 21,
        PulseOut = 22,
        DateTime = 23,
        TimeDelay = 24,
        DeadBand = 25,
        Soe = 26,
        XDeadBand = 27,
        Unknown = 28
    }
}

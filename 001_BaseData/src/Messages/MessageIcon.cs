/*
 * Enumerates icon kinds numbered 0 to 19, with Default at zero. Some control kinds have Sbo, Exe
 * or freeze variants, such as DigitalCtl, DigitalCtlSbo and DigitalCtlExe.
 */
namespace BaseData.Messages
{
    public enum MessageIcon
    {
        Default = 0,
        Scan = 1,
        Analog = 2,
        Digital = 3,
        Pulse = 4,
        AnalogCtl = 5,
        DigitalCtl = 6,
        PulseCtl = 7,
        Clock = 8,
        SoeLog = 9,
        DigitalCtlSbo = 10,
        AnalogCtlSbo = 11,
        File = 12,
        XmlFile = 13,
        PulseCtlFrz = 14,
        PulseCtlFrzClr = 15,
        DigitalCtlExe = 16,
        AnalogCtlExe = 17,
        RaiseLower = 18,
        Key = 19
    }
}

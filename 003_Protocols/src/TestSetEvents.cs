/*
 * Event codes run from 1 to 9, with UsbLastEventType set to 10 after the last of them; no value is
 * 0.
 */
namespace Protocols
{
    enum TestSetEvents : int
    {
        RcvData = 1,
        XmtData = 2,
        XmtLastData = 3,
        ModemChange = 4,
        UsbReset = 5,
        UsbXmtError = 6,
        UsbRcvParityError = 7,
        UsbRcvFrameError = 8,
        UsbRcvSdlcEof = 9,
        UsbLastEventType = 10,
    }
}

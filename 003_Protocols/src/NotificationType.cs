/*
 * Kinds of notification, numbered 0 to 9; these are not flags, so each value stands alone.
 */
namespace Protocols
{
    public enum NotificationType : int
    {
        PinChanged = 0,
        FrameError = 1,
        InvalidResponse = 2,
        InvalidRequest = 3,
        Message = 4,
        Timeout = 5,
        Connect = 6,
        Disconnect = 7,
        Error = 8,
        ErrorMessage = 9,
    }
}

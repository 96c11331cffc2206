/*
 * Enumerates display modes numbered 0 to 16, such as decimal, octal, hex, ASCII, BCD, binary and
 * float, with Default at zero.
 */
namespace BaseData.Messages
{
    public enum ElementDisplay
    {
        Default = 0,
        Decimal = 1,
        Octal = 2,
        Hex = 3,
        Ascii = 4,
        Percent = 5,
        Bcd = 6,
        Digital = 7,
        Digital1 = 8,
        Digital2 = 9,
        Reserved = 10,
        Binary = 11,
        None = 12,
        Tenths = 13,
        Positive = 14,
        VoltsMA = 15,
        Float = 16
    }
}

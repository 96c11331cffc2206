/*
 * Numeric codes for the I, S and U frame formats of IEC 60870-5-104 control fields.
 */
namespace BaseData.Iec104
{
    public enum ControlFormat
    {
        IFormat = 0x00,
        SFormat = 0x01,
        UFormat = 0x03,
    }
}

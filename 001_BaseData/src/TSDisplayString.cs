/*
 * Format picks a text for an AseTypeData by its kind of data and then by the display format.
 * ConvertValue stores the last text so that ToString gives it again. ConvertString goes the other
 * way and tries, in order: quoted text, the prefixed radix forms, then decimal long, ulong and
 * double.
 */
using System;
using System.Globalization;
using System.Text;

namespace BaseData
{
    /// <summary>
    /// Turns a point value into the text of a display format, and text back into a value. The
    /// text read back is decimal ("-12", "1.5"), hexadecimal ("0x1F"), octal ("0o17"), binary
    /// ("0b101") or quoted ASCII ("'AB'").
    /// </summary>
    public class TSDisplayString
    {
        /// <summary>
        /// Starts empty, so ToString before any conversion gives empty text.
        /// </summary>
        private string text = string.Empty;

        public string ConvertValue(AseTypeData value)
        {
            return ConvertValue(value, DisplayFormat.Default);
        }

        public string ConvertValue(AseTypeData value, DisplayFormat format)
        {
            text = Format(value, format);
            return text;
        }

        public override string ToString()
        {
            return text;
        }

        private static string Format(AseTypeData value, DisplayFormat format)
        {
            // A missing value, or a value with no data, shows as empty text whatever the format.
            if (value == null || value.Data == null)
                return string.Empty;
            object data = value.Data;
            // Text and byte vectors ignore the format: text is returned as it is, and each byte
            // becomes two hex digits, so bytes 0x0A and 0xFF give "0AFF".
            if (data is string)
                return (string)data;
            if (data is ByteVector)
            {
                StringBuilder bytes = new StringBuilder();
                foreach (byte b in ((ByteVector)data).Items)
                    bytes.AppendFormat("{0:X2}", b);
                return bytes.ToString();
            }
            // A DataSize of 1 to 63 limits the bits shown; 0, a negative size or 64 and over shows
            // all 64. For example, a raw 0x1FF with DataSize 8 is cut to 0xFF.
            int bits = value.DataSize > 0 && value.DataSize < 64 ? value.DataSize : 64;
            ulong raw = (ulong)value & (bits == 64 ? ulong.MaxValue : (1UL << bits) - 1);
            switch (format)
            {
                case DisplayFormat.Hex:
                    return "0x" + raw.ToString("X");
                case DisplayFormat.Octal:
                    // Convert.ToString in base 8 or 2 takes a long, so a 64-bit value with its top
                    // bit set is written as the same bit pattern.
                    return "0o" + Convert.ToString((long)raw, 8);
                case DisplayFormat.Binary:
                case DisplayFormat.Digital:
                case DisplayFormat.Dig1:
                    // Binary is padded to the field width so that leading zero bits show: DataSize
                    // 4 and raw 5 give "0b0101". A 64-bit value gets no padding.
                    return "0b" + Convert.ToString((long)raw, 2).PadLeft(bits == 64 ? 1 : bits, '0');
                case DisplayFormat.Dig2:
                    // Pads to an even number of digits and groups them in pairs: DataSize 5 and
                    // raw 5 pad "101" to "000101", giving "00 01 01".
                    string pairs = Convert.ToString((long)raw, 2).PadLeft(((bits + 1) / 2) * 2, '0');
                    StringBuilder dig2 = new StringBuilder();
                    for (int i = 0; i < pairs.Length; i += 2)
                        dig2.Append(i == 0 ? "" : " ").Append(pairs, i, 2);
                    return dig2.ToString();
                case DisplayFormat.Ascii:
                    StringBuilder ascii = new StringBuilder("'");
                    // One character per byte the width covers, high byte first; a byte outside
                    // printable ASCII shows as '.'. DataSize 16 and raw 0x4142 give "'AB'".
                    for (int shift = ((bits + 7) / 8 - 1) * 8; shift >= 0; shift -= 8)
                    {
                        char c = (char)((raw >> shift) & 0xFF);
                        ascii.Append(c < ' ' || c > '~' ? '.' : c);
                    }
                    return ascii.Append('\'').ToString();
                case DisplayFormat.Bcd:
                    // The BCD digits are the hex digits of the raw value, written without a
                    // prefix, so 0x1234 shows as "1234".
                    return raw.ToString("X");
                case DisplayFormat.Positive:
                    return raw.ToString(CultureInfo.InvariantCulture);
                case DisplayFormat.Tenths:
                    // Tenths, Percent and Float use the value's double conversion, not the masked
                    // raw bits; Tenths of 125 shows "12.5".
                    return ((double)value / 10.0).ToString("0.0", CultureInfo.InvariantCulture);
                case DisplayFormat.Percent:
                    return ((double)value).ToString(CultureInfo.InvariantCulture) + "%";
                case DisplayFormat.Float:
                    return ((double)value).ToString("R", CultureInfo.InvariantCulture);
                case DisplayFormat.None:
                case DisplayFormat.NotUsed:
                    return string.Empty;
                // A double or ulong is written as itself; anything else is written through its
                // long conversion, in invariant culture.
                default:
                    if (data is double)
                        return ((double)data).ToString(CultureInfo.InvariantCulture);
                    if (data is ulong)
                        return ((ulong)data).ToString(CultureInfo.InvariantCulture);
                    return ((long)value).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Reads a value written in one of the forms above; any other text gives null.
        /// </summary>
        public static AseTypeData ConvertString(string text)
        {
            if (text == null)
                return null;
            string s = text.Trim();
            try
            {
                // Quoted text becomes a string value of the characters between the quotes, so
                // "'AB'" gives "AB".
                if (s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'')
                    return new AseTypeData(s.Substring(1, s.Length - 2));
                string lower = s.ToLowerInvariant();
                // The prefix test ignores case, and Convert.ToUInt64 accepts hex digits in either
                // case. The 64-bit pattern is cast to long, so "0xFFFFFFFFFFFFFFFF" gives -1. A
                // bare "0x" fails the length test and ends in the decimal tries below.
                if (lower.StartsWith("0x") && s.Length > 2)
                    return new AseTypeData((long)Convert.ToUInt64(s.Substring(2), 16));
                if (lower.StartsWith("0o") && s.Length > 2)
                    return new AseTypeData((long)Convert.ToUInt64(s.Substring(2), 8));
                if (lower.StartsWith("0b") && s.Length > 2)
                    return new AseTypeData((long)Convert.ToUInt64(s.Substring(2), 2));
            }
            catch (FormatException)
            {
                // Bad digits, or more than 64 bits, give null instead of an exception.
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
            long l;
            // Only a leading sign is allowed: no decimal point and no group separators. "-12"
            // gives a 64-bit long value.
            if (long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
                return new AseTypeData(l, 64);
            ulong u;
            // Reached for unsigned text above long.MaxValue, such as "18446744073709551615";
            // NumberStyles.None rejects any sign.
            if (ulong.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out u))
                return new AseTypeData(u);
            double d;
            // Text with a decimal point or an exponent, such as "1.5" or "1e3", becomes a double.
            // "1,5" fails here and gives null.
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return new AseTypeData(d);
            return null;
        }
    }
}

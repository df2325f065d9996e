/*
 * Converts a typed setting value into a lowercase hex string of its bytes and back again, with
 * EBaseType choosing the byte width and conversion. GetValueFromString reads what
 * GetStringFromValueByType writes when both are given the same type.
 */
using ModuleConfigurator.Interfaces.Configurations;
using System;
using System.Linq;
using System.Text;
using System.Globalization;

namespace ModuleConfigurator.Storage
{
    public static class BytesStringParser
    {
        public static string GetStringFromValueByType(EBaseType baseType, object value)
        {
            // A null value is stored as an empty string, which GetValueFromString turns back into
            // null, or into an empty string for Char.
            if (value == null) return string.Empty;
            var sBytes = new StringBuilder();
            byte[] bBytes;
            switch (baseType)
            {
                case EBaseType.Float:
                    bBytes = BitConverter.GetBytes(Convert.ToSingle(value));
                    break;
                case EBaseType.Ulong:
                    // Ulong is written as four bytes through UInt32, and Long below as four
                    // through Int32; Byte64 takes eight.
                    bBytes = BitConverter.GetBytes(Convert.ToUInt32(value));
                    break;
                case EBaseType.Long:
                    bBytes = BitConverter.GetBytes(Convert.ToInt32(value));
                    break;
                case EBaseType.Ushort:
                    bBytes = BitConverter.GetBytes(Convert.ToUInt16(value));
                    break;
                case EBaseType.Short:
                    bBytes = BitConverter.GetBytes(Convert.ToInt16(value));
                    break;
                case EBaseType.Byte:
                    // A byte array is stored whole; any other value must convert to one byte, so
                    // 300 makes Convert.ToByte throw.
                    var val = value as byte[];
                    if(val != null)
                    {
                        bBytes = val;
                    }
                    else
                    bBytes = new[] { Convert.ToByte(value) };
                    break;
                case EBaseType.Char:
                    bBytes = Encoding.GetEncoding(1251).GetBytes(value.ToString());
                    break;
                case EBaseType.Byte64:
                    bBytes = BitConverter.GetBytes(Convert.ToUInt64(value));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("baseType", baseType, null);
            }
            // Each byte becomes two lowercase hex digits in BitConverter's order; on a
            // little-endian host Ushort 258 gives bytes 02 01 and so the string 0201.
            foreach (var bByte in bBytes)
                sBytes.Append(bByte.ToString("x2"));
            return sBytes.ToString();
        }

        public static object GetValueFromString(EBaseType baseType, string stringBytes, bool isArray = false)
        {
            if (stringBytes.Length == 0) return baseType == EBaseType.Char ? "" : (object)null;
            // Only whole pairs are read, so an odd-length string drops its last digit; a pair that
            // is not hex makes byte.Parse throw.
            var byteArray = new byte[stringBytes.Length / 2];
            for (int i = 0; i < (stringBytes.Length / 2); i++)
                byteArray[i] = byte.Parse(stringBytes.Substring(2 * i, 2), NumberStyles.AllowHexSpecifier);
            switch (baseType)
            {
                case EBaseType.Float:
                    // Each reader starts at byte 0; extra bytes are ignored, and fewer than the
                    // type's width, such as four for Float, make BitConverter throw.
                    return BitConverter.ToSingle(byteArray, 0);
                case EBaseType.Ulong:
                    return BitConverter.ToUInt32(byteArray, 0);
                case EBaseType.Long:
                    return BitConverter.ToInt32(byteArray, 0);
                case EBaseType.Ushort:
                    return BitConverter.ToUInt16(byteArray, 0);
                case EBaseType.Short:
                    return BitConverter.ToInt16(byteArray, 0);
                case EBaseType.Byte:
                    // A byte array comes back as an array, even of one byte; a single byte as a
                    // byte, mirroring the two UInt8 forms accepted on save.
                    return byteArray.Length == 1 && !isArray ? (object)byteArray[0] : byteArray;
                case EBaseType.Char:
                    // Joins the decoded characters into one string, starting from a null seed that
                    // concatenation treats as empty.
                    return Encoding.GetEncoding(1251).GetChars(byteArray)
                        .Aggregate<char, string>(null, (current, ch) => current + ch);
                case EBaseType.Byte64:
                    return BitConverter.ToUInt64(byteArray, 0);
                default:
                    throw new ArgumentOutOfRangeException("baseType", baseType, null);
            }
        }
    }
}

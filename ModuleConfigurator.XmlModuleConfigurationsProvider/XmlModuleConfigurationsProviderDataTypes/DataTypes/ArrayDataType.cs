/*
 * Treats a fixed run of equal elements as one value. Each element's byte and text conversion is
 * handed to the DataType base at successive offsets, while a Char array is handled as a single
 * string of Length bytes.
 */
using System;
using System.Globalization;
using System.Linq;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.XmlModuleConfigurationsProviderDataTypes.DataTypes
{
    /// <summary>
    /// Length elements of the base type. A Char array is a string; a Byte array is a byte[] whose
    /// text is its bytes in hex separated by spaces ("0A FF 3"); other arrays hold their elements
    /// as text separated by spaces.
    /// </summary>
    public class ArrayDataType : DataType
    {
        public ArrayDataType(EBaseType baseType, ushort length, string guiCell) : base(baseType, guiCell)
        {
            Length = length;
        }

        public ushort Length { get; }

        /// <summary>
        /// This uses the base length of one element, because the override would give the whole
        /// array. For example, a Ushort array of 5 has an ElementLength of 2 and a byte length of
        /// 10.
        /// </summary>
        private int ElementLength => base.GetByteLength();

        public override int GetByteLength()
        {
            return ElementLength * Length;
        }

        public override object DefaultValue(int length, int startIndex)
        {
            // The arguments are not used; a numeric default is a zero-filled array of Length
            // elements.
            return BaseType == EBaseType.Char ? string.Empty : (object)Array.CreateInstance(GetBaseType(), Length);
        }

        public override object FetchValue(byte[] data, int startIndex)
        {
            // Trailing zero bytes of the field are dropped, so a short string padded with NULs
            // reads back without them.
            if (BaseType == EBaseType.Char) return TextEncoding.GetString(data, startIndex, Length).TrimEnd('\0');
            var array = Array.CreateInstance(GetBaseType(), Length);
            for (var i = 0; i < Length; i++)
                array.SetValue(base.FetchValue(data, startIndex + i * ElementLength), i);
            return array;
        }

        public override void CommitValue(object value, byte[] data, int destinationIndex)
        {
            if (value == null) return;
            if (BaseType == EBaseType.Char)
            {
                var bytes = TextEncoding.GetBytes(value.ToString());
                // Clearing first zero-pads a shorter string so no old characters remain; a longer
                // string is cut at Length bytes.
                Array.Clear(data, destinationIndex, Length);
                Array.Copy(bytes, 0, data, destinationIndex, Math.Min(bytes.Length, Length));
                return;
            }
            var array = (Array)value;
            // A shorter array writes only its own elements and leaves the rest of the field as it
            // was; extra elements are not written.
            for (var i = 0; i < Math.Min(array.Length, Length); i++)
                base.CommitValue(array.GetValue(i), data, destinationIndex + i * ElementLength);
        }

        public override string ConvertToString(object oValue, IFormatMeasure formatMeasure)
        {
            if (oValue == null || BaseType == EBaseType.Char) return base.ConvertToString(oValue, formatMeasure);
            // Byte arrays skip the format and show each byte as two hex digits.
            if (oValue is byte[] bytes) return string.Join(" ", bytes.Select(x => x.ToString("X2")));
            return string.Join(" ", ((Array)oValue).Cast<object>().Select(x => base.ConvertToString(x, formatMeasure)));
        }

        /// <summary>
        /// The text must give exactly Length elements (a string at most Length bytes).
        /// </summary>
        public override object Parse(string strValue, IFormatMeasure formatMeasure)
        {
            if (BaseType == EBaseType.Char)
            {
                if (TextEncoding.GetByteCount(strValue) > Length) throw new FormatException("The text is longer than " + Length + " characters.");
                return strValue;
            }
            var items = strValue.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (items.Length != Length) throw new FormatException("The array needs " + Length + " values, not " + items.Length + ".");
            var array = Array.CreateInstance(GetBaseType(), Length);
            for (var i = 0; i < Length; i++)
                array.SetValue(BaseType == EBaseType.Byte ? byte.Parse(items[i], NumberStyles.HexNumber) : base.Parse(items[i], formatMeasure), i);
            return array;
        }
    }
}

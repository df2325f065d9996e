/*
 * Converts a value of one base type in two directions: between register bytes and a boxed CLR
 * value (FetchValue, CommitValue), and between that value and display text (ConvertToString,
 * Parse), applying the format's scaling when a format is given. ToBits and FromBits carry integer
 * and float values as raw bits, so one unsigned number can be narrowed to any base type.
 * ArrayDataType reuses these members for each element at its own offset. The version members do
 * nothing in this class.
 */
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.Linq;
using System.Text;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.XmlModuleConfigurationsProviderDataTypes.DataTypes
{
    /// <summary>
    /// A value of one base type. Register bytes are little-endian (the Modbus layer swaps each
    /// word), Char values are text in code page 1251.
    /// </summary>
    public class DataType : IDataType
    {
        /// <summary>
        /// The encoding is shared by all instances and created once, when the type is first used.
        /// </summary>
        protected static readonly Encoding TextEncoding = GetTextEncoding();

        private readonly string guiCell;

        public DataType(EBaseType baseType) : this(baseType, null)
        {
        }

        public DataType(EBaseType baseType, string guiCell)
        {
            BaseType = baseType;
            this.guiCell = guiCell;
        }

        public EBaseType BaseType { get; }

        /// <summary>
        /// Name of the cell editor plug-in (GuiCell of the layout); empty for the simple cell.
        /// </summary>
        public string CellTypeName => guiCell;

        public virtual void FilterByVersion(IVersion version)
        {
        }

        /// <summary>
        /// This is always true here, and ArrayDataType keeps it, so FirmwareVersionsComparer never
        /// lists a parameter of either type as changed.
        /// </summary>
        public virtual bool IsEqualByVersion(IVersion version1, IVersion version2)
        {
            return true;
        }

        /// <summary>
        /// Float, Ulong and Long take 4 bytes, Ushort and Short take 2, Byte64 takes 8, and Char
        /// and every other type take 1.
        /// </summary>
        public virtual int GetByteLength()
        {
            switch (BaseType)
            {
                case EBaseType.Float:
                case EBaseType.Ulong:
                case EBaseType.Long:
                    return 4;
                case EBaseType.Ushort:
                case EBaseType.Short:
                    return 2;
                case EBaseType.Byte64:
                    return 8;
                default:
                    return 1;
            }
        }

        public Type GetBaseType()
        {
            switch (BaseType)
            {
                case EBaseType.Float: return typeof(float);
                case EBaseType.Ulong: return typeof(uint);
                case EBaseType.Long: return typeof(int);
                case EBaseType.Ushort: return typeof(ushort);
                case EBaseType.Short: return typeof(short);
                case EBaseType.Char: return typeof(char);
                case EBaseType.Byte64: return typeof(ulong);
                default: return typeof(byte);
            }
        }

        public TypeCode GetBaseTypeCode()
        {
            return Type.GetTypeCode(GetBaseType());
        }

        /// <summary>
        /// The value is read by reflection from the CLR type's MinValue field, e.g. -32768 for
        /// Short.
        /// </summary>
        public object GetMinValue()
        {
            return GetBaseType().GetField("MinValue").GetValue(null);
        }

        public virtual object DefaultValue(int length, int startIndex)
        {
            // The arguments are not used; FromBits(0) gives the zero of the base type, e.g.
            // (ushort)0.
            return BaseType == EBaseType.Char ? string.Empty : FromBits(0);
        }

        public virtual object FetchValue(byte[] data, int startIndex)
        {
            // The span runs to the end of the array. The readers therefore throw
            // ArgumentOutOfRangeException when fewer bytes than the type's length remain after
            // startIndex.
            var span = data.AsSpan(startIndex);
            switch (BaseType)
            {
                case EBaseType.Float: return BinaryPrimitives.ReadSingleLittleEndian(span);
                case EBaseType.Ulong: return BinaryPrimitives.ReadUInt32LittleEndian(span);
                case EBaseType.Long: return BinaryPrimitives.ReadInt32LittleEndian(span);
                case EBaseType.Ushort: return BinaryPrimitives.ReadUInt16LittleEndian(span);
                case EBaseType.Short: return BinaryPrimitives.ReadInt16LittleEndian(span);
                case EBaseType.Byte64: return BinaryPrimitives.ReadUInt64LittleEndian(span);
                // A zero byte decodes to NUL, which is trimmed to an empty string.
                case EBaseType.Char: return TextEncoding.GetString(data, startIndex, 1).TrimEnd('\0');
                default: return data[startIndex];
            }
        }

        /// <summary>
        /// A null value leaves the bytes as they are.
        /// </summary>
        public virtual void CommitValue(object value, byte[] data, int destinationIndex)
        {
            if (value == null) return;
            var span = data.AsSpan(destinationIndex);
            switch (BaseType)
            {
                case EBaseType.Float: BinaryPrimitives.WriteSingleLittleEndian(span, Convert.ToSingle(value)); break;
                // The cast keeps only the low bits of ToBits. For example, an int 70000 written as
                // Ushort becomes 4464, and -1 becomes 65535.
                case EBaseType.Ulong: BinaryPrimitives.WriteUInt32LittleEndian(span, (uint)ToBits(value)); break;
                case EBaseType.Long: BinaryPrimitives.WriteInt32LittleEndian(span, (int)ToBits(value)); break;
                case EBaseType.Ushort: BinaryPrimitives.WriteUInt16LittleEndian(span, (ushort)ToBits(value)); break;
                case EBaseType.Short: BinaryPrimitives.WriteInt16LittleEndian(span, (short)ToBits(value)); break;
                case EBaseType.Byte64: BinaryPrimitives.WriteUInt64LittleEndian(span, ToBits(value)); break;
                // Appending NUL makes an empty string write a zero byte; for longer text, only the
                // first byte is stored.
                case EBaseType.Char: data[destinationIndex] = TextEncoding.GetBytes(value.ToString() + "\0")[0]; break;
                default: data[destinationIndex] = (byte)ToBits(value); break;
            }
        }

        /// <summary>
        /// Numbers are scaled by the format's coefficients and written with its string format.
        /// </summary>
        public virtual string ConvertToString(object oValue, IFormatMeasure formatMeasure)
        {
            if (oValue == null) return string.Empty;
            if (BaseType == EBaseType.Char || formatMeasure == null) return Convert.ToString(oValue, CultureInfo.CurrentCulture);
            // For example, a raw 250 with Coeff_A 0.1 and StringFormat "0.0" shows as 25.0,
            // written in the current culture.
            return formatMeasure.GetStringValue(formatMeasure.ScaleValue(Convert.ToDouble(oValue)));
        }

        public bool TryParse(string strValue, IFormatMeasure formatMeasure, out object value)
        {
            try
            {
                // Any exception, overflow included, becomes a false result with a null value.
                value = Parse(strValue, formatMeasure);
                return true;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Reverse of ConvertToString: the number is unscaled by the format and rounded to the base
        /// type; a value out of its range throws OverflowException.
        /// </summary>
        public virtual object Parse(string strValue, IFormatMeasure formatMeasure)
        {
            if (BaseType == EBaseType.Char) return strValue;
            var text = strValue.Trim();
            // A 64-bit number is read whole: a double keeps only 53 bits of it.
            if (BaseType == EBaseType.Byte64 && formatMeasure == null && ulong.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var whole)) return whole;
            // The current culture is tried first, then the invariant one, so "1.5" is still read
            // in a culture whose decimal separator is a comma.
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var number) &&
                !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                throw new FormatException("'" + strValue + "' is not a number.");
            // For example, 25.0 typed with Coeff_A 0.1 gives 250 before rounding.
            if (formatMeasure != null) number = formatMeasure.UnScaleValue(number);
            if (BaseType == EBaseType.Float) return (float)number;
            // Halves round away from zero, so 2.5 becomes 3 and -2.5 becomes -3. ChangeType then
            // narrows the value, and 70000 for Ushort throws OverflowException.
            return Convert.ChangeType(Math.Round(number, MidpointRounding.AwayFromZero), GetBaseType(), CultureInfo.InvariantCulture);
        }

        public bool IsEqualsValues(object value1, object value2)
        {
            // Two nulls are equal; a null and a value are not.
            if (value1 == null || value2 == null) return value1 == value2;
            // Arrays match element by element, using Equals on the boxed values.
            if (value1 is Array array1 && value2 is Array array2) return array1.Cast<object>().SequenceEqual(array2.Cast<object>());
            // The text fallback makes values of different CLR types equal when they print alike,
            // e.g. int 5 and ushort 5.
            return Equals(value1, value2) || Convert.ToString(value1, CultureInfo.InvariantCulture) == Convert.ToString(value2, CultureInfo.InvariantCulture);
        }

        public object Clone()
        {
            // A shallow copy is enough because every instance field, including ArrayDataType's
            // Length, is a value or a string.
            return MemberwiseClone();
        }

        /// <summary>
        /// The kind of values the type holds, e.g. "DataType Ushort 2"; paste writes a copied value
        /// only into a parameter whose type gives the same text.
        /// </summary>
        public override string ToString()
        {
            // An array gives text such as "ArrayDataType Ushort 10", so arrays of different
            // lengths do not match.
            return GetType().Name + " " + BaseType + " " + GetByteLength();
        }

        /// <summary>
        /// The value's bits as an unsigned number; signed values are sign-extended.
        /// </summary>
        protected static ulong ToBits(object value)
        {
            switch (value)
            {
                // A float goes through uint so its 32 bits are not sign-extended; for example,
                // 1.0f gives 0x3F800000. A string must be an unsigned integer.
                case float f: return (uint)BitConverter.SingleToInt32Bits(f);
                case ulong u: return u;
                case string s: return ulong.Parse(s, CultureInfo.InvariantCulture);
                default: return unchecked((ulong)Convert.ToInt64(value));
            }
        }

        /// <summary>
        /// A value of the base type from its bits, e.g. 0x1_0005 as Ushort gives 5.
        /// </summary>
        protected object FromBits(ulong bits)
        {
            switch (BaseType)
            {
                // Float reinterprets the low 32 bits, which reverses ToBits for floats.
                case EBaseType.Float: return BitConverter.Int32BitsToSingle((int)bits);
                case EBaseType.Ulong: return (uint)bits;
                case EBaseType.Long: return (int)bits;
                case EBaseType.Ushort: return (ushort)bits;
                case EBaseType.Short: return (short)bits;
                case EBaseType.Byte64: return bits;
                case EBaseType.Char: return TextEncoding.GetString(new[] { (byte)bits });
                default: return (byte)bits;
            }
        }

        private static Encoding GetTextEncoding()
        {
            // Code page 1251 is not built into .NET Core, so its provider is registered before the
            // lookup.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding(1251);
        }
    }
}

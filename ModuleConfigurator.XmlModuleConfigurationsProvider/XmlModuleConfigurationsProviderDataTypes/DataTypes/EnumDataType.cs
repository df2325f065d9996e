using System;
using System.Collections.Generic;
using System.Linq;
using ModuleConfigurator.ConfigurationFirmwareVersionsComparer;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.XmlModuleConfigurationsProviderDataTypes.DataTypes
{
    /// <summary>
    /// Values with captions, optionally a bit field (BitOffset, BitLength) of the base type's
    /// word. The value of a bit field is the field alone; the other bits of the word are kept
    /// when it is written.
    /// </summary>
    public class EnumDataType : DataType
    {
        private readonly List<Tuple<uint, string, IAvailabilityChecker>> values = new List<Tuple<uint, string, IAvailabilityChecker>>();

        /// <summary>
        /// Version the captions are filtered by; null shows all of them.
        /// </summary>
        private double? filterVersion;

        public EnumDataType(EBaseType baseType) : base(baseType)
        {
        }

        public EnumDataType(EBaseType baseType, string guiCell) : base(baseType, guiCell)
        {
        }

        public int? BitOffset { get; set; }

        public int? BitLength { get; set; }

        public string Description { get; set; }

        private bool IsBitField => BitOffset.HasValue && BitLength.HasValue;

        private ulong Mask => BitLength >= 64 ? ulong.MaxValue : (1UL << BitLength.Value) - 1;

        public void Add(uint value, string caption, string firmWareVisibility)
        {
            values.Add(Tuple.Create(value, caption, (IAvailabilityChecker)new AvailabilityChecker(firmWareVisibility)));
        }

        /// <summary>
        /// Keeps all values and only narrows the captions shown, so a later call with another
        /// version brings back the values this one hid.
        /// </summary>
        public override void FilterByVersion(IVersion version)
        {
            filterVersion = version?.Version;
        }

        public override bool IsEqualByVersion(IVersion version1, IVersion version2)
        {
            return GetValues(version1.Version).SequenceEqual(GetValues(version2.Version));
        }

        /// <summary>
        /// The field's value taken out of the whole value, e.g. offset 4 and length 2 of 0x35 give 3.
        /// </summary>
        public object ExtractValue(object value)
        {
            if (value == null || !IsBitField) return value;
            return FromBits((ToBits(value) >> BitOffset.Value) & Mask);
        }

        /// <summary>
        /// The whole value with the field's bits replaced by fieldValue; a null whole value counts as 0.
        /// </summary>
        public object IntroduceValue(object fieldValue, object value)
        {
            if (!IsBitField) return FromBits(ToBits(fieldValue));
            var fieldMask = Mask << BitOffset.Value;
            var bits = value == null ? 0UL : ToBits(value);
            return FromBits((bits & ~fieldMask) | ((ToBits(fieldValue) << BitOffset.Value) & fieldMask));
        }

        public override object FetchValue(byte[] data, int startIndex)
        {
            return ExtractValue(base.FetchValue(data, startIndex));
        }

        public override void CommitValue(object value, byte[] data, int destinationIndex)
        {
            if (value != null && IsBitField)
                value = IntroduceValue(value, base.FetchValue(data, destinationIndex));
            base.CommitValue(value, data, destinationIndex);
        }

        /// <summary>
        /// The caption of the value, or the number when the value has none in the current version.
        /// </summary>
        public override string ConvertToString(object oValue, IFormatMeasure formatMeasure)
        {
            var caption = oValue == null ? null : GetValues(filterVersion).FirstOrDefault(x => ToBits(FromBits(x.Item1)) == ToBits(oValue));
            return caption != null ? caption.Item2 : base.ConvertToString(oValue, formatMeasure);
        }

        public override object Parse(string strValue, IFormatMeasure formatMeasure)
        {
            var caption = GetValues(filterVersion).FirstOrDefault(x => string.Equals(x.Item2, strValue?.Trim(), StringComparison.CurrentCultureIgnoreCase));
            return caption != null ? FromBits(caption.Item1) : base.Parse(strValue, formatMeasure);
        }

        private IEnumerable<Tuple<uint, string, IAvailabilityChecker>> GetValues(double? version)
        {
            return values.Where(x => version == null || x.Item3.Check(version.Value));
        }
    }
}

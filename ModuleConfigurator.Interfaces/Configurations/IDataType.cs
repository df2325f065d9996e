using System;

namespace ModuleConfigurator.Interfaces.Configurations
{
    /// <summary>
    /// Converts between raw device bytes and .NET values, and between values and display strings.
    /// </summary>
    public interface IDataType : ICloneable
    {
        /// <summary>
        /// The element kind this type is built from.
        /// </summary>
        EBaseType BaseType { get; }

        /// <summary>
        /// Возвращает тип ячейки таблицы, исходя из текущего значения.
        /// </summary>
        /// <returns>impl</returns>
        string CellTypeName { get; }

        /// <summary>
        /// Обрезает по версии прошивки, не соответствующие принятой версии параметры.
        /// </summary>
        /// <param name="version">Версия прошивки устройства.</param>
        /// <remarks>impl</remarks>
        void FilterByVersion(IVersion version);

        /// <summary>
        /// Сравнивает два тип данных по версии прошивки.
        /// </summary>
        /// <param name="version1">Версия прошивки первого типа данных.</param>
        /// <param name="version2">Версия прошивки второго типа данных.</param>
        /// <returns>true - истина, если версии совпадают; false - иначе.</returns>
        /// <remarks>impl</remarks>
        bool IsEqualByVersion(IVersion version1, IVersion version2);

        /// <summary>
        /// Возвращает длину типа данных в байтах.
        /// </summary>
        /// <returns>impl</returns>
        int GetByteLength();

        /// <summary>
        /// Возвращает тип (в .net) данных минимальной размерности из тех, которые входят в данный тип.
        /// </summary>
        /// <returns>impl</returns>
        Type GetBaseType();

        /// <summary>
        /// Возвращает объект в .net, который описывает минимальное значение принимаемое типом данных.
        /// </summary>
        /// <returns>impl</returns>
        object GetMinValue();

        /// <summary>
        /// Возвращает значение данных по умолчанию. Соответствующие данные типу.
        /// </summary>
        /// <param name="length">Размер данных.</param>
        /// <param name="startIndex">Индекс смещения данных.</param>
        /// <returns>impl</returns>
        object DefaultValue(int length, int startIndex);

        /// <summary>
        /// Отделяет от всей совокупности данных массив, описывающий данный тип данных.
        /// </summary>
        /// <param name="data">Данные, их которых будут извлечены конкретные значения.</param>
        /// <param name="startIndex">Смещение от начала данных.</param>
        /// <returns>Массив, описывающий данные в терминах конкретного типа данных.</returns>
        /// <remarks>impl</remarks>
        object FetchValue(byte[] data, int startIndex);

        /// <summary>
        /// Записывает в необработанный цельный массив данных - данные, описанные в терминах конкретного типа данных.
        /// </summary>
        /// <param name="value">Данные, описанные в терминах конкретного типа данных.</param>
        /// <param name="data">Необработанный цельный массив данных в который будут записаны данные.</param>
        /// <param name="destinationIndex">Смещение от начала данных.</param>
        /// <remarks>impl</remarks>
        void CommitValue(object value, byte[] data, int destinationIndex);

        /// <summary>
        /// The format applies scaling and the display format.
        /// </summary>
        string ConvertToString(object oValue, IFormatMeasure formatMeasure);

        /// <summary>
        /// Non-throwing variant of Parse that reports failure through its return value.
        /// </summary>
        bool TryParse(string strValue, IFormatMeasure formatMeasure, out object value);

        /// <summary>
        /// Возвращает TypeCode типа данных минимальной размерности из тех, которые входят в данный тип.
        /// </summary>
        /// <returns>impl</returns>
        TypeCode GetBaseTypeCode();

        /// <summary>
        /// Counterpart of ConvertToString. It turns display text back into a typed value.
        /// </summary>
        object Parse(string strValue, IFormatMeasure formatMeasure);

        /// <summary>
        /// Values are compared with the rules of this data type rather than with plain reference
        /// equality.
        /// </summary>
        bool IsEqualsValues(object value1, object value2);
    }
}

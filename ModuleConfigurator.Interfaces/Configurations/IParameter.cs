using System;

namespace ModuleConfigurator.Interfaces.Configurations
{
    /// <summary>
    /// Описывает структуру минимальной единицы данных модуля параметра.
    /// </summary>
    /// 
    public interface IParameter : ICloneable
    {
        /// <summary>
        /// Возвращает имя параметра.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Возвращает тег параметра - уникален.
        /// </summary>
        string Tag { get; }

        /// <summary>
        /// Дополнительное описание.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Структура в памяти устройства, которая описывает положение и размер параметра.
        /// </summary>
        IRegister Register { get; }

        /// <summary>
        /// Возвращает или устанавливает текущее значение параметра в формате диалоговой строки.
        /// </summary>
        /// <remarks>Действие в вызывающим потоке.</remarks>
        string CurrentValueString { get; set; }

        /// <summary>
        /// Возвращает или устанавливает текущее значение параметра.
        /// </summary>
        /// <remarks>Действие в вызывающим потоке.</remarks>
        object CurrentValue { get; set; }

        /// <summary>
        /// Возвращает или устанавливает старое значение параметра.
        /// </summary>
        /// <remarks>Действие в вызывающим потоке.</remarks>
        object ModuleValue { get; set; }

        /// <summary>
        /// Форматирвоание значений перед отображением
        /// </summary>
        IFormatMeasure Format { get; }

        /// <summary>
        /// Данные, действительные для модулей с указанными версиями прошивок.
        /// </summary>
        /// <remarks>Отказывается от автоматического вычисления доступности, в зависимости от типа доступа.</remarks>
        IAvailabilityChecker FirmWareAvailabilityChecker { get; }

        /// <summary>
        /// Возвращает состояние обновления данных параметра.
        /// </summary>
        /// <remarks>Не актуально при установленном CustomizeRefresh!</remarks>
        bool IsRefreshing { get; }

        /// <summary>
        /// Возвращает тип данных параметра. С помощью типа данных интерфейс библиотеки может создавать объект
        /// манипулирующие данными.
        /// </summary>
        IDataType DataType { get; }

        /// <summary>
        /// Возвращает или устанавливает любую информацию, которая её носитель относит к параметру.
        /// </summary>
        /// <remarks>Как правило, можно использовать как хранилище части конфигурации устройства.</remarks>
        string AdditionalInfo { get; }

        /// <summary>
        /// Возвращает родительскую группу параметров.
        /// </summary>
        IParameterGroup ParameterGroup { get; }

        /// <summary>
        /// Тег пути. Уникальный для параметра.
        /// </summary>
        string TagsPath { get; }

        /// <summary>
        /// Возвращает или задает признак того, что запись параметра разрешена только из групп, в которые входит этот параметр
        /// </summary>
        bool IsPrivateWriteAccess { get; }

        /// <summary>
        /// True when the edited value differs from the value read from the module, that is, there
        /// are unsaved changes.
        /// </summary>
        bool ModuleValueIsNotEqualCurrentValue { get; }

        /// <summary>
        /// Name of the separator group the parameter is shown under.
        /// </summary>
        string SeparatorGroupName { get; }

        /// <summary>
        /// When set, the parameter is written as soon as it is edited.
        /// </summary>
        bool ImmediateWrite { get; }

        /// <summary>
        /// A single event covers changes to either value.
        /// </summary>
        event EventHandler<ValueChangedEventArgs> ModuleValueOrCurrentValueChanged;
    }
}

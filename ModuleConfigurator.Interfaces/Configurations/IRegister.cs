using System;

namespace ModuleConfigurator.Interfaces.Configurations
{
    /// <summary>
    /// Структура для указания требуемых для исполнения команды данных с модуля.
    /// </summary>
    public interface IRegister
    {
        /// <summary>
        /// Возникает при изменении содержимого.
        /// </summary>
        event Action<IRegister> ContentChanged;

        /// <summary>
        /// Смещение в массиве
        /// </summary>
        int Address { get; }

        /// <summary>
        /// Controls only how Address is displayed, in hex or decimal.
        /// </summary>
        bool AddressUseHex { get; set; }

        /// <summary>
        /// Количество байт из массива
        /// </summary>
        int Size { get; }

        /// <summary>
        /// Биты, содержащиеся в регистре.
        /// </summary>
        byte[] Content { get; }

        /// <summary>
        /// Тип доступа к регистру.
        /// </summary>
        ERegisterAccessMode AccessMode { get; }

        /// <summary>
        /// Создает копию участка исходного массива данных (в байтах) во внутреннем секторе выделенной памяти.
        /// </summary>
        /// <param name="sourceAddress">Начальное смещение в целевом секторе.</param>
        /// <param name="sourceData">Исходный массив.</param>
        /// <param name="isFinalCopy">Указывает что копирование генерация события ContentChanged.</param>
        void CopyToContent(int sourceAddress, byte[] sourceData, bool isFinalCopy);
    }
}

using System;
namespace ModuleConfigurator.Communicators.CommunicatorBase
{
    /// <summary>
    /// Для работы с источниками данных.
    /// </summary>
    public interface ICommunicatorDataProvider : IDisposable
    {
        /// <summary>
        /// Имя источника данных.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Name of the port or connection to use; the choices come from GetConnectionNames.
        /// </summary>
        string PortName { get; set; }
        /// <summary>
        /// Определяет, подключен ли источник данных.
        /// </summary>
        bool IsConnected { get; }
        /// <summary>
        /// Осуществляет первоначальное подключение или переподключение к источнику данных.
        /// </summary>
        void InitOrReconnect();
        /// <summary>
        /// Выполняет запросную команду и возвращает ответ.
        /// </summary>
        /// <param name="requestCommand">Запросная команда для выполнения</param>
        byte[] ExecuteCommand(ICommunicatorRequest requestCommand);
        /// <summary>
        /// Возвращает список имён источников данных.
        /// </summary>
        string[] GetConnectionNames();
        /// <summary>
        /// Закрывает источник данных.
        /// </summary>
        void Close();
    }
}

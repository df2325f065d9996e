namespace ModuleConfigurator.Interfaces.Configurations
{
    /// <summary>
    /// A button action that writes Code to Register.
    /// </summary>
    public interface IModuleCommand
    {
        /// <summary>
        /// Имя комманды (отображаемое на кнопке).
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Тег, уникально идентифицирующий объект в группе.
        /// </summary>
        string Tag { get; }

        /// <summary>
        /// Имя изображения на кнопке.
        /// </summary>
        string ImageName { get; }

        /// <summary>
        /// Требуется ли для выполнения ком команды исключительный доступ к модулю?
        /// </summary>
        /// <remarks>
        /// Необходимый функционал библиотеки - значит но пока недоступен. (БЕТА-1).
        /// </remarks>
        bool NeedAlarmLock { get; }

        /// <summary>
        /// Видимость кнопки.
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// Значение по умолчанию.
        /// </summary>
        int ResetInterval { get; }

        /// <summary>
        /// Целевой адрес и объем памяти. 
        /// </summary>
        IRegister Register { get; }

        /// <summary>
        /// Код комманды.
        /// </summary>
        object Code { get; set; }

        /// <summary>
        /// Тип данных комманды.
        /// </summary>
        IDataType DataType { get; }

        /// <summary>
        /// Тип, который проверяет совместимость комманды с версией прошивки модуля.
        /// </summary>
        IAvailabilityChecker FirmWareAvailabilityChecker { get; }

        /// <summary>
        /// Тег пути, уникальный для комманды.
        /// </summary>
        string TagsPath { get; }

        /// <summary>
        /// Признак, указывающий на приватность команды. Такая комманда отображается только в группе, 
        /// в которой она определена.
        /// </summary>
        bool IsPrivateVisibleOnly { get; }

        /// <summary>
        /// Необходимы ли подтверждения перед выполнением команды?
        /// </summary>
        /// <remarks>
        /// Должен ли высвечиватся диалог подтверждения, при нажатии на кнопку.
        /// </remarks>
        bool IsRequiresConfirmation { get; }

        /// <summary>
        /// Если это команда чтения, то необходимо ли ее автоматически выполняемую отправку, вызывать OnRead событие
        /// </summary>
        /// <remarks>true, если необходимо вызывать OnRead, false - в противном случае</remarks>
        bool Notify { get; }
    }
}

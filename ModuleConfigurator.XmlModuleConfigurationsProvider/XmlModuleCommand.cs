/*
 * Holds a module command's settings as loaded from the layout and turns its Code into register
 * bytes through the command's data type.
 */
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
    /// <summary>
    /// A module command: writing Code into Register.
    /// </summary>
    public class XmlModuleCommand : IModuleCommand
    {
        public string Name { get; set; }
        public string Tag { get; set; }
        public string ImageName { get; set; }
        public bool NeedAlarmLock { get; set; }
        public bool IsVisible { get; set; }
        public int ResetInterval { get; set; }
        public IRegister Register { get; set; }
        public object Code { get; set; }
        public IDataType DataType { get; set; }
        public IAvailabilityChecker FirmWareAvailabilityChecker { get; set; }
        public string TagsPath { get; set; }
        public bool IsPrivateVisibleOnly { get; set; }
        public bool IsRequiresConfirmation { get; set; }
        public bool Notify { get; set; }

        /// <summary>
        /// Writes Code into the register's content, ready to be sent.
        /// </summary>
        public void CommitCodeToRegister()
        {
            // The value is written from offset 0 of Register.Content, which must hold at least
            // DataType's byte length. With the types in DataType.cs, a null Code leaves the
            // content unchanged.
            DataType.CommitValue(Code, Register.Content, 0);
        }
    }
}

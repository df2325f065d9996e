namespace ModuleConfigurator.Interfaces.Configurations
{
    /// <summary>
    /// Тип базовых элементов данных, из которых создается тип массива
    /// </summary>
    public enum EBaseType : byte
    {
        /// <summary>
        /// Explicit values are set because the type is a byte-sized enum. Do not reorder existing
        /// members.
        /// </summary>
        Float = 0,
        Ulong,
        Long,
        Ushort,
        Short,
        Byte,
        Char,
        Byte64,
        // Kinds the program's parameter analysis tests for; no layout base type and no data type list uses them.
        Bit,
        Empty,
        Enum
    }
}

namespace ModuleConfigurator.Interfaces.Configurations
{
    /// <summary>
    /// Определяет способ логического деления столбцов модуля при делении столбцов по узлам
    /// </summary>
    public enum ESplitColumnsView
    {
        /// <summary>
        /// Автоматически определять способ отображения столбцов. По количеству вложенных в группу групп.
        /// </summary>
        Auto,
        /// <summary>
        /// Отображать как есть, в соответствии со структурой группы. узлы => узлы, подузлы => подузлы.
        /// </summary>
        AsNodes,
        /// <summary>
        /// Отображать как список с узлами. узлы => список. подузлы => узлы. 
        /// </summary>
        AsComboBox
    }
}

using System.Collections.Generic;

namespace ModuleConfigurator.Interfaces
{
    /// <summary>
    /// Интерфейс описывающий данные для сохранения группы.
    /// </summary>
    public interface ISavingGroupInfo
    {
        /// <summary>
        /// Возвращает имя группы.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Возвращает теги параметров группы.
        /// </summary>
        IEnumerable<string> TagPaths { get; }
    }
}

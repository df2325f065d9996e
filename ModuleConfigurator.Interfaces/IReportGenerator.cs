using System.Collections.Generic;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.Interfaces
{
    /// <summary>
    /// Генератор отчетов.
    /// </summary>
    public interface IReportGenerator
    {
        /// <summary>
        /// Формирует отчет по параметрам, которые входят в наборы (разделы).
        /// </summary>
        /// <param name="configuration">Конфигурация модуля.</param>
        /// <param name="groups">Группы параметров модуля.</param>
        /// <returns>Описание состояния операции по формированию отчета.</returns>
        IReportGenerateState Generate(IModuleLayout configuration, IEnumerable<IParameterGroup> groups);
    }
}

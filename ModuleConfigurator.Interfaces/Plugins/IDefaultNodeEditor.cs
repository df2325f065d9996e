using System.Windows.Media;

namespace ModuleConfigurator.Interfaces.Plugins
{
    public interface IDefaultNodeEditor
    {
        /// <summary>
        /// Visual element hosted by the main window.
        /// </summary>
        Visual View { get; }

        /// <summary>
        /// Поочередно выполняет обновление всех юзер-контролов на всех вкладках.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Выполняет обновление всех юзер-контролов у которых атрибут IsRefreshing выставлен. Как для параметра, так и для группы.
        /// Перебирает все юзер-контролы, независимо от вкладки.
        /// </summary>
        void RefreshRefreshingParameters();
    }
}

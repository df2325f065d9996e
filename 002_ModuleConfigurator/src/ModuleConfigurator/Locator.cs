using System;
using System.Collections.Generic;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.ViewModel;

namespace ModuleConfigurator
{
    /// <summary>
    /// Координатор основных клссов.
    /// </summary>
    class Locator
    {
        /// <summary>
        /// Контроллер для отображения сообщений и следующих диалогов,
        /// взаимодействия пользователя с графическим интерфейсом.
        /// </summary>
        static internal IVisualController VisualController { get; set; }

        /// <summary>
        /// Административный элемент, для работы с хранилищем конфигураций.
        /// </summary>
        public static RecentConfigurationsViewModel RecentConfigurationsStorage { get; internal set; }

        /// <summary>
        /// This simply runs openConfig; no confirmation is asked.
        /// </summary>
        public static void OpenConfigurationWithConfirmIfRequired(Action openConfig)
        {
            openConfig();
        }

        internal static object _locker = new object();
        /// <summary>
        /// These are the rights checked by MainViewModel.Init, for example to show the module
        /// debugger check box.
        /// </summary>
        internal static List<EUserRight> UserRights = new List<EUserRight>();
    }
}

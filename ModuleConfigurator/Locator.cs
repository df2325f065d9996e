using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Properties;
using ModuleConfigurator.ViewModel;
using ModuleConfigurator.XmlModuleConfigurationsProvider;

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
        /// A layout whose signature is not valid opens only after the user answers Yes; a signed
        /// layout, or one from a provider without signatures, opens at once.
        /// </summary>
        public static void OpenConfigurationWithConfirmIfRequired(IModuleLayoutInfo info, Action openConfig)
        {
            if (!(info is XmlModuleConfigurationInfo xmlInfo) || xmlInfo.SignatureIsValid)
            {
                openConfig();
                return;
            }

            VisualController.ShowMessageBox(string.Format(Resources.SignatureIsNotValidQuestion, info.Name),
                MessageBoxButton.YesNo, MessageBoxIcon.Question, result =>
                {
                    if (result == DialogResult.Yes)
                        openConfig();
                });
        }

        internal static object _locker = new object();
        /// <summary>
        /// These are the rights checked by MainViewModel.Init, for example to show the module
        /// debugger check box.
        /// </summary>
        internal static List<EUserRight> UserRights = new List<EUserRight>();
    }
}

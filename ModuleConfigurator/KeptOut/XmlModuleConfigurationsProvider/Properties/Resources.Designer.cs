namespace ModuleConfigurator.XmlModuleConfigurationsProvider.Properties {
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически с помощью StronglyTypedResourceBuilder
    // класс через такие средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ModuleConfigurator.XmlModuleConfigurationsProvider.Properties.Resources" +
                            "", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка записи файла {0}.
        ///с содержимым {1}.
        ///Причина: {2}.
        /// </summary>
        internal static string ErrorCachingSetings {
            get {
                return ResourceManager.GetString("ErrorCachingSetings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка записи файла {0}.
        ///с содержимым {1}.
        ///Причина: {2}.
        /// </summary>
        internal static string ErrorCachingSetingsWarning {
            get {
                return ResourceManager.GetString("ErrorCachingSetingsWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно получить доступ к кэшированным настройкам с тэгом {0}.
        ///Причина : {1}.
        /// </summary>
        internal static string ErrorFileExist {
            get {
                return ResourceManager.GetString("ErrorFileExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно получить доступ к кэшу с тэгом {0}.
        ///Причина: {1}.
        /// </summary>
        internal static string ErrorNoPermission {
            get {
                return ResourceManager.GetString("ErrorNoPermission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно получить доступ к директории кэширования.
        ///Причина: {0}.
        /// </summary>
        internal static string ErrorNoPermissionDirectory {
            get {
                return ResourceManager.GetString("ErrorNoPermissionDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Предупреждение!
        ///Используется xml-файл не из комплекта Конфигуратора. Невозможно получить доступ для добавления информации в базу!.
        /// </summary>
        internal static string RegistryErrorMessage {
            get {
                return ResourceManager.GetString("RegistryErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка записи поля {3} в файле {0}.
        ///с содержимым {1} в группе {2}.
        ///Причина: {5}.
        /// </summary>
        internal static string SaveErrorMessageText {
            get {
                return ResourceManager.GetString("SaveErrorMessageText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка записи файла {0}.
        ///с содержимым {1} в группе {2}.
        ///Причина: {3}.
        /// </summary>
        internal static string SaveErrorMessageTitle {
            get {
                return ResourceManager.GetString("SaveErrorMessageTitle", resourceCulture);
            }
        }
    }
}

namespace ModuleConfigurator.XmlModuleConfigurationsProvider.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Для добавления или удаления члена измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ModuleConfigurator.XmlModuleConfigurationsProvider.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   по отношению к этому классу ресурсов со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Check of XML signature of &apos;{0}&apos; in {1}.
        /// </summary>
        public static string CheckSignature {
            get {
                return ResourceManager.GetString("CheckSignature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No category.
        /// </summary>
        public static string NoCategory {
            get {
                return ResourceManager.GetString("NoCategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Значение параметра не определено..
        /// </summary>
        public static string NoValueMessage {
            get {
                return ResourceManager.GetString("NoValueMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 
        ///&lt;RSAKeyValue&gt;
        ///&lt;Modulus&gt;5sA8yWf5qZSbiSt3e3NDWTJVAh0StTW7h8ZkXjr6K+emcRnWQmFZAixJCibLg6MBcdhQCJHsRVRhrISa2k0tnz5rSa0R55kqmzwMgHHw8gZ+nyZ/QFqGFn118oM5oSqlr26XT0Itgq1lw7BiLpGYbvSThM4Ha4Ut1eIdCnX1m2GygkFORTkfPVYsz5pNYDEBciVBI7BRSIfblQsPeVMhHghLNyXZPfBEmFB0xTuONUY5j/WgWo9EiymXP6QHcidmZ9zVeVFvUu/VEUqOXC8m6CtS1E5QoP5hJtRGXu/0ySVy5f1h0qqOoE9T5Wm75wkTs8K8U4usjmaJUPqjAT5o6Q==&lt;/Modulus&gt;&lt;Exponent&gt;AQAB&lt;/Exponent&gt;
        ///&lt;/RSAKeyValue&gt;.
        /// </summary>
        public static string PublicKey {
            get {
                return ResourceManager.GetString("PublicKey", resourceCulture);
            }
        }
    }
}

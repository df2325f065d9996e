namespace ModuleConfigurator.Communicators.ModbusRtu.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.; public, as the
    ///   widgets' XAML reads it through x:Static.
    /// </summary>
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
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ModuleConfigurator.Communicators.ModbusRtu.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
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
        ///   Looks up a localized string similar to COM port:.
        /// </summary>
        public static string ComPortLabel {
            get {
                return ResourceManager.GetString("ComPortLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Speed:.
        /// </summary>
        public static string ComPortSpeedLabel {
            get {
                return ResourceManager.GetString("ComPortSpeedLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The reply's checksum is wrong.
        /// </summary>
        public static string CrcError {
            get {
                return ResourceManager.GetString("CrcError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The module refused the request, exception code {0}.
        /// </summary>
        public static string ExceptionResponse {
            get {
                return ResourceManager.GetString("ExceptionResponse", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to IP address:.
        /// </summary>
        public static string IpAddressLabel {
            get {
                return ResourceManager.GetString("IpAddressLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Port:.
        /// </summary>
        public static string IpPortLabel {
            get {
                return ResourceManager.GetString("IpPortLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Modbus RTU (COM port).
        /// </summary>
        public static string ModbusRtuCommunicatorTitle {
            get {
                return ResourceManager.GetString("ModbusRtuCommunicatorTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Modbus RTU over TCP.
        /// </summary>
        public static string ModbusRtuOverTcpCommunicatorTitle {
            get {
                return ResourceManager.GetString("ModbusRtuOverTcpCommunicatorTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Module address:.
        /// </summary>
        public static string ModuleAddressLabel {
            get {
                return ResourceManager.GetString("ModuleAddressLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The module did not answer.
        /// </summary>
        public static string NoResponse {
            get {
                return ResourceManager.GetString("NoResponse", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The port could not be opened.
        /// </summary>
        public static string PortNotOpened {
            get {
                return ResourceManager.GetString("PortNotOpened", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The reply does not match the request.
        /// </summary>
        public static string WrongResponse {
            get {
                return ResourceManager.GetString("WrongResponse", resourceCulture);
            }
        }
    }
}

namespace ManageabilityStack.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int HttpTimeout {
            get {
                return ((int)(this["HttpTimeout"]));
            }
            set {
                this["HttpTimeout"] = value;
            }
        }
        
        // The addresses that discovery tries, as "address/prefix length" (for example
        // "192.168.1.0/24"); empty: the subnets of this computer's network adapters.
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DiscoveryRange {
            get {
                return ((string)(this["DiscoveryRange"]));
            }
            set {
                this["DiscoveryRange"] = value;
            }
        }
    }
}

namespace ManageabilityControls.Properties {
    
    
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
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string KeyTranslation {
            get {
                return ((string)(this["KeyTranslation"]));
            }
            set {
                this["KeyTranslation"] = value;
            }
        }
        
        // The special keys' translation: Intel, Alternate or VT100+.
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SpecialKeyTranslation {
            get {
                return ((string)(this["SpecialKeyTranslation"]));
            }
            set {
                this["SpecialKeyTranslation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RedirectStart {
            get {
                return ((int)(this["RedirectStart"]));
            }
            set {
                this["RedirectStart"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FloppyRedirect {
            get {
                return ((string)(this["FloppyRedirect"]));
            }
            set {
                this["FloppyRedirect"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CdromRedirect {
            get {
                return ((string)(this["CdromRedirect"]));
            }
            set {
                this["CdromRedirect"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TcpMappings {
            get {
                return ((string)(this["TcpMappings"]));
            }
            set {
                this["TcpMappings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Courier New, 9pt")]
        public global::System.Drawing.Font TerminalFont {
            get {
                return ((global::System.Drawing.Font)(this["TerminalFont"]));
            }
            set {
                this["TerminalFont"] = value;
            }
        }
        
        // The VNC viewer that the remote desktop starts, given "127.0.0.1::<port>".
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("vncviewer")]
        public string VncViewer {
            get {
                return ((string)(this["VncViewer"]));
            }
            set {
                this["VncViewer"] = value;
            }
        }
        
        // The maker's web service (stubs/ReportServer stands in for it): where crash reports are
        // posted, and where the update check asks for the latest version.
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:16980/crash")]
        public string CrashReportUrl {
            get {
                return ((string)(this["CrashReportUrl"]));
            }
            set {
                this["CrashReportUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:16980/update")]
        public string UpdateCheckUrl {
            get {
                return ((string)(this["UpdateCheckUrl"]));
            }
            set {
                this["UpdateCheckUrl"] = value;
            }
        }
    }
}

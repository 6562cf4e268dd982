namespace PelleRa.LDEditor.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.14.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int ElementsAnalysisAlgorithm {
            get {
                return ((int)(this["ElementsAnalysisAlgorithm"]));
            }
            set {
                this["ElementsAnalysisAlgorithm"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutomaticConnections {
            get {
                return ((bool)(this["AutomaticConnections"]));
            }
            set {
                this["AutomaticConnections"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0, 192")]
        public global::System.Drawing.Color LineBoolTrueColor {
            get {
                return ((global::System.Drawing.Color)(this["LineBoolTrueColor"]));
            }
            set {
                this["LineBoolTrueColor"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Black")]
        public global::System.Drawing.Color LineBoolFalseColor {
            get {
                return ((global::System.Drawing.Color)(this["LineBoolFalseColor"]));
            }
            set {
                this["LineBoolFalseColor"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowLineValues {
            get {
                return ((bool)(this["ShowLineValues"]));
            }
            set {
                this["ShowLineValues"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SingleRailForFuncs {
            get {
                return ((bool)(this["SingleRailForFuncs"]));
            }
            set {
                this["SingleRailForFuncs"] = value;
            }
        }
    }
}

namespace PelleRa.GraphicEditor.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.0.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Arial, 8pt")]
        public global::System.Drawing.Font FontRegular {
            get { return ((global::System.Drawing.Font)(this["FontRegular"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Arial, 8pt, style=Bold")]
        public global::System.Drawing.Font FontBold {
            get { return ((global::System.Drawing.Font)(this["FontBold"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Arial, 8pt, style=Italic")]
        public global::System.Drawing.Font FontComment {
            get { return ((global::System.Drawing.Font)(this["FontComment"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Arial, 7pt")]
        public global::System.Drawing.Font FontSimulationValues {
            get { return ((global::System.Drawing.Font)(this["FontSimulationValues"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int MinVariableWidth {
            get { return ((int)(this["MinVariableWidth"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public int MinFunctionWidth {
            get { return ((int)(this["MinFunctionWidth"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("80")]
        public int MinFunctionBlockWidth {
            get { return ((int)(this["MinFunctionBlockWidth"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int MinCommentWidth {
            get { return ((int)(this["MinCommentWidth"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool GDIScaleMode {
            get { return ((bool)(this["GDIScaleMode"])); }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowConstantLineValues {
            get { return ((bool)(this["ShowConstantLineValues"])); }
        }
        
        /// <summary>
        ///   Recently used palette items, "a;b|c;d|" (ElementsAnalysis.Load/EndTransaction).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ElementsAnalysis {
            get { return ((string)(this["ElementsAnalysis"])); }
            set { this["ElementsAnalysis"] = value; }
        }
    }
}

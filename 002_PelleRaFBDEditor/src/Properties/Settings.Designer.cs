namespace PelleRa.FBDEditor.Properties {

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int ElementsAnalysisAlgorithm {
            get { return ((int)(this["ElementsAnalysisAlgorithm"])); }
            set { this["ElementsAnalysisAlgorithm"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TypesColors {
            get { return ((string)(this["TypesColors"])); }
            set { this["TypesColors"] = value; }
        }
    }
}

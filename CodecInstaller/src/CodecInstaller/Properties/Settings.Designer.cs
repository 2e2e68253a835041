namespace CodecInstaller.Properties {
    /// <summary>
    ///   The application's user settings, saved by the settings provider in the folder named after
    ///   the assembly's company.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AppId {
            get {
                return ((string)(this["AppId"]));
            }
            set {
                this["AppId"] = value;
            }
        }
        
        /// <summary>
        ///   Empty until a language is chosen.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Language {
            get {
                return ((string)(this["Language"]));
            }
            set {
                this["Language"] = value;
            }
        }
        
        /// <summary>
        ///   Ticks of the last update check.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public long updateMinusLastcheck {
            get {
                return ((long)(this["updateMinusLastcheck"]));
            }
            set {
                this["updateMinusLastcheck"] = value;
            }
        }
        
        /// <summary>
        ///   Days between automatic update checks.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("14")]
        public int updateEvery {
            get {
                return ((int)(this["updateEvery"]));
            }
            set {
                this["updateEvery"] = value;
            }
        }
        
        /// <summary>
        ///   Launches so far.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Opened {
            get {
                return ((int)(this["Opened"]));
            }
            set {
                this["Opened"] = value;
            }
        }
        
        /// <summary>
        ///   Address of the update-check service; the application's .config can point it elsewhere.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.brinonor.com/versionchecker/checker2.php")]
        public string versionCheckerUrl {
            get {
                return ((string)(this["versionCheckerUrl"]));
            }
        }
    }
}

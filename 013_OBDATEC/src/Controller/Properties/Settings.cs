/*
 * Gives typed, read-only access to application-scoped connection-string settings through the .NET
 * settings base class. One synchronized instance is created when the class initializes and is
 * returned by Default. Each property reads its value by key from the settings store and falls back
 * to its default-value attribute when the configuration file gives none. Two defaults name a
 * database file relative to the working directory. The other three name the same newusercontroller
 * database under the DataDirectory path.
 */
namespace OBDATEC.Controller.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator" +
        "", "8.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that access through it is serialized across threads;
        /// all callers share this single object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Application-scoped settings have only getters, so these values change only by editing
        /// the configuration file.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=.\\emailvalidator.mdb;Persist Security" +
            " Info=True")]
        public string Connection {
            get {
                // The key string must match the property name exactly, because the base class
                // looks the value up by this name.
                return ((string)(this["Connection"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=.\\newusercontroller.mdb;Persist Secur" +
            "ity Info=True")]
        public string Connection1 {
            get {
                return ((string)(this["Connection1"]));
            }
        }
        
        /// <summary>
        /// The data provider resolves |DataDirectory| when the connection opens, unlike the .\
        /// paths above, which depend on the current working directory.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=|DataDirectory|\\newusercontroller.md" +
            "b;Persist Security Info=True")]
        public string newusercontrollerConnectionString {
            get {
                return ((string)(this["newusercontrollerConnectionString"]));
            }
        }
        
        /// <summary>
        /// Has the same default value as newusercontrollerConnectionString, but each key can still
        /// be overridden separately in the configuration file.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=|DataDirectory|\\newusercontroller.md" +
            "b;Persist Security Info=True")]
        public string newusercontrollerConnectionString1 {
            get {
                return ((string)(this["newusercontrollerConnectionString1"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=|DataDirectory|\\newusercontroller.md" +
            "b;Persist Security Info=True")]
        public string newusercontrollerConnectionString2 {
            get {
                return ((string)(this["newusercontrollerConnectionString2"]));
            }
        }
    }
}

/*
 * Holds the desk's user-scoped settings, each a typed property over the ApplicationSettingsBase
 * indexer and persisted per user through LocalFileSettingsProvider. One synchronized instance is
 * created when the class is first used and handed out by Open, so all callers read and write the
 * same values. Until a value is set or loaded, each property yields its DefaultSettingValue string
 * converted to the property's type, such as "True" to true. Before a save, the saving hook writes
 * every setting back to itself and only then passes on to the base class.
 */
namespace Pelrinex.Properties {
    
    
    /// <summary>
    ///   User-scoped settings of the desk; Open returns the one instance that every part shares.
    /// </summary>
    [global::System.Configuration.SettingsProvider(typeof(global::System.Configuration.LocalFileSettingsProvider))]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that access through its members is serialized across
        /// threads; as a static field initializer it runs once, before the first call to Open can
        /// return.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Open() {
            return defaultInstance;
        }
        
        /// <summary>
        ///   Mono saves a setting still at its default as an empty value; setting each one again
        ///   has it saved as it is.
        /// </summary>
        protected override void OnSettingsSaving(object sender, global::System.ComponentModel.CancelEventArgs e) {
            foreach (global::System.Configuration.SettingsProperty property in this.Properties) {
                this[property.Name] = this[property.Name];
            }
            // Called last, after the loop, because the base method raises SettingsSaving, where a
            // handler may still cancel the save by setting e.Cancel.
            base.OnSettingsSaving(sender, e);
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ReadingDevice {
            get {
                // The key must equal the property name, because the indexer looks the setting up
                // by that name and throws for one it does not know; the same holds for every
                // property below.
                return ((string)(this["ReadingDevice"]));
            }
            set {
                this["ReadingDevice"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool WriteToLog {
            get {
                return ((bool)(this["WriteToLog"]));
            }
            set {
                this["WriteToLog"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowSplashScreen {
            get {
                return ((bool)(this["ShowSplashScreen"]));
            }
            set {
                this["ShowSplashScreen"] = value;
            }
        }
        
        /// <summary>
        /// Read as a .NET regular expression, the default accepts only text made wholly of digits:
        /// "0451" matches, while "45a" does not.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("^[0-9]+$")]
        public string CardPattern {
            get {
                return ((string)(this["CardPattern"]));
            }
            set {
                this["CardPattern"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ComputeHash {
            get {
                return ((bool)(this["ComputeHash"]));
            }
            set {
                this["ComputeHash"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ClubCard")]
        public string CardType {
            get {
                return ((string)(this["CardType"]));
            }
            set {
                this["CardType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("csv")]
        public string DefaultExt {
            get {
                return ((string)(this["DefaultExt"]));
            }
            set {
                this["DefaultExt"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CommaSeparatedValue")]
        public string OutputFormat {
            get {
                return ((string)(this["OutputFormat"]));
            }
            set {
                this["OutputFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseSqlServer {
            get {
                return ((bool)(this["UseSqlServer"]));
            }
            set {
                this["UseSqlServer"] = value;
            }
        }
        
        /// <summary>
        /// The default points at a server on the local machine and the ClubCardStorage catalog,
        /// signs in with Windows integrated security and stops trying to connect after 2 seconds.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=localhost;Initial Catalog=ClubCardStorage;Integrated Security=True;Connect Timeout=2")]
        public string ConnectionStringTemplate {
            get {
                return ((string)(this["ConnectionStringTemplate"]));
            }
            set {
                this["ConnectionStringTemplate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(".")]
        public string AppPath {
            // The default "." is a relative path, so it refers to the process's current working
            // directory at the time it is used.
            get {
                return ((string)(this["AppPath"]));
            }
            set {
                this["AppPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ClubCardStorage.xml")]
        public string StorageFile {
            get {
                return ((string)(this["StorageFile"]));
            }
            set {
                this["StorageFile"] = value;
            }
        }
    }
}

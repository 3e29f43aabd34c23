/*
 * Exposes two application-scoped string settings, the MongoDB host name and the payload database
 * name, through one shared instance. Each getter reads its value by key from the settings base,
 * which supplies the declared default when the configuration gives none.
 */
namespace Brimerel.IXVERIO.Infrastructure.Core.Properties {
    /// <summary>
    ///   Application-scoped settings; a program's config file can override the defaults.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("localhost")]
        public string MongoDbHostName {
            get {
                return ((string)(this["MongoDbHostName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CommunicationsPayload")]
        public string CommunicationsPayloadDbName {
            get {
                return ((string)(this["CommunicationsPayloadDbName"]));
            }
        }
    }
}

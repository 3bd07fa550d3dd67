/*
 * Gives static, named access to the user interface texts kept as embedded resources. Each property
 * asks one lazily created ResourceManager for the string of the same name. GetString without a
 * culture argument uses the current thread's CurrentUICulture and falls back to the neutral
 * resources when that culture has no entry. The properties hold update progress texts and error
 * notification texts.
 */
namespace com.rational.ag.loader.language {
    // strongly typed access to the texts of the user interface (in the UI culture) in ApplicationLanguage.resx
    public class ApplicationLanguage {

        /// <summary>
        /// Cached manager, null until the ResourceManager getter first runs.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Internal so that only this assembly can create instances; every member is static.
        /// </summary>
        internal ApplicationLanguage() {
        }

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Created on first access; the base name must match the embedded resource's
                // namespace-qualified name, or every getter below throws
                // MissingManifestResourceException.
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("com.rational.ag.loader.language.ApplicationLanguage", typeof(ApplicationLanguage).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Each getter reads the resource again on every call, so a change of CurrentUICulture
        /// between two calls changes the text the second call returns.
        /// </summary>
        public static string updateCheckNotification { get { return ResourceManager.GetString("updateCheckNotification"); } }
        public static string updateClientNotification { get { return ResourceManager.GetString("updateClientNotification"); } }
        public static string updateSoftwareNotification { get { return ResourceManager.GetString("updateSoftwareNotification"); } }
        public static string updateDownloadNotification { get { return ResourceManager.GetString("updateDownloadNotification"); } }
        /// <summary>
        /// Progress texts and their delimiters are separate resources, so callers join them; a
        /// translation has to keep each piece on its own.
        /// </summary>
        public static string updateDownloadProgressMode { get { return ResourceManager.GetString("updateDownloadProgressMode"); } }
        public static string updateDownloadDelimiterFile { get { return ResourceManager.GetString("updateDownloadDelimiterFile"); } }
        public static string updateDownloadDelimiterOf { get { return ResourceManager.GetString("updateDownloadDelimiterOf"); } }
        public static string updateDownloadDelimiterMode { get { return ResourceManager.GetString("updateDownloadDelimiterMode"); } }
        public static string updateDecompressNotification { get { return ResourceManager.GetString("updateDecompressNotification"); } }
        public static string updateDecompressProgressMode { get { return ResourceManager.GetString("updateDecompressProgressMode"); } }
        public static string updateDecompressDelimiterFile { get { return ResourceManager.GetString("updateDecompressDelimiterFile"); } }
        public static string updateDecompressDelimiterOf { get { return ResourceManager.GetString("updateDecompressDelimiterOf"); } }
        public static string updateDecompressDelimiterMode { get { return ResourceManager.GetString("updateDecompressDelimiterMode"); } }
        public static string updateMoveNotification { get { return ResourceManager.GetString("updateMoveNotification"); } }
        public static string updateCompleteNotification { get { return ResourceManager.GetString("updateCompleteNotification"); } }
        /// <summary>
        /// A key found in neither the culture's nor the neutral resources gives null, not an
        /// exception, so a missing error text shows as empty.
        /// </summary>
        public static string errorConfigurationNotification { get { return ResourceManager.GetString("errorConfigurationNotification"); } }
        public static string errorMaintenanceNotification { get { return ResourceManager.GetString("errorMaintenanceNotification"); } }
        public static string errorNetworkNotification { get { return ResourceManager.GetString("errorNetworkNotification"); } }
        public static string errorNotFoundNotification { get { return ResourceManager.GetString("errorNotFoundNotification"); } }
        public static string errorPermissionsNotification { get { return ResourceManager.GetString("errorPermissionsNotification"); } }
        public static string errorStorageNotification { get { return ResourceManager.GetString("errorStorageNotification"); } }
        public static string errorUpdateNotification { get { return ResourceManager.GetString("errorUpdateNotification"); } }
    }
}

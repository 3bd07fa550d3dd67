/*
 * Gives static, named access to SQL script texts kept as embedded resources. Each property returns
 * the resource string whose name equals the property's name, read through one shared
 * ResourceManager that is created on first use.
 */
namespace com.rational.ag.loader.database {
    // strongly typed access to the SQL scripts in DatabaseScripts.resx
    public class DatabaseScripts {

        /// <summary>
        /// Cached manager, null until the ResourceManager getter first runs.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Internal so that only this assembly can create instances; every member is static.
        /// </summary>
        internal DatabaseScripts() {
        }

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Created lazily on first access; the base name must match the embedded resource's
                // namespace-qualified name, or GetString throws MissingManifestResourceException.
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("com.rational.ag.loader.database.DatabaseScripts", typeof(DatabaseScripts).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// GetString gives null for a name that is not in the resources, so a renamed key surfaces
        /// as a null script text instead of an exception here.
        /// </summary>
        public static string schema_setup { get { return ResourceManager.GetString("schema_setup"); } }
        public static string schema_setup_defaults { get { return ResourceManager.GetString("schema_setup_defaults"); } }
        public static string schema_update_4 { get { return ResourceManager.GetString("schema_update_4"); } }
        public static string settings_select { get { return ResourceManager.GetString("settings_select"); } }
        public static string settings_update { get { return ResourceManager.GetString("settings_update"); } }
        public static string software_select { get { return ResourceManager.GetString("software_select"); } }
        public static string software_insert { get { return ResourceManager.GetString("software_insert"); } }
        public static string software_debug_mode { get { return ResourceManager.GetString("software_debug_mode"); } }
        public static string software_release_mode { get { return ResourceManager.GetString("software_release_mode"); } }
        public static string updates_insert { get { return ResourceManager.GetString("updates_insert"); } }
        public static string updates_select { get { return ResourceManager.GetString("updates_select"); } }
        public static string updates_select_key { get { return ResourceManager.GetString("updates_select_key"); } }
        public static string files_insert { get { return ResourceManager.GetString("files_insert"); } }
        public static string files_select { get { return ResourceManager.GetString("files_select"); } }
    }
}

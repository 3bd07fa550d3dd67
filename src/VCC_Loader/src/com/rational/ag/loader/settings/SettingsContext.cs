/*
 * Keeps the loader's settings and software list in a local SQLite database and mirrors them in
 * static memory. DatabaseConnection creates the database file when it is absent and hands out open
 * connections, while each SettingsContext method opens its own connection, runs one
 * DatabaseScripts script and closes it in finally. The static constructor creates the schema,
 * seeds defaults, upgrades, loads the settings row and the software rows, then applies and deletes
 * a configuration file if one is present. Each database method logs failures through Logging
 * instead of throwing, so callers see stale or default values rather than exceptions.
 */
using com.rational.ag.loader.database;
using com.rational.ag.loader.entities;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using com.rational.ag.loader.io;

namespace com.rational.ag.loader.settings {

	class DatabaseConnection {

        /// <summary>
        /// Makes sure the file exists before opening, so the first connection on a fresh install
        /// creates an empty database. The caller must close the returned connection.
        /// </summary>
        public static SQLiteConnection createConnection() {
            checkDatabase();
            // Pooling is enabled, so each createConnection and close pair mostly borrows and
            // returns a pooled connection.
            SQLiteConnection connection = new SQLiteConnection("Data Source=conf/application.db;Version=3;Pooling=True;Max Pool Size=100");
            connection.Open();
            return connection;
        }

        private static void checkDatabase() {
            // The path is relative to the working directory, like the Data Source in the
            // connection string.
            FileInfo file = new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), "conf/application.db"));
            if (! file.Exists) {
                // The conf folder is created first because creating the file fails when its
                // directory is missing.
                Directory.CreateDirectory(file.DirectoryName);
                SQLiteConnection.CreateFile(file.FullName);
            }
        }

        public static void close(SQLiteConnection connection) {
            connection.Close();
        }

        public static void close(SQLiteDataReader reader) {
            reader.Close();
        }

    }


    public class SettingsContext
    {
        /// <summary>
        /// Maps each column name of the settings row to its value, which may be null. Keys come
        /// only from loadSettings, and set ignores any name not already present.
        /// </summary>
        static Dictionary<string, string> settings = new Dictionary<string, string>();
        /// <summary>
        /// Filled by loadSoftware. The same list instance is cleared and refilled, so a reference
        /// obtained from getSoftware sees later reloads.
        /// </summary>
        static List<Software>  software = new List<Software>();

        /// <summary>
        /// Order matters here. The schema must exist before defaults are written, the upgrade runs
        /// before anything is read, and settings are loaded before the configuration file so that
        /// set finds the keys it updates.
        /// </summary>
        static SettingsContext() {
            setup();
            setupDefaults();
            upgrade();
            loadSettings();
            loadSoftware();
            if (File.Exists("conf/configuration.ini")) {
                // The file is deleted only when loadConfigurationFile returns true, so a file
                // whose loading threw stays in place and is read again on the next start.
                if (loadConfigurationFile("conf/configuration.ini")) {
                    File.Delete("conf/configuration.ini");
                }
            }

        }

        #region setup/upgrade methods

        private static void setup() {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            try {
                connection      = DatabaseConnection.createConnection();
                command         = new SQLiteCommand(DatabaseScripts.schema_setup, connection);
                command.ExecuteNonQuery();
            } catch (Exception exception) {
                Logging.logError(exception);
            } finally {
                DatabaseConnection.close(connection);
            }
        }

        private static void setupDefaults() {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            try {
                connection      = DatabaseConnection.createConnection();
                command         = new SQLiteCommand(DatabaseScripts.schema_setup_defaults, connection);
                // A fresh id is generated on every start as 32 upper-case hex digits. Whether it
                // replaces a stored id depends on the defaults script.
                command.Parameters.AddWithValue("@clientId", Guid.NewGuid().ToString("N").ToUpper());
                command.Parameters.AddWithValue("@clientHost", "update.vendor.example");
                // Uses the two-letter code of the UI culture in upper case, for example en becomes
                // EN.
                command.Parameters.AddWithValue("@clientLanguage", Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToUpper());
                command.Parameters.AddWithValue("@clientKey", "software-rational");
                command.Parameters.AddWithValue("@clientChannel", "release");
                command.ExecuteNonQuery();
            } catch (Exception exception) {
                Logging.logError(exception);
            } finally {
                DatabaseConnection.close(connection);
            }
        }

        private static void upgrade() {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            SQLiteDataReader reader = null;
            try {
                connection  = DatabaseConnection.createConnection();
                command     = new SQLiteCommand("PRAGMA schema_version", connection);
                reader      = command.ExecuteReader();
                if (reader.Read() && reader.GetInt32(0) <= 4) {
                    command     = new SQLiteCommand(DatabaseScripts.schema_update_4, connection);
                    command.ExecuteNonQuery();
                }
            } catch (Exception exception) {
                Logging.logError(exception);
            } finally {
                DatabaseConnection.close(reader);
                DatabaseConnection.close(connection);
            }
        }

        #endregion

        #region settings methods

        private static void loadSettings() {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            SQLiteDataReader reader = null;
            try {
                connection = DatabaseConnection.createConnection();
                command = new SQLiteCommand(DatabaseScripts.settings_select, connection);
                reader = command.ExecuteReader();
                // Only the first row is read. Each column becomes a key under its column name,
                // holding the value as text or null for a database NULL, and existing keys are
                // overwritten.
                if (reader.Read()) {
                    for (int i = 0; i < reader.FieldCount; i++) {
                        if (! reader.IsDBNull(i)) {
                            if (settings.ContainsKey(reader.GetName(i))) {
                                settings[reader.GetName(i)]     = reader.GetValue(i).ToString();
                            } else {
                                settings.Add(reader.GetName(i), reader.GetValue(i).ToString());
                            }
                        } else {
                            if (settings.ContainsKey(reader.GetName(i))) {
                                settings[reader.GetName(i)]     = null;
                            } else {
                                settings.Add(reader.GetName(i), null);
                            }
                        }
                    }
                }
            } catch (Exception exception) {
                Logging.logError(exception);
            } finally {
                DatabaseConnection.close(reader);
                DatabaseConnection.close(connection);
            }
        }

        /// <summary>
        /// Writes the whole in-memory dictionary back in one statement, binding each entry as a
        /// parameter named by its key. The update script can therefore use exactly the column names
        /// that loadSettings read.
        /// </summary>
        private static void changeSettings() {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            try {
                connection = DatabaseConnection.createConnection();
                command = new SQLiteCommand(DatabaseScripts.settings_update, connection);
                foreach (var pair in settings) {
                    command.Parameters.AddWithValue(pair.Key, pair.Value);
                }
                command.ExecuteNonQuery();
            } catch (Exception exception) {
                Logging.logError(exception);
            } finally {
                DatabaseConnection.close(connection);
            }
        }

        #endregion

        #region software methods

        private static void loadSoftware() {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            SQLiteDataReader reader = null;
            try {
                connection = DatabaseConnection.createConnection();
                command = new SQLiteCommand(DatabaseScripts.software_select, connection);
                reader = command.ExecuteReader();
                // Cleared only after the query has run, so a failure before this point keeps the
                // previous list.
                software.Clear();
                while (reader.Read()) {
                    Software current = new Software();
                    // A NULL column leaves that field at the default of a new Software.
                    if (! reader.IsDBNull(0)) {
                        current.key     = reader.GetString(0);
                    }
                    if (! reader.IsDBNull(1)) {
                        current.channel = reader.GetString(1);
                    }
                    software.Add(current);
                }
            } catch (Exception exception) {
                Logging.logError(exception);
            } finally {
                DatabaseConnection.close(reader);
                DatabaseConnection.close(connection);
            }
        }

        /// <summary>
        /// Returns the shared list itself, not a copy, so a caller that modifies it changes what
        /// every other caller sees until the next reload.
        /// </summary>
        public static List<Software> getSoftware() {
            return software;
        }

        /// <summary>
        /// Does not refresh the in-memory list. loadConfigurationFile reloads it after calling
        /// this.
        /// </summary>
        public static void createSoftware(string key, string channel) {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            try {
                connection = DatabaseConnection.createConnection();
                command = new SQLiteCommand(DatabaseScripts.software_insert, connection);
                command.Parameters.AddWithValue("@key", key);
                command.Parameters.AddWithValue("@channel", channel);
                command.ExecuteNonQuery();
            } catch (Exception exception) {
                Logging.logError(exception);
            } finally {
                DatabaseConnection.close(connection);
            }
        }

        public static void enableDebugMode() {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            try {
                connection  = DatabaseConnection.createConnection();
                command         = new SQLiteCommand(DatabaseScripts.software_debug_mode, connection);
                command.ExecuteNonQuery();
            } catch (Exception exception) {
                Logging.logError(exception);
            } finally {
                DatabaseConnection.close(connection);
            }
            // Reloads the list even when the script failed, so memory follows whatever state the
            // database is in after the attempt.
            loadSoftware();
        }

        public static void enableReleaseMode() {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            try {
                connection  = DatabaseConnection.createConnection();
                command     = new SQLiteCommand(DatabaseScripts.software_release_mode, connection);
                command.ExecuteNonQuery();
            } catch (Exception exception) {
                Logging.logError(exception);
            } finally {
                DatabaseConnection.close(connection);
            }
            loadSoftware();
        }

        #endregion

        #region updates methods

        public static void saveUpdate(SoftwareUpdate update) {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            SQLiteTransaction transaction = null;
            try {
                // A new key is made on each call, so saving the same update twice stores two
                // update rows unless the insert script prevents it.
                string           updateKey      = Guid.NewGuid().ToString("N").ToUpper();
                connection      = DatabaseConnection.createConnection();
                // The update row and all its file rows are inserted in one transaction. An
                // exception skips Commit, so a partial set is never committed.
                transaction     = connection.BeginTransaction();
                command         = new SQLiteCommand(DatabaseScripts.updates_insert, connection);
                command.Parameters.AddWithValue("@key", updateKey);
                command.Parameters.AddWithValue("@hash", update.hash);
                command.Parameters.AddWithValue("@softwareKey", update.key);
                command.Parameters.AddWithValue("@number", update.number);
                command.Parameters.AddWithValue("@channel", update.channel);
                command.Parameters.AddWithValue("@created", update.created);
                command.ExecuteNonQuery();
                foreach (SoftwareUpdateFile file in update.files) {
                    // The previous command is disposed and a new one is built for each file, all
                    // on the same connection that holds the transaction.
                    command.Parameters.Clear();
                    command.Dispose();
                    command         = new SQLiteCommand(DatabaseScripts.files_insert, connection);
                    command.Parameters.AddWithValue("@id", file.id);
                    command.Parameters.AddWithValue("@updateKey", updateKey);
                    command.Parameters.AddWithValue("@path", file.path);
                    command.Parameters.AddWithValue("@hash", file.hash);
                    command.Parameters.AddWithValue("@size", file.size);
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            } catch (Exception exception) {
                Logging.logError(exception);
            } finally {
                DatabaseConnection.close(connection);
            }
        }

        /// <summary>
        /// Returns null when no row is found or the query fails before a row is read. The columns
        /// are read in this order: update key, hash, software key, number, channel, created.
        /// </summary>
        public static SoftwareUpdate loadUpdate() {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            SQLiteDataReader reader = null;
            SoftwareUpdate update = null;
            try {
                connection      = DatabaseConnection.createConnection();
                command         = new SQLiteCommand(DatabaseScripts.updates_select, connection);
                reader          = command.ExecuteReader();
                if (reader.Read()) {
                    update = new SoftwareUpdate();
                    update.key          = reader.GetString(2);
                    update.hash         = reader.GetString(1);
                    update.number       = reader.GetString(3);
                    update.channel      = reader.GetString(4);
                    update.created      = reader.GetString(5);
                    // Files are read on a second connection while this reader is still open,
                    // linked by the update key in column 0.
                    loadFiles(update, reader.GetString(0));
                }
            } catch(Exception exception) {
                Logging.logError(exception);
            } finally {
                DatabaseConnection.close(reader);
                DatabaseConnection.close(connection);
            }
            return update;
        }

        /// <summary>
        /// Unlike the overload without parameters, this never returns null. When no row matches,
        /// the result is a new SoftwareUpdate with its fields unset.
        /// </summary>
        public static SoftwareUpdate loadUpdate(string softwareKey) {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            SQLiteDataReader reader = null;
            SoftwareUpdate update = new SoftwareUpdate();
            try {
                connection      = DatabaseConnection.createConnection();
                command         = new SQLiteCommand(DatabaseScripts.updates_select_key, connection);
                command.Parameters.AddWithValue("@softwareKey", softwareKey);
                reader          = command.ExecuteReader();
                if (reader.Read()) {
                    update.key          = reader.GetString(2);
                    update.hash         = reader.GetString(1);
                    update.number       = reader.GetString(3);
                    update.channel      = reader.GetString(4);
                    update.created      = reader.GetString(5);
                    loadFiles(update, reader.GetString(0));
                }
            } catch(Exception exception) {
                Logging.logError(exception);
            } finally {
                DatabaseConnection.close(reader);
                DatabaseConnection.close(connection);
            }
            return update;
        }

        /// <summary>
        /// Assigns update.files only after every row has been read, so a failure leaves files
        /// unchanged. Column 1 is not read.
        /// </summary>
        private static void loadFiles(SoftwareUpdate update, string updateKey) {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            SQLiteDataReader reader = null;
            List<SoftwareUpdateFile> files = new List<SoftwareUpdateFile>();
            try {
                connection      = DatabaseConnection.createConnection();
                command         = new SQLiteCommand(DatabaseScripts.files_select, connection);
                command.Parameters.AddWithValue("@updateKey", updateKey);
                reader          = command.ExecuteReader();
                while (reader.Read()) {
                    SoftwareUpdateFile file = new SoftwareUpdateFile();
                    file.id         = reader.GetInt32(0);
                    file.path       = reader.GetString(2);
                    file.hash       = reader.GetString(3);
                    file.size       = reader.GetInt64(4);
                    files.Add(file);
                }
                update.files = files.ToArray();
            } catch (Exception exception) {
                Logging.logError(exception);
            } finally {
                DatabaseConnection.close(reader);
                DatabaseConnection.close(connection);
            }
        }

        #endregion

        #region configuration file methods

        /// <summary>
        /// Parses key=value lines, applies the recognised keys to the stored settings, may add a
        /// software row, then reloads both caches. It also returns true when the file does not
        /// exist, and returns false only when an exception escapes, such as a read failure.
        /// </summary>
        public static bool loadConfigurationFile(string path) {
            bool loaded = false;
            try {
                FileInfo file = new FileInfo(path);
                string   line = null;
                string   host = null;
                string   softwareKey = null;
                string   key = null;
                string   language = null;
                string   softwareChannel = null;
                string   updateChannel = null;
                if (file.Exists) {
                    using (StreamReader reader = new StreamReader(file.FullName)) {
                        while ((line = reader.ReadLine()) != null) {
                            line = line.Trim();
                            // Skips blank lines, a lone =, lines without =, and lines starting
                            // with # or ;.
                            if (! line.Equals("") && ! line.Equals("=") && line.Contains("=") && ! line.StartsWith("#") && ! line.StartsWith(";")) {
                                // Splits on the first = only, so a=b=c gives the name a and the
                                // value b=c. The name is trimmed and lower-cased, and the value is
                                // only trimmed.
                                string[] items = line.Split(new char[] { '=' }, 2);
                                if (items.Length >= 2) {
                                    string name = items[0].Trim().ToLower();
                                    string value = items[1].Trim();
                                    if (name.Equals("update.host")) {
                                        value = value.Replace("http://", "");
                                        value = value.Replace("https://", "");
                                        host = value;
                                    }
                                    // This if starts a new chain after the update.host test. Mode
                                    // values are case-sensitive, so Release is ignored and leaves
                                    // updateChannel unset.
                                    if (name.Equals("update.mode")) {
                                        if (value.Equals("release") || value.Equals("debug")) {
                                            updateChannel = value;
                                        }
                                    } else if (name.Equals("update.key")) {
                                        key = value;
                                    } else if (name.Equals("software.key")) {
                                        softwareKey = value;
                                    } else if (name.Equals("software.language")) {
                                        language = value;
                                    } else if (name.Equals("software.channel")) {
                                        softwareChannel = value;
                                    }
                                }
                            }
                        }
                    }
                    // A later line with the same name replaces the earlier value. Only settings
                    // named in the file change, apart from clientChannel, and each set call writes
                    // the whole dictionary back.
                    if (host != null) {
                        set("clientHost", host);
                    }
                    // Channel precedence is software.channel, then a valid update.mode, then
                    // release. clientChannel is rewritten even when the file names neither.
                    if (softwareChannel != null) {
                        set("clientChannel", softwareChannel);
                    } else {
                        if (updateChannel != null) {
                            set("clientChannel", updateChannel);
                        } else {
                            set("clientChannel", "release");
                        }
                    }
                    if (softwareKey != null) {
                        set("clientKey", softwareKey);
                    }
                    if (language != null) {
                        set("clientLanguage", language);
                    }
                    // A software row is added only when update.key is given, using the update.mode
                    // channel or release.
                    if (key != null) {
                        if (updateChannel != null) {
                            createSoftware(key, updateChannel);
                        } else {
                            createSoftware(key, "release");
                        }
                    }
                }
                loaded = true;
            } catch (Exception exception) {
                Logging.logError(exception);
            }
            // Runs even after an exception, so memory matches the database whatever part of the
            // file was applied.
            loadSettings();
            loadSoftware();
            return loaded;
        }

        #endregion

        #region settings methods

        /// <summary>
        /// Returns null both for an unknown name and for a stored NULL, so a caller cannot tell the
        /// two apart.
        /// </summary>
        public static string get(string name) {
            if (settings.ContainsKey(name)) {
                return settings[name];
            }
            return null;
        }

        /// <summary>
        /// A name not loaded from the settings row is ignored without any error. A known name is
        /// written to the database at once, together with every other entry.
        /// </summary>
        public static void set(string name, string value) {
            if (settings.ContainsKey(name)) {
                settings[name] = value;
                changeSettings();
            }
        }

        #endregion
    }
}

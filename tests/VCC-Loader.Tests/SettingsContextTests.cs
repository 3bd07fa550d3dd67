/*
 * Tests SettingsContext in the workspace that Workspace.start prepares. xUnit builds a new
 * instance per test, so start runs before each test. The tests cover the first-start import of the
 * configuration into a new database, stored and ignored settings, configuration files read again
 * into the software list, channel switching, and saving and loading updates. The update helper at
 * the end is also used by UpdateInstallTests.
 */
using System.IO;
using System.Linq;
using com.rational.ag.loader.entities;
using com.rational.ag.loader.settings;
using Xunit;

namespace com.rational.ag.loader.tests {
	public class SettingsContextTests {
		public SettingsContextTests() {
			Workspace.start();
		}

		// reads the database again, as a configuration file that is not there does
		private static void reload() {
			SettingsContext.loadConfigurationFile("conf/missing.ini");
		}

		[Fact]
		public void firstStartImportsConfigurationIntoNewDatabase() {
			// The log and host values are captured by Workspace.start, so they reflect the first
			// start before any test code ran.
			Assert.Equal("", Workspace.logAtStart);
			Assert.True(File.Exists("conf/application.db"));
			Assert.False(File.Exists("conf/configuration.ini"));
			Assert.Equal("localhost:1", Workspace.hostAtStart);
			Assert.Equal("EN", SettingsContext.get("clientLanguage"));
			Assert.Contains(SettingsContext.getSoftware(), software => software.key == "software-first" && software.channel == "release");
			// These are the defaults the new database must hold: a 32-character clientId,
			// proxyMode 1 and positive download and decompression buffers.
			Assert.Equal(32, SettingsContext.get("clientId").Length);
			Assert.Equal("1", SettingsContext.get("proxyMode"));
			Assert.True(int.Parse(SettingsContext.get("clientDownloadBuffer")) > 0);
			Assert.True(int.Parse(SettingsContext.get("clientDecompressionBuffer")) > 0);
		}

		[Fact]
		public void settingIsStoredAndUnknownNamesAreIgnored() {
			SettingsContext.set("proxyServer", "http://proxy.example:8080");
			// A name with no matching setting must be ignored by set, so after the reload get
			// gives null for it.
			SettingsContext.set("unknownSetting", "value");
			reload();
			Assert.Equal("http://proxy.example:8080", SettingsContext.get("proxyServer"));
			Assert.Null(SettingsContext.get("unknownSetting"));
			// Reads the settings table directly to prove the value reached the database, not only
			// an in-memory copy.
			using (var connection = DatabaseConnection.createConnection()) {
				var command = new System.Data.SQLite.SQLiteCommand("SELECT proxyServer FROM settings", connection);
				Assert.Equal("http://proxy.example:8080", command.ExecuteScalar());
			}
			// Sets proxyServer back to null, the stored form of an empty field, so the proxy does
			// not stay in the settings.
			SettingsContext.set("proxyServer", null);
		}

		[Fact]
		public void configurationFileReadAgainPutsItsSoftwareFirstOnce() {
			// Loading second, third and then second again must leave the file loaded last first,
			// with its mode as channel, the other one second, and software-second only once.
			File.WriteAllText("conf/second.ini", "update.key=software-second\nupdate.mode=debug\n");
			SettingsContext.loadConfigurationFile("conf/second.ini");
			File.WriteAllText("conf/third.ini", "update.key=c29mdHdhcmUtdGhpcmQ=\n");
			SettingsContext.loadConfigurationFile("conf/third.ini");
			SettingsContext.loadConfigurationFile("conf/second.ini");

			Assert.Equal("software-second", SettingsContext.getSoftware()[0].key);
			Assert.Equal("debug", SettingsContext.getSoftware()[0].channel);
			Assert.Equal("c29mdHdhcmUtdGhpcmQ=", SettingsContext.getSoftware()[1].key);
			Assert.Single(SettingsContext.getSoftware(), software => software.key == "software-second");

			// Each mode switch must change the channel of every software entry, not only the
			// first.
			SettingsContext.enableDebugMode();
			Assert.All(SettingsContext.getSoftware(), software => Assert.Equal("debug", software.channel));
			SettingsContext.enableReleaseMode();
			Assert.All(SettingsContext.getSoftware(), software => Assert.Equal("release", software.channel));
		}

		[Fact]
		public void savedUpdateLoadsBackByKeyAndNewestFirst() {
			// Files must come back with id, path, hash and size in their saved order.
			SettingsContext.saveUpdate(update("software-saved", "1", new SoftwareUpdateFile { id = 7, path = "bin/a.dll", hash = "aa", size = 3 }, new SoftwareUpdateFile { id = 8, path = "b.txt", hash = "bb", size = 4 }));
			SettingsContext.saveUpdate(update("software-other", "5"));

			SoftwareUpdate saved = SettingsContext.loadUpdate("software-saved");
			Assert.Equal(new[] { "hash-software-saved-1", "1", "release", "2026-01-01" }, new[] { saved.hash, saved.number, saved.channel, saved.created });
			Assert.Equal(new[] { "7 bin/a.dll aa 3", "8 b.txt bb 4" }, saved.files.Select(file => file.id + " " + file.path + " " + file.hash + " " + file.size));
			// Without a key, loadUpdate gives the newest saved update, here software-other because
			// it was saved second.
			Assert.Equal("software-other", SettingsContext.loadUpdate().key);
			// An unknown key gives an update object whose hash is null, not a null result.
			Assert.Null(SettingsContext.loadUpdate("software-unknown").hash);
		}

		/// <summary>
		/// Builds a release-channel update whose hash is derived from key and number; for example,
		/// key software-saved and number 1 give hash-software-saved-1.
		/// </summary>
		internal static SoftwareUpdate update(string key, string number, params SoftwareUpdateFile[] files) {
			return new SoftwareUpdate { key = key, number = number, channel = "release", hash = "hash-" + key + "-" + number, created = "2026-01-01", files = files };
		}
	}
}

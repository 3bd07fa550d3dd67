/*
 * Runs the loader's HttpConnection and FileSystem against the server that the shared
 * UpdateServerFixture provides, created once for the whole class. The tests cover download,
 * resume, hash checks, unpacking, moving over an installation, proxy settings, error statuses,
 * reports, free space and the client update script. The constructor clears the update folder
 * before each test, so no earlier download counts. Several tests note the log's length before an
 * action and read only what was written after it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using com.rational.ag.loader.connection;
using com.rational.ag.loader.entities;
using com.rational.ag.loader.exceptions;
using com.rational.ag.loader.io;
using com.rational.ag.loader.settings;
using Xunit;

namespace com.rational.ag.loader.tests {
	public class UpdateInstallTests : IClassFixture<UpdateServerFixture> {
		private readonly UpdateServerFixture server;
		/// <summary>
		/// A no-op progress callback, because these tests check results and not progress.
		/// </summary>
		private readonly Action<SoftwareUpdateFile> progress = file => { };

		public UpdateInstallTests(UpdateServerFixture server) {
			this.server = server;
			// Deletes and checks the update folder again, so every test starts without partial
			// downloads from another.
			new FileSystem().deleteUpdateFolder();
			new FileSystem().checkUpdateFolder();
		}

		private static long logLength() {
			// A missing log counts as length 0, so readLogFrom then reads the whole file.
			return File.Exists("../logs/application.log") ? new FileInfo("../logs/application.log").Length : 0;
		}

		private static string readLogFrom(long offset) {
			using (FileStream stream = File.OpenRead("../logs/application.log")) {
				// Seeks to the offset taken before the action, so only lines written since then
				// are returned.
				stream.Position = offset;
				return new StreamReader(stream).ReadToEnd();
			}
		}

		[Fact]
		public void packageIsDownloadedUnpackedAndMovedOverThePreviousVersion() {
			DirectoryInfo target = Directory.CreateDirectory(Path.Combine(Workspace.root, "installation"));
			Directory.CreateDirectory(Path.Combine(target.FullName, "old"));
			File.WriteAllText(Path.Combine(target.FullName, "old/removed.txt"), "old");
			File.WriteAllText(Path.Combine(target.FullName, "readme.txt"), "version 1");
			// Records version 1 as installed, with old/removed.txt among its files; after clean
			// and move, the test expects the old folder to be gone from the target.
			SettingsContext.saveUpdate(SettingsContextTests.update("software-app", "1", new SoftwareUpdateFile { id = 1, path = "old/removed.txt", hash = "aa", size = 3 }, new SoftwareUpdateFile { id = 2, path = "readme.txt", hash = "bb", size = 9 }));

			SoftwareUpdate update = server.update("software-app");
			HttpConnection connection = new HttpConnection();
			FileSystem fileSystem = new FileSystem();
			// This is the order an install needs: connect, then download and decompress each file,
			// then clean the target, then move the files out of the update folder.
			connection.connect();
			foreach (SoftwareUpdateFile file in update.files) {
				connection.download(update, file, progress);
				fileSystem.decompress(file, progress);
			}
			fileSystem.clean(update, target);
			fileSystem.move(update, new DirectoryInfo("update"), target);

			// The fixture's package for software-app is update 2 with two files; each installed
			// file must equal its source byte for byte.
			Assert.Equal("2", update.number);
			Assert.Equal(new[] { "bin/tool.dll", "readme.txt" }, update.files.Select(file => file.path).OrderBy(path => path));
			foreach (SoftwareUpdateFile file in update.files) {
				Assert.Equal(File.ReadAllBytes(Path.Combine(server.packages, "software-app/release/2", file.path)), File.ReadAllBytes(Path.Combine(target.FullName, file.path)));
			}
			Assert.False(Directory.Exists(Path.Combine(target.FullName, "old")));
		}

		[Fact]
		public void downloadResumesPartlyDownloadedFile() {
			SoftwareUpdate update = server.update("software-app");
			SoftwareUpdateFile file = update.files.Single(candidate => candidate.path == "bin/tool.dll");
			new HttpConnection().download(update, file, progress);
			byte[] whole = File.ReadAllBytes("update/" + file.id);
			// Cuts the download to half its length by integer division; a 1001-byte file keeps 500
			// bytes, so the next download must log startByte=500 and no retry.
			File.WriteAllBytes("update/" + file.id, whole.Take(whole.Length / 2).ToArray());
			long logStart = logLength();

			new HttpConnection().download(update, file, progress);

			Assert.Equal(whole, File.ReadAllBytes("update/" + file.id));
			string log = readLogFrom(logStart);
			Assert.Contains("startByte=" + whole.Length / 2, log);
			Assert.DoesNotContain("retry=", log);
		}

		[Fact]
		public void filesNotMatchingTheirHashesEndInCorruptedFileException() {
			SoftwareUpdate update = server.update("software-app");
			SoftwareUpdateFile file = update.files.Single(candidate => candidate.path == "readme.txt");
			string hashGzip = file.hashGzip;
			// With the expected gzip hash replaced, download must fail with
			// CorruptedFileException.
			file.hashGzip = "00000000000000000000000000000000";
			long logStart = logLength();

			Assert.Throws<CorruptedFileException>(() => new HttpConnection().download(update, file, progress));
			// Split gives one more piece than there are matches, so the test expects four download
			// attempts, each starting from byte 0.
			Assert.Equal(4, readLogFrom(logStart).Split("Downloading: startByte=0").Length - 1);

			file.hashGzip = hashGzip;
			new HttpConnection().download(update, file, progress);
			// With the plain hash replaced, decompress must throw and must also delete the
			// downloaded file update/<id>.
			file.hash = "00000000000000000000000000000000";
			Assert.Throws<CorruptedFileException>(() => new FileSystem().decompress(file, progress));
			Assert.False(File.Exists("update/" + file.id));
		}

		[Fact]
		public void fileUnpackedAgainReplacesTheOneAnEarlierAttemptLeft() {
			SoftwareUpdate update = server.update("software-app");
			SoftwareUpdateFile file = update.files.Single(candidate => candidate.path == "readme.txt");
			HttpConnection connection = new HttpConnection();
			// Two full attempts: the second unpack must replace the readme.txt left by the first.
			for (int attempt = 0; attempt < 2; attempt++) {
				connection.download(update, file, progress);
				new FileSystem().decompress(file, progress);
			}
			Assert.Equal("version 2", File.ReadAllText("update/readme.txt"));
		}

		[Fact]
		public void proxyModeSetBackToTheSystemsProxyReachesTheServerAgain() {
			// proxyMode 2 with an unreachable proxy must make connect throw WebException; the
			// finally block restores mode 1 and no server even if the assertion fails.
			SettingsContext.set("proxyMode", "2");
			SettingsContext.set("proxyServer", "http://localhost:1");
			try {
				Assert.Throws<WebException>(() => new HttpConnection().connect());
			} finally {
				SettingsContext.set("proxyMode", "1");
				SettingsContext.set("proxyServer", null);
			}
			new HttpConnection().connect();
		}

		[Fact]
		public void missingPackageAndMaintenanceEndInTheirExceptions() {
			HttpConnection connection = new HttpConnection();
			// A key with no package must give NotFoundException, and a maintenance file in the
			// packages folder must give MaintenanceException.
			Assert.Throws<NotFoundException>(() => connection.getUpdate("software-missing", "release"));
			File.WriteAllText(Path.Combine(server.packages, "maintenance"), "");
			try {
				Assert.Throws<MaintenanceException>(() => connection.getUpdate("software-app", "release"));
			} finally {
				File.Delete(Path.Combine(server.packages, "maintenance"));
			}
		}

		[Fact]
		public void reportsArriveAtTheServer() {
			HttpConnection connection = new HttpConnection();
			connection.sendUpdateReport(SettingsContextTests.update("software-app", "2"), 1234);
			connection.sendErrorReport(2, "corrupted file");

			// The two reports must be the log's last two lines, update first and error second,
			// each parsed as one JSON object.
			string[] reports = File.ReadAllLines(server.analyticsLog);
			JsonElement update = JsonDocument.Parse(reports[reports.Length - 2]).RootElement;
			JsonElement error = JsonDocument.Parse(reports[reports.Length - 1]).RootElement;
			Assert.Equal(SettingsContext.get("clientId"), update.GetProperty("clientId").GetString());
			Assert.Equal("software-app", update.GetProperty("softwareKey").GetString());
			Assert.Equal(SettingsContext.get("clientId"), error.GetProperty("clientId").GetString());
			Assert.Equal(2, error.GetProperty("errorCode").GetInt32());
		}

		[Fact]
		public void updateLargerThanFreeSpaceEndsInStorageException() {
			// Size 1 must pass, and long.MaxValue must exceed any free space and throw
			// StorageException.
			FileSystem.calculateRequiredSpace(new SoftwareUpdate { size = 1 });
			Assert.Throws<StorageException>(() => FileSystem.calculateRequiredSpace(new SoftwareUpdate { size = long.MaxValue }));
		}

		[Fact]
		public void clientUpdateWritesTheScriptThatReplacesAndRestartsTheLoader() {
			// Registers the code-page encodings that .NET Core lacks by default, so that
			// GetEncoding(852) below works.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

			Assert.Throws<Win32Exception>(() => new FileSystem().executeUpdateScript());

			string loader = Directory.GetCurrentDirectory();
			string script = File.ReadAllText("../update.cmd", Encoding.GetEncoding(852));
			// The placeholder must have been replaced by the loader's current directory in the
			// xcopy, rmdir and start lines.
			Assert.DoesNotContain("%{currentDirectory}", script);
			Assert.Contains("xcopy \"" + loader + "\\update\\*\" \"" + loader + "\"", script);
			Assert.Contains("rmdir /S /Q \"" + loader + "\\update\"", script);
			Assert.Contains("start \"\" \"" + loader + "\\VCC-Loader.exe\"", script);
		}
	}
}

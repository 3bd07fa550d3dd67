using System;
using System.IO;
using com.rational.ag.loader.settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.rational.ag.loader.tests {
	// **********************************************************************************************
	//
	//  One installation per test run: loader/ in a new temporary folder, started once with a
	//  conf/configuration.ini, as SettingsContext and Logging work from the current directory
	//
	// **********************************************************************************************
	static class Workspace {
		/// <summary>
		/// A new folder for each run, so runs never share a database or a log.
		/// </summary>
		public static readonly string root = Path.Combine(Path.GetTempPath(), "vcc-loader-tests-" + Guid.NewGuid().ToString("N"));
		public static readonly string logAtStart;
		public static readonly string hostAtStart;

		/// <summary>
		/// Runs only once, on first use of Workspace. Changing the current directory here is what
		/// SettingsContext and Logging depend on.
		/// </summary>
		static Workspace() {
			Directory.CreateDirectory(Path.Combine(root, "loader/conf"));
			Directory.SetCurrentDirectory(Path.Combine(root, "loader"));
			File.WriteAllText("conf/configuration.ini", "# installation\nupdate.host=https://localhost:1\nupdate.key=software-first\nsoftware.language=EN\n");
			// This first read triggers the import of configuration.ini.
			hostAtStart = SettingsContext.get("clientHost");
			logAtStart = File.Exists("../logs/application.log") ? File.ReadAllText("../logs/application.log") : "";
		}

		public static void start() {
		}
	}
}

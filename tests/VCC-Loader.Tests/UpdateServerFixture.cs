/*
 * Starts a local HTTPS update server over a packages folder seeded with two releases of
 * software-app, then points the loader's clientHost setting at it. The constructor writes the
 * package files, finds a free loopback port, starts the server there and installs certificate
 * checks that accept only the thumbprint of server/update-server.cer. update reads a release
 * configuration through the fixture's client. Dispose closes that client and stops the server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using com.rational.ag.loader.entities;
using com.rational.ag.loader.settings;
using com.rational.ag.updateserver;
using Microsoft.AspNetCore.Builder;

namespace com.rational.ag.loader.tests {
	// **********************************************************************************************
	//
	//  The update server stand-in on localhost with a free port, trusted by exactly its certificate,
	//  and the loader pointed at it by clientHost
	//
	// **********************************************************************************************
	public class UpdateServerFixture : IDisposable {
		public readonly string packages = Path.Combine(Workspace.root, "server/packages");
		public readonly string analyticsLog = Path.Combine(Workspace.root, "server/analytics.log");
		private readonly WebApplication server;
		private readonly HttpClient client;

		public UpdateServerFixture() {
			// start has no body, so the call only ensures Workspace's static constructor has run.
			Workspace.start();
			write("software-app/release/1/readme.txt", Encoding.UTF8.GetBytes("version 1"));
			write("software-app/release/2/readme.txt", Encoding.UTF8.GetBytes("version 2"));
			byte[] tool = new byte[300000];
			// The fixed seed 7 gives the same 300000 bytes on every run, so any hash of tool.dll
			// is reproducible.
			new Random(7).NextBytes(tool);
			write("software-app/release/2/bin/tool.dll", tool);

			int port;
			// Binding port 0 lets the operating system pick a free port, which is read back and
			// released for the server to bind.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			server = UpdateServer.create(packages, "https://localhost:" + port);
			server.StartAsync().Wait();

			string trusted = X509CertificateLoader.LoadCertificateFromFile(Path.Combine(Workspace.root, "server/update-server.cer")).GetCertHashString();
			// This check is process-wide and accepts a certificate only on a matching thumbprint,
			// whatever the chain errors.
			ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => certificate != null && certificate.GetCertHashString() == trusted;
			client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => certificate.GetCertHashString() == trusted });
			client.BaseAddress = new Uri("https://localhost:" + port);
			// clientHost takes host and port without a scheme.
			SettingsContext.set("clientHost", "localhost:" + port);
		}

		private void write(string path, byte[] data) {
			string file = Path.Combine(packages, path);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllBytes(file, data);
		}

		// the server's update, its file records read by the loader's own data contract
		public SoftwareUpdate update(string key) {
			JsonElement configuration = JsonDocument.Parse(client.GetStringAsync("/api/v1/software/configuration?softwareMode=release&softwareKey=" + key).Result).RootElement;
			DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(SoftwareUpdateFile[]));
			// The raw updateFiles JSON is read by the DataContractJsonSerializer built for
			// SoftwareUpdateFile[], not by System.Text.Json.
			SoftwareUpdateFile[] files = (SoftwareUpdateFile[])serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(configuration.GetProperty("updateFiles").GetRawText())));
			return new SoftwareUpdate {
				key = configuration.GetProperty("updateKey").GetString(), channel = configuration.GetProperty("updateChannel").GetString(),
				number = configuration.GetProperty("updateNumber").GetString(), hash = configuration.GetProperty("updateHash").GetString(),
				created = configuration.GetProperty("updateCreated").GetString(), files = files
			};
		}

		public void Dispose() {
			client.Dispose();
			server.StopAsync().Wait();
		}
	}
}

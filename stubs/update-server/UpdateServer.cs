// Stand-in for the vendor's update server, which cannot be had. It serves the software packages of a
// folder laid out as <softwareKey>/<channel>/<number>/...files (the highest number is the current
// update; an image of it may lie beside the folder as <number>.png), answering only what the loader's
// HttpConnection asks. While a file named "maintenance" lies in the packages folder, every request
// gets 503. The analytics reports are appended to analytics.log beside the packages folder.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace com.rational.ag.updateserver {
	// **********************************************************************************************
	//
	//  Update server
	//
	// **********************************************************************************************
	public static class UpdateServer {
		public static void Main(string[] args) {
			if(args.Length < 1) {
				Console.Error.WriteLine("usage: update-server <packages folder> [urls, default https://localhost:5001]");
				return;
			}
			create(args[0], args.Length > 1 ? args[1] : "https://localhost:5001").Run();
		}

		// the server, with a new self-signed certificate for localhost written beside the packages folder
		public static WebApplication create(string packagesFolder, string urls) {
			DirectoryInfo packages = new DirectoryInfo(packagesFolder);
			string parent = packages.Parent.FullName;
			X509Certificate2 certificate = createCertificate();
			File.WriteAllBytes(Path.Combine(parent, "update-server.cer"), certificate.Export(X509ContentType.Cert));

			WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
			builder.WebHost.UseKestrelHttpsConfiguration().UseUrls(urls);
			builder.WebHost.ConfigureKestrel(options => options.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
			WebApplication app = builder.Build();

			// maintenance ******************************************************************************
			app.Use(async (context, next) => {
				if(File.Exists(Path.Combine(packages.FullName, "maintenance"))) {
					context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
				} else {
					await next(context);
				}
			});

			app.MapGet("/api/v1/status", (HttpContext context) => {
				context.Response.Headers.SetCookie = "session=" + Guid.NewGuid().ToString("N") + "; Path=/; Secure; HttpOnly";
				return Results.Ok();
			});

			app.MapGet("/api/v1/software/configuration", (string softwareMode, string softwareKey) => {
				DirectoryInfo update = findUpdate(packages, softwareKey, softwareMode);
				if(update == null) {
					return Results.StatusCode(StatusCodes.Status410Gone);
				}
				List<Dictionary<string, object>> files = listFiles(update);
				string hash = md5(Encoding.UTF8.GetBytes(string.Join("\n", files.Select(file => file["filePath"] + ":" + file["fileHash"]))));
				return Results.Json(new Dictionary<string, object> {
					{ "updateKey", softwareKey }, { "updateChannel", softwareMode }, { "updateNumber", update.Name },
					{ "updateCreated", update.LastWriteTimeUtc.ToString("yyyy-MM-ddTHH:mm:ssZ") }, { "updateHash", hash },
					{ "hasUpdateImage", File.Exists(update.FullName + ".png") }, { "updateFiles", files }
				});
			});

			app.MapGet("/api/v1/software/image", (string softwareMode, string softwareKey) => {
				DirectoryInfo update = findUpdate(packages, softwareKey, softwareMode);
				if(update == null || !File.Exists(update.FullName + ".png")) {
					return Results.StatusCode(StatusCodes.Status410Gone);
				}
				return Results.File(File.ReadAllBytes(update.FullName + ".png"), "image/png");
			});

			// a file's gzip, or the rest of it from a "Range: bytes=N-" request *************************
			app.MapGet("/api/v1/software/download", (string softwareMode, string softwareKey, int softwareFile) => {
				DirectoryInfo update = findUpdate(packages, softwareKey, softwareMode);
				FileInfo[] files = update == null ? new FileInfo[0] : sortedFiles(update);
				if(softwareFile < 1 || softwareFile > files.Length) {
					return Results.StatusCode(StatusCodes.Status410Gone);
				}
				return Results.File(gzip(File.ReadAllBytes(files[softwareFile - 1].FullName)), "application/octet-stream", enableRangeProcessing: true);
			});

			app.MapPost("/api/v1/analytics", async (HttpRequest request) => {
				using(StreamReader reader = new StreamReader(request.Body)) {
					string report = await reader.ReadToEndAsync();
					lock(typeof(UpdateServer)) {
						File.AppendAllText(Path.Combine(parent, "analytics.log"), report.Replace("\n", " ") + "\n");
					}
				}
				return Results.Ok();
			});

			return app;
		}

		// the highest number folder of a key and channel, or null *************************************
		private static DirectoryInfo findUpdate(DirectoryInfo packages, string softwareKey, string softwareMode) {
			if(softwareKey == null || softwareMode == null) {
				return null;
			}
			DirectoryInfo channel = new DirectoryInfo(Path.Combine(packages.FullName, softwareKey, softwareMode));
			if(!channel.Exists) {
				return null;
			}
			return channel.GetDirectories().MaxBy(number => string.Join(".", number.Name.Split('.').Select(part => part.PadLeft(10, '0'))));
		}

		// the files of an update, numbered from 1 in the order of their paths *************************
		private static FileInfo[] sortedFiles(DirectoryInfo update) {
			return update.GetFiles("*", SearchOption.AllDirectories).OrderBy(file => file.FullName, StringComparer.Ordinal).ToArray();
		}

		private static List<Dictionary<string, object>> listFiles(DirectoryInfo update) {
			FileInfo[] files = sortedFiles(update);
			return files.Select((file, index) => {
				byte[] data = File.ReadAllBytes(file.FullName);
				byte[] packed = gzip(data);
				return new Dictionary<string, object> {
					{ "fileId", index + 1 }, { "filePath", Path.GetRelativePath(update.FullName, file.FullName).Replace('\\', '/') },
					{ "fileHash", md5(data) }, { "fileSize", file.Length },
					{ "fileHashGzip", md5(packed) }, { "fileSizeGzip", (long)packed.Length }
				};
			}).ToList();
		}

		private static byte[] gzip(byte[] data) {
			using(MemoryStream output = new MemoryStream()) {
				using(GZipStream stream = new GZipStream(output, CompressionLevel.Optimal)) {
					stream.Write(data);
				}
				return output.ToArray();
			}
		}

		private static string md5(byte[] data) {
			return Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
		}

		private static X509Certificate2 createCertificate() {
			using(RSA key = RSA.Create(2048)) {
				CertificateRequest request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
				names.AddDnsName("localhost");
				request.CertificateExtensions.Add(names.Build());
				request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
				using(X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1))) {
					return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
				}
			}
		}
	}
}

/*
 * Talks HTTPS to the host named by the clientHost setting, to check for, download and report on
 * software updates. The constructor sets process-wide network defaults: no caching, TLS 1.2, and
 * the proxy from settings. connect() stores a session cookie that createRequest then attaches to
 * every later request. getUpdate, download and the two report methods each build one request, read
 * or send JSON or bytes, and close the response. Failed requests go through checkResponseState,
 * which turns selected HTTP status codes into the loader's own exceptions, while download keeps a
 * retry counter on the instance that is reset after each verified file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Net;
using System.Net.Cache;
using System.Runtime.Serialization.Json;
using com.rational.ag.loader.entities;
using com.rational.ag.loader.exceptions;
using com.rational.ag.loader.io;
using com.rational.ag.loader.settings;
using System.Windows.Media.Imaging;

namespace com.rational.ag.loader.connection {
	// **********************************************************************************************
	//
	//  HTTP Connection
	//
	// **********************************************************************************************
	class HttpConnection {
		/// <summary>
		/// HTTP method names passed to createRequest.
		/// </summary>
		public static readonly string GET               = "GET";
		public static readonly string POST              = "POST";

		/// <summary>
		/// First name=value pair of the Set-Cookie header seen by connect(); it is null until then,
		/// and once set it is sent with every request.
		/// </summary>
		private string cookie;
		/// <summary>
		/// Number of MD5 retries used for the file being downloaded. It is held on the instance so
		/// the recursive retries in download share it, and it is set back to 0 after a file
		/// verifies.
		/// </summary>
		private int fallbackCount;
		
		// constructor ******************************************************************************
		public HttpConnection() {
			// init changes static WebRequest and ServicePointManager settings, so creating any
			// instance affects every request the process makes afterwards.
			init();
		}
		
		// this connection focusses on _working_ rather than _management_ or _settings_ ************
		private void init() {
			// Nothing is read from or written to the cache, so status, configuration and file
			// bytes always come from the server.
			HttpWebRequest.DefaultCachePolicy                     = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
			
			ServicePointManager.Expect100Continue                 = true;
			// The assignment replaces the whole protocol set, leaving TLS 1.2 as the only protocol
			// enabled for the process.
			ServicePointManager.SecurityProtocol                  = SecurityProtocolType.Tls12;
			// Lifts the per-host limit on concurrent connections.
			ServicePointManager.DefaultConnectionLimit            = 9999;
			
			// proxyMode "0" disables proxying, "1" uses the system proxy and "2" uses proxyServer
			// with optional credentials; any other value leaves the default proxy unchanged.
			if(SettingsContext.get("proxyMode").Equals("0")) {
				WebRequest.DefaultWebProxy = null;
			} else if(SettingsContext.get("proxyMode").Equals("1")) {
				WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
			} else if(SettingsContext.get("proxyMode").Equals("2")) {
				if(SettingsContext.get("proxyServer") != null) {
					WebRequest.DefaultWebProxy                    = new WebProxy(new Uri(SettingsContext.get("proxyServer")));
				}
				
				// Credentials are set only when both username and password are present.
				if(SettingsContext.get("proxyUsername") != null && SettingsContext.get("proxyPassword") != null) {
					WebRequest.DefaultWebProxy.Credentials        = new NetworkCredential(SettingsContext.get("proxyUsername"), SettingsContext.get("proxyPassword"));
				}
			}
		}
		
		// create request ***************************************************************************
		private HttpWebRequest createRequest(string requestMethod, string requestUrl) {
			// Builds a request carrying identity headers and the session cookie. requestUrl is
			// appended right after the host with no separator added, so it must start with '/'.
			HttpWebRequest request                                = (HttpWebRequest)WebRequest.Create("https://" + SettingsContext.get("clientHost") + requestUrl);
			request.Method                                        = requestMethod;
			// The User-Agent ends with the entry assembly's four-part version number.
			request.UserAgent                                     = "ValvoLor/" + Assembly.GetEntryAssembly().GetName().Version.ToString();
			// Identifies the client to the server by clientId in From and by its language in
			// Accept-Language.
			request.Headers.Add(HttpRequestHeader.From,           SettingsContext.get("clientId"));
			request.Headers.Add(HttpRequestHeader.AcceptLanguage, SettingsContext.get("clientLanguage"));
			request.AllowAutoRedirect                             = true;
			
			// secure session established ***********************************************************
			if(cookie != null) {
				// The session comes from connect(); requests made before connect() go out without
				// a cookie.
				request.Headers.Add(HttpRequestHeader.Cookie, cookie);	
			}
			
			return request;
		}
		
		// check the state of a response ************************************************************
		public void checkResponseState(WebException exception, bool careNotFound) {
			// Maps a failed request to an exception. 410 Gone becomes NotFoundException when
			// careNotFound is true, and is the one case that returns without throwing when it is
			// false. 503 becomes MaintenanceException, 500 becomes IOException with the original
			// message, and any other status or non-HTTP failure such as a timeout rethrows the
			// WebException.
			if(exception.Status == WebExceptionStatus.ProtocolError && exception.Response != null) {
				var response                  = (HttpWebResponse)exception.Response;
				var statusCode                = response.StatusCode;
				// The status is copied before closing, so the error response's connection is
				// released before any throw.
				response.Close();
				
				// resources not found **********************************************************
				if(statusCode == HttpStatusCode.Gone) {
					if(careNotFound) {
						throw new NotFoundException();
					}
					
				// webservice not available *****************************************************	
				} else if(statusCode == HttpStatusCode.ServiceUnavailable) {
					throw new MaintenanceException();
				}
				
				// webservice currently not available *******************************************	
				else if(statusCode == HttpStatusCode.InternalServerError) {
					throw new IOException(exception.Message);
				} else {
					throw exception;
				}
			} else {
				throw exception;
			}
		}
		
		// create client cookie *********************************************************************
		public void connect() {
			// Opens the session by requesting the status endpoint, which is called only to obtain
			// the cookie.
			HttpWebRequest request     = null;
			HttpWebResponse response   = null;

			try {
				request                = createRequest(GET, "/api/v1/status");
				// A 20 second timeout replaces the default.
				request.Timeout        = 20000;
				response               = (HttpWebResponse)request.GetResponse();
				// Keeps only the text before the first ';', dropping attributes such as Path or
				// Expires, so the value can be sent back verbatim in the Cookie header.
				cookie  = response.Headers["Set-Cookie"].Split(';')[0];
				
			} catch (WebException exception) {
				// careNotFound is true, so a 410 here surfaces as NotFoundException.
				checkResponseState(exception, true);
			} finally {
				try {
					if(response != null) {
						response.Close();
					}
				} catch(NullReferenceException nullException) {
				}
			}
		}
		
		// check for software updates ***************************************************************
		public SoftwareUpdate getUpdate(string softwareKey, string softwareChannel) {
			// Fetches the update configuration for the key and channel (sent as softwareMode),
			// deserializes the JSON into a SoftwareUpdate, and fetches its description image when
			// the update is flagged as having one.
			HttpWebRequest request   = null;
			HttpWebResponse response = null;

			try {
				request             = createRequest(GET, "/api/v1/software/configuration?softwareMode=" + softwareChannel + "&softwareKey=" + softwareKey);
				response            = (HttpWebResponse)request.GetResponse();

				DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(SoftwareUpdate));
				SoftwareUpdate update                 = serializer.ReadObject(response.GetResponseStream()) as SoftwareUpdate;
				// downloadFiles and decompressFiles are not data members, so deserialization
				// leaves them null. They start empty here for the caller to fill, and
				// sendUpdateReport later sends them.
				update.downloadFiles                  = new List<SoftwareUpdateFile>();
				update.decompressFiles                = new List<SoftwareUpdateFile>();

				if(update.hasUpdateImage) {
					// The image request passes careNotFound false, so a 410 for the image leaves
					// descriptionImage null and the update is still returned.
					getUpdateImage(update);
				}
				
				return update;
			} catch (WebException exception) {
				checkResponseState(exception, true);
			} finally {
				try {
					if(response != null) {
						response.Close();
					}
				} catch(Exception nullException) {
				}
			}
			return null;
		}
		
		// get update image *************************************************************************
		public void getUpdateImage(SoftwareUpdate software) {
			// Downloads the description image into memory and stores it as a frozen BitmapImage on
			// software.descriptionImage. Nothing is stored when the server reports no positive
			// Content-Length.
			HttpWebRequest request   = null;
			HttpWebResponse response = null;

			// The buffer size comes from the clientDownloadBuffer setting; int.Parse throws if it
			// is missing or not a number.
			byte[] buffer            = new byte[int.Parse(SettingsContext.get("clientDownloadBuffer"))];
			int length               = 0;
			int bytesRead            = 0;
			long fileLength          = 0;

			try {
				request              = createRequest(GET, "/api/v1/software/image?softwareMode=" + software.channel + "&softwareKey=" + software.key);
				response             = (HttpWebResponse)request.GetResponse();
				// ContentLength is -1 when the server sends no length, and the check below then
				// skips the image.
				fileLength           = response.ContentLength;
				
				if(fileLength > 0) {
					using(Stream stream   = response.GetResponseStream()) {
						BitmapImage image = new BitmapImage();

						using (MemoryStream memoryStream = new MemoryStream()) {
							// Reads until the byte count equals the declared Content-Length; each
							// Read may return fewer bytes than the buffer holds.
							while (length < fileLength) {
								bytesRead = stream.Read(buffer, 0, buffer.Length);
								memoryStream.Write(buffer, 0, bytesRead);
								length += bytesRead;
							}

							// Rewinds so the decoder reads the image from its first byte.
							memoryStream.Position = 0;

							image.BeginInit();
							image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
							// OnLoad decodes the whole image during EndInit, which is why the
							// MemoryStream may be disposed at the end of its using block.
							image.CacheOption = BitmapCacheOption.OnLoad;
							image.UriSource = null;
							image.StreamSource = memoryStream;
							image.EndInit();
						}

						// A frozen image is read-only and can be used from threads other than the
						// one that created it.
						image.Freeze();
						software.descriptionImage = image;
					}
				}
			} catch (WebException exception) {
				// careNotFound is false, so a missing image is not an error.
				checkResponseState(exception, false);
			} finally {
				try {
					if(response != null) {
						response.Close();
					}
				} catch(NullReferenceException nullException) {
				}
			}
		}

		// download software update *****************************************************************
		public void download(SoftwareUpdate software, SoftwareUpdateFile file, Action<SoftwareUpdateFile> callback) {
			HttpWebRequest request    = null;
			HttpWebResponse response  = null;

			FileSystem fileSystem     = new FileSystem();
			// The file is named by id, not by path; decompress reads the same location.
			FileInfo fileInfo         = new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), "update/" + file.id));
			
			file.percent              = 0;
			byte[] buffer             = new byte[int.Parse(SettingsContext.get("clientDownloadBuffer"))];
			long length               = 0;
			int bytesRead             = 0;
			long fileLength           = 0;

			Stopwatch watch           = Stopwatch.StartNew();

			request                   = createRequest(GET, "/api/v1/software/download?softwareMode=" + software.channel + "&softwareKey=" + software.key + "&softwareFile=" + file.id);

			Logging.logInformation("Downloading: id=" + file.id);
			Logging.logInformation("Downloading: path=update/" + file.id);

			// resume download **************************************************************************
			if(fileInfo.Exists && fileInfo.Length < file.sizeGzip) {
				request.AddRange(fileInfo.Length);
				Logging.logInformation("Downloading: startByte=" + fileInfo.Length);
			} else {
				fileInfo.Delete();
				// Refresh clears the cached Exists value, so the position step below sees that the
				// file is gone.
				fileInfo.Refresh();
				Logging.logInformation("Downloading: startByte=0");
			}

			try {
				response              = (HttpWebResponse)request.GetResponse();
				fileLength            = response.ContentLength;
				
				using(Stream stream   = response.GetResponseStream()) {
					// Append creates the file when it is absent and otherwise writes after the
					// existing bytes.
					using (FileStream outputStream = new FileStream(fileInfo.FullName, FileMode.Append, FileAccess.Write)) {
						if(fileInfo.Exists) {
							outputStream.Position = fileInfo.Length;
						}

						// length counts only this response's bytes, so on a resume fileLength is
						// the remaining part and percent covers only that part. With 6000 bytes
						// expected and 3000 read, round(100 / 6000 * 3000) = 50. callback runs
						// once per buffer.
						while (length < fileLength) {
							bytesRead = stream.Read(buffer, 0, buffer.Length);
							outputStream.Write(buffer, 0, bytesRead);
							length += bytesRead;
							file.percent	= Convert.ToInt32(Math.Round((100d / fileLength) * length, 0));
							callback(file);
						}
					}
				}
				
				// integrity check
				if(!fileSystem.createMD5Hash(fileInfo).Equals(file.hashGzip)) {
					Logging.logInformation("Downloading: retry=" + fallbackCount);
					// Deleting the file makes the retry start again from byte 0. With
					// fallbackCount at 0, 1 and 2, three retries run, and the fourth mismatch
					// throws.
					fileInfo.Delete();

					if(fallbackCount < 3) {
						fallbackCount++;
						download(software, file, callback);
					} else {
						Logging.logInformation("Downloading: retry=" + fallbackCount + ", failed <=================");
						throw new CorruptedFileException("Download error file=" + file.id + " / " + file.path);
					}
				} else {
					watch.Stop();
					Logging.logInformation("Downloading: downloaded=" + length + " Bytes (" + FileSystem.createFormattedByteString(length) + ") in " + watch.ElapsedMilliseconds + "ms");
					Logging.logInformation("--------------------------------------------------------------");
					// Reset so the next file gets its own three retries.
					fallbackCount           = 0;
				}
			} catch (WebException exception) {
				checkResponseState(exception, true);
			} finally {
				try {
					if(response != null) {
						response.Close();
					}
				} catch(Exception nullException) {
				}
			}

			// Reported as complete once the download and check finish without throwing.
			file.percent = 100;
			callback(file);
		}
		
		// send usage information  ******************************************************************
		public void sendUpdateReport(SoftwareUpdate update, long updateTime) {
			// Builds an Analytics record from settings and the finished update, serializes it to
			// JSON, and POSTs it to /api/v1/analytics. Every exception, including serialization
			// and network errors, is logged and swallowed, and the response body is ignored.
			HttpWebRequest request   = null;
			HttpWebResponse response = null;

			try {
				// create dataset *******************************************************************
				string jsonString            = null;
				
				// Serializes into memory first so the body's length is known before the request
				// stream opens.
				using(MemoryStream memoryStream = new MemoryStream()) {
					Analytics analytics  = new Analytics();
					analytics.clientId   = SettingsContext.get("clientId");
					analytics.clientLanguage= SettingsContext.get("clientLanguage");
					analytics.clientKey  = SettingsContext.get("clientKey");
					analytics.clientChannel= SettingsContext.get("clientChannel");
					analytics.clientHash = SettingsContext.get("clientHash");
					analytics.clientProxyMode= SettingsContext.get("proxyMode");
					analytics.clientVersion= Assembly.GetEntryAssembly().GetName().Version.ToString();
					analytics.softwareKey= update.key;
					analytics.softwareChannel= update.channel;
					analytics.updateKey  = update.hash;
					analytics.updateTime = updateTime;
					// These are the lists the caller filled after getUpdate started them empty.
					analytics.updateDownloadFiles  = update.downloadFiles;
					analytics.updateDecompressFiles= update.decompressFiles;
					
					DataContractJsonSerializer serializer   = new DataContractJsonSerializer(typeof(Analytics));
					serializer.WriteObject(memoryStream, analytics);
					memoryStream.Position                   = 0;
					
					using(StreamReader streamReader = new StreamReader(memoryStream)) {
						jsonString       = streamReader.ReadToEnd();
					}
				}
				
				// send data ************************************************************************
				request                  = createRequest(POST, "/api/v1/analytics");
				request.ContentType      = "text/json";
				// The length is counted in UTF-8 because StreamWriter writes UTF-8 without a
				// byte-order mark by default; a mismatch would make the request fail.
				request.ContentLength    = System.Text.Encoding.UTF8.GetByteCount(jsonString);

				using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream())) {
					streamWriter.Write(jsonString);
					streamWriter.Flush();
					streamWriter.Close();
				}

				// Sends the body and waits for the server; the response is only closed.
				response                 = (HttpWebResponse)request.GetResponse();

				// ignore response ******************************************************************
			} catch(Exception exception) {
				Logging.logError(exception);
			} finally {
				try {
					if(response != null) {
						response.Close();
					}
				} catch(Exception nullException) {
				}
			}
		}
		
		// send error report ************************************************************************
		public void sendErrorReport(int errorCode, string errorMessage) {
			// Same flow as sendUpdateReport, but with an AnalyticsError record carrying errorCode
			// and errorMessage, posted to the same endpoint; failures are logged and never thrown.
			HttpWebRequest request   = null;
			HttpWebResponse response = null;
			
			try {
				// create dataset *******************************************************************
				string jsonString            = null;
				
				using(MemoryStream memoryStream = new MemoryStream()) {
					AnalyticsError analytics  = new AnalyticsError();
					analytics.clientId   = SettingsContext.get("clientId");
					analytics.clientLanguage= SettingsContext.get("clientLanguage");
					analytics.clientKey  = SettingsContext.get("clientKey");
					analytics.clientChannel= SettingsContext.get("clientChannel");
					analytics.clientHash = SettingsContext.get("clientHash");
					analytics.clientProxyMode= SettingsContext.get("proxyMode");
					analytics.errorCode  = errorCode;
					analytics.errorMessage  = errorMessage;
					
					DataContractJsonSerializer serializer   = new DataContractJsonSerializer(typeof(AnalyticsError));
					serializer.WriteObject(memoryStream, analytics);
					memoryStream.Position                   = 0;
					
					using(StreamReader streamReader = new StreamReader(memoryStream)) {
						jsonString       = streamReader.ReadToEnd();
					}
				}
				
				// send data ************************************************************************
				request                  = createRequest(POST, "/api/v1/analytics");
				request.ContentType      = "text/json";
				request.ContentLength    = System.Text.Encoding.UTF8.GetByteCount(jsonString);

				using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream())) {
					streamWriter.Write(jsonString);
					streamWriter.Flush();
					streamWriter.Close();
				}

				response                 = (HttpWebResponse)request.GetResponse();

				// ignore response ******************************************************************
			} catch(Exception exception) {
				Logging.logError(exception);
			} finally {
				try {
					if(response != null) {
						response.Close();
					}
				} catch(Exception nullException) {
				}
			}
		}
	}
}

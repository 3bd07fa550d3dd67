/*
 * Performs the local file steps of an update, relative to the current directory. Downloaded gzip
 * files sit in update/, named by file id. decompress expands each into update/<path>, checks its
 * MD5 hash and deletes the gzip. clean removes files of the previously installed configuration
 * that the new update no longer contains, and move then carries the new files from a source folder
 * into the target. Helpers compute lowercase MD5 hex strings, check free disk space, format byte
 * counts, and write and start an update script placed one folder up.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Security.Cryptography;
using com.rational.ag.loader.entities;
using com.rational.ag.loader.exceptions;
using com.rational.ag.loader.settings;

namespace com.rational.ag.loader.io {
	// **********************************************************************************************
	//
	//  Filesystem operations
	//
	// **********************************************************************************************
	class FileSystem {
		/// <summary>
		/// Hashes the whole file and returns 32 lowercase hex digits with BitConverter's dashes
		/// removed; for example, bytes AB 01 become "AB-01" and then "ab01". Server hashes must use
		/// the same form to compare equal.
		/// </summary>
		public string createMD5Hash(FileInfo file) {
			using(FileStream inputStream = file.OpenRead()) {
				using(var md5 = new MD5CryptoServiceProvider()) {
					return BitConverter.ToString(md5.ComputeHash(inputStream)).Replace("-", "").ToLower();
				}
			}
		}
		
		// create md5 hash **************************************************************************
		public string createMD5Hash(string file) {
			// Same result as the FileInfo overload; a relative path resolves against the current
			// directory.
			FileInfo fileInfo = new FileInfo(file);

			using(FileStream inputStream = fileInfo.OpenRead()) {
				using(var md5 = new MD5CryptoServiceProvider()) {
					return BitConverter.ToString(md5.ComputeHash(inputStream)).Replace("-", "").ToLower();
				}
			}
		}
		
		// check update folder ***********************************************************************
		public void checkUpdateFolder() {
			// Creates update/ under the current directory when it does not exist; download and
			// decompress use this folder.
			DirectoryInfo updateFolder               = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "update/"));

			if(!updateFolder.Exists) {
				updateFolder.Create();
			}
		}
		
		// delete pkgs folder ************************************************************************
		public void deletePKGSFolder() {
			// The pkgs folder lies one level above the current directory. Errors from the
			// recursive delete are ignored, so some files can remain.
			DirectoryInfo pkgsFolder                 = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "../pkgs/"));
			
			if(pkgsFolder.Exists) {
				Logging.logInformation("Deleting directory: path=" + pkgsFolder.FullName);

				try {
					Directory.Delete(pkgsFolder.FullName, true);
				} catch(Exception exception) {
				}
			}
		}
		
		// delete update folder **********************************************************************
		public void deleteUpdateFolder() {
			DirectoryInfo updateFolder               = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "update/"));

			if(updateFolder.Exists) {
				try {
					// Errors are ignored here as well, so the folder may survive in part.
					Directory.Delete(updateFolder.FullName, true);
				} catch(Exception exception) {
				}
			}
		}
		
		// execute update script *********************************************************************
		public void executeUpdateScript() {
			// Writes update.cmd one folder above the current directory from an embedded resource,
			// with %{currentDirectory} replaced by the current directory, then starts it without
			// waiting for it to finish.
			File.WriteAllText(Directory.GetCurrentDirectory() + "/../update.cmd", Properties.Resources.application_update_script.Replace("%{currentDirectory}", Directory.GetCurrentDirectory()), System.Text.Encoding.GetEncoding(852));
			Process.Start(Directory.GetCurrentDirectory() + "/../update.cmd");
		}

		// calculate required space ******************************************************************
		public static void calculateRequiredSpace(SoftwareUpdate configuration) {
			// Compares free space only on the drive whose root matches the current directory's; if
			// no ready drive matches, nothing is thrown. configuration.size is not read from JSON,
			// so the caller must set it first.
			DriveInfo[] drives = DriveInfo.GetDrives();

			foreach (DriveInfo drive in drives) {
				if (drive.IsReady && drive.Name == Path.GetPathRoot(Environment.CurrentDirectory)) {
					if (drive.TotalFreeSpace < configuration.size) {
						throw new StorageException("Free space on drive: " + createFormattedByteString(drive.TotalFreeSpace) + " - required space: " + createFormattedByteString(configuration.size));
					}
				}
			}
		}
		
		// create formatted byte string *************************************************************
		public static string createFormattedByteString(long bytes) {
			// Divides by 1024 until the value is below 1024, truncating to two decimals at each
			// step. 1500 becomes 1.46 and prints "1.46 KB", while 500 stays in bytes and prints
			// "500.00  B".
			double value = bytes;
			int order = 0;
			string[] sizes = { "{0:0.00}  B", "{0} KB", "{0} MB", "{0} GB", "{0} TB", "{0} PB", "{0} EB" };

			while (order < sizes.Length && value >= 1024) {
				value = ((long) ((100 * value) / 1024)) / 100d;
				order += 1;
			}

			return string.Format(sizes[order], value);
		}

		// decompress file **************************************************************************
		public void decompress(SoftwareUpdateFile file, Action<SoftwareUpdateFile> callback) {
			FileInfo fileInfoDestination  = new FileInfo("update/" + file.path);
			FileInfo fileInfoSource       = new FileInfo("update/" + file.id);
			
			Stopwatch watch               = Stopwatch.StartNew();

			// Creates every missing parent folder of the destination path.
			Directory.CreateDirectory(fileInfoDestination.Directory.FullName); 

			// delete file before decompression
			if(File.Exists(fileInfoDestination.FullName) && !file.hash.Equals(createMD5Hash(fileInfoDestination))) {
				File.Delete(fileInfoDestination.FullName);
			}

			Logging.logInformation("Decompressing: id=" + file.id);
			Logging.logInformation("Decompressing: path=update/" + file.path);
			
			if(File.Exists(fileInfoSource.FullName)) {
				try {
					// create gzip
					using(GZipStream gZipStream = new GZipStream(File.OpenRead(fileInfoSource.FullName), CompressionMode.Decompress)) {
						using (FileStream outputStream = new FileStream(fileInfoDestination.FullName, FileMode.Create, FileAccess.Write)) {
							// The buffer size comes from the clientDecompressionBuffer setting.
							byte[] buffer       = new byte[int.Parse(SettingsContext.get("clientDecompressionBuffer"))];
							long length         = 0;
							int bytesRead       = 0;

							// Reads until the gzip stream returns 0. percent is decompressed bytes
							// over file.size; for example, 512 of 2048 bytes gives 25.
							while ((bytesRead = gZipStream.Read(buffer, 0, buffer.Length)) > 0) {
								outputStream.Write(buffer, 0, bytesRead);
								length += bytesRead;
								
								if(length > 0) {
									file.percent  = Convert.ToInt32(Math.Round((((double)length / file.size) * 100), 0));
								}

								callback(file);
							}
						}
					}
				} catch(Exception exception) {
				}

				// integrity check
				if(!createMD5Hash(fileInfoDestination).Equals(file.hash)) {
					fileInfoSource.Delete();
					throw new CorruptedFileException("Decompression error, file: " + file.id + " / " + file.path);
				} else {
					watch.Stop();
						Logging.logInformation("Decompressing: decompressed=" + file.size + "Bytes (" + createFormattedByteString(file.size) + ") in " + watch.ElapsedMilliseconds + "ms");
						Logging.logInformation("--------------------------------------------------------------");
					// The gzip is deleted after success too, so update/ ends up holding only
					// decompressed files.
					fileInfoSource.Delete();
				}
			}
		}

		// clean update destination folder ***********************************************************
		public void clean(SoftwareUpdate newUpdate, DirectoryInfo target) {
			// Loads the previously installed configuration. For each of its files that
			// newUpdate.containsFile rejects, it deletes the copy under target, then deletes the
			// parent folder once that folder holds no files.
			SoftwareUpdate localConfiguration        = SettingsContext.loadUpdate();

			Logging.logInformation("Cleaning directory: path=" + target.FullName);

			// The pkgs folder is removed on every clean.
			deletePKGSFolder();

			// With no stored configuration, nothing is deleted.
			if(localConfiguration != null && localConfiguration.files != null) {
				// delete all local files that are not containes within the new one
				foreach(SoftwareUpdateFile file in localConfiguration.files) {
					if(!newUpdate.containsFile(file)) {
						var targetFile         = new FileInfo(Path.Combine(target.FullName, file.path));
						var targetParentFolder = new DirectoryInfo(targetFile.Directory.FullName);
						
						try {
							if(targetFile.Exists) {
								Logging.logInformation("Deleting: file=" + targetFile.FullName);
								targetFile.Delete();
							}
							
							// Only files are counted. A folder that still holds subfolders fails
							// the non-recursive Delete, and that error is ignored.
							if(targetParentFolder.GetFiles().Length == 0) {
								Logging.logInformation("Deleting: folder=" + targetParentFolder.FullName);
								targetParentFolder.Delete();
							}
						} catch (Exception exception) {
						}
					}
				}
			}
			Logging.logInformation("--------------------------------------------------------------");
		}
		
		// move update files *************************************************************************
		public void move(SoftwareUpdate newUpdate, DirectoryInfo sourceFolder, DirectoryInfo targetFolder) {
			// Moves each file of newUpdate found under sourceFolder to the same relative path
			// under targetFolder; files missing from sourceFolder are skipped.
			Logging.logInformation("Moving files: source=" + sourceFolder.FullName);
			Logging.logInformation("Moving files: target=" + targetFolder.FullName);

			// update software files
			foreach(SoftwareUpdateFile file in newUpdate.files) {
				var sourceFile    = new FileInfo(Path.Combine(sourceFolder.FullName, file.path));
				var targetFile    = new FileInfo(Path.Combine(targetFolder.FullName, file.path));

				// move file
				if(sourceFile.Exists) {
					Stopwatch watch        = Stopwatch.StartNew();

					// create directory
					if(!targetFile.Directory.Exists) {
						Directory.CreateDirectory(targetFile.Directory.FullName);		
					}

					// delete file before move
					if(targetFile.Exists) {
						// FileInfo.MoveTo throws when the destination exists, so the old copy is
						// deleted first.
						targetFile.Delete();
					}
					
					watch.Stop();

					Logging.logInformation("Moving files: path=" + file.path + " in " + watch.ElapsedMilliseconds + " ms");					
					sourceFile.MoveTo(targetFile.FullName);
				}
			}
			Logging.logInformation("--------------------------------------------------------------");
		}
	}
}

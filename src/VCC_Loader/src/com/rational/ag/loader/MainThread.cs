/*
 * Runs the loader's update workflow on a worker thread and sends every screen change to MainWindow
 * through its Dispatcher. findUpdates works in two passes that share this instance's fields. The
 * first pass connects and checks the loader itself; if its hash or version differs, the loader is
 * updated, ending in an update script. Otherwise it compares the first configured software package
 * file by file and asks the user. After enableUpdate(true), the next call downloads, decompresses
 * and moves the stored update into the parent folder. Failures in either pass are caught in
 * findUpdates, logged and mapped to an error screen; some are also reported to the server.
 */
using System.Reflection;

namespace com.rational.ag.loader {

    using com.rational.ag.loader.connection;
    using com.rational.ag.loader.entities;
    using com.rational.ag.loader.io;
    using com.rational.ag.loader.exceptions;
    using com.rational.ag.loader.settings;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using System.Threading;
    using System.Windows.Threading;

    internal class MainThread {

        // private
        private MainWindow mainWindow = null;
        /// <summary>
        /// Created by each checking pass of findUpdates, then reused by the install pass and by the
        /// error handlers that call sendErrorReport.
        /// </summary>
        private HttpConnection httpConnection = null;
        /// <summary>
        /// Set by checkSoftwareUpdate. The install pass of findUpdates installs exactly this
        /// object, so its file lists and size are the ones checkUpdateFiles built.
        /// </summary>
        private SoftwareUpdate update = null;
        /// <summary>
        /// False makes findUpdates check and true makes it install. Every catch in findUpdates sets
        /// it back to false, so the next call starts again with checking.
        /// </summary>
        private Boolean updateEnabled = false;
        /// <summary>
        /// Set once a loader update is found; from then on findUpdates skips the software check,
        /// and nothing in this class clears it.
        /// </summary>
        private Boolean locked = false;

        /// <summary>
        /// Shared by updateClient and updateSoftware. Stopwatch.Start resumes without resetting, so
        /// ElapsedMilliseconds is the total time this instance has measured so far.
        /// </summary>
        private Stopwatch stopWatch = null;

        // public
        public MainThread(MainWindow mainWindow) {
            this.mainWindow = mainWindow;

            stopWatch = new Stopwatch();
        }

        public void findUpdates() {
            try {
                // The install branch below relies on httpConnection and update having been set by
                // an earlier checking call.
                if (!updateEnabled) {

                    // create http connection
                    httpConnection = new HttpConnection();
                    httpConnection.connect();

                    // check client update
                    checkClientUpdate();

                    // check software update
                    if (!locked) {
                        // An empty software list is a configuration error. Otherwise only the
                        // first entry is checked, because the loop exits after one iteration.
                        if (SettingsContext.getSoftware().Count == 0) {
                            throw new ConfigurationException("no software configuration found");
                        } else if (SettingsContext.getSoftware().Count >= 1) {
                            // it's supported to check only one software package per start
                            foreach (Software software in SettingsContext.getSoftware()) {
                                checkSoftwareUpdate(software);
                                break;
                            }
                        }
                    }
                } else {
                    // Installs the update stored by the previous checking pass.
                    updateSoftware(update);
                }
            } catch (ConfigurationException ex) {
                updateEnabled = false;

                // log the exception
                Logging.logError(ex);

                // configuration is missing
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    mainWindow.showErrorConfiguration();
                }));
            } catch (NotFoundException ex) {
                updateEnabled = false;

                // log the exception
                Logging.logError(ex);

                // report to server
                httpConnection.sendErrorReport(1, ex.ToString());

                // version is missing (http 404)
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    mainWindow.showErrorConfiguration();
                }));
            } catch (MaintenanceException ex) {
                updateEnabled = false;

                // log the exception
                Logging.logError(ex);

                // maintenance (http 500)
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    mainWindow.showErrorMaintenance();
                }));
            } catch (WebException ex) {
                updateEnabled = false;

                // log the exception
                Logging.logError(ex);

                // no internet connection
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    mainWindow.showErrorNetwork();
                }));
            } catch (StorageException ex) {
                updateEnabled = false;

                // log the exception
                Logging.logError(ex);

                // storage issue
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    mainWindow.showErrorStorage();
                }));
            } catch (CorruptedFileException ex) {
                updateEnabled = false;

                // log the exception
                Logging.logError(ex);

                // corrupt file
                httpConnection.sendErrorReport(2, ex.ToString());
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    mainWindow.showErrorUpdate();
                }));
            } catch (IOException ex) {
                updateEnabled = false;

                // log the exception
                Logging.logError(ex);

                // io issue
                httpConnection.sendErrorReport(3, ex.ToString());
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    mainWindow.showErrorUpdate();
                }));
            } catch (SerializationException ex) {
                updateEnabled = false;

                // log the exception
                Logging.logError(ex);

                // configuration is missing
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    mainWindow.showErrorNotFound();
                }));
            } catch (UnauthorizedAccessException ex) {
                updateEnabled = false;

                // log the exception
                Logging.logError(ex);

                // access denied
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    mainWindow.showErrorPermissions();
                }));
            } catch (Exception ex) {
                // Any exception not matched above lands here and shows the maintenance screen, the
                // same one used for an HTTP 500.
                updateEnabled = false;

                // log the exception
                Logging.logError(ex);

                // unexpected error
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    mainWindow.showErrorMaintenance();
                }));
            }
        }

        /// <summary>
        /// Switches findUpdates between checking (false) and installing (true); the change takes
        /// effect on the next call.
        /// </summary>
        public void enableUpdate(Boolean state) {
            this.updateEnabled = state;
        }

        // private
        private void checkClientUpdate() {
            // Asks the server for the loader's own package, identified by the clientKey and
            // clientChannel settings.
            SoftwareUpdate clientUpdate = httpConnection.getUpdate(SettingsContext.get("clientKey"), SettingsContext.get("clientChannel"));

            // check cache/config
            if (SettingsContext.get("clientHash") == null) {
                // Seeds a hash when none is stored, so the Equals comparison below has a value to
                // compare against.
                SettingsContext.set("clientHash", "test");
            }

            if (!clientUpdate.hash.Equals(SettingsContext.get("clientHash")) || !clientUpdate.number.Equals(Assembly.GetEntryAssembly().GetName().Version.ToString())) {

                // The loader gets no per-file comparison: every file goes into both the download
                // and the decompress list.
                clientUpdate.downloadFiles.AddRange(clientUpdate.files);
                clientUpdate.decompressFiles.AddRange(clientUpdate.files);

                // Blocks the software check that findUpdates would otherwise run after this method
                // returns.
                locked = true;
                
                Logging.logInformation("Update available: key=" + clientUpdate.key);
                Logging.logInformation("Update available: channel=" + clientUpdate.channel);
                Logging.logInformation("Update available: name=" + clientUpdate.number);
                Logging.logInformation("Update available: hash=" + clientUpdate.hash);
                Logging.logInformation("Update available: created=" + clientUpdate.created);
                Logging.logInformation("Update available: size=" + clientUpdate.size);
                Logging.logInformation("--------------------------------------------------------------");

                updateClient(clientUpdate);
            }
        }

        // private
        private void checkSoftwareUpdate(Software software) {
            // prepare software update
            DirectoryInfo folderTarget = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "../"));

            // get update 
            update = httpConnection.getUpdate(software.key, software.channel);

            // check that all file paths stay inside the target folder
            checkFilePaths(update, folderTarget);

            // check existing files and calculate hash
            checkUpdateFiles(update, folderTarget);

            // compare update
            if (update.update) {
                // checkUpdateFiles sets this flag whenever a file needs downloading, decompressing
                // or moving into the parent of the current directory.
                Logging.logInformation("Update available: key=" + update.key);
                Logging.logInformation("Update available: channel=" + update.channel);
                Logging.logInformation("Update available: name=" + update.number);
                Logging.logInformation("Update available: hash=" + update.hash);
                Logging.logInformation("Update available: created=" + update.created);
                Logging.logInformation("Update available: size=" + update.size);
                Logging.logInformation("--------------------------------------------------------------");

                // ask for permission to update software
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    // This only prompts the user. The install happens in a later findUpdates call,
                    // after enableUpdate(true).
                    mainWindow.showUpdateSoftware(update);
                }));
            } else {
                // Nothing to install. Metadata is stored only when no saved record exists for this
                // key, or the saved one has no hash; an existing record is kept.
                SoftwareUpdate cachedUpdate = SettingsContext.loadUpdate(software.key);
                if (cachedUpdate == null || cachedUpdate.hash == null) {
                    SettingsContext.saveUpdate(update);
                }

                // show update complete
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    mainWindow.showUpdateComplete(update);
                }));
            }
        }

        // private
        private void updateClient(SoftwareUpdate update) {
            // start <-freezing
            stopWatch.Start();

            FileSystem fileSystem = new FileSystem();

            // clean update folder
            fileSystem.checkUpdateFolder();

            // create update-directory object
            DirectoryInfo folderSource = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "update/"));
            // The loader's own files target the current directory, while software targets its
            // parent.
            DirectoryInfo folderTarget = new DirectoryInfo(Directory.GetCurrentDirectory());

            // check that all file paths stay inside the target folder
            checkFilePaths(update, folderTarget);

            // calculate free space
            FileSystem.calculateRequiredSpace(update);

            // show software update
            mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                mainWindow.showUpdateClient(update);
            }));

            // client is invoked
            for (int index = 1; index <= 10; index++) {
                // Invoke is synchronous, so the delegate reads index before the loop advances it.
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    mainWindow.displayTimer(index * 10, 10 - index);
                }));
                Thread.Sleep(1000);
            }

            // download update
            downloadFiles(update);

            // decompress update
            decompressFiles(update);

            // show downloaded updated
            mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                // After the move screen, the method reports the elapsed time and saves the new
                // hash, so the next start sees a match. Only then does it run the update script,
                // so the hash is already stored when the script runs.
                mainWindow.showUpdateMove(update);
            }));

            // stop <-freezing
            stopWatch.Stop();

            // report update to rational server
            httpConnection.sendUpdateReport(update, stopWatch.ElapsedMilliseconds);

            // rewrite settings
            SettingsContext.set("clientHash", update.hash);

            // execute update.cmd
            fileSystem.executeUpdateScript();
        }

        // private
        private void updateSoftware(SoftwareUpdate update) {
            // start <-freezing
            stopWatch.Start();

            FileSystem fileSystem = new FileSystem();

            // clean update folder
            fileSystem.checkUpdateFolder();

            // create update-directory object
            DirectoryInfo folderSource = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "update/"));
            // This is the same target checkSoftwareUpdate used, and its checkFilePaths call
            // already validated this update's paths against it.
            DirectoryInfo folderTarget = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "../"));

            // calculate free space
            FileSystem.calculateRequiredSpace(update);

            // download software update
            downloadFiles(update);

            // decompress software update
            decompressFiles(update);

            // show downloaded updated
            mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                mainWindow.showUpdateMove(update);
            }));

            // clean folder and move
            fileSystem.clean(update, folderTarget);
            // Order matters: the target is cleaned first, then files are moved from update/ into
            // it, then the update folder is removed. Metadata is saved only after these steps
            // succeed, so a failed move leaves the previous record in place.
            fileSystem.move(update, folderSource, folderTarget);
            fileSystem.deleteUpdateFolder();

            // stop <-freezing
            stopWatch.Stop();

            // report update to rational server
            httpConnection.sendUpdateReport(update, stopWatch.ElapsedMilliseconds);

            // save update metadata
            SettingsContext.saveUpdate(update);

            // show software update
            mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                mainWindow.showUpdateComplete(update);
            }));
        }

        // private
        private static void checkFilePaths(SoftwareUpdate update, DirectoryInfo folderTarget) {
            // Resolves the target to an absolute path ending in a separator, so the prefix test
            // cannot match a sibling folder. With base C:\app\ the path C:\app2\x is rejected,
            // which a base of C:\app would let through.
            String basePath = Path.GetFullPath(folderTarget.FullName);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                basePath += Path.DirectorySeparatorChar;
            }

            foreach (SoftwareUpdateFile file in update.files) {
                // GetFullPath resolves .. segments, and a rooted file.path replaces the base
                // entirely. For example, ../x.dll resolves above the base and fails the test.
                String fullPath = Path.GetFullPath(Path.Combine(basePath, file.path));
                if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) {
                    // The IOException reaches findUpdates, which reports it with code 3 and shows
                    // the update error screen.
                    throw new IOException("file path outside of target folder: " + file.path);
                }
            }
        }

        // private
        private void checkUpdateFiles(SoftwareUpdate update, DirectoryInfo folderTarget) {
            // Sorts each file into the two lists by where a copy exists and whether its MD5
            // matches, and flags the update whenever a file needs any work. A file that already
            // matches in the target is left out entirely.
            FileSystem fileSystem = new FileSystem();

            // init package size
            update.size = 0;
            long maxFileSize = 0;

            // iterate through all files
            foreach (SoftwareUpdateFile file in update.files) {

                // check if file is unpacked
                if (File.Exists(Path.Combine(folderTarget.FullName, file.path))) {

                    // compare hash and replace file
                    if (!fileSystem.createMD5Hash(Path.Combine(folderTarget.FullName, file.path)).Equals(file.hash)) {
                        // The installed file differs, so it is fetched and unpacked again.
                        update.downloadFiles.Add(file);
                        update.decompressFiles.Add(file);
                        update.update = true;
                    }

                    // check if file is packed
                } else if (File.Exists("update/" + file.id)) {

                    // compare hash and replace file
                    if (!fileSystem.createMD5Hash("update/" + file.id).Equals(file.hashGzip)) {
                        // A downloaded archive under update/<id> is checked against the compressed
                        // hash; when it matches, only decompression is needed.
                        update.downloadFiles.Add(file);
                        update.decompressFiles.Add(file);
                        update.update = true;
                    } else {
                        update.decompressFiles.Add(file);
                        update.update = true;
                    }

                } else if (File.Exists("update/" + file.path)) {

                    // compare hash and replace file
                    if (!fileSystem.createMD5Hash("update/" + file.path).Equals(file.hash)) {
                        // An unpacked copy under update/<path> that matches goes into neither list
                        // but still sets the flag, so the install pass moves it into place.
                        update.downloadFiles.Add(file);
                        update.decompressFiles.Add(file);
                        update.update = true;
                    } else {
                        update.update = true;
                    }

                } else {
                    // No copy exists anywhere, so the file needs a full download and decompress.
                    update.downloadFiles.Add(file);
                    update.decompressFiles.Add(file);
                    update.update = true;
                }
            }

            // calculate the maximum disk space required for downloading .gz files
            foreach (SoftwareUpdateFile file in update.downloadFiles) {
                // The size is the largest archive among the downloads plus the sum of all
                // decompressed sizes. For example, archives of 40 and 70 with decompressed sizes
                // 100 and 200 give 70 + 300 = 370; with no files it stays 0.
                if (file.sizeGzip > maxFileSize) {
                    maxFileSize = file.sizeGzip;
                }
            }

            // add the space required for the decompressed files
            foreach (SoftwareUpdateFile file in update.decompressFiles) {
                maxFileSize += file.size;
            }

            // Replaces whatever size came from the server with this computed figure.
            update.size = maxFileSize;
        }

        // private
        private void downloadFiles(SoftwareUpdate update) {
            // Skipped entirely, screen included, when nothing needs downloading, e.g. when every
            // archive under update/ already matched.
            if (update.downloadFiles.Count > 0) {
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    mainWindow.showUpdateDownload(update);
                }));

                // download all files
                foreach (SoftwareUpdateFile file in update.downloadFiles) {
                    try {
                        // progressCallback is handed to the download for progress reporting. The
                        // per-file display follows once the download returns, then a one-second
                        // pause.
                        httpConnection.download(update, file, progressCallback);

                        // frontend: display progress
                        mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                            mainWindow.displayDownloadProgress(file);
                        }));
                        Thread.Sleep(1000);
                    } catch (CorruptedFileException) {
                        // A corrupted download stops the loop and propagates to findUpdates, which
                        // reports it with code 2.
                        throw;
                    }
                }
            }
        }

        // private
        private void decompressFiles(SoftwareUpdate update) {
            // The decompress list can include files not downloaded in this run, such as a matching
            // archive already under update/.
            if (update.decompressFiles.Count > 0) {
                FileSystem fileSystem = new FileSystem();

                // frontend: display progress
                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                    mainWindow.showUpdateDecompress(update);
                }));

                // decompress all files
                foreach (SoftwareUpdateFile file in update.decompressFiles) {
                    try {
                        // Decompression failures propagate the same way as download failures and
                        // end the whole install.
                        fileSystem.decompress(file, progressCallback);

                        // frontend: display progress
                        mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                            mainWindow.displayDecompressProgress(file);
                        }));
                        Thread.Sleep(1000);
                    } catch (CorruptedFileException) {
                        throw;
                    }
                }
            }
        }

        // callback for decompressing and downloading a file
        private void progressCallback(SoftwareUpdateFile file) {
            // frontend: display progress
            mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                // Invoke blocks this worker thread until the UI thread has run displayProgress, so
                // progress updates arrive in order.
                mainWindow.displayProgress(file);
            }));
        }
    }
}

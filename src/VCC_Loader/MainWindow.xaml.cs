/*
 * Drives the loader's single window through the stages of an update: a check, client and software
 * notices, download, decompress, move, completion, and several error screens. Each show method
 * clears the content grid and progress area, sets a colored notification, and hosts one stage
 * control. It also sets allowClose, which Window_Closing reads to block closing during the busy
 * stages. A MainThread built with this window runs findUpdates on a separate thread, and the
 * public display and show methods are the members it can reach. Events raised by the hosted
 * controls restart that work, continue it, or open the settings dialog.
 */
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace com.rational.ag.loader
{
    public partial class MainWindow: Window
    {
        /// <summary>
        /// Worker given this window at construction; replaced on restart but reused when the
        /// software update is started.
        /// </summary>
        private MainThread mainThread;
        /// <summary>
        /// Read by Window_Closing; false while a stage is running, true on stages where the user
        /// may leave.
        /// </summary>
        private bool allowClose = true;

        public MainWindow()
        {
            this.InitializeComponent();

            this.header.Title = "VCC-Loader";
        }

        /// <summary>
        /// Shows the entry assembly's version, puts up the check screen before the worker starts,
        /// then starts findUpdates on a new thread so the window stays responsive.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.labelClientVersion.Content = "Version " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();

            this.showUpdateCheck();

            this.mainThread = new MainThread(this);
            Thread thread   = new Thread(this.mainThread.findUpdates);

            thread.Start();
        }

        private void clearControls()
        {
            this.contentGrid.Children.Clear();
        }

        /// <summary>
        /// Also resets the header title to the same text the constructor set.
        /// </summary>
        private void setNotification(SolidColorBrush brush, string message)
        {
            this.header.Title = "VCC-Loader";
            this.labelNotification.Background = brush;
            this.labelNotification.Content = message;
        }

        /// <summary>
        /// Fills the shared progress bar and caption from the file's percent, e.g. percent 42 with
        /// path "data/a.bin" gives "42% - data/a.bin", and reveals both progress labels that
        /// clearProgress collapsed.
        /// </summary>
        public void displayProgress(entities.SoftwareUpdateFile file)
        {
            this.progressBar.Value = file.percent;
            this.valueProgress.Content = file.percent + "% - " + file.path;
            this.valueProgress.Visibility = Visibility.Visible;
            this.labelProgress.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Forwards the file to each hosted download control; the exact type comparison skips any
        /// subclass of UpdateDownload.
        /// </summary>
        public void displayDownloadProgress(entities.SoftwareUpdateFile file)
        {
            foreach(UIElement element in this.contentGrid.Children)
            {
                if(element.GetType() == typeof(controls.UpdateDownload)) ((controls.UpdateDownload)element).showProgress(file);
            }
        }

        /// <summary>
        /// Same forwarding for decompress controls, but the is test also matches subclasses.
        /// </summary>
        public void displayDecompressProgress(entities.SoftwareUpdateFile file)
        {
            foreach(UIElement element in this.contentGrid.Children)
            {
                if(element is controls.UpdateDecompress) ((controls.UpdateDecompress)element).showProgress(file);
            }
        }

        /// <summary>
        /// Puts a countdown into the progress area: value sets the bar and seconds goes into the
        /// caption text. Unlike displayProgress, it leaves labelProgress visibility unchanged.
        /// </summary>
        public void displayTimer(int value, int seconds)
        {
            this.progressBar.Value = value;
            this.valueProgress.Content = "Die Aktualisierung startet in " + seconds + " Sekunden";
            this.valueProgress.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Resets the bar and hides both labels; every show method calls this after clearing the
        /// grid so no stale progress remains on the new stage.
        /// </summary>
        public void clearProgress()
        {
            this.progressBar.Value = 0.0;
            this.valueProgress.Content = 0;
            this.valueProgress.Visibility = Visibility.Collapsed;
            this.labelProgress.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Entry screen for a check; closing is blocked until a later stage sets allowClose back to
        /// true.
        /// </summary>
        public void showUpdateCheck()
        {
            this.clearControls();
            this.clearProgress();

            this.setNotification(Brushes.DodgerBlue, language.ApplicationLanguage.updateCheckNotification);

            controls.UpdateCheck check = new controls.UpdateCheck();
            check.show();
            this.contentGrid.Children.Add(check);

            this.allowClose = false;
        }

        /// <summary>
        /// Client stage keeps closing blocked like the check.
        /// </summary>
        public void showUpdateClient(entities.SoftwareUpdate update)
        {
            this.clearControls();
            this.clearProgress();

            this.setNotification(Brushes.DodgerBlue, language.ApplicationLanguage.updateClientNotification);

            controls.UpdateClient client = new controls.UpdateClient();
            client.show(update);
            this.contentGrid.Children.Add(client);

            this.allowClose = false;
        }

        /// <summary>
        /// Wires the control's start and settings events before adding it, and allows closing
        /// because nothing is running while the user decides.
        /// </summary>
        public void showUpdateSoftware(entities.SoftwareUpdate update)
        {
            this.clearControls();
            this.clearProgress();

            this.setNotification(Brushes.DodgerBlue, language.ApplicationLanguage.updateSoftwareNotification);

            controls.UpdateSoftware software = new controls.UpdateSoftware();
            software.show(update);
            software.startSoftwareUpdate += new System.EventHandler(this.startSoftwareUpdate);
            software.showSettings += new System.EventHandler(this.showSettings);
            this.contentGrid.Children.Add(software);

            this.allowClose = true;
        }

        /// <summary>
        /// Sets the progress label's text here, while clearProgress keeps it hidden, so it reads
        /// correctly once displayProgress makes it visible.
        /// </summary>
        public void showUpdateDownload(entities.SoftwareUpdate update)
        {
            this.clearControls();
            this.clearProgress();

            this.setNotification(Brushes.DodgerBlue, language.ApplicationLanguage.updateDownloadNotification);

            this.labelProgress.Content = language.ApplicationLanguage.updateDownloadProgressMode;

            controls.UpdateDownload download = new controls.UpdateDownload();
            download.show(update);
            this.contentGrid.Children.Add(download);

            this.allowClose = false;
        }

        /// <summary>
        /// Mirrors the download stage with decompress text; displayDecompressProgress finds this
        /// control in the grid.
        /// </summary>
        public void showUpdateDecompress(entities.SoftwareUpdate update)
        {
            this.clearControls();
            this.clearProgress();

            this.setNotification(Brushes.DodgerBlue, language.ApplicationLanguage.updateDecompressNotification);

            this.labelProgress.Content = language.ApplicationLanguage.updateDecompressProgressMode;

            controls.UpdateDecompress decompress = new controls.UpdateDecompress();
            decompress.show(update);
            this.contentGrid.Children.Add(decompress);

            this.allowClose = false;
        }

        /// <summary>
        /// Move stage keeps closing blocked and sets no progress label text.
        /// </summary>
        public void showUpdateMove(entities.SoftwareUpdate update)
        {
            this.clearControls();
            this.clearProgress();

            this.setNotification(Brushes.DodgerBlue, language.ApplicationLanguage.updateMoveNotification);

            controls.UpdateMove move = new controls.UpdateMove();
            move.show(update);
            this.contentGrid.Children.Add(move);

            this.allowClose = false;
        }

        /// <summary>
        /// Green notification marks success; closing is allowed and settings can be opened from the
        /// result.
        /// </summary>
        public void showUpdateComplete(entities.SoftwareUpdate update)
        {
            this.clearControls();
            this.clearProgress();

            this.setNotification(Brushes.SeaGreen, language.ApplicationLanguage.updateCompleteNotification);

            controls.UpdateComplete complete = new controls.UpdateComplete();
            complete.show(update);
            complete.showSettings += new System.EventHandler(this.showSettings);
            this.contentGrid.Children.Add(complete);

            this.allowClose = true;
        }

        /// <summary>
        /// Error screens use a crimson notification and allow closing. Only the configuration,
        /// network and update errors offer restartUpdate; the others end the flow.
        /// </summary>
        public void showErrorConfiguration()
        {
            this.clearControls();
            this.clearProgress();

            this.setNotification(Brushes.Crimson, language.ApplicationLanguage.errorConfigurationNotification);

            controls.ErrorConfiguration configuration = new controls.ErrorConfiguration();
            configuration.showError();
            configuration.restartUpdate += new System.EventHandler(this.restartUpdate);
            this.contentGrid.Children.Add(configuration);

            this.allowClose = true;
        }

        /// <summary>
        /// No restart or settings handler is wired, so this screen has no path back into the update
        /// flow from the window.
        /// </summary>
        public void showErrorMaintenance()
        {
            this.clearControls();
            this.clearProgress();

            this.setNotification(Brushes.Crimson, language.ApplicationLanguage.errorMaintenanceNotification);

            controls.ErrorMaintenance maintenance = new controls.ErrorMaintenance();
            maintenance.showError();

            this.contentGrid.Children.Add(maintenance);

            this.allowClose = true;
        }

        /// <summary>
        /// The only error screen that offers both a retry and the settings dialog.
        /// </summary>
        public void showErrorNetwork()
        {
            this.clearControls();
            this.clearProgress();

            this.setNotification(Brushes.Crimson, language.ApplicationLanguage.errorNetworkNotification);

            controls.ErrorNetwork network = new controls.ErrorNetwork();
            network.showError();
            network.restartUpdate += new System.EventHandler(this.restartUpdate);
            network.showSettings += new System.EventHandler(this.showSettings);
            this.contentGrid.Children.Add(network);

            this.allowClose = true;
        }

        public void showErrorNotFound()
        {
            this.clearControls();
            this.clearProgress();

            this.setNotification(Brushes.Crimson, language.ApplicationLanguage.errorNotFoundNotification);

            controls.ErrorNotFound notfound = new controls.ErrorNotFound();
            notfound.showError();
            this.contentGrid.Children.Add(notfound);

            this.allowClose = true;
        }

        public void showErrorPermissions()
        {
            this.clearControls();
            this.clearProgress();

            this.setNotification(Brushes.Crimson, language.ApplicationLanguage.errorPermissionsNotification);

            controls.ErrorPermissions permissions = new controls.ErrorPermissions();
            permissions.showError();
            this.contentGrid.Children.Add(permissions);

            this.allowClose = true;
        }

        public void showErrorStorage()
        {
            this.clearControls();
            this.clearProgress();

            this.setNotification(Brushes.Crimson, language.ApplicationLanguage.errorStorageNotification);

            controls.ErrorStorage storage = new controls.ErrorStorage();
            storage.showError();
            this.contentGrid.Children.Add(storage);

            this.allowClose = true;
        }

        public void showErrorUpdate()
        {
            this.clearControls();
            this.clearProgress();

            this.setNotification(Brushes.Crimson, language.ApplicationLanguage.errorUpdateNotification);

            controls.ErrorUpdate update = new controls.ErrorUpdate();
            update.showError();
            update.restartUpdate += new System.EventHandler(this.restartUpdate);
            this.contentGrid.Children.Add(update);

            this.allowClose = true;
        }

        /// <summary>
        /// Keeps the current worker and its state, enables updating, and runs findUpdates again on
        /// a new thread.
        /// </summary>
        private void startSoftwareUpdate(object sender, System.EventArgs e)
        {
            this.mainThread.enableUpdate(true);
            Thread thread = new Thread(this.mainThread.findUpdates);
            thread.Start();
        }

        /// <summary>
        /// Returns to the check screen first, which blocks closing again, then builds a fresh
        /// worker so the earlier one's state is not reused.
        /// </summary>
        private void restartUpdate(object sender, System.EventArgs e)
        {
            this.showUpdateCheck();
            this.mainThread = new MainThread(this);
            Thread thread = new Thread(this.mainThread.findUpdates);
            thread.Start();
        }

        /// <summary>
        /// Disables and blurs this window while the settings dialog is open. ShowDialog blocks
        /// until the dialog closes, so the restoring lines after it run only then.
        /// </summary>
        private void showSettings(object sender, System.EventArgs e)
        {
            this.IsEnabled = false;

            this.Topmost = true;
            this.container.Effect = new System.Windows.Media.Effects.BlurEffect();
            MainSettings settings = new MainSettings();
            settings.Topmost = true;
            // Centers the dialog on this window: at Left 100 with Width 800 and a 400-wide dialog,
            // Left becomes 100 + (800 - 400) / 2 = 300.
            settings.Left = this.Left + (this.Width - settings.Width) / 2;
            settings.Top = this.Top + (this.Height - settings.Height) / 2;
            settings.ShowDialog();
            this.container.Effect = null;
            this.Topmost = false;

            this.IsEnabled = true;
        }

        /// <summary>
        /// Cancels any close request, from the header button or elsewhere, while allowClose is
        /// false.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!this.allowClose) e.Cancel = true;
        }

        /// <summary>
        /// Close raises Window_Closing, so the header button obeys the same allowClose guard.
        /// </summary>
        private void header_closeEvent(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }
}

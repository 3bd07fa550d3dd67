/*
 * Download screen showing files done out of the total, bytes done out of the total compressed
 * size, and a percentage donut. show must come first: it stores the update and sums sizeGzip over
 * downloadFiles. Each showProgress call then advances by one file in list order.
 */
using com.rational.ag.loader.entities;
using com.rational.ag.loader.io;
using com.rational.ag.loader.language;
using System.Windows.Controls;

namespace com.rational.ag.loader.controls {
    public partial class UpdateDownload : UserControl {

        // private
        private SoftwareUpdate update = null;

        /// <summary>
        /// Running sums of sizeGzip; count is the number of files reported so far.
        /// </summary>
        private long completeSize = 0;
        private long downloadedSize = 0;
        private int count = 0;

        public UpdateDownload() {
            InitializeComponent();
        }

        public void show(SoftwareUpdate update) {
            rationalDonut.Percentage = 0.0;

            valueFileProgress.Content = ApplicationLanguage.updateDownloadDelimiterFile + " " + count + " " + ApplicationLanguage.updateDownloadDelimiterOf + " " + update.downloadFiles.Count + " " + ApplicationLanguage.updateDownloadDelimiterMode;
            foreach (SoftwareUpdateFile file in update.downloadFiles) {
                completeSize += file.sizeGzip;
            }
            valueSizeProgress.Content = FileSystem.createFormattedByteString(downloadedSize) + " / " + FileSystem.createFormattedByteString(completeSize);

            this.update = update;
            this.Visibility = System.Windows.Visibility.Visible;
        }

        public void showProgress(SoftwareUpdateFile file) {
            count++;

            // Adds the size of the list entry at position count-1, not of the file passed in, so
            // calls must follow downloadFiles order.
            downloadedSize += update.downloadFiles[count - 1].sizeGzip;
            if (count < update.downloadFiles.Count) {
                // For example, with 4 files the donut reads 25, 50, 75, then exactly 100 on the
                // last call.
                rationalDonut.Percentage = (100.0 * count / update.downloadFiles.Count);
            } else {
                rationalDonut.Percentage = 100.0;
            }

            valueFileProgress.Content = ApplicationLanguage.updateDownloadDelimiterFile + " " + count + " " + ApplicationLanguage.updateDownloadDelimiterOf + " " + update.downloadFiles.Count + " " + ApplicationLanguage.updateDownloadDelimiterMode;
            valueSizeProgress.Content = "(" + FileSystem.createFormattedByteString(downloadedSize) + " / " + FileSystem.createFormattedByteString(completeSize) + ")";
        }
    }
}

/*
 * Tracks how an update's files are decompressed. show adds up the sizes in update.decompressFiles
 * as the total and displays zero progress. After that, the caller invokes showProgress once per
 * finished file. Each call advances a file counter, adds that file's size, and refreshes the donut
 * percentage, the "file n of m" label and the byte label.
 */
using com.rational.ag.loader.io;
using com.rational.ag.loader.language;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using entities = com.rational.ag.loader.entities;

namespace com.rational.ag.loader.controls
{
    //===================
    // USER CONTROL CLASS
    //===================
    public partial class UpdateDecompress : UserControl
    {
        private entities.SoftwareUpdate update;
        /// <summary>
        /// These totals and the counter are never reset in this class, so calling show again on the
        /// same instance adds to the earlier values.
        /// </summary>
        private long completeSize;
        private long decompressedSize;
        private int count;

        public UpdateDecompress()
        {
            this.InitializeComponent();
        }

        public void show(entities.SoftwareUpdate update)
        {
            this.rationalDonut.Percentage = 0;
            // On a fresh instance count is 0, so this reads as file 0 of N.
            this.valueFileProgress.Content = ApplicationLanguage.updateDecompressDelimiterFile + " " + this.count + " " + ApplicationLanguage.updateDecompressDelimiterOf + " " + update.decompressFiles.Count + " " + ApplicationLanguage.updateDecompressDelimiterMode;
            foreach (entities.SoftwareUpdateFile file in update.decompressFiles)
            {
                completeSize += file.size;
            }
            this.valueSizeProgress.Content = FileSystem.createFormattedByteString(decompressedSize) + " / " + FileSystem.createFormattedByteString(completeSize);
            this.update = update;
            this.Visibility = System.Windows.Visibility.Visible;
        }

        public void showProgress(entities.SoftwareUpdateFile file)
        {
            this.count = this.count + 1;
            // The size comes from the list at the counter's index, not from the file argument, so
            // calls must follow list order. For example, the third call reads element 2.
            decompressedSize += update.decompressFiles[count - 1].size;
            // With 4 files, the second call sets 100*2/4 = 50. The fourth call takes the else
            // branch and sets exactly 100.
            if (count < update.decompressFiles.Count)
            {
                this.rationalDonut.Percentage = 100.0 * this.count / update.decompressFiles.Count;
            }
            else
            {
                this.rationalDonut.Percentage = 100;
            }
            this.valueFileProgress.Content = ApplicationLanguage.updateDecompressDelimiterFile + " " + this.count + " " + ApplicationLanguage.updateDecompressDelimiterOf + " " + update.decompressFiles.Count + " " + ApplicationLanguage.updateDecompressDelimiterMode;
            // Unlike the label set in show, this byte label is wrapped in parentheses.
            this.valueSizeProgress.Content = "(" + FileSystem.createFormattedByteString(decompressedSize) + " / " + FileSystem.createFormattedByteString(completeSize) + ")";
        }
    }
}

/*
 * Fills a SummaryDialog with three families and runs it as the WPF application's main window: Door
 * is up to date, Window has an update, and Lamp keeps the defaults. Window's download address is
 * the first command-line argument if one is given. Each FamilyDownloaded event is shown in a
 * message box.
 */
using System;
using System.Windows;

namespace bimupdate_revit_pelritor.Example
{
    /// <summary>
    /// Shows SummaryDialog with three families, as the add-in does after a version check.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// WPF needs its UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main(string[] aArgs)
        {
            var app = new Application();
            var dialog = new SummaryDialog();
            dialog.AddFamily(new VersionCheckState { familyName = "Door", upToDate = UpToDate.UpToDate });
            dialog.AddFamily(new VersionCheckState
            {
                familyName = "Window",
                upToDate = UpToDate.NewVersionAvailable,
                downloadUrl = aArgs.Length > 0 ? aArgs[0] : "https://example.com/Window.rfa"
            });
            // Lamp keeps Unknown and an empty downloadUrl, so it has nothing to download.
            dialog.AddFamily(new VersionCheckState { familyName = "Lamp" });
            dialog.FamilyDownloaded += delegate (VersionCheckState aState, string aDownloadedFile, string aFileName, string aFamilyName)
            {
                MessageBox.Show($"{aFamilyName}: {aDownloadedFile} ({aFileName}), {aState.upToDate}", "FamilyDownloaded");
            };
            app.Run(dialog);
        }
    }
}

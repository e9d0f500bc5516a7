/*
 * Builds a WPF dialog that lists families and their version state, one row for each call to
 * AddFamily. Rows that are not up to date and have a download URL get an update button. The button
 * downloads the file with WebClient on a background task and shows progress through the dialog's
 * dispatcher. When the download finishes, it reads the file name from the Content-Disposition
 * header and raises FamilyDownloaded with the temp file path. A download error, or an exception
 * thrown by a FamilyDownloaded handler, re-enables the button and shows a message box.
 */
using Autodesk.Revit.DB;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace bimupdate_revit_pelritor
{
    /// <summary>
    /// Interaction logic for SummaryDialog.xaml
    /// </summary>
    public partial class SummaryDialog : Window
    {
        public SummaryDialog()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Appends one DockPanel row to StackContent: a status stack docked at the bottom, the name
        /// on the left, an optional button on the right, and the state label added last. Because
        /// DockPanel fills its last child by default, the state label takes the remaining space, so
        /// the order of the Children.Add calls matters.
        /// </summary>
        internal void AddFamily(VersionCheckState val)
        {
            var dp = new DockPanel()
            {
                Margin = new Thickness(4)
            };
            // Declared before they are assigned so that the click handler below can capture them.
            Label? statusLabel;
            ProgressBar? progressBar;

            var statusStack = new StackPanel()
            {
                Orientation = System.Windows.Controls.Orientation.Vertical
            };
            DockPanel.SetDock(statusStack, Dock.Bottom);
            dp.Children.Add(statusStack);
            statusStack.Children.Add(statusLabel = new Label()
            {
                Visibility = Visibility.Collapsed
            });
            statusStack.Children.Add(progressBar = new ProgressBar()
            {
                Height = 2,
                Visibility = Visibility.Collapsed,
                Value = 0.0
            });
            var familyLabel = new Label()
            {
                Content = val.familyName,
                FontWeight = FontWeights.Bold
            };
            DockPanel.SetDock(familyLabel, Dock.Left);
            dp.Children.Add(familyLabel);
            var stateLabel = new Label();
            // The Unknown, TestVersion and NewVersionAvailable states all qualify for a button, as
            // long as the URL is non-empty.
            if (val.upToDate != UpToDate.UpToDate && val.downloadUrl.Length > 0)
            {
                
                var btn = new Button()
                {
                    
                    Content = "Aktualizovat"
                };
                btn.Click += delegate (object sender, RoutedEventArgs e)
                {
                    statusLabel.Visibility = Visibility.Visible;
                    statusLabel.Content = "Probíhá stahování";
                    // Disabling the button stops a second download from starting for the same row;
                    // the failure branch enables it again.
                    btn.IsEnabled = false;
                    progressBar.Visibility = Visibility.Visible;
                    progressBar.Value = 0.0;
                    DownloadProgressChangedEventHandler updateProgress = delegate (object pSender, DownloadProgressChangedEventArgs pe)
                    {
                        // These events are raised from a download started inside Task.Run, so each
                        // UI update is marshalled onto the dispatcher.
                        Dispatcher.Invoke(delegate
                        {
                            progressBar.Value = pe.ProgressPercentage;
                        }, System.Windows.Threading.DispatcherPriority.Normal);
                    };
                    System.Action hideProgress = delegate
                    {
                        progressBar.Visibility = Visibility.Collapsed;
                        statusLabel.Content = "Probhá aktualizace rodiny";
                    };
                    var client = new WebClient();
                    client.Headers.Add("User-Agent", "BIMUpdate WebClient");
                    Task.Run(delegate
                    {
                        // A GUID name without an extension gives each download its own temp file;
                        // the name suggested by the server is passed on separately.
                        var downloadFile = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString();

                        // Both handlers are attached before the download starts, so no progress or
                        // completion event is missed.
                        client.DownloadProgressChanged += updateProgress;
                        client.DownloadFileCompleted += delegate (object dSender, System.ComponentModel.AsyncCompletedEventArgs de)
                        {
                            Dispatcher.Invoke(hideProgress);
                            Dispatcher.Invoke(delegate
                            {
                                // ex starts as the download error and may be replaced by an
                                // exception from the success path, so both failures end in the
                                // same branch.
                                Exception? ex = de.Error;
                                if (de.Error == null)
                                {
                                    try
                                    {
                                        String fileName = "";
                                        // If the header is missing or cannot be parsed, fileName
                                        // stays empty. Otherwise the encoded FileNameStar is
                                        // preferred over the plain FileName.
                                        var contentExists = System.Net.Http.Headers.ContentDispositionHeaderValue.TryParse(client.ResponseHeaders["Content-Disposition"], out var CD);
                                        if (contentExists)
                                        {
                                            fileName = CD.FileNameStar ?? "";
                                            if (fileName.Length == 0)
                                            {
                                                fileName = CD.FileName ?? "";
                                            }
                                        }
                                        // Handlers receive the state, the temp path, the suggested
                                        // name (possibly empty) and the family name. The row is
                                        // marked as updated only if no handler throws.
                                        FamilyDownloaded?.Invoke(val, downloadFile, fileName, val.familyName);
                                        btn.Visibility = Visibility.Collapsed;
                                        stateLabel.Content = "Aktualizováno";
                                        statusLabel.Visibility = Visibility.Collapsed;
                                    }
                                    catch (Exception e)
                                    {
                                        ex = e;
                                    }
                                }
                                if (ex != null)
                                {
                                    statusLabel.Content = "Nepodařilo se stáhnout aktualizaci. Zkuste to prosím později";
                                    btn.IsEnabled = true;
                                    MessageBox.Show(ex.Message, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }, System.Windows.Threading.DispatcherPriority.Background);
                            // Dispatcher.Invoke is synchronous, so the client is disposed only
                            // after both UI updates have run.
                            client.Dispose();

                            
                        };
                        // The returned task is not awaited; success and failure are handled only
                        // through DownloadFileCompleted.
                        client.DownloadFileTaskAsync(val.downloadUrl, downloadFile);
                    });
                };

                DockPanel.SetDock(btn, Dock.Right);
                dp.Children.Add(btn);
            }
            // Any enum value not listed here leaves the state label empty.
            var stateString = "";
            if(val.upToDate == UpToDate.Unknown)
            {
                stateString = "Neznámý stav";
            }else if (val.upToDate == UpToDate.TestVersion)
            {
                stateString = "Testovací verze";
            }else if (val.upToDate == UpToDate.UpToDate)
            {
                stateString = "Aktuální verze";
            }else if (val.upToDate == UpToDate.NewVersionAvailable)
            {
                stateString = "Nová verze k dispozici";
            }
            stateLabel.Content = stateString;
            dp.Children.Add(stateLabel);    

            StackContent.Children.Add(dp);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Raised on the UI thread after a download succeeds.
        /// </summary>
        internal event FamilyDownloadedHandler? FamilyDownloaded;
    }
}

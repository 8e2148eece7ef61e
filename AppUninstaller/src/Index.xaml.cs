/*
 * Drives a three-tab uninstall wizard in which tab 0 collects optional feedback, tab 1 confirms
 * the uninstall and tab 2 shows its progress. The window binds to itself, so each property setter
 * raises PropertyChanged to refresh the XAML. OnSubmit moves from feedback to confirmation, and
 * OnUninstall starts a BackgroundWorker that runs RemoveFiles. RemoveFiles closes the running app,
 * runs cleanup tools, deletes files, the registry key and shortcuts, and steps a progress count.
 * FileDeleting and the many log lines all append to the shared App.message under App.messageLock.
 * When progress reaches 100 the worker shuts the application down through the dispatcher.
 */
using AppUninstaller.Helper;
using AppUninstaller.Model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace AppUninstaller
{
    /// <summary>
    /// Interaction logic for Index.xaml
    /// </summary>
    public partial class Index : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region Variable

        /// <summary>
        /// Denominator for getProgressPercentage. It is set in the constructor to the two folder
        /// size estimates plus 20, and the fixed increments in RemoveFiles add up to exactly 20.
        /// </summary>
        private int TotalFileSize { get; set; }
        /// <summary>
        /// File-count estimates taken in the constructor. RemoveFiles pads the progress count up to
        /// these values when fewer files are actually enumerated, so the bar still reaches 100.
        /// </summary>
        private int InstallFolderSize = 0;
        private int TempFolderSize = 0;

        /// <summary>
        /// Installation folder read from the registry value "InstallLocation". Field initializers
        /// run before the constructor body, so this is set before the sizes are measured.
        /// </summary>
        private string InstallDir = Helper.Helper.GetRegistryValue("InstallLocation", true);
        /// <summary>
        /// Per-user data folder. RemoveFiles deletes its files and then the folder itself.
        /// </summary>
        private string LocalAppDir = App.Generic.GetLocalAppDataDirectoryPath();

        /// <summary>
        /// Localized prefix placed in front of every status line shown while items are removed.
        /// </summary>
        string Removing = Convert.ToString(App.languageDictionary["Removing"]);
        /// <summary>
        /// Keys still accepted by RichTextBox_PreviewKeyDown once the feedback reaches 2000
        /// characters: navigation, deletion, modifiers, and V and C for the clipboard shortcuts.
        /// </summary>
        Key[] keyval = { Key.Back, Key.Delete, Key.Tab, Key.Prior, Key.Next, Key.Left, Key.Right, Key.Up, Key.Down, Key.Insert, Key.Delete, Key.LeftShift, Key.RightShift, Key.LeftCtrl, Key.RightCtrl, Key.LeftAlt, Key.RightAlt, Key.Home, Key.End, Key.V, Key.C };

        #endregion

        #region Properties

        // Attach to PropertyChanged event handler. Its good practice to implement PropertyChanged in base class window
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property. The null-conditional call skips it when
        /// nothing is subscribed yet, for example before bindings attach.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // then call custom method to raise it    
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Visibility of the empty-feedback error. OnSubmit shows it, and RichTextBox_GotFocus
        /// hides it again.
        /// </summary>
        private Visibility showError = Visibility.Hidden;
        public Visibility ShowError
        {
            get { return showError; }
            set
            {
                showError = value;
                OnPropertyChanged(nameof(ShowError));
            }
        }

        /// <summary>
        /// Progress from 0 to 100 for the uninstall tab. The setter runs on the BackgroundWorker
        /// thread while RemoveFiles works, and Window_Closing and the final shutdown check both
        /// compare it against 100.
        /// </summary>
        private double currentProgressCount = 0.0;
        public double CurrentProgressCount
        {
            get { return currentProgressCount; }
            set
            {
                currentProgressCount = value;
                OnPropertyChanged(nameof(CurrentProgressCount));
            }
        }

        private string fileDeleting;
        public string FileDeleting
        {
            get { return fileDeleting; }
            set
            {
                // Each status value is also appended to the shared log under App.messageLock, so
                // every step shown to the user ends up in the log, including the empty value that
                // clears the status.
                lock (App.messageLock) App.message = App.message + System.Environment.NewLine + value;
                fileDeleting = value;
                OnPropertyChanged(nameof(FileDeleting));
            }
        }

        private int selectedTabIndex;

        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                // Reports a screen view for the tab being entered. For tab 1 the choice depends on
                // the isSkipped field, so callers must set IsSkipped before changing the tab to
                // get the right report. Indexes outside 0 to 2 report nothing but are still
                // stored.
                if (value == 0)
                    Helper.Helper.ScreenviewCallout(Helper.Helper.uninstaller_006, new Dictionary<string, string>());
                else if (value == 1 && !isSkipped)
                    Helper.Helper.ScreenviewCallout(Helper.Helper.uninstaller_007, new Dictionary<string, string>());
                else if (value == 1 && isSkipped)
                    Helper.Helper.ScreenviewCallout(Helper.Helper.uninstaller_009, new Dictionary<string, string>());
                else if (value == 2)
                    Helper.Helper.ScreenviewCallout(Helper.Helper.uninstaller_008, new Dictionary<string, string>());

                selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Enables the confirmation tab. It is set once the user has submitted feedback or skipped.
        /// </summary>
        private bool feedbackTabEnabled = false;
        public bool FeedbackTabEnabled
        {
            get { return feedbackTabEnabled; }
            set
            {
                feedbackTabEnabled = value;
                OnPropertyChanged(nameof(FeedbackTabEnabled));
            }
        }
        /// <summary>
        /// Enables the progress tab. OnUninstall sets it just before the worker starts.
        /// </summary>
        private bool uninstallTabEnabled = false;
        public bool UninstallTabEnabled
        {
            get { return uninstallTabEnabled; }
            set
            {
                uninstallTabEnabled = value;
                OnPropertyChanged(nameof(UninstallTabEnabled));
            }
        }

        /// <summary>
        /// True when the user skipped the feedback step. OnUninstall, OnContactUS and the tab-1
        /// screen view use it to pick which event id to report.
        /// </summary>
        private bool isSkipped;
        public bool IsSkipped
        {
            get { return isSkipped; }
            set
            {
                isSkipped = value;
                OnPropertyChanged(nameof(IsSkipped));
            }
        }

        /// <summary>
        /// Controls the close button. OnUninstall hides it so the user cannot close the window
        /// during removal.
        /// </summary>
        private bool closeVisible = true;
        public bool CloseVisible
        {
            get { return closeVisible; }
            set
            {
                closeVisible = value;
                OnPropertyChanged(nameof(CloseVisible));
            }
        }

        /// <summary>
        /// Text shown for the remaining feedback characters. It starts at the 2000-character limit
        /// and RichTextBox_KeyUp updates it.
        /// </summary>
        private string remainingCharacters = "2000";
        public string RemainingCharacters
        {
            get { return remainingCharacters; }
            set
            {
                remainingCharacters = value;
                OnPropertyChanged(nameof(RemainingCharacters));
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command getter builds a new RelayCommand on every read, so the bindings never share
        /// one command instance.
        /// </summary>
        public RelayCommand MinimizeCommand
        {
            get
            {
                return new RelayCommand(MinimizeAction);
            }
        }
        public RelayCommand<string> SubmitCommand
        {
            get
            {
                return new RelayCommand<string>(OnSubmit);
            }
        }
        public RelayCommand BackButtonCommand
        {
            get
            {
                return new RelayCommand(BackButtonAction);
            }
        }
        public RelayCommand UnInstallCommand
        {
            get
            {
                return new RelayCommand(OnUninstall);
            }
        }
        public RelayCommand ContactUsCommand
        {
            get
            {
                return new RelayCommand(OnContactUS);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Sets DataContext before InitializeComponent so the bindings resolve against this window
        /// at load. Setting SelectedTabIndex to 0 raises the tab-0 screen view right away. Both
        /// folders are measured here once, so files added later are not in the estimate. Any
        /// failure is only logged, which can leave the sizes at 0 and TotalFileSize unset.
        /// </summary>
        public Index()
        {
            try
            {
                this.DataContext = this;
                InitializeComponent();

                SelectedTabIndex = 0;

                InstallFolderSize = Helper.Helper.GetSizeOfFileDeleting(InstallDir);
                lock (App.messageLock) App.message = App.message + Environment.NewLine + "SCORE CHECK - " + string.Format("InstallFolderSize - {0}", InstallFolderSize);

                // Uses += on a field that starts at 0, which gives the same result as a plain
                // assignment.
                TempFolderSize += Helper.Helper.GetSizeOfFileDeleting(LocalAppDir);
                lock (App.messageLock) App.message = App.message + Environment.NewLine + "SCORE CHECK - " + string.Format("TempFolderSize - {0}", TempFolderSize);

                //We have added 20 in order to handle other related process
                TotalFileSize = InstallFolderSize + TempFolderSize + 20;

                // Puts the localized placeholder text into the feedback box. The focus handlers
                // and OnSubmit all compare the text against this same dictionary entry.
                var range = new System.Windows.Documents.TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd);
                range.Text = Convert.ToString(App.languageDictionary["YourFeedback"]);
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "Index - CTOR");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Accepts "feedback" or "skip" in any case or padding. Any other value, or an empty one,
        /// does nothing.
        /// </summary>
        private void OnSubmit(string param)
        {
            try
            {
                param = string.IsNullOrWhiteSpace(param) ? string.Empty : param.ToLower().Trim();
                if (param == "feedback")
                {
                    var range = new System.Windows.Documents.TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd);
                    var text = range.Text;
                    // Rejects empty text and the untouched placeholder and shows the error
                    // instead. The comparison trims because the document text ends with a
                    // paragraph break.
                    if (!string.IsNullOrWhiteSpace(text) && text.Trim() != Convert.ToString(App.languageDictionary["YourFeedback"]))
                    {
                        // Removes angle brackets from the text before it is sent. Surrounding
                        // whitespace is trimmed as well.
                        text = text.Trim().Replace("<", "").Replace(">", "");

                        // IsSkipped is cleared before SelectedTabIndex changes so the tab setter
                        // reports the non-skipped screen view. The send button is disabled so a
                        // second click cannot send the feedback twice.
                        IsSkipped = false;
                        SelectedTabIndex = 1;
                        FeedbackTabEnabled = true;
                        btnSendFeedback.IsEnabled = false;
                        Helper.Helper.SendFeedback(text);
                        Helper.Helper.EventActionCallout(Helper.Helper.uninstaller_006, Helper.Helper.Screen, Helper.Helper.GeneralClick, Helper.Helper.uninstaller_006 + "__uninstaller-send feedback", string.Empty, new Dictionary<string, string>());
                    }
                    else
                        ShowError = Visibility.Visible;
                }
                else if (param == "skip")
                {
                    Helper.Helper.EventActionCallout(Helper.Helper.uninstaller_006, Helper.Helper.Screen, Helper.Helper.GeneralClick, Helper.Helper.uninstaller_006 + "__uninstaller-skip to uninstall", string.Empty, new Dictionary<string, string>());

                    IsSkipped = true;
                    SelectedTabIndex = 1;
                    FeedbackTabEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from SendFeedback after the tab has already moved,
                // falls back to the skipped state. The user can still reach the uninstall step,
                // and the tab-1 screen view is reported again with the skipped id.
                IsSkipped = true;
                SelectedTabIndex = 1;
                FeedbackTabEnabled = true;
                App.UpdateMessageFromException(ex, "OnSubmit");
            }
        }

        private void MinimizeAction()
        {
            try
            {
                // Reports the minimize click before the window state changes.
                Helper.Helper.EventActionCallout("uninstaller", "System", "Minimize", "uninstaller__minimize", string.Empty, new Dictionary<string, string>());
                this.WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "MinimizeAction");
            }
        }

        private void BackButtonAction()
        {
            try
            {
                // Moves back one tab and stops at tab 0. Each step back reports a screen view
                // through the SelectedTabIndex setter.
                if (this.SelectedTabIndex != 0)
                    this.SelectedTabIndex -= 1;
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "BackButtonAction");
            }
        }

        /// <summary>
        /// Reports the uninstall click with the event id that matches isSkipped, then locks the UI
        /// into the progress tab. BackgroundWorker runs the removal off the UI thread. Progress
        /// reaches the window through CurrentProgressCount rather than through ReportProgress.
        /// </summary>
        private void OnUninstall()
        {
            try
            {
                if (isSkipped)
                    Helper.Helper.EventActionCallout(Helper.Helper.uninstaller_009, Helper.Helper.Screen, Helper.Helper.GeneralClick, Helper.Helper.uninstaller_009 + "__uninstall", string.Empty, new Dictionary<string, string>());
                else
                    Helper.Helper.EventActionCallout(Helper.Helper.uninstaller_007, Helper.Helper.Screen, Helper.Helper.GeneralClick, Helper.Helper.uninstaller_007 + "__uninstall", string.Empty, new Dictionary<string, string>());

                // Hiding the close button and moving to tab 2 also brings Window_Closing's guard
                // into force until progress reaches 100.
                CloseVisible = false;
                SelectedTabIndex = 2;
                UninstallTabEnabled = true;
                System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker
                {
                    WorkerReportsProgress = true
                };
                worker.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
                // Returns at once. RemoveFiles then runs on a thread-pool thread through
                // worker_DoWork.
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "OnUninstall");
            }
        }

        /// <summary>
        /// Builds the support URL from the localized language code and opens it on a thread-pool
        /// task so the UI thread does not wait for the browser. The outer catch covers only the URL
        /// building and the task start, and the inner catch covers the launch and the event report.
        /// </summary>
        private void OnContactUS()
        {
            try
            {
                var browser_url = "http://vendor.example/" + Convert.ToString(App.languageDictionary["LanguageCode"]) + "/support/contact";
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    try
                    {
                        Helper.Helper.LaunchBrowserForSearch(browser_url);
                        if (isSkipped)
                            Helper.Helper.EventActionCallout(Helper.Helper.uninstaller_009, Helper.Helper.Screen, Helper.Helper.GeneralClick, Helper.Helper.uninstaller_009 + "__contact support", string.Empty, new Dictionary<string, string>());
                        else
                            Helper.Helper.EventActionCallout(Helper.Helper.uninstaller_007, Helper.Helper.Screen, Helper.Helper.GeneralClick, Helper.Helper.uninstaller_007 + "__contact support", string.Empty, new Dictionary<string, string>());
                    }
                    catch (Exception ex)
                    {
                        App.UpdateMessageFromException(ex, "OnContactUS");
                    }
                });
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "OnContactUS");
            }
        }

        /// <summary>
        /// Wraps RemoveFiles so an exception escaping it is logged instead of surfacing through the
        /// worker's completion.
        /// </summary>
        void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                RemoveFiles();
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "worker_DoWork");
            }
        }

        /// <summary>
        /// Runs a program hidden and blocks until it exits. Callers wrap paths in quotes because
        /// the install paths may contain spaces. A missing file or a failed start is only logged,
        /// so the removal sequence carries on.
        /// </summary>
        private void ExecuteFile(string _fileName, string _args)
        {
            try
            {
                ProcessStartInfo psiOpt = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Arguments = _args,
                    FileName = _fileName
                };

                // WaitForExit keeps the steps in order, so each tool finishes before the next one
                // starts or before files are deleted.
                using (Process proc = Process.Start(psiOpt))
                {
                    proc.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "ExecuteFile");
            }
        }

        /// <summary>
        /// Runs on the worker thread. Fixed steps add 20 to count and each enumerated file adds 1,
        /// and progress is count * 100 / TotalFileSize. For example, with 300 install files and 80
        /// data files, the total is 400 and the fixed steps before deletion bring count to 18
        /// (4.5%). The install folder brings it to 318, the data folder to 398, and the registry
        /// and shortcut steps to 400, which is 100%. An exception reaching the outer catch skips
        /// the rest, so progress stays under 100 and the window does not shut down.
        /// </summary>
        private void RemoveFiles()
        {
            int count = 0;

            CurrentProgressCount = 0;

            try
            {

                string name;

                #region Killing all processes

                FileDeleting = Convert.ToString(App.languageDictionary["CheckEllaLioAlreadyRunning"]).Replace("#AppName", App.Generic.GetProductName());
                name = App.Generic.GetMainExecutableName();

                try
                {
                    // Opens or creates the named manual-reset event and sets it, which signals any
                    // process waiting on that name. It stays signaled, and the sleeps that follow
                    // give such a process time to exit on its own.
                    System.Threading.EventWaitHandle ewh = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, App.Generic.GetCheckInstanceCode());
                    ewh.Set();
                }
                catch (Exception ex)
                {
                    App.UpdateMessageFromException(ex, "RemoveFiles");
                }
                finally
                {
                    // These increments sit in finally blocks so the fixed steps still count when
                    // the step itself fails. That keeps the total of 20 reachable.
                    count++;
                    count++;

                    CurrentProgressCount = getProgressPercentage(count);
                    System.Threading.Thread.Sleep(2500);

                    count++;
                    CurrentProgressCount = getProgressPercentage(count);

                    FileDeleting = Convert.ToString(App.languageDictionary["FinalizingProcessCloseEllaLio"]).Replace("#AppName", App.Generic.GetProductName());
                    System.Threading.Thread.Sleep(1500);

                }

                try
                {
                    var processList = Process.GetProcesses();
                    // Matches running process names case-insensitively by substring, so any
                    // process whose name contains the main executable name triggers the kill.
                    // taskkill with /f /t force-ends the image and its child processes.
                    if (processList != null && processList.Any(a => a?.ProcessName?.ToLower()?.Trim().Contains(name?.ToLower()?.Trim()) == true))
                    {
                        ProcessStartInfo psiOpt = new ProcessStartInfo
                        {
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            WindowStyle = ProcessWindowStyle.Hidden,
                            Arguments = "/C taskkill /f /im " + name + ".exe /t",
                            FileName = "cmd.exe"
                        };

                        using (Process proc = Process.Start(psiOpt))
                        {
                            proc.WaitForExit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    App.UpdateMessageFromException(ex, "RemoveFiles");
                }
                finally
                {
                    // Reports the app as closed whether or not a kill was needed or the kill
                    // succeeded.
                    FileDeleting = Convert.ToString(App.languageDictionary["AppClosed"])?.Replace("#AppName", App.Generic.GetProductName());
                    count++;
                    count++;

                    CurrentProgressCount = getProgressPercentage(count);
                    System.Threading.Thread.Sleep(2000);
                }
                lock (App.messageLock) App.message = App.message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                #endregion

                #region Halting installation in service end

                try
                {
                    // Tells the service about the uninstall. A failure is logged and the step
                    // still counts.
                    Helper.Helper.InstallEllaLioAPICallout_V2("uninstall", null);
                }
                catch (Exception ex)
                {
                    App.UpdateMessageFromException(ex, "RemoveFiles");
                }
                finally
                {
                    count++;
                    CurrentProgressCount = getProgressPercentage(count);

                }

                #endregion

                try
                {
                    // Reports the uninstall event with the version read from the registry value
                    // "app_version".
                    Helper.Helper.EventActionCallout("Welcome", "System", "uninstall", Helper.Helper.GetRegistryValue("app_version", false), string.Empty, new Dictionary<string, string>());
                }
                catch (Exception ex)
                {
                    App.UpdateMessageFromException(ex, "RemoveFiles");
                }
                finally
                {
                    count++;
                    CurrentProgressCount = getProgressPercentage(count);
                }

                lock (App.messageLock) App.message = App.message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                #region Un-Installing and removing Legacy Drivers and Files

                // Runs the cleanup tools one by one. Steps worth 2 and steps worth 1 add 11 in
                // total, and the status text is updated only after each tool has exited.
                System.Threading.Thread.Sleep(100);
                ExecuteFile("\"" + InstallDir + "\\open_vpn_driver\\removetapellalio.bat\"", string.Empty);
                FileDeleting = Removing + " " + InstallDir + "\\open_vpn_driver\\removetapellalio.bat";
                count++;
                count++;
                CurrentProgressCount = getProgressPercentage(count);

                System.Threading.Thread.Sleep(100);
                ExecuteFile("\"" + LocalAppDir + "\\Support\\ChromeExtension\\uninstall_host.bat\"", string.Empty);
                FileDeleting = Removing + " " + LocalAppDir + "\\Support\\ChromeExtension\\uninstall_host.bat";
                count++;
                CurrentProgressCount = getProgressPercentage(count);

                System.Threading.Thread.Sleep(100);
                ExecuteFile("\"" + LocalAppDir + "\\Support\\MozillaExtension\\uninstall_host.bat\"", string.Empty);
                FileDeleting = Removing + " " + LocalAppDir + "\\Support\\MozillaExtension\\uninstall_host.bat";
                count++;
                CurrentProgressCount = getProgressPercentage(count);

                System.Threading.Thread.Sleep(100);
                ExecuteFile("\"" + LocalAppDir + "\\Support\\OperaExtension\\uninstall_host.bat\"", string.Empty);
                FileDeleting = Removing + " " + LocalAppDir + "\\Support\\OperaExtension\\uninstall_host.bat";
                count++;
                CurrentProgressCount = getProgressPercentage(count);

                System.Threading.Thread.Sleep(100);
                ExecuteFile("\"" + InstallDir + "\\NetFilter\\BatchFiles\\uninstall_driver.bat\"", string.Empty);
                FileDeleting = Removing + " " + InstallDir + "\\NetFilter\\BatchFiles\\uninstall_driver.bat";
                count++;
                count++;
                CurrentProgressCount = getProgressPercentage(count);

                System.Threading.Thread.Sleep(100);
                // Deletes a named certificate from the machine's root store through certutil.
                ExecuteFile("certutil.exe", "-delstore root \"EllaLio 2\"");
                FileDeleting = Removing + " certutil.exe -delstore root EllaLio 2";
                count++;
                CurrentProgressCount = getProgressPercentage(count);

                System.Threading.Thread.Sleep(100);
                // Deletes a scheduled task by its full path through schtasks; /f suppresses the
                // confirmation prompt.
                ExecuteFile("cmd.exe", "/C schtasks /delete /TN \\Microsoft\\Windows\\EllaLio\\EllaLioStart /f");
                FileDeleting = Removing + " schtasks /delete /TN \\Microsoft\\Windows\\EllaLio\\EllaLioStart /f";
                count++;
                CurrentProgressCount = getProgressPercentage(count);

                System.Threading.Thread.Sleep(100);
                // Picks the x64 or x86 cleanup executable to match the operating system's bitness.
                ExecuteFile(string.Format("\"" + InstallDir + "\\NetFilter\\BatchFiles\\{0}\"", Environment.Is64BitOperatingSystem ? "UninstallEllaLioDriversAndFiles_x64.exe" : "UninstallEllaLioDriversAndFiles_x86.exe"), string.Empty);
                FileDeleting = string.Format("{0} " + InstallDir + "\\NetFilter\\BatchFiles\\{1}", Removing, Environment.Is64BitOperatingSystem ? "UninstallEllaLioDriversAndFiles_x64.exe" : "UninstallEllaLioDriversAndFiles_x86.exe");
                count++;
                count++;

                CurrentProgressCount = getProgressPercentage(count);
                lock (App.messageLock) App.message = App.message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                #endregion

                #region Deleting Files

                var deleted = 0;
                // Deletes files only; the folder tree under the install directory is left in
                // place. Each file waits 50 ms first, so 300 files add about 15 seconds.
                if (Directory.Exists(InstallDir))
                {
                    var files = Directory.EnumerateFiles(InstallDir, "*", SearchOption.AllDirectories);
                    foreach (var item in files)
                    {

                        try
                        {
                            System.Threading.Thread.Sleep(50);
                            // Paths containing "AppUninstaller" are kept, but they are still
                            // counted and shown as removed.
                            if (!item.Contains("AppUninstaller"))
                                File.Delete(item);
                            FileDeleting = Removing + " " + item;
                        }
                        catch (Exception ex)
                        {
                            App.UpdateMessageFromException(ex, "RemoveFiles");
                        }
                        // Every enumerated file counts, whether it was deleted, skipped or failed.
                        // If there are more files than estimated, count goes past TotalFileSize
                        // and progress past 100.
                        deleted++;
                        count++;

                        CurrentProgressCount = getProgressPercentage(count);
                    }
                }
                else
                {
                    //If directory is not found. Add all count of estimated file sizes
                    count += InstallFolderSize;
                    // With the folder gone, the whole estimate is added at once. deleted then
                    // equals the estimate, so the padding below adds nothing.
                    deleted += InstallFolderSize;
                    CurrentProgressCount = getProgressPercentage(count);
                }

                // Pads up to the estimate when fewer files were enumerated. For example, an
                // estimate of 300 with 280 files adds 20.
                if (InstallFolderSize > deleted)
                {
                    //If Estimated deleting sizes doesn't match with deleted count. 
                    count += InstallFolderSize - deleted;
                    CurrentProgressCount = getProgressPercentage(count);
                }

                lock (App.messageLock) App.message = App.message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                deleted = 0;
                if (Directory.Exists(LocalAppDir))
                {
                    var files = Directory.EnumerateFiles(LocalAppDir, "*", SearchOption.AllDirectories);
                    foreach (var item in files)
                    {
                        try
                        {
                            // The data folder follows the same counting rules as the install
                            // folder, with no path exclusion.
                            System.Threading.Thread.Sleep(50);
                            File.Delete(item);
                            FileDeleting = Removing + " " + item;
                        }
                        catch (Exception ex)
                        {
                            App.UpdateMessageFromException(ex, "RemoveFiles");
                        }
                        deleted++;
                        count++;

                        CurrentProgressCount = getProgressPercentage(count);
                    }

                    try
                    {
                        // Removes the now emptied folder tree recursively. A failure is only
                        // logged.
                        Directory.Delete(LocalAppDir, true);
                    }
                    catch (Exception ex)
                    {
                        App.UpdateMessageFromException(ex, "RemoveFiles");
                    }
                }
                else
                {
                    //If directory is not found. Add all count of estimated file sizes
                    count += TempFolderSize;
                    deleted += TempFolderSize;
                    CurrentProgressCount = getProgressPercentage(count);
                }

                if (TempFolderSize > deleted)
                {
                    //If Estimated deleting sizes doesn't match with deleted count. 
                    count += TempFolderSize - deleted;
                    CurrentProgressCount = getProgressPercentage(count);
                }
                lock (App.messageLock) App.message = App.message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                #endregion

                #region Removing Registries

                System.Threading.Thread.Sleep(100);
                // Converts the key's full name to a path relative to HKEY_LOCAL_MACHINE for
                // DeleteSubKey. DeleteSubKey throws if the key still has subkeys, and that
                // exception is not caught here, so it ends RemoveFiles through the outer catch. A
                // null key is skipped but still counts.
                RegistryKey regkeyHKLM = App.Generic.GetHKLMRegistry();
                if (regkeyHKLM != null)
                {
                    Registry.LocalMachine.DeleteSubKey(regkeyHKLM.Name.Replace("HKEY_LOCAL_MACHINE\\", ""));
                    FileDeleting = Removing + " " + regkeyHKLM.Name;
                }
                count++;
                CurrentProgressCount = getProgressPercentage(count);
                lock (App.messageLock) App.message = App.message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                #endregion

                #region Removing Shortcuts

                // Shortcut removal handles its own exceptions, so this step always counts.
                RemoveShortcuts();

                count++;
                CurrentProgressCount = getProgressPercentage(count);
                lock (App.messageLock) App.message = App.message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                #endregion 

                // Clears the status before the final check.
                FileDeleting = string.Empty;

                // Progress at 100 or more means every counted step ran. The finished message is
                // shown for 1.5 seconds before shutdown.
                if (CurrentProgressCount >= 100)
                {
                    FileDeleting = Convert.ToString(App.languageDictionary["UninstallProcessFinished"]);
                    System.Threading.Thread.Sleep(1500);
                }

                // back on the ui thread
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Runs on the UI thread through Dispatcher.Invoke, because
                    // Application.Shutdown must be called there. It stops App.dt if present and
                    // writes the log before exiting.
                    if (CurrentProgressCount >= 100)
                    {
                        App.dt?.Stop();
                        App.UpdateLog();

                        // Exit code 0 marks a completed uninstall, while btnCancel_Click exits
                        // with 1.
                        Application.Current.Shutdown(0);
                    }
                    else
                    {
                        lock (App.messageLock) App.message = App.message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);
                    }
                }));

            }
            catch (Exception ex)
            {
                // Logs the failure and clears the status. Progress stays where it stopped and the
                // window stays open.
                App.UpdateMessageFromException(ex, "RemoveFiles");
                FileDeleting = string.Empty;
            }
        }

        /// <summary>
        /// Removes EllaLio Shortcuts
        /// </summary>
        private void RemoveShortcuts()
        {
            try
            {
                // Removes the shortcuts in the current user's Start Menu Programs folder, the
                // pinned taskbar link and the desktop link, all named from GetShortcutAppName.
                var lnkname = App.Generic.GetShortcutAppName();

                FileDeleting = Removing + " " + lnkname + ".lnk";
                // The Start Menu entry is a folder. Its files are deleted one by one and then the
                // folder is removed.
                string startMenu = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) + "\\Programs\\" + lnkname;

                if (Directory.Exists(startMenu))
                {
                    var files = Directory.GetFiles(startMenu);
                    foreach (var file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            App.UpdateMessageFromException(ex, "RemoveShortcuts");
                        }
                    }
                    // The non-recursive delete throws if the folder still holds anything, such as
                    // a subfolder or a file that failed to delete. The outer catch then skips the
                    // taskbar and desktop links.
                    Directory.Delete(startMenu);
                }

                //TaskBar Icon
                var taskBarFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\TaskBar";

                // Deletes the taskbar pin only when the folder and the link both exist.
                if (Directory.Exists(taskBarFolder))
                {
                    try
                    {
                        if (File.Exists(taskBarFolder + "\\" + lnkname + ".lnk"))
                            File.Delete(taskBarFolder + "\\" + lnkname + ".lnk");
                    }
                    catch (Exception ex)
                    {
                        App.UpdateMessageFromException(ex, "RemoveShortcuts");
                    }
                }

                //DeskTop Icon
                var desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // Deletes the desktop link if it is present, and only logs a failure.
                if (File.Exists(desktopFolder + "\\" + lnkname + ".lnk"))
                {
                    try
                    {
                        File.Delete(desktopFolder + "\\" + lnkname + ".lnk");
                    }
                    catch (Exception ex)
                    {
                        App.UpdateMessageFromException(ex, "RemoveShortcuts");
                    }
                }
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "RemoveShortcuts");
            }
        }

        /// <summary>
        /// To get progress bar percentage
        /// </summary>
        /// <param name="count">Files deleted</param>
        private double getProgressPercentage(int count)
        {
            // Returns 0 if the calculation throws. Because percent is a double, dividing by a zero
            // TotalFileSize does not throw.
            double percent = 0.0;
            try
            {
                // count * 100 is computed in int arithmetic before it is assigned. For example,
                // count 18 with total 400 gives 1800 / 400 = 4.5.
                percent = count * 100;
                percent /= TotalFileSize;
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "getProgressPercentage");
            }
            return percent;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove lets the user move the window by dragging its surface. It throws if the
                // left button is not down, and that is only logged.
                this.DragMove();
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "Window_MouseLeftButtonDown");
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows the wait cursor during the 2-second pause. Dispatcher.Invoke called from
                // the UI thread runs at once, so the window is blocked until shutdown.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Helper.Helper.EventActionCallout("uninstaller", "System", "Exit", "uninstaller__exit", string.Empty, new Dictionary<string, string>());
                    System.Threading.Thread.Sleep(2000);
                    // Exit code 1 marks a cancelled run.
                    Application.Current.Shutdown(1);
                }));
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "btnCancel_Click");
            }
        }

        private void RichTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the error and removes the placeholder when the box gains focus, so the
                // user starts with an empty box.
                ShowError = Visibility.Hidden;
                var range = new System.Windows.Documents.TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd);
                var rng_txt = range.Text;
                if (rng_txt?.Trim() == Convert.ToString(App.languageDictionary["YourFeedback"]))
                {
                    range = new System.Windows.Documents.TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd);
                    range.Text = string.Empty;
                }

                Helper.Helper.EventActionCallout(Helper.Helper.uninstaller_006, Helper.Helper.Screen, Helper.Helper.GeneralClick, Helper.Helper.uninstaller_006 + "__uninstaller feedback box", string.Empty, new Dictionary<string, string>());
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "RichTextBox_GotFocus");
            }
        }

        private void RichTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var range = new System.Windows.Documents.TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd);
                var text = range.Text;
                // Puts the placeholder back when the box loses focus with no text left in it.
                if (string.IsNullOrWhiteSpace(text?.Trim()))
                {
                    range = new System.Windows.Documents.TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd);
                    range.Text = Convert.ToString(App.languageDictionary["YourFeedback"]);
                }
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "RichTextBox_LostFocus");
            }
        }

        private void RichTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                var range = new System.Windows.Documents.TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd);
                var text = range.Text;
                // Counts the trimmed length but truncates the untrimmed text. After truncation the
                // range is read again so the remaining count matches what the box holds. Replacing
                // the text this way drops any formatting.
                if (text.Trim().Length > 2000)
                {
                    range = new System.Windows.Documents.TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd);
                    range.Text = text?.Substring(0, 2000);

                    range = new System.Windows.Documents.TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd);
                    text = range.Text;
                }
                // For example, 1950 characters of trimmed text shows 50 remaining. After a
                // truncating paste it shows 0.
                RemainingCharacters = Convert.ToString(2000 - text.Trim().Length);
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "RichTextBox_KeyUp");
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Cancels closing while the uninstall is running and restores a minimized window
                // so the progress stays visible.
                if (this.SelectedTabIndex == 2 && CurrentProgressCount < 100)
                {
                    e.Cancel = true;
                    this.WindowState = WindowState.Normal;
                }
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "Window_Closing");
            }
        }

        private void RichTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var range = new System.Windows.Documents.TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd);
                // Applies the limit only once trimmed text reaches 2000 characters. Below that
                // every key goes through.
                var text = range.Text.Trim();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    if (text?.Length >= 2000)
                    {
                        // Keys outside keyval are swallowed, so typing stops while deleting and
                        // navigating keep working.
                        if (!keyval.Contains(e.Key))
                        {
                            e.Handled = true;
                        }
                        else
                        {
                            // With exactly Ctrl or exactly Shift held, only V and Insert go
                            // through, so paste via Ctrl+V or Shift+Insert still works and
                            // RichTextBox_KeyUp then cuts the text back to 2000. Ctrl+C and
                            // Shift+arrow are blocked, while Ctrl and Shift held together pass.
                            if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                            {
                                if (e.Key != Key.V && e.Key != Key.Insert)
                                {
                                    e.Handled = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "RichTextBox_PreviewKeyDown");
            }

        }

        #endregion
    }
}

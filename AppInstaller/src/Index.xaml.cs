/*
 * Drives a five-tab installer window: language choice, a version tab shown only when the product
 * already exists, the license text, an install-folder picker shown only on a fresh install, and a
 * progress tab. The constructor picks the route from App.CheckAppExists. The SelectedTabIndex
 * setter enables one tab, sends a screen callout and loads that tab's content. Reaching tab 4
 * starts InstallationProcess on a BackgroundWorker, which stops a running copy, installs a
 * runtime, copies three staged folders out of a temp directory, runs setup scripts, writes
 * registry values, shortcuts and a startup entry, deletes the staging folders and exits. Each
 * status line also goes into the shared message buffer, which a five-second timer and the closing
 * handler append to a log file under messageLock.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;
using System.Management;
using System.Runtime.InteropServices;
using AppInstaller.Helper;
using AppUninstaller.Helper;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Security.Policy;

namespace AppInstaller
{
  using WshShell = IWshRuntimeLibrary.WshShell;
  using IWshShortcut = IWshRuntimeLibrary.IWshShortcut;

  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class Index : Window, INotifyPropertyChanged
  {
    #region Variables

    /// <summary>
    /// True only while the constructor runs; it makes ComboBoxSelectLanguage_SelectionChanged
    /// ignore the selection the constructor itself sets, and is cleared once the window is
    /// initialised.
    /// </summary>
    private bool isApplicationLaunch = true;
    /// <summary>
    /// Result of App.CheckAppExists, read once in the constructor. It routes through the version
    /// tab instead of the folder picker, reuses the registered install location, keeps existing
    /// data files during the copy and leaves the InstallLocation registry value unwritten.
    /// </summary>
    private bool isAppExists = false;
    /// <summary>
    /// Holds the last navigation check; only the BrowseNext button runs Validations, any other
    /// button sets it true.
    /// </summary>
    private bool isValid = true;
    /// <summary>
    /// Used by Validations: IsMatch succeeds when the text starts with a single word character and
    /// a colon, such as C:\Apps; text without a drive prefix, like \\server\share or Apps, is
    /// rejected.
    /// </summary>
    private string pattern = @"^(?:[\w]\:)|^(?:[\w]\:)(\\[a-zA-Z\-\s0-9\.\(\)])";
    /// <summary>
    /// Keys still accepted by RichTextBoxFeedback_PreviewKeyDown once the feedback holds 2000
    /// characters: editing, navigation and modifier keys, plus V and C so the Ctrl and Shift
    /// shortcuts reach the extra modifier check.
    /// </summary>
    private Key[] keyval = new Key[]
    {
      Key.Back, Key.Delete, Key.Tab, Key.Prior, Key.Next, Key.Left, Key.Right, Key.Up, Key.Down,
      Key.Insert, Key.Delete, Key.LeftShift, Key.RightShift, Key.LeftCtrl, Key.RightCtrl,
      Key.LeftAlt, Key.RightAlt, Key.Home, Key.End, Key.V, Key.C
    };

    /// <summary>
    /// Language last picked in the combo box, cast from the selected item; it feeds languageCode
    /// and the log line.
    /// </summary>
    private AppLanguages selectedLanguage;
    /// <summary>
    /// Integer form of the chosen language, starting from App.LanguageCode; it drives the
    /// dictionary reload and is written as the InstallerLanguage registry value.
    /// </summary>
    private int languageCode;
    /// <summary>
    /// Progress units done so far; InstallationProcess resets it and adds fixed weights per step,
    /// LocateFiles adds one per handled file, and GetProgressPercentage turns it into a share of
    /// TotalFileSize.
    /// </summary>
    private int count;
    /// <summary>
    /// One-based tab number (SelectedTabIndex + 1) used to build callout screen names such as
    /// installer003 for tab 2.
    /// </summary>
    private int tabID;
    /// <summary>
    /// Weights of the three staged folders and of the staging root, filled by
    /// GetTempFolderTotalSize and summed into TotalFileSize.
    /// </summary>
    private int LAPDDirFileSize = 0;
    private int INSTDirFileSize = 0;
    private int EULADirFileSize = 0;
    private int DeleteFileSize = 0;
    /// <summary>
    /// Progress units for the fixed steps of InstallationProcess: 5 (closing a running copy) + 1
    /// (sizing) + 5 (runtime check) + 3 (driver setup) + 2 (VPN script) + 2 + 2 + 2 (host scripts)
    /// + 1 (registry) adds up to 23.
    /// </summary>
    private int OtherProcessingWork = 23;

    /// <summary>
    /// Local application data folder, set by GetLocalAndTempDirectoryPath; the product data folder,
    /// the host scripts and the registry data paths are all built from it.
    /// </summary>
    private string localAppDataPath = string.Empty;
    /// <summary>
    /// Script or executable the next RunBatchFiles call runs; RunBatchFiles builds its command line
    /// from this field, so it has to be assigned before each call.
    /// </summary>
    public static string batchFilePath = string.Empty;
    /// <summary>
    /// Staging folder LocalAppData\Temp\&lt;ProductName&gt; holding the LAPD, INSTDIR, EULA and
    /// SWFT subfolders that the install reads from.
    /// </summary>
    private string tempDirAppPath = string.Empty;
    /// <summary>
    /// LocalAppData\temp, where UpdateInstallerProcessLog keeps instErrorLog.txt; logging is
    /// skipped while this folder does not exist.
    /// </summary>
    private string localAppDataTempDirPath;
    private string installerLogFilePath;
    /// <summary>
    /// Source and target of the LocateFiles call in progress, reassigned before each of the three
    /// copies.
    /// </summary>
    private string sourcePath = string.Empty;
    private string destinationPath = string.Empty;
    /// <summary>
    /// Timer on the UI thread that flushes the message buffer to the log file every five seconds.
    /// </summary>
    private DispatcherTimer dt;
    /// <summary>
    /// Install folder, filled from the text box, the folder dialog, the default Program Files path
    /// or the registry; CreateInstallAppDirectory may append the product name before files are
    /// copied, and all later paths (scripts, registry values, shortcuts, startup entry) are built
    /// from it.
    /// </summary>
    private string selectedPathToInstallApp;

    /// <summary>
    /// Start info and process of the latest RunBatchFiles run; the process is disposed when that
    /// run ends.
    /// </summary>
    private ProcessStartInfo info;

    private Process process;

    // Opened by the first ShowWindowToForegroundEventWait and kept for the window's life.
    private EventWaitHandle setForegroundInstanceEvent;

    /// <summary>
    /// Raised by each bound property setter below so the XAML bindings refresh.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string name)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Log text gathered since the last flush; writers append under messageLock, and
    /// UpdateInstallerProcessLog writes it out and empties it.
    /// </summary>
    private string message { get; set; }

    // Guards message, which the install thread and the UI thread both add to.
    private readonly object messageLock = new object();

    /// <summary>
    /// Total progress units for the whole install, set by GetTempFolderTotalSize; it stays 0 until
    /// then.
    /// </summary>
    private int TotalFileSize { get; set; }

    /// <summary>
    /// Chooses the x64 or x86 file names for the runtime installers and the support-driver setup.
    /// </summary>
    private static bool IsOperatingSystem64Bit => Environment.Is64BitOperatingSystem;

    /// <summary>
    /// Set by InstallationProcess from the registry check; when false the runtime is installed from
    /// the SWFT staging folder.
    /// </summary>
    public bool IsSqlCeInstalled = false;

    public bool IsVCRedistInstalled = false;

    private const string SqlCeName64 = "SSCERuntime_x64-ENU.exe";
    private const string SqlCeName32 = "SSCERuntime_x86-ENU.exe";
    private const string VCRedist86 = "vc_redist.x86.exe";
    private const string VCRedist64 = "vc_redist.x64.exe";

    /// <summary>
    /// Runtime installer file name in the SWFT staging folder, picked by OS bitness.
    /// </summary>
    public string SqlCeName => IsOperatingSystem64Bit ? SqlCeName64 : SqlCeName32;

    public string VCRedistName => IsOperatingSystem64Bit ? VCRedist64 : VCRedist86;

    private string firstPageLabelText;
    /// <summary>
    /// The bound texts from here down are localized strings whose tokens SetPageLocalization has
    /// already replaced.
    /// </summary>
    public string FirstPageLabelText
    {
      get
      {
        return firstPageLabelText;
      }
      set
      {
        firstPageLabelText = value;
        OnPropertyChanged(nameof(FirstPageLabelText));
      }
    }

    private bool isCloseBtnVisible = true;
    public bool IsCloseBtnVisible
    {
      get { return isCloseBtnVisible; }
      set
      {
        isCloseBtnVisible = value;
        OnPropertyChanged(nameof(IsCloseBtnVisible));
      }
    }

    private int selectedTabIndex;
    /// <summary>
    /// Navigation hub: each assignment reports the screen, shows the Close button, disables the
    /// first four tabs and then enables only the one for the new index, running that tab's loader.
    /// </summary>
    public int SelectedTabIndex
    {
      get { return selectedTabIndex; }
      set
      {
        try
        {

          selectedTabIndex = value;
          OnPropertyChanged(nameof(SelectedTabIndex));
          // Example: value 2 gives tabID 3 and the screen name installer003.
          tabID = value + 1;
          Helper.Helper.ScreenviewCallout("installer00" + tabID, new Dictionary<string, string>() { });
          IsCloseBtnVisible = true;
          // IsInstallingAppTabEnable is not in this reset list, so once tab 4 has been shown it
          // stays enabled.
          IsSelectLanguageTabEnable = false;
          IsVersionInfoTabEnable = false;
          IsEulaTabEnable = false;
          IsBrowseTabEnable = false;
          switch (selectedTabIndex)
          {
            case 0:
              IsSelectLanguageTabEnable = true;
              break;
            case 1:
              IsVersionInfoTabEnable = true;
              break;

            case 2:
              IsEulaTabEnable = true;
              // The license text is reloaded on each visit, so a language change made earlier
              // shows the matching file.
              LoadEulaFile();
              break;

            case 3:
              IsBrowseTabEnable = true;
              // A path the user already chose survives coming back to this tab; only an empty
              // choice gets the default.
              SetDefaultPathToInstallApp();
              break;

            case 4:
              // The Close button is hidden while the install runs.
              IsCloseBtnVisible = false;
              IsInstallingAppTabEnable = true;
              break;

            default:
              break;
          }
        }
        catch (Exception ex)
        {
          Helper.Helper.WriteException(ex, "SelectedTabIndex - PROP", App.TempPath);
        }
      }
    }

    private bool isSelectLanguageTabEnable = true;
    public bool IsSelectLanguageTabEnable
    {
      get { return isSelectLanguageTabEnable; }
      set
      {
        isSelectLanguageTabEnable = value;
        OnPropertyChanged(nameof(IsSelectLanguageTabEnable));
      }
    }

    private bool isVersionInfoTabEnable;
    public bool IsVersionInfoTabEnable
    {
      get { return isVersionInfoTabEnable; }
      set
      {
        isVersionInfoTabEnable = value;
        OnPropertyChanged(nameof(IsVersionInfoTabEnable));
      }
    }

    private bool isVersionInfoTabVisible;
    public bool IsVersionInfoTabVisible
    {
      get { return isVersionInfoTabVisible; }
      set
      {
        isVersionInfoTabVisible = value;
        OnPropertyChanged(nameof(IsVersionInfoTabVisible));
      }
    }

    private bool isEulaTabEnable;
    public bool IsEulaTabEnable
    {
      get { return isEulaTabEnable; }
      set
      {
        isEulaTabEnable = value;
        OnPropertyChanged(nameof(IsEulaTabEnable));
      }
    }

    private bool isBrowseTabEnable;
    public bool IsBrowseTabEnable
    {
      get { return isBrowseTabEnable; }
      set
      {
        isBrowseTabEnable = value;
        OnPropertyChanged(nameof(IsBrowseTabEnable));
      }
    }

    private bool isBrowseInstallDirectoryTabVisible;
    public bool IsBrowseInstallDirectoryTabVisible
    {
      get { return isBrowseInstallDirectoryTabVisible; }
      set
      {
        isBrowseInstallDirectoryTabVisible = value;
        OnPropertyChanged(nameof(IsBrowseInstallDirectoryTabVisible));
      }
    }

    private bool isInstallingAppTabEnable;
    public bool IsInstallingAppTabEnable
    {
      get { return isInstallingAppTabEnable; }
      set
      {
        isInstallingAppTabEnable = value;
        OnPropertyChanged(nameof(IsInstallingAppTabEnable));
      }
    }

    private string appWithExistingVersion;
    public string AppWithExistingVersion
    {
      get
      {
        return appWithExistingVersion;
      }
      set
      {
        appWithExistingVersion = value;
        OnPropertyChanged(nameof(AppWithExistingVersion));
      }
    }

    private string appWithLatestVersion;
    public string AppWithLatestVersion
    {
      get
      {
        return appWithLatestVersion;
      }
      set
      {
        appWithLatestVersion = value;
        OnPropertyChanged(nameof(AppWithLatestVersion));
      }
    }

    private double currentProgressCount;
    public double CurrentProgressCount
    {
      get { return currentProgressCount; }
      set
      {
        currentProgressCount = value;
        OnPropertyChanged(nameof(CurrentProgressCount));
      }
    }

    private string fileInstalling;
    /// <summary>
    /// Each status shown on the progress tab is also appended to the log buffer; the worker thread
    /// sets this property, hence the lock.
    /// </summary>
    public string FileInstalling
    {
      get { return fileInstalling; }
      set
      {
        lock (messageLock) message += Environment.NewLine + value;
        fileInstalling = value;
        OnPropertyChanged(nameof(FileInstalling));
      }
    }

    private string errorText;
    public string ErrorText
    {
      get
      {
        return errorText;
      }
      set
      {
        errorText = value;
        OnPropertyChanged(nameof(ErrorText));
      }
    }

    private string appAlreadyInstall;
    public string AppAlreadyInstall
    {
      get { return appAlreadyInstall; }
      set
      {
        appAlreadyInstall = value;
        OnPropertyChanged(nameof(AppAlreadyInstall));
      }
    }

    private string youAreAboutToInstallApp;
    public string YouAreAboutToInstallApp
    {
      get { return youAreAboutToInstallApp; }
      set
      {
        youAreAboutToInstallApp = value;
        OnPropertyChanged(nameof(YouAreAboutToInstallApp));
      }
    }

    private string whereDoYouWantApp;
    public string WhereDoYouWantApp
    {
      get { return whereDoYouWantApp; }
      set
      {
        whereDoYouWantApp = value;
        OnPropertyChanged(nameof(WhereDoYouWantApp));
      }
    }

    private string installingApp;
    public string InstallingApp
    {
      get { return installingApp; }
      set
      {
        installingApp = value;
        OnPropertyChanged(nameof(InstallingApp));
      }
    }

    /// <summary>
    /// Made visible when feedback is sent blank or unchanged, and hidden again when the feedback
    /// box gets focus.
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
    /// Characters left out of 2000, shown as text and updated on each key release.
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

    /// <summary>
    /// Each getter call builds a new RelayCommand around the matching handler.
    /// </summary>
    public RelayCommand<string> HeaderButtonEventCommand
    {
      get
      {
        return new RelayCommand<string>(HeaderButtonEvent);
      }
    }

    public RelayCommand<string> NavigateToNextPageCommand
    {
      get { return new RelayCommand<string>(NavigateToNextPage); }
    }

    public RelayCommand BrowseBtnClickCommand
    {
      get { return new RelayCommand(BrowseBtnClick); }
    }

    public RelayCommand BackBtnClickCommand
    {
      get { return new RelayCommand(BackBtnClick); }
    }

    public RelayCommand SendFeedbackBtnClickCommand
    {
      get { return new RelayCommand(SendFeedbackBtnClick); }
    }

    #endregion

    #region CTOR

    public Index()
    {
      try
      {
        InitializeComponent();
        // DataContext is this window, so the XAML binds straight to the properties above.
        DataContext = this;

        // The app-exists check fixes the route: an existing install shows the version tab and
        // hides the folder picker, a fresh one the reverse.
        isAppExists = ((App)App.Current).CheckAppExists();

        if (isAppExists)
        {
          IsBrowseInstallDirectoryTabVisible = false;
          IsVersionInfoTabVisible = true;
        }
        else
        {
          IsBrowseInstallDirectoryTabVisible = true;
          IsVersionInfoTabVisible = false;
        }

        // These two must be set before SetPageLocalization, which inserts AppWithExistingVersion
        // into the already-installed text.
        AppWithExistingVersion = App.ProductName + " " + App.ExistingAppVersion;
        AppWithLatestVersion = App.ProductName + " " + App.LatestAppVersion;
        SetPageLocalization();

        // Fires SelectionChanged, which ignores it because isApplicationLaunch is still true.
        ComboBoxSelectLanguage.SelectedItem = App.LanguageName;
        languageCode = App.LanguageCode;
        // Placeholder in the feedback box; the focus handlers and SendFeedbackBtnClick recognise
        // it by comparing with the same dictionary entry.
        new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text = Convert.ToString(Dictionary.LanguageDictionary["YourFeedback"]);
        isApplicationLaunch = false;
        localAppDataTempDirPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\temp";

        // Starts the log buffer with the launch arguments; no lock is taken because neither the
        // timer nor the worker has started yet.
        message = "Parameters passed by NSIS: " + App.arguments;

        // Ticks run on the UI thread until Window_Closing stops the timer.
        dt = new DispatcherTimer();
        dt.Interval = TimeSpan.FromSeconds(5);
        dt.Tick += dt_Tick;
        dt.Start();

        // The blocking wait for the bring-to-front signal runs on a pool thread, not the UI
        // thread.
        Task.Factory.StartNew(ShowWindowToForegroundEventWait);

        // Setting tab 0 through the property sends the first screen callout and enables the
        // language tab.
        SelectedTabIndex = 0;
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "Index - CTOR", App.TempPath);
      }
    }

    #endregion CTOR

    #region Events

    private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      try
      {
        // DragMove throws when the left button is no longer pressed; the catch only logs that.
        DragMove();
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "Window_MouseLeftButtonDown", App.TempPath);
      }
    }

    private void ComboBoxSelectLanguage_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      try
      {
        // Continues only when SelectedItem is a different object from SelectionBoxItem.
        if (ComboBoxSelectLanguage.SelectedItem != ComboBoxSelectLanguage.SelectionBoxItem)
        {
          if (!isApplicationLaunch)
          {
            selectedLanguage = (AppLanguages)ComboBoxSelectLanguage.SelectedItem;
            languageCode = (int)selectedLanguage;
            ((App)App.Current)
              .ResetLanguageDictionary();
            ((App)App.Current)
              .SetLanguageDictionary(languageCode);
            // The dictionary has been cleared and reloaded for the new code before the texts are
            // rebuilt; SetPageLocalization also puts the feedback placeholder back, discarding any
            // typed feedback.
            SetPageLocalization();
            GAOnLanguageChanged(languageCode);
            lock (messageLock) message += Environment.NewLine + "Language Selected: " + selectedLanguage;
          }
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "ComboBoxSelectLanguage_SelectionChanged", App.TempPath);
      }
    }

    /// <summary>
    /// Runs on a pool thread from the BackgroundWorker started in NavigateToNextPage; anything
    /// escaping InstallationProcess is only logged here.
    /// </summary>
    private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        InstallationProcess();
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "backgroundWorker_DoWork", App.TempPath);
      }
    }

    private void txtFilePath_LostFocus(object sender, RoutedEventArgs e)
    {
      try
      {
        // The trimmed text box value becomes the install folder when the box loses focus.
        selectedPathToInstallApp = txtFilePath.Text.Trim();
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "txtFilePath_LostFocus", App.TempPath);
      }
    }

    private void RichTextBoxFeedback_GotFocus(object sender, RoutedEventArgs e)
    {
      try
      {
        // Hides the error hint, clears the placeholder if it is still there, and reports a click
        // on the feedback box.
        ShowError = Visibility.Hidden;
        string s = new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text;
        if (s?.Trim() == Convert.ToString(Dictionary.LanguageDictionary["YourFeedback"]))
        {
          new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text = string.Empty;
        }
        Helper.Helper.EventActionCallout("installer002", "Screen", "General Click", "installer002__installer feedback box", string.Empty, new Dictionary<string, string>() { });
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "RichTextBoxFeedback_GotFocus", App.TempPath);
      }
    }

    private void RichTextBoxFeedback_LostFocus(object sender, RoutedEventArgs e)
    {
      try
      {
        string s = new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text;
        // Puts the placeholder back when the box is left empty or only whitespace.
        if (string.IsNullOrEmpty(s?.Trim()))
        {
          new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text = Convert.ToString(Dictionary.LanguageDictionary["YourFeedback"]);
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "RichTextBoxFeedback_LostFocus", App.TempPath);
      }
    }

    private void RichTextBoxFeedback_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
    {
      try
      {
        // Enforces the 2000-character cap after the key has been applied, as after a paste: 2010
        // characters are cut back to the first 2000 and RemainingCharacters becomes "0"; 1500
        // characters give "500".
        string s = new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text;
        if (s?.Trim().Length > 2000)
        {
          new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text = s?.Substring(0, 2000);
          s = new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text;
        }
        RemainingCharacters = Convert.ToString(2000 - s?.Trim().Length);
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "RichTextBoxFeedback_KeyUp", App.TempPath);
      }
    }

    private void RichTextBoxFeedback_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      try
      {
        // Blocks typing once the trimmed text reaches 2000 characters: keys outside keyval are
        // swallowed, and with Ctrl or Shift held alone only V and Insert get through, so Ctrl+V or
        // Shift+Insert can still paste and KeyUp trims the result. Below the cap each key passes.
        string s = new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text.Trim();
        if (!string.IsNullOrWhiteSpace(s))
        {
          if (s?.Length >= 2000)
          {
            if (!keyval.Contains(e.Key))
            {
              e.Handled = true;
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
            {
              if (e.Key != Key.V && e.Key != Key.Insert)
              {
                e.Handled = true;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "RichTextBoxFeedback_PreviewKeyDown", App.TempPath);
      }
    }

    private void dt_Tick(object sender, EventArgs e)
    {
      try
      {
        // Each tick appends whatever was logged since the previous flush.
        UpdateInstallerProcessLog();
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "dt_Tick", App.TempPath);
      }
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      try
      {
        // The timer is stopped first so no tick writes after the final flush below.
        dt?.Stop();
        lock (messageLock) message += Environment.NewLine + "Application closing";
        UpdateInstallerProcessLog();
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "Window_Closing", App.TempPath);
      }
    }

    private void ComboBoxSelectLanguage_DropDownOpened(object sender, EventArgs e)
    {
      try
      {
        Helper.Helper.EventActionCallout("installer001", "Screen", "General Click", "installer001__language-dropdown", string.Empty, new Dictionary<string, string>() { });
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "ComboBoxSelectLanguage_DropDownOpened", App.TempPath);
      }
    }

    #endregion


    /// <summary>
    /// Blocks its pool thread on the named event; when another process sets it, the window is
    /// restored and activated on the UI thread and a new task takes up the wait again.
    /// </summary>
    private void ShowWindowToForegroundEventWait()
    {
      try
      {
        // Auto-reset: each Set releases one wait, and the method then starts a fresh wait on the
        // same handle, so the window can be brought forward any number of times.
        setForegroundInstanceEvent = setForegroundInstanceEvent ?? new EventWaitHandle(
          false,
          EventResetMode.AutoReset, "TO-GLOBAL_SetForegroundInstaller"
        );
        WaitHandle[] waitHandles = { setForegroundInstanceEvent };
        // WaitAny with one handle and no timeout returns 0 once that handle is signalled, and
        // blocks until then.
        int handleIndex = WaitHandle.WaitAny(waitHandles);
        if (handleIndex == 0)
        {
          _ = Dispatcher.BeginInvoke(new Action(() =>
          {
            System.Windows.Application.Current.MainWindow.ShowInTaskbar = true;
            // Minimizing and then restoring forces a minimized window back to the normal state.
            System.Windows.Application.Current.MainWindow.WindowState = WindowState.Minimized;
            System.Windows.Application.Current.MainWindow.WindowState = WindowState.Normal;
            System.Windows.Application.Current.MainWindow.Show();
            System.Windows.Application.Current.MainWindow.Activate();
            // Switching Topmost on and off raises the window above others without leaving it
            // pinned on top.
            System.Windows.Application.Current.MainWindow.Topmost = true;
            System.Windows.Application.Current.MainWindow.Topmost = false;
          }));
          _ = Task.Factory.StartNew(ShowWindowToForegroundEventWait);
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "ShowWindowToForegroundEventWait", App.TempPath);
      }
    }

    /// <summary>
    /// Reads each text from the current language dictionary and substitutes its tokens, e.g.
    /// "Installing #product" with ProductName "App" becomes "Installing App"; it must run after
    /// AppWithExistingVersion is set.
    /// </summary>
    private void SetPageLocalization()
    {
      try
      {
        FirstPageLabelText = Convert.ToString(Dictionary.LanguageDictionary["YouAreAboutToInstallAppSelectLanguage"]);
        FirstPageLabelText = FirstPageLabelText.Replace("#product", App.ProductName);

        AppAlreadyInstall = Convert.ToString(Dictionary.LanguageDictionary["AppAlreadyInstall"]);
        // Two tokens here: #appwithversion takes product name plus installed version,
        // #appnewversion only the latest version number.
        AppAlreadyInstall = AppAlreadyInstall.Replace("#appwithversion", AppWithExistingVersion);
        AppAlreadyInstall = AppAlreadyInstall.Replace("#appnewversion", App.LatestAppVersion);

        YouAreAboutToInstallApp = Convert.ToString(Dictionary.LanguageDictionary["YouAreAboutToInstallApp"]);
        YouAreAboutToInstallApp = YouAreAboutToInstallApp.Replace("#product", App.ProductName);

        WhereDoYouWantApp = Convert.ToString(Dictionary.LanguageDictionary["WhereDoYouWantApp"]);
        WhereDoYouWantApp = WhereDoYouWantApp.Replace("#product", App.ProductName);

        InstallingApp = Convert.ToString(Dictionary.LanguageDictionary["InstallingApp"]);
        InstallingApp = InstallingApp.Replace("#product", App.ProductName);

        // Also resets the feedback box to the placeholder of the current language.
        new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text = Convert.ToString(Dictionary.LanguageDictionary["YourFeedback"]);
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "SetPageLocalization", App.TempPath);
      }
    }

    private void HeaderButtonEvent(string param)
    {
      try
      {
        // Logs and reports the header button before acting; parameters other than the three below
        // are only logged and reported.
        lock (messageLock) message += Environment.NewLine + $"On Tab - {SelectedTabIndex} " + param + " button clicked";
        GAOnHeaderButtonEvent(param);
        switch (param)
        {
          case "Minimize":
            WindowState = WindowState.Minimized;
            break;

          case "Closewindow":
          case "EulaCancel":
            // Closing shows the wait cursor and blocks the UI thread for two seconds before
            // Shutdown(0); the finished install exits with 1 instead, through ExitApplication.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            Thread.Sleep(2000);
            System.Windows.Application.Current.Shutdown(0);
            break;
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "HeaderButtonEvent", App.TempPath);
      }
    }

    /// <summary>
    /// Checks the install path for BrowseNext: it must be non-blank, start with a drive prefix, and
    /// its folders must exist once segments equal to the product name (any case) are dropped, since
    /// CreateInstallAppDirectory adds that folder later. With ProductName "App", D:\Tools\App is
    /// checked as D:\Tools. Each failure sets a localized ErrorText; an exception is logged and
    /// leaves the result true.
    /// </summary>
    private bool Validations()
    {
      bool result = true;
      try
      {
        if (!string.IsNullOrWhiteSpace(txtFilePath.Text.Trim()))
        {
          if (Regex.IsMatch(txtFilePath.Text, pattern))
          {
            string[] segments = txtFilePath.Text.Split('\\');
            string path = string.Empty;
            for (int i = 0; i < segments.Length; i++)
            {
              if (!string.IsNullOrEmpty(segments[i]))
              {
                // A product-name segment is dropped wherever it appears in the path, not only at
                // the end.
                if (segments[i].ToLower().Trim() != App.ProductName.ToLower())
                {
                  path = (path == string.Empty) ? segments[i] : path + "\\" + segments[i];
                }
              }
            }
            if (!Directory.Exists(path))
            {
              result = false;
              ErrorText = Convert.ToString(Dictionary.LanguageDictionary["DirectoryNotExists"]);
            }
          }
          else
          {
            result = false;
            ErrorText = Convert.ToString(Dictionary.LanguageDictionary["InvalidDirectory"]);
          }
        }
        else
        {
          result = false;
          ErrorText = Convert.ToString(Dictionary.LanguageDictionary["SelectPathToInstallApp"]).Replace("#product", App.ProductName);
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "Validations", App.TempPath);
      }
      return result;
    }

    private void CreateInstallAppDirectory()
    {
      try
      {
        // Appends the product name unless the path already ends with it, case-insensitive, and
        // creates that folder: D:\Tools becomes D:\Tools\App. The test is plain text, so D:\MyApp
        // with ProductName "App" counts as already ending in it; folders then come from
        // LocateFiles creating each target directory.
        if (!selectedPathToInstallApp.ToLower().EndsWith(App.ProductName.ToLower()))
        {
          selectedPathToInstallApp = selectedPathToInstallApp + "\\" + App.ProductName;
          Directory.CreateDirectory(selectedPathToInstallApp);
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "CreateInstallAppDirectory", App.TempPath);
      }
    }

    private void NavigateToNextPage(string param)
    {
      try
      {
        lock (messageLock) message += Environment.NewLine + param + " button clicked.";
        GAOnNavigateToNextPage(param);

        // Only the folder picker's BrowseNext is validated; on failure the tab stays and ErrorText
        // shows why.
        isValid = param == "BrowseNext" ? Validations() : true;

        if (isValid)
        {
          // Fresh install: tab 0 jumps over the version tab to the license, so the route is 0, 2,
          // 3, 4.
          if (SelectedTabIndex == 0 && !IsVersionInfoTabVisible) //Installer 1 -> 3
          {
            SelectedTabIndex += 2;
          }
          else if (SelectedTabIndex == 2 && isAppExists)   //App is exists -> subfolder selection is not required
          {
            // Existing install: after the license the registered InstallLocation replaces any
            // picked folder and the folder picker is skipped, so the route is 0, 1, 2, 4.
            GetPathOfExistingInstalledApp();
            SelectedTabIndex += 2;
          }
          else
          {
            SelectedTabIndex += 1;
          }

          // Arriving at tab 4 starts the install on a BackgroundWorker, leaving the UI thread free
          // to show the bound progress.
          if (SelectedTabIndex == 4)
          {
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.RunWorkerAsync();
          }
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "NavigateToNextPage", App.TempPath);
      }
    }

    private void LoadEulaFile()
    {
      try
      {
        // Refreshes localAppDataPath and tempDirAppPath, which later install steps also read.
        GetLocalAndTempDirectoryPath();

        // Tries eula.<LanguageCode>.txt from the staged EULA folder, falling back to eula.en.txt;
        // with neither file the box keeps its previous text.
        var eulaPath = tempDirAppPath + "\\EULA\\eula." + Convert.ToString(Dictionary.LanguageDictionary["LanguageCode"]) + ".txt";

        if (!File.Exists(eulaPath))
        {
          eulaPath = tempDirAppPath + "\\EULA\\eula.en.txt";
        }

        if (!string.IsNullOrEmpty(eulaPath) && File.Exists(eulaPath))
        {
          TextRange txtRange = new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd);
          txtRange.Text = string.Empty;
          using (var objReader = new StreamReader(eulaPath, Encoding.UTF7))
            RichTextBox.AppendText(objReader.ReadToEnd());
          lock (messageLock) message += Environment.NewLine + "Loaded Eula file";
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "LoadEulaFile", App.TempPath);
      }
    }

    private void ExitApplication()
    {
      try
      {
        // Called from the worker thread at the end of the install, so the shutdown is marshalled
        // to the UI thread; exit code 1 marks this path, where the header buttons use 0.
        Dispatcher.Invoke(new Action(() => { System.Windows.Application.Current.Shutdown(1); }));
      }
      catch (Exception ex)
      {
        string fileName = $@"{App.Generic.GetMainExecutableName()}.exe";
        Helper.Helper.WriteException(ex, "LaunchApplication", selectedPathToInstallApp.Remove(selectedPathToInstallApp.Length - fileName.Length));
      }
    }

    private void BrowseBtnClick()
    {
      try
      {
        lock (messageLock) message += Environment.NewLine + "Browse button clicked";
        FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();

        folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
        folderBrowserDialog.ShowNewFolderButton = true;
        folderBrowserDialog.Description = Convert.ToString(Dictionary.LanguageDictionary["SelectTheFolderToInstallAppIn"]).Replace("#product", App.ProductName);

        // A cancelled dialog leaves the path and any error text unchanged; the browse callout is
        // sent either way.
        System.Windows.Forms.DialogResult result = folderBrowserDialog.ShowDialog();

        if (result == System.Windows.Forms.DialogResult.OK)
        {
          txtFilePath.Text = folderBrowserDialog.SelectedPath;
          selectedPathToInstallApp = txtFilePath.Text;
          ErrorText = string.Empty;
          lock (messageLock) message += Environment.NewLine + "Install location path selected";
        }
        Helper.Helper.EventActionCallout("installer004", "Screen", "General Click", "installer004__browse", string.Empty, new Dictionary<string, string>() { });
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "BrowseBtnClick", App.TempPath);
      }
    }

    private void BackBtnClick()
    {
      try
      {
        lock (messageLock) message += Environment.NewLine + "Browse Back button clicked";
        Helper.Helper.EventActionCallout("installer004", "Screen", "General Click", "installer004__back", string.Empty, new Dictionary<string, string>() { });

        // Steps back one tab, or two from the license on a fresh install where the version tab is
        // hidden: tab 3 goes to 2, tab 2 to 0. The -= inside the conditional already assigns the
        // property and the outer assignment stores the same value again, so the setter's callout
        // and tab work run twice per click.
        SelectedTabIndex = (SelectedTabIndex == 2 && !IsVersionInfoTabVisible) ? SelectedTabIndex -= 2 : SelectedTabIndex -= 1;
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "BackBtnClick", App.TempPath);
      }
    }

    private void SetDefaultPathToInstallApp()
    {
      try
      {
        if (string.IsNullOrEmpty(selectedPathToInstallApp))
        {
          // Default is C:\Program Files (x86)\<ProductName> when that folder exists, otherwise
          // C:\Program Files\<ProductName>; ending in the product name, it is not extended again
          // by CreateInstallAppDirectory.
          string ProgramFiles = Directory.Exists(@"C:\Program Files (x86)") ? @"C:\Program Files (x86)\" + App.ProductName : @"C:\Program Files\" + App.ProductName;
          selectedPathToInstallApp = ProgramFiles;
          txtFilePath.Text = ProgramFiles;
          ErrorText = string.Empty;
        }
        else
        {
          txtFilePath.Text = selectedPathToInstallApp;
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "SetDefaultPathToInstallApp", App.TempPath);
      }
    }

    private void GetPathOfExistingInstalledApp()
    {
      try
      {
        // The InstallLocation read through Helper.GetRegistryValue becomes the target, so files
        // are written over the existing copy in place.
        selectedPathToInstallApp = Helper.Helper.GetRegistryValue("InstallLocation", true);
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "GetPathOfExistingInstalledApp", App.TempPath);
      }
    }

    private void GetLocalAndTempDirectoryPath()
    {
      try
      {
        // Sets both fields; LoadEulaFile and GetTempFolderTotalSize call this, and the install
        // depends on the values it leaves behind.
        localAppDataPath = Helper.Helper.GetLocalAppDataPath();
        tempDirAppPath = localAppDataPath + "\\Temp\\" + App.ProductName;
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "GetLocalAndTempDirectoryPath", App.TempPath);
      }
    }

    private void GetTempFolderTotalSize()
    {
      try
      {
        GetLocalAndTempDirectoryPath();
        LAPDDirFileSize = Helper.Helper.GetTotalFolderSize(tempDirAppPath + "\\LAPD", true);
        INSTDirFileSize = Helper.Helper.GetTotalFolderSize(tempDirAppPath + "\\INSTDIR", true);
        EULADirFileSize = Helper.Helper.GetTotalFolderSize(tempDirAppPath + "\\EULA", true);
        // The root figure is doubled, the same weight the cleanup loop adds per deleted folder,
        // and OtherProcessingWork covers the fixed steps.
        DeleteFileSize = Helper.Helper.GetTotalFolderSize(tempDirAppPath, false) * 2;
        // Example: LAPD 40, INSTDIR 100, EULA 10 and a root figure of 5 give 40 + 100 + 10 + 10 +
        // 23 = 183 units.
        TotalFileSize = (LAPDDirFileSize + INSTDirFileSize + EULADirFileSize + DeleteFileSize) + OtherProcessingWork;
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "GetTempFolderTotalSize", App.TempPath);
      }
    }

    private double GetProgressPercentage(int count)
    {
      double Progress = 0;
      try
      {
        // count is scaled before dividing, e.g. 92 units of 183 give 9200 / 183 ≈ 50.27. The
        // division is floating point, so a TotalFileSize of 0 yields infinity (NaN for count 0)
        // rather than an exception, and the catch does not run for it.
        Progress = count * 100;
        Progress /= TotalFileSize;
        return Progress;
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "GetProgressPercentage", App.TempPath);
        return Progress;
      }
    }

    private bool CheckSoftwaresInstall(string softwareName)
    {
      try
      {
        // Opening HKLM by the local machine name reads this computer's registry.
        RegistryKey hklm = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, Environment.MachineName);
        // The software counts as installed when a marker key exists: "SqlCE" checks the
        // compact-edition path, any other name the dependency key; an error counts as not
        // installed.
        RegistryKey sqlCEKey = softwareName == "SqlCE" ? hklm.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server Compact Edition\v4.0\ENU") : hklm.OpenSubKey(@"SOFTWARE\Classes\Installer\Dependencies\{e2803110-78b3-4664-a479-3611a381656a}");
        return sqlCEKey != null;
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "CheckSoftwaresInstall", App.TempPath);
        return false;
      }
    }

    private void InstallSoftwares(string softwareName)
    {
      try
      {
        ProcessStartInfo startInfo = new ProcessStartInfo();
        startInfo.CreateNoWindow = true;
        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
        startInfo.UseShellExecute = false;

        if (softwareName == "SqlCE")
        {
          // Runs the bitness-matched installer from the SWFT staging folder through cmd /c with
          // quiet switches: /i /q for "SqlCE", /q otherwise.
          startInfo.Arguments = "/c \"" + tempDirAppPath + "\\SWFT\\" + SqlCeName + "\" /i /q";
        }
        else
        {
          startInfo.Arguments = "/c \"" + tempDirAppPath + "\\SWFT\\" + VCRedistName + "\" /q";
        }

        startInfo.FileName = "cmd.exe";
        startInfo.RedirectStandardError = startInfo.RedirectStandardOutput = true;
        using (Process process = Process.Start(startInfo))
        {
          // The redirected output is drained, so a full pipe cannot block the child.
          process.BeginOutputReadLine();
          process.BeginErrorReadLine();
          if (!process.HasExited)
          {
            process.CloseMainWindow();
          }
          // Blocks the worker thread until cmd exits; a failure to start is logged and the install
          // carries on.
          process.WaitForExit();
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "InstallSoftwares", App.TempPath);
      }
    }

    private void RunBatchFiles(string filepath)
    {
      try
      {
        // The filepath argument only seeds the start info: FileName is replaced by cmd.exe and the
        // command line comes from batchFilePath.
        info = new ProcessStartInfo(filepath);
        info.CreateNoWindow = true;
        info.WindowStyle = ProcessWindowStyle.Hidden;
        info.UseShellExecute = false;
        info.Arguments = $"/c \"" + batchFilePath + "\"";
        info.FileName = "cmd.exe";
        info.Verb = "runas";
        info.RedirectStandardError = info.RedirectStandardOutput = true;
        using (process = Process.Start(info))
        {
          // The redirected output is drained, so a full pipe cannot block the script.
          process.BeginOutputReadLine();
          process.BeginErrorReadLine();
          // Blocks the worker until the script ends; a start failure is logged and the caller goes
          // on with its next step.
          process.WaitForExit();
        }
      }

      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "RunBatchFiles", App.TempPath);
      }
    }

    private void CreateApplicationDirectoryInLocalAppData(string directory)
    {
      try
      {
        // Directory.CreateDirectory also creates any missing parent folders.
        if (!Directory.Exists(directory))
        {
          Directory.CreateDirectory(directory);
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "CreateApplicationDirectoryInLocalAppData", App.TempPath);
      }
    }

    /// <summary>
    /// Copies each file below source to the same relative path under destination, overwriting, and
    /// adds one progress unit per handled file. The target is made by replacing the source text in
    /// the file path: &lt;temp&gt;\INSTDIR\bin\a.dll becomes &lt;install&gt;\bin\a.dll. A failed
    /// copy is logged yet still counted, and a missing source copies nothing.
    /// </summary>
    private void LocateFiles(string source, string destination)
    {
      try
      {
        string destinationPath = string.Empty;
        DirectoryInfo directoryInfo;
        string targetDirectory = string.Empty;
        if (Directory.Exists(source))
        {
          IEnumerable<string> files = Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories);
          foreach (string currentFile in files)
          {
            try
            {
              destinationPath = currentFile.Replace(source, destination);
              directoryInfo = new DirectoryInfo(destinationPath);
              // The parent folder is what the data check below tests; EndsWith matches any folder
              // whose name ends in those letters, such as a folder named metadata.
              targetDirectory = directoryInfo.Parent.FullName;

              //Don't copy App\\Data & cookiewhitelist.txt if app is already exist  
              if (isAppExists && (targetDirectory.Trim().ToLower().EndsWith("data") || currentFile.Trim().ToLower().EndsWith("cookiewhitelist.txt")))
              { }
              else
              {
                if (!Directory.Exists(targetDirectory))
                {
                  Directory.CreateDirectory(targetDirectory);
                }
                try
                {
                  // The 50 ms pause per file paces the copy: 200 files add 10 seconds.
                  Thread.Sleep(50);
                  File.Copy(currentFile, destinationPath, true);
                }
                catch (Exception ex)
                {
                  Helper.Helper.WriteException(ex, "LocateFiles", App.TempPath);
                }
                count++;
                CurrentProgressCount = GetProgressPercentage(count);
                // Through the FileInstalling setter, this status line also lands in the log
                // buffer.
                FileInstalling = Convert.ToString(Dictionary.LanguageDictionary["Adding"])?.Replace("#path", destinationPath);

                lock (messageLock) message += Environment.NewLine + "SCORE CHECK - " + $@"Count - {count} & Progress - {CurrentProgressCount}";
              }
            }
            catch (Exception ex)
            {
              Helper.Helper.WriteException(ex, "LocateFiles", App.TempPath);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "LocateFiles", App.TempPath);
      }
    }

    private void MakeRegistryEntries()
    {
      try
      {
        // Writes uninstall and path values into the HKLM key from App.Generic, quoting the paths;
        // it needs localAppDataPath and the final install folder, so it runs after the copies, and
        // with no key nothing is written.
        RegistryKey key = App.Generic.GetHKLMRegistry(true);
        if (key != null)
        {
          string appDataPath = localAppDataPath + "\\" + App.ProductName;
          key.SetValue("DBRelativePath", "\"" + appDataPath + "\\" + "Data\\MyTestSQLCompactDB.sdf\"");
          key.SetValue("ErrorLogLocation", "\"" + appDataPath + "\\" + "Log\\" + "ErrorLog.txt\"");
          if (!isAppExists)
          { // only in case no install use old version appinstaller
            key.SetValue("InstallLocation", "\"" + selectedPathToInstallApp + "\"");
          }
          key.SetValue("DisplayIcon", "\"" + selectedPathToInstallApp + "\\Red.ico\"");
          key.SetValue("DisplayVersion", App.LatestAppVersion);
          key.SetValue("InstallerLanguage", Convert.ToString(languageCode));
          // Two uninstall commands are stored, both with /S: QuietUninstallString points at
          // uninstall.exe, UninstallString at uninstall<ProductName>.exe.
          key.SetValue("QuietUninstallString", "\"" + selectedPathToInstallApp + "\\uninstall.exe\" /S");
          key.SetValue("EllaLioFilter", "\"" + selectedPathToInstallApp + "\\" + "NetFilter" + "\\" + App.ProductName + "Filter.exe" + "\"");
          key.SetValue("UninstallString", "\"" + selectedPathToInstallApp + "\\uninstall" + App.ProductName + ".exe\" /S");
          key.Close();
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "MakeRegistryEntries", App.TempPath);
      }
    }

    private void InstallationProcess()
    {
      try
      {
        // Performs the whole install in a fixed order on the worker thread; most steps catch their
        // own errors, so a failed step is logged and the next one still runs. Progress rises by
        // per-step weights and per copied file and is forced to 100 before the app exits with code
        // 1.
        count = 0;
        CurrentProgressCount = 0;

        #region Close And Hide Application If It Already Installed And Is In Running State

        // Only for an existing install: signal a running copy to close, then force-kill what
        // remains.
        if (isAppExists)
        {
          FileInstalling = Convert.ToString(Dictionary.LanguageDictionary["CheckingAppIsAlreadyRunning"])?.Replace("#product", App.ProductName);
          lock (messageLock) message += Environment.NewLine + "SCORE CHECK - " + $@"Count - {count} & Progress - {CurrentProgressCount}";

          Process[] processList = Process.GetProcesses();
          // The match is a substring of the process name, so any process whose name contains the
          // executable name counts.
          if (processList != null && processList.Any(f => f.ProcessName?.Contains(App.Generic.GetMainExecutableName()) ?? false))
          {
            try
            {
              try
              {
                // A manual-reset event stays signalled once set, so a copy that starts waiting on
                // this name later still sees it.
                EventWaitHandle closeApp = new EventWaitHandle(
                              false,
                              EventResetMode.ManualReset, App.Generic.GetCheckInstanceCode()
                          );
                _ = closeApp.Set();
              }
              catch (Exception ex)
              {
                Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
              }
            }
            finally
            {
              // The 5 units and the two-second pause apply whenever a running copy was found, even
              // if setting the event failed.
              count += 5;
              CurrentProgressCount = GetProgressPercentage(count);
              Thread.Sleep(2000);
            }
          }

          lock (messageLock) message += Environment.NewLine + "SCORE CHECK - " + $@"Count - {count} & Progress - {CurrentProgressCount}";

          try
          {
            string name = App.Generic.GetMainExecutableName();
            Process[] processList1 = Process.GetProcesses();
            // This second check compares lower-cased, trimmed names.
            if (processList1 != null && processList1.Any(a => a != null && a.ProcessName?.ToLower()?.Trim().Contains(name?.ToLower()?.Trim()) == true))
            {
              ProcessStartInfo startInfo1 = new ProcessStartInfo();
              startInfo1.CreateNoWindow = true;
              startInfo1.UseShellExecute = false;
              startInfo1.WindowStyle = ProcessWindowStyle.Hidden;
              // taskkill /f /t ends each process with that image name together with its child
              // processes.
              startInfo1.Arguments = $"/C taskkill /f /im {name}.exe /t";
              startInfo1.FileName = "cmd.exe";
              using (Process process1 = Process.Start(startInfo1))
              {
                process1.WaitForExit();
              }
              //Closing any additional instance
              Thread.Sleep(500);
            }
          }
          catch (Exception ex)
          {
            Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
          }
        }

        #endregion
        // Shown for fresh installs too, since it sits outside the existing-install branch.
        FileInstalling = Convert.ToString(Dictionary.LanguageDictionary["AppClosed"])?.Replace("#product", App.ProductName);

        #region Install Service
        try
        {
          // Helper callout with the "install" action; a failure is logged and the install goes on.
          Helper.Helper.InstallEllaLioAPICallout_V2("install", null, null, false);
        }
        catch (Exception ex)
        {
          Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
        }
        #endregion

        #region Google Analytics Event Integration

        try
        {
          // The version reported is the registry app_version when present, else App.appVersion.
          string version = !string.IsNullOrWhiteSpace(Helper.Helper.GetRegistryValue("app_version", false)) ? Helper.Helper.GetRegistryValue("app_version", false) : App.appVersion;
          _ = bool.TryParse(Helper.Helper.GetRegistryValue("IsNewInstalled", false), out bool result);
          // A fresh install is reported when App.GUIDCreated is true or IsNewInstalled parses as
          // true; unparsable or missing text counts as false.
          if (App.GUIDCreated || result)
          {
            Helper.Helper.EventActionCallout("Welcome", "System", "fresh install", version, string.Empty, new Dictionary<string, string>() { { "cm1", "1" } });

            App.Generic.GetHKCURegistry().SetValue("epochAtInstall", Helper.Helper.GetCurrentEpochTime());
            // Stores UTC seconds since 1970 300 seconds (5 × 60) ahead, e.g. 1,000,000 now gives
            // 1,000,300.
            App.Generic.GetHKCURegistry().SetValue("epochForNextIPM", (DateTime.UtcNow.AddSeconds(5 * 60) - new DateTime(1970, 1, 1)).TotalSeconds);
          }
          else
          {
            Helper.Helper.EventActionCallout("Welcome", "System", "install", version, string.Empty, new Dictionary<string, string>() { });
          }
        }
        catch (Exception ex)
        {
          Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
        }
        #endregion

        try
        {
          Thread.Sleep(50);
          FileInstalling = Convert.ToString(Dictionary.LanguageDictionary["ExtractingRequiredFiles"]);
          // Sizing must come before any file is copied, because TotalFileSize is 0 until it runs;
          // it also refreshes the staging paths used by each later step.
          GetTempFolderTotalSize();
        }
        catch (Exception ex)
        {
          Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
        }
        finally
        {
          count += 1;
          CurrentProgressCount = GetProgressPercentage(count);
          Thread.Sleep(100);
        }

        lock (messageLock) message += Environment.NewLine + "SCORE CHECK - " + $@"Count - {count} & Progress - {CurrentProgressCount}";
        try
        {
          Thread.Sleep(100);
          FileInstalling = Convert.ToString(Dictionary.LanguageDictionary["CheckingSoftwareIfAlreadyInstalled"])?.Replace("#software", "SQL CE");
          // Only the runtime named "SqlCE" is checked and installed here; its 5 units are added
          // whether or not it was needed.
          IsSqlCeInstalled = CheckSoftwaresInstall("SqlCE");
          if (!IsSqlCeInstalled)
          {
            Thread.Sleep(100);
            FileInstalling = Convert.ToString(Dictionary.LanguageDictionary["InstallingSoftware"])?.Replace("#software", "SQL CE");
            InstallSoftwares("SqlCE");
            Thread.Sleep(1000);
          }
        }
        catch (Exception ex)
        {
          Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
        }
        finally
        {
          count += 5;
          CurrentProgressCount = GetProgressPercentage(count);
        }

        lock (messageLock) message += Environment.NewLine + "SCORE CHECK - " + $@"Count - {count} & Progress - {CurrentProgressCount}";

        // First copy: staged LAPD into LocalAppData\<ProductName>, the per-user folder that
        // MakeRegistryEntries points to.
        sourcePath = tempDirAppPath + "\\LAPD";
        destinationPath = localAppDataPath + "\\" + App.ProductName;
        LocateFiles(sourcePath, destinationPath);

        // The product folder is appended before the INSTDIR copy, so program files, scripts,
        // registry values and shortcuts all use the final path.
        CreateInstallAppDirectory();
        sourcePath = tempDirAppPath + "\\INSTDIR";
        destinationPath = selectedPathToInstallApp;
        LocateFiles(sourcePath, destinationPath);
        string fileSTART = selectedPathToInstallApp + $"\\{App.ProductName}Start.xml";
        string mainExe = App.Generic.GetMainExecutableName();
        if (File.Exists(fileSTART))
        {
          // The staged start-task XML carries a LOCATION_TO_REPLACE token that becomes the full
          // path of the main executable.
          File.WriteAllText(fileSTART, File.ReadAllText(fileSTART).Replace("LOCATION_TO_REPLACE", selectedPathToInstallApp + $"\\{mainExe}.exe"));
        }

        sourcePath = tempDirAppPath + "\\EULA";
        destinationPath = selectedPathToInstallApp + "\\EULA";
        // The license files go into an EULA subfolder of the install folder.
        LocateFiles(sourcePath, destinationPath);

        #region Batch Files Execution

        try
        {
          Thread.Sleep(100);
          // The support-driver setup executable is picked by OS bitness from NetFilter\BatchFiles
          // in the install folder.
          batchFilePath = IsOperatingSystem64Bit ? selectedPathToInstallApp + $@"\NetFilter\BatchFiles\Install{App.ProductName}SupportDrivers_x64.exe" : selectedPathToInstallApp + $@"\NetFilter\BatchFiles\Install{App.ProductName}SupportDrivers_x86.exe";
          RunBatchFiles(batchFilePath);
          FileInstalling = Convert.ToString(Dictionary.LanguageDictionary["ExecutingBatchFile"])?.Replace("#batchFilePath", batchFilePath);
        }
        catch (Exception ex)
        {
          Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
        }
        finally
        {
          count += 3;
          CurrentProgressCount = GetProgressPercentage(count);
        }
        lock (messageLock) message += Environment.NewLine + "SCORE CHECK - " + $@"Count - {count} & Progress - {CurrentProgressCount}";
        // The VPN script runs only when App.isVPN is exactly the string "true", and its 2 units
        // are added only then.
        if (App.isVPN == "true")
        {
          try
          {
            Thread.Sleep(100);
            batchFilePath = selectedPathToInstallApp + @"\open_vpn_driver\addtapellalio.bat";
            RunBatchFiles(batchFilePath);
            FileInstalling = Convert.ToString(Dictionary.LanguageDictionary["ExecutingBatchFile"])?.Replace("#batchFilePath", batchFilePath);
          }
          catch (Exception ex)
          {
            Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
          }

          count += 2;
          CurrentProgressCount = GetProgressPercentage(count);
          lock (messageLock) message += Environment.NewLine + "SCORE CHECK - " + $@"Count - {count} & Progress - {CurrentProgressCount}";
        }
        try
        {
          Thread.Sleep(200);
          // The three host scripts come from the LAPD copy in LocalAppData, so they depend on that
          // copy having finished; each adds 2 units whether it ran or failed.
          batchFilePath = localAppDataPath + "\\" + App.ProductName + "\\Support\\ChromeExtension\\install_host.bat";
          RunBatchFiles(batchFilePath);
          FileInstalling = Convert.ToString(Dictionary.LanguageDictionary["ExecutingBatchFile"])?.Replace("#batchFilePath", batchFilePath);
        }
        catch (Exception ex)
        {
          Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
        }

        count += 2;
        CurrentProgressCount = GetProgressPercentage(count);
        lock (messageLock) message += Environment.NewLine + "SCORE CHECK - " + $@"Count - {count} & Progress - {CurrentProgressCount}";

        try
        {
          Thread.Sleep(200);
          batchFilePath = localAppDataPath + "\\" + App.ProductName + "\\Support\\MozillaExtension\\install_host.bat";
          RunBatchFiles(batchFilePath);
          FileInstalling = Convert.ToString(Dictionary.LanguageDictionary["ExecutingBatchFile"])?.Replace("#batchFilePath", batchFilePath);
        }
        catch (Exception ex)
        {
          Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
        }

        count += 2;
        CurrentProgressCount = GetProgressPercentage(count);
        lock (messageLock) message += Environment.NewLine + "SCORE CHECK - " + $@"Count - {count} & Progress - {CurrentProgressCount}";

        try
        {
          Thread.Sleep(200);
          batchFilePath = localAppDataPath + "\\" + App.ProductName + "\\Support\\OperaExtension\\install_host.bat";
          RunBatchFiles(batchFilePath);
          FileInstalling = Convert.ToString(Dictionary.LanguageDictionary["ExecutingBatchFile"])?.Replace("#batchFilePath", batchFilePath);
        }
        catch (Exception ex)
        {
          Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
        }

        count += 2;
        CurrentProgressCount = GetProgressPercentage(count);
        lock (messageLock) message += Environment.NewLine + "SCORE CHECK - " + $@"Count - {count} & Progress - {CurrentProgressCount}";

        #endregion

        #region Make Registry Entries

        try
        {
          Thread.Sleep(500);
          FileInstalling = Convert.ToString(Dictionary.LanguageDictionary["FinalizingTheInstallation"]);
          // Registry values are written after all copies and scripts, from the final install path.
          MakeRegistryEntries();

        }
        catch (Exception ex)
        {
          Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
        }
        count += 1;

        CurrentProgressCount = GetProgressPercentage(count);
        lock (messageLock) message += Environment.NewLine + "SCORE CHECK - " + $@"Count - {count} & Progress - {CurrentProgressCount}";

        #endregion

        Thread.Sleep(500);
        // Shortcuts and startup registration carry no progress weight.
        AddShortcut();
        AddShortcutForStart();

        Thread.Sleep(500);
        AddStartEllaLioSystemStartScheduler();

        #region Cleaning

        // Removes each top-level subfolder of the staging folder with its contents, adding 2 units
        // each; files lying directly in the staging folder stay.
        if (Directory.Exists(tempDirAppPath))
        {
          Thread.Sleep(50);
          FileInstalling = Convert.ToString(Dictionary.LanguageDictionary["FinalizingTheInstallation"]);
          IEnumerable<string> directories = Directory.EnumerateDirectories(tempDirAppPath, "*", SearchOption.TopDirectoryOnly);
          foreach (string currentDirectory in directories)
          {
            try
            {
              Thread.Sleep(50);
              Directory.Delete(currentDirectory, true);
            }
            catch (Exception ex)
            {
              Helper.Helper.WriteException(ex, @"InstallationProcess => Finalizing", selectedPathToInstallApp);
            }

            count += 2;
            CurrentProgressCount = GetProgressPercentage(count);
            lock (messageLock) message += Environment.NewLine + "SCORE CHECK - " + $@"Count - {count} & Progress - {CurrentProgressCount}";
          }
        }

        #endregion

        // Rounds the bar up to exactly 100 when the weights fell short, e.g. 87.4 + 12.6; a value
        // already above 100 is left as is.
        if (CurrentProgressCount < 100)
        {
          CurrentProgressCount += (100 - CurrentProgressCount);
        }
        FileInstalling = Convert.ToString(Dictionary.LanguageDictionary["InstallationProcessHasBeenCompleted"]);
        Thread.Sleep(1500);
        // The completion text shows for 1.5 seconds before ExitApplication ends the installer with
        // code 1.
        ExitApplication();
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, @"InstallationProcess => Finalizing", selectedPathToInstallApp);
        // If the install failed outside a step but the staging folder holds no files, it is
        // treated as completed and the app still exits.
        if (Directory.EnumerateFiles(tempDirAppPath, "*", SearchOption.AllDirectories).Count() <= 0)
        {
          FileInstalling = Convert.ToString(Dictionary.LanguageDictionary["InstallationProcessHasBeenCompleted"]);
          Thread.Sleep(1500);
          ExitApplication();
        }
      }
    }

    private void SendFeedbackBtnClick()
    {
      try
      {
        // Sends feedback only when it is non-blank and not the placeholder; angle brackets are
        // removed first, so "<b>ok</b>" becomes "bok/b". Blank or placeholder text shows the error
        // hint instead.
        string feedback = new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text.Trim();
        if (!string.IsNullOrWhiteSpace(feedback) && feedback != Convert.ToString(Dictionary.LanguageDictionary["YourFeedback"]))
        {
          feedback = feedback.Replace("<", "").Replace(">", "");
          lock (messageLock) message += Environment.NewLine + "Send feedback click";
          // The send runs synchronously through the dispatcher, so the tab advances only after it
          // returns.
          Dispatcher.Invoke(new Action(() =>
          {
            Helper.Helper.SendFeedback(feedback);
          }));
          SelectedTabIndex += 1;
        }
        else
        {
          ShowError = Visibility.Visible;
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "SendFeedbackBtnClick", App.TempPath);
      }
    }
    private void AddShortcut()
    {
      try
      {
        // Creates two identical shortcuts to the main executable with the Red.ico icon, one in the
        // current user's Start Menu under a product folder and one on the current user's desktop;
        // Save overwrites a shortcut of the same name.
        string targetPath = selectedPathToInstallApp + "\\" + App.Generic.GetMainExecutableName() + ".exe";

        string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        string startShortcutPath = System.IO.Path.Combine(appDataPath, @"Microsoft\Windows\Start Menu\Programs", App.ProductName);

        // The product folder must exist before the Start Menu shortcut can be saved into it.
        if (!System.IO.Directory.Exists(startShortcutPath))
          System.IO.Directory.CreateDirectory(startShortcutPath);

        string shortcutDesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        WshShell wshShell = new WshShell();

        string startShortcutLocation = System.IO.Path.Combine(startShortcutPath, App.ProductName + ".lnk");
        IWshShortcut shortcut = (IWshShortcut)wshShell.CreateShortcut(startShortcutLocation);

        shortcut.Description = "Click to launch " + App.ProductName;
        shortcut.IconLocation = selectedPathToInstallApp + @"\Red.ico";
        shortcut.TargetPath = targetPath;
        shortcut.WorkingDirectory = selectedPathToInstallApp ?? "";
        shortcut.Save();

        string desktopShortcutLocation = System.IO.Path.Combine(shortcutDesktopPath, App.ProductName + ".lnk");
        shortcut = (IWshShortcut)wshShell.CreateShortcut(desktopShortcutLocation);

        shortcut.Description = "Click to launch " + App.ProductName;
        shortcut.IconLocation = selectedPathToInstallApp + @"\Red.ico";
        shortcut.TargetPath = targetPath;
        shortcut.WorkingDirectory = selectedPathToInstallApp ?? "";
        shortcut.Save();
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "AddShortcut", App.TempPath);
      }

    }

    private void AddShortcutForStart()
    {
      try
      {
        // Creates <ProductName>Start.lnk in the install folder, launching the quoted main
        // executable with -minimized; on older systems the startup Run value points at a start
        // shortcut in this folder.
        string targetPath = $@"""{selectedPathToInstallApp + "\\" + App.Generic.GetMainExecutableName() + ".exe"}""";
        string startShortcutPath = System.IO.Path.Combine(selectedPathToInstallApp, App.ProductName + @"Start.lnk");
        WshShell wshShell = new WshShell();
        IWshShortcut shortcut = (IWshShortcut)wshShell.CreateShortcut(startShortcutPath);
        shortcut.Description = "Click to launch " + App.ProductName;
        shortcut.IconLocation = selectedPathToInstallApp + @"\Red.ico";
        shortcut.TargetPath = targetPath;
        shortcut.Arguments = "-minimized";
        shortcut.WorkingDirectory = selectedPathToInstallApp ?? "";
        shortcut.Save();
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "AddShortcutForStart", App.TempPath);
      }
    }

    public string GetMachineConfiguration()
    {
      try
      {
        string Os = string.Empty;
        // Returns the Caption of the first Win32_OperatingSystem instance from WMI, or an empty
        // string when there is none or the query fails.
        using (ManagementObjectSearcher res = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
        using (ManagementObjectCollection coll = res.Get())
        {
          foreach (var os in coll)
          {
            Os = os["Caption"].ToString();
            break;
          }
        }
        return Os;
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "GetMachineConfiguration", App.TempPath);
        return string.Empty;
      }
    }

    private void AddStartEllaLioSystemStartScheduler()
    {
      try
      {
        // Chooses how to start the product at boot from the OS caption: captions containing
        // Windows XP or Vista get an HKLM Run value pointing at the start shortcut, trying the
        // Wow6432Node Run key first and falling back to the plain key when it is absent; others
        // get a scheduled task from the start XML, replacing any task of that name (/f).
        string Os = GetMachineConfiguration();
        Os = string.IsNullOrWhiteSpace(Os) ? string.Empty : Os;
        if (Os.IndexOf("Windows XP", StringComparison.InvariantCultureIgnoreCase) > -1 || Os.IndexOf("Vista", StringComparison.InvariantCultureIgnoreCase) > -1)
        {
          RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run", true);
          if (key == null) // 32bit
          {
            key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
          }
          key.SetValue("EllaLio", "\"" + selectedPathToInstallApp + "\\EllaLioStart.lnk\"");
        }
        else
        {
          // Enables startup of app as admin at machine start
          string taskRunAsAdmin = "/K schtasks /create /xml \"" + selectedPathToInstallApp + "\\EllaLioStart.xml\" /TN \\Microsoft\\Windows\\EllaLio\\EllaLioStart /f";
          Process processTaskRunAsAdmin = new Process();
          processTaskRunAsAdmin.StartInfo = new ProcessStartInfo
          {
            WindowStyle = ProcessWindowStyle.Hidden,
            FileName = "cmd.exe",
            Verb = "runas",
            Arguments = taskRunAsAdmin
          };
          _ = processTaskRunAsAdmin.Start();
          // cmd /K leaves the shell running after schtasks, so it is killed after a 500 ms wait
          // rather than waited on.
          Thread.Sleep(500);
          processTaskRunAsAdmin.Kill();
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "AddStartEllaLioSystemStartScheduler", selectedPathToInstallApp);
      }
    }

    private void UpdateInstallerProcessLog()
    {
      try
      {
        // Called from the timer and from Window_Closing, both on the UI thread; the log file is
        // created on first use.
        if (Directory.Exists(localAppDataTempDirPath))
        {
          installerLogFilePath = localAppDataTempDirPath + "\\instErrorLog.txt";
          if (!File.Exists(installerLogFilePath))
            File.Create(installerLogFilePath).Dispose();

          // Only the text added since the last write is appended, then cleared.
          lock (messageLock)
          {
            if (!string.IsNullOrWhiteSpace(message))
              File.AppendAllText(installerLogFilePath, Environment.NewLine + message.Trim());
            message = string.Empty;
          }
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "UpdateInstallerProcessLog", App.TempPath);
      }
    }

    #region GOOGLE ANALYTICS EVENT INTEGRATION

    private void GAOnLanguageChanged(int languagecode)
    {
      try
      {
        // Maps the language code to its dropdown callout label; codes outside these ten send
        // nothing.
        switch (languagecode)
        {
          case (int)AppLanguages.German:
            Helper.Helper.EventActionCallout("installer001", "Screen", "General Click", "installer001__installer-german", string.Empty, new Dictionary<string, string>() { });
            break;
          case (int)AppLanguages.English:
            Helper.Helper.EventActionCallout("installer001", "Screen", "General Click", "installer001__installer-english", string.Empty, new Dictionary<string, string>() { });
            break;
          case (int)AppLanguages.French:
            Helper.Helper.EventActionCallout("installer001", "Screen", "General Click", "installer001__installer-french", string.Empty, new Dictionary<string, string>() { });
            break;
          case (int)AppLanguages.Japanese:
            Helper.Helper.EventActionCallout("installer001", "Screen", "General Click", "installer001__installer-japanese", string.Empty, new Dictionary<string, string>() { });
            break;
          case (int)AppLanguages.Russian:
            Helper.Helper.EventActionCallout("installer001", "Screen", "General Click", "installer001__installer-russian", string.Empty, new Dictionary<string, string>() { });
            break;
          case (int)AppLanguages.Chinese:
            Helper.Helper.EventActionCallout("installer001", "Screen", "General Click", "installer001__installer-chinese", string.Empty, new Dictionary<string, string>() { });
            break;
          case (int)AppLanguages.Spanish:
            Helper.Helper.EventActionCallout("installer001", "Screen", "General Click", "installer001__installer-spanish", string.Empty, new Dictionary<string, string>() { });
            break;
          case (int)AppLanguages.Italian:
            Helper.Helper.EventActionCallout("installer001", "Screen", "General Click", "installer001__installer-italian", string.Empty, new Dictionary<string, string>() { });
            break;
          case (int)AppLanguages.Dutch:
            Helper.Helper.EventActionCallout("installer001", "Screen", "General Click", "installer001__installer-dutch", string.Empty, new Dictionary<string, string>() { });
            break;
          case (int)AppLanguages.Polish:
            Helper.Helper.EventActionCallout("installer001", "Screen", "General Click", "installer001__installer-polish", string.Empty, new Dictionary<string, string>() { });
            break;
          default:
            break;
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "GAOnLanguageChanged", App.TempPath);
      }
    }

    private void GAOnNavigateToNextPage(string param)
    {
      try
      {
        // Reports the navigation button by name; other parameters send nothing.
        switch (param)
        {
          case "SelectLanguageNext":
            Helper.Helper.EventActionCallout("installer001", "Screen", "General Click", "installer001__confirm", string.Empty, new Dictionary<string, string>() { });
            break;

          case "Skip":
            Helper.Helper.EventActionCallout("installer002", "Screen", "General Click", "installer002__skip and continue", string.Empty, new Dictionary<string, string>() { });
            break;

          case "EulaIAgree":
            Helper.Helper.EventActionCallout("installer003", "Screen", "General Click", "installer003__i accept", string.Empty, new Dictionary<string, string>() { });
            break;

          case "BrowseNext":
            Helper.Helper.EventActionCallout("installer004", "Screen", "General Click", "installer004__install", string.Empty, new Dictionary<string, string>() { });
            break;
        }
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "GAOnNavigateToNextPage", App.TempPath);
      }
    }

    private void GAOnHeaderButtonEvent(string param)
    {
      try
      {
        // Example on tab 0: Minimize sends installer001, System, Minimize, installer001__minimize;
        // Closewindow sends installer001, System, Exit, installer001__exit; EulaCancel on tab 2
        // sends installer003, Screen, General Click, installer003__cancel.
        tabID = SelectedTabIndex + 1;
        string tabName = "installer00" + tabID;

        string eventName = (param == "EulaCancel") ? "Screen" : "System";
        string action = param == "Minimize" ? "Minimize" : (param == "EulaCancel") ? "General Click" : "Exit";
        string eventLabel = param == "EulaCancel" ? tabName + "__cancel" : tabName + "__" + action.ToLower();

        Helper.Helper.EventActionCallout(tabName, eventName, action, eventLabel, string.Empty, new Dictionary<string, string>() { });
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "GAOnHeaderButtonEvent", App.TempPath);
      }
    }

    #endregion
  }
}

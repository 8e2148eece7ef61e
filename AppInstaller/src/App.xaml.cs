/*
 * Starts the installer: if a running instance's event exists, it signals that instance and quits.
 * Otherwise it turns the command line into a product, version and VPN flag, ensures a per-user
 * GUID, and copies the product's HKCU and HKLM values and language into static fields before the
 * Index window opens. Setup failures are logged to the temp folder and the window opens anyway,
 * possibly with some of those fields still null.
 */
using AppInstaller.Helper;
using AppUninstaller.Helper;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace AppInstaller
{
  /// <summary>
  /// The installer's start. NSIS runs: AppInstaller.exe &lt;Product&gt; &lt;version&gt; &lt;true|false&gt;,
  /// the last telling whether the VPN driver is installed. Everything Index reads is set here
  /// before Index is made.
  /// </summary>
  public partial class App : Application
  {
    public static string arguments;
    public static string ProductName;
    public static string LatestAppVersion;
    public static string isVPN;
    public static Generic Generic;
    /// <summary>
    /// %LocalAppData%\Temp, where Helper.WriteException puts instErrorLog.txt.
    /// </summary>
    public static string TempPath;
    public static string appVersion;
    public static Dictionary<string, string> HKCU;
    public static Dictionary<string, string> HKLM;
    public static bool GUIDCreated;
    public static string ExistingAppVersion;
    public static int LanguageCode;
    public static AppLanguages LanguageName;
    public static ResourceDictionary languageDictionary;

    protected override void OnStartup(StartupEventArgs e)
    {
      base.OnStartup(e);

      // A running installer waits on this event in ShowWindowToForegroundEventWait: bring it
      // forward instead of starting a second one.
      EventWaitHandle runningInstaller;
      if (EventWaitHandle.TryOpenExisting("TO-GLOBAL_SetForegroundInstaller", out runningInstaller))
      {
        runningInstaller.Set();
        // Quitting here, before any static field is set, means this second instance never opens a
        // window.
        Shutdown();
        return;
      }

      // TempPath is set outside the try so the catch below can still log there.
      TempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Temp";
      try
      {
        arguments = string.Join(" ", e.Args);
        Products product;
        // No arguments, an unknown name, or a numeric string that parses but is not a member (for
        // example "99") all fall back to EllaLio; Enum.TryParse accepts numbers, which is why
        // IsDefined is also checked.
        if (e.Args.Length == 0 || !Enum.TryParse(e.Args[0], out product) || !Enum.IsDefined(typeof(Products), product))
          product = Products.EllaLio;
        ProductName = product.ToString();
        LatestAppVersion = e.Args.Length > 1 ? e.Args[1] : string.Empty;
        isVPN = e.Args.Length > 2 ? e.Args[2] : string.Empty;
        Generic = new Generic(product);
        appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        var hkcu = Generic.GetHKCURegistry();
        if (hkcu == null || hkcu.GetValue("GUID") == null)
        {
          // The key is created only when it is missing; an existing key that merely lacks GUID is
          // reused, and GUIDCreated records that a new id was written.
          hkcu = hkcu ?? Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Generic.GetHKCURegistryPath());
          hkcu.SetValue("GUID", Guid.NewGuid().ToString());
          GUIDCreated = true;
        }
        HKCU = AppUninstaller.Helper.Helper.GetRegistryValues(hkcu);

        var hklm = Generic.GetHKLMRegistry(false);
        LanguageCode = Helper.Helper.GetLanguageCode(hklm);
        HKLM = AppUninstaller.Helper.Helper.GetRegistryValues(hklm);
        // ExistingAppVersion stays null when DisplayVersion is absent from the HKLM values.
        HKLM.TryGetValue("DisplayVersion", out ExistingAppVersion);

        LanguageName = (AppLanguages)LanguageCode;
        SetLanguageDictionary(LanguageCode);
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "OnStartup", TempPath);
      }
      new Index().Show();
    }

    /// <summary>
    /// An earlier install is recorded under the product's HKLM key.
    /// </summary>
    public bool CheckAppExists()
    {
      return Helper.Helper.CheckRegistryKeyPresent("InstallLocation");
    }

    public void SetLanguageDictionary(int languageCode)
    {
      try
      {
        languageDictionary = new ResourceDictionary { Source = new Uri("/Languages/" + languageCode + ".xaml", UriKind.Relative) };
        Resources.MergedDictionaries.Add(languageDictionary);
      }
      catch (Exception ex)
      {
        Helper.Helper.WriteException(ex, "SetLanguageDictionary", TempPath);
      }
    }

    public void ResetLanguageDictionary()
    {
      // Removal is by reference, so only the dictionary from the latest SetLanguageDictionary call
      // is taken out; any earlier one stays merged.
      Resources.MergedDictionaries.Remove(languageDictionary);
    }
  }
}

using AppUninstaller.Helper;
using AppUninstaller.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace AppUninstaller
{
    /// <summary>
    /// The uninstaller's start: AppUninstaller.exe [Product]. Everything Index reads is set here
    /// before Index is made.
    /// </summary>
    public partial class App : Application
    {
        public static Generic Generic;
        /// <summary>
        /// Every value under the product's HKLM and HKCU keys, read once at start.
        /// </summary>
        public static Dictionary<string, string> HKLM;
        public static Dictionary<string, string> HKCU;
        public static ResourceDictionary languageDictionary;
        /// <summary>
        /// Log text not yet written; UpdateLog writes it out and clears it.
        /// </summary>
        public static string message = string.Empty;
        /// <summary>
        /// Guards message, which the uninstall worker and the UI thread both add to.
        /// </summary>
        public static readonly object messageLock = new object();
        public static DispatcherTimer dt;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            try
            {
                Products product;
                if (e.Args.Length == 0 || !Enum.TryParse(e.Args[0], out product) || !Enum.IsDefined(typeof(Products), product))
                    product = Products.EllaLio;
                Generic = new Generic(product);
                HKLM = Helper.Helper.GetRegistryValues(Generic.GetHKLMRegistry());
                HKCU = Helper.Helper.GetRegistryValues(Generic.GetHKCURegistry());

                // The installer stores the code of the language it was run in.
                string installerLanguage;
                int languageCode;
                if (!HKLM.TryGetValue("InstallerLanguage", out installerLanguage) || !int.TryParse(installerLanguage, out languageCode))
                    languageCode = 1033;
                languageDictionary = new ResourceDictionary { Source = new Uri("/Languages/" + languageCode + ".xaml", UriKind.Relative) };
                Resources.MergedDictionaries.Add(languageDictionary);

                dt = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
                dt.Tick += (sender, args) => UpdateLog();
                dt.Start();
            }
            catch (Exception ex)
            {
                UpdateMessageFromException(ex, "OnStartup");
            }
            new Index().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            UpdateLog();
            base.OnExit(e);
        }

        public static void UpdateMessageFromException(Exception ex, string functionName)
        {
            try
            {
                lock (messageLock) message += Environment.NewLine + "Function Name -:" + functionName
                         + Environment.NewLine + "Exception -:" + ex.Message
                         + Environment.NewLine + "Exception Stack Trace -:" + ex.StackTrace;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Appends the log text to uninstErrorLog.txt in the user's temp folder, beside the
        /// installer's instErrorLog.txt, and clears it.
        /// </summary>
        public static void UpdateLog()
        {
            try
            {
                var text = string.Empty;
                lock (messageLock)
                {
                    text = message;
                    message = string.Empty;
                }
                if (!string.IsNullOrWhiteSpace(text))
                    File.AppendAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", "uninstErrorLog.txt"), Environment.NewLine + text.Trim());
            }
            catch (Exception)
            {
            }
        }
    }
}

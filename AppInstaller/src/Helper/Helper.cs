/*
 * Static utilities for the installer: registry lookups through App.HKLM and App.HKCU, choosing a
 * language code, counting folder contents, connectivity checks, error logging and fire-and-forget
 * HTTP callouts. Each callout runs on Task.Factory.StartNew, first probes connectivity, then posts
 * a form-encoded body built from HKCU values and App state. Failures are only written by
 * WriteException to instErrorLog.txt under App.TempPath and never reach the caller.
 * InstallEllaLioAPICallout_V2 keeps a queue of unsent events in the HKCU value named by Pending,
 * appending an entry when a send can't go through and removing it when a call carrying its
 * epochTime succeeds.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace AppInstaller.Helper
{
    public static class Helper
    {
        /// <summary>
        /// Name of the HKCU value that holds the queue of unsent API events. Entries are
        /// "eventType-licenseState-epochSeconds~" joined with no other separator, e.g.
        /// "install-Unlicensed-1000~uninstall-Unlicensed-1200~".
        /// </summary>
        public static readonly string Pending = "V2APIPending";
        /// <summary>
        /// Endpoint that InstallEllaLioAPICallout_V2 posts to.
        /// </summary>
        static string EllaLioAPI_V2_URL = "https://api.vendor.example/api/v2/freemium";
        /// <summary>
        /// Compared against eventType: an install event is posted without the user's email.
        /// </summary>
        public const string Install = "install";
        public const string UnInstall = "uninstall";
        #region Registry

        /// <summary>
        /// Looks the name up in App.HKLM or App.HKCU rather than opening a registry key. If the
        /// lookup throws, the exception is logged and the empty string is returned.
        /// </summary>
        public static string GetRegistryValue(string key, bool ishklm)
        {
            string value = string.Empty;
            try
            {
                if (ishklm)
                    value = App.HKLM[key];
                else
                    value = App.HKCU[key];

                return value;
            }
            catch (Exception ex)
            {
                WriteException(ex, "GetRegistryValue", App.TempPath);
                return value;
            }
        }
        /// <summary>
        /// Only App.HKLM is checked; a null or failing collection is logged and reported as not
        /// present.
        /// </summary>
        public static bool CheckRegistryKeyPresent(string key)
        {
            bool isPresent = false;
            try
            {
                isPresent = App.HKLM.ContainsKey(key);
            }
            catch (Exception ex)
            {
                WriteException(ex, "CheckRegistryKeyPresent", App.TempPath);
            }
            return isPresent;
        }

        #endregion
        #region Language Helpers
        /// <summary>
        /// 1033 -- EN - English
        /// 1031 -- DE - German
        /// 1034 -- ES - Spanish
        /// 1036 -- FR - French
        /// 1040 -- IT - Italian
        /// 1041 -- JA - Japanese
        /// 1043 -- NL - Netherlands
        /// 1045 -- PL - Polish
        /// 1049 -- RU - Russian
        /// 2052 -- ZH - Chinese
        /// </summary>
        public static int CheckMachineLanguage()
        {
            // Maps the two-letter ISO name of the current culture to an AppLanguages code,
            // checking in the listed order and defaulting to English. For example, culture de-DE
            // gives "de" and so 1031; the invariant culture gives "iv", which matches nothing, and
            // so 1033.
            try
            {
                var lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                // An empty or whitespace name is treated as "en"; any other name is lowercased and
                // trimmed before matching.
                lang = string.IsNullOrWhiteSpace(lang) ? "en" : lang.ToLower().Trim();

                if (lang.Contains("en"))
                    return (int)AppLanguages.English;
                else if (lang.Contains("de"))
                    return (int)AppLanguages.German;
                else if (lang.Contains("es"))
                    return (int)AppLanguages.Spanish;
                else if (lang.Contains("fr"))
                    return (int)AppLanguages.French;
                else if (lang.Contains("it"))
                    return (int)AppLanguages.Italian;
                else if (lang.Contains("ja"))
                    return (int)AppLanguages.Japanese;
                else if (lang.Contains("nl"))
                    return (int)AppLanguages.Dutch;
                else if (lang.Contains("pl"))
                    return (int)AppLanguages.Polish;
                else if (lang.Contains("ru"))
                    return (int)AppLanguages.Russian;
                else if (lang.Contains("zh"))
                    return (int)AppLanguages.Chinese;
                else
                    return (int)AppLanguages.English;
            }
            catch (Exception ex)
            {
                WriteException(ex, "CheckMachineLanguage", App.TempPath);

                return (int)AppLanguages.English;
            }
        }
        /// <summary>
        /// A stored InstallerLanguage value that parses as an integer wins and is returned even if
        /// it isn't in AppLanguages. For example, "1036" gives 1036, while "fr", a missing value or
        /// a null key falls back to CheckMachineLanguage.
        /// </summary>
        public static int GetLanguageCode(RegistryKey key)
        {
            int langCode = (int)AppLanguages.English;
            try
            {
                int storedLangCode;
                // Convert.ToString turns a null key or a missing value into "", which TryParse
                // rejects.
                if (!int.TryParse(Convert.ToString(key?.GetValue("InstallerLanguage")), out storedLangCode))
                {
                    langCode = CheckMachineLanguage();
                }
                else
                    langCode = storedLangCode;

                return langCode;
            }
            catch (Exception ex)
            {
                WriteException(ex, "GetLanguageCode", App.TempPath);
                return langCode;
            }
        }
        #endregion

        #region LocalAppData

        /// <summary>
        /// Returns null when the variable isn't set; the empty string is returned only on
        /// exception.
        /// </summary>
        public static string GetLocalAppDataPath()
        {
            try
            {
                return Environment.GetEnvironmentVariable("LocalAppData");
            }
            catch (Exception ex)
            {
                WriteException(ex, "GetLocalAppDataPath", App.TempPath);
                return string.Empty;
            }
        }
        #endregion

        #region InstallFolder
        /// <summary>
        /// Counts entries, not bytes. With isFile true it counts every file in the folder and all
        /// its subfolders; with false, only the folder's immediate subfolders. For example, a
        /// folder holding 3 files and one subfolder with 2 files gives 5 for true and 1 for false.
        /// A missing folder gives 0, and an enumeration error such as access denied is logged and
        /// also gives 0.
        /// </summary>
        public static int GetTotalFolderSize(string path, bool isFile)
        {
            int size = 0;
            try
            {
                // Surrounding double quotes are stripped so that a quoted path still resolves.
                path = string.IsNullOrWhiteSpace(path) ? string.Empty : path.Trim('"');
                if (isFile)//Check Size in Folder
                {
                    if (Directory.Exists(path))
                    {
                        IEnumerable<string> files = Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories);
                        size = files.Count();
                    }
                }
                else //Check Size in Child Folder
                {
                    if (Directory.Exists(path))
                    {
                        IEnumerable<string> files = Directory.EnumerateDirectories(path, "*", SearchOption.TopDirectoryOnly);
                        size = files.Count();
                    }
                }

                return size;
            }
            catch (Exception ex)
            {
                WriteException(ex, "GetTotalFolderSize", App.TempPath);
                return size;
            }
        }

        #endregion

        #region IsInternetAvailable
        /// <summary>
        /// Any exception, such as a DNS failure, a timeout or an HTTP error status, is logged and
        /// returns false, so every offline check adds an entry to the error log. The call blocks
        /// until the request finishes or times out, and the callouts below make it inside their
        /// background tasks.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new System.Net.WebClient())
                {
                    using (client.OpenRead("http://clients3.google.com/generate_204"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteException(ex, "CheckForInternetConnection", App.TempPath);
                return false;
            }
        }
        #endregion
        #region Utility

        /// <summary>
        /// Null, empty and whitespace-only input is returned unchanged, so null stays null and
        /// spaces stay unescaped. Any other input has its reserved characters percent-encoded, e.g.
        /// "a b&amp;c" becomes "a%20b%26c". On failure the empty string is returned.
        /// </summary>
        public static string ToEscapeDataString(this string escape)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(escape))
                    return escape;
                return Uri.EscapeDataString(escape);
            }
            catch (Exception ex)
            {
                WriteException(ex, "ToEscapeDataString", App.TempPath);
                return string.Empty;
            }
        }

        /// <summary>
        /// Whole seconds since the Unix epoch in UTC; the cast drops the fractional part. These
        /// values stamp entries in the Pending queue.
        /// </summary>
        public static int GetCurrentEpochTime()
        {
            try
            {
                TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
                return (int)t.TotalSeconds;
            }
            catch (Exception ex)
            {
                WriteException(ex, "GetCurrentEpochTime", App.TempPath);
                return 0;
            }
        }

        /// <summary>
        /// Returns at once; the post runs on a background task, and its outcome shows only in the
        /// error log or in the analytics event sent on success. Nothing is sent while offline or
        /// when feedback is null or whitespace.
        /// </summary>
        public static void SendFeedback(string feedback)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        string APIUrl = "https://api.vendor.example/api/v2/feedback";
                        if (!CheckForInternetConnection())
                            return;
                        if (!string.IsNullOrWhiteSpace(feedback))
                        {
                            feedback = feedback.ToEscapeDataString();
                            var GUID = GetRegistryValue("GUID", ishklm: false).ToEscapeDataString();
                            var LicenseType = GetRegistryValue("LicenseType", ishklm: false).ToEscapeDataString();
                            string appVersion = GetRegistryValue("app_version", ishklm: false).ToEscapeDataString();
                            int TotalCookies;
                            // TryParse leaves 0 when a value is missing or non-numeric, so such
                            // counters are posted as 0.
                            int.TryParse(GetRegistryValue("TotalCookies", ishklm: false), out TotalCookies);
                            int PrivacyScore;
                            int.TryParse(GetRegistryValue("PrivacyScore", ishklm: false), out PrivacyScore);
                            int TrackingAttemptsBlocked;
                            int.TryParse(GetRegistryValue("TrackingAttemptsBlocked", ishklm: false), out TrackingAttemptsBlocked);
                            // Only the build version is read from HKLM; every other field comes
                            // from HKCU.
                            string install_version = GetRegistryValue("DisplayVersion", ishklm: true).ToEscapeDataString();
                            // String values are escaped above, and the three integer counters need
                            // no escaping. source is always ReInstall.
                            string postparam = "guid=" + GUID + "&app_version=" + appVersion + "&source=ReInstall&data=" + feedback +
                                                "&LicenseType=" + LicenseType +
                                                string.Format("&build_version={0}&TotalCookies={1}&PrivacyScore={2}", install_version, TotalCookies, PrivacyScore) +
                                                string.Format("&TrackingAttemptsBlocked={0}", TrackingAttemptsBlocked);
                            using (var wb = new System.Net.WebClient())
                            {
                                wb.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                                var response = wb.UploadString(APIUrl, postparam);
                                // Either reply, compared lowercase and trimmed, counts as success;
                                // only then is the feedback click reported to analytics.
                                if (response?.ToLower().Trim() == "feedback added" || response?.ToLower().Trim() == "200")
                                {
                                    EventActionCallout("installer002", "Screen", "General Click", "installer002__installer-send feedback", string.Empty, new Dictionary<string, string>());
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteException(ex, "Task - SendFeedback", App.TempPath);
                    }
                });
            }
            catch (Exception ex)
            {
                WriteException(ex, "Task - SendFeedback", App.TempPath);
            }
        }
        /// <summary>
        /// Appends one block with the time, the function name, and the messages and stack traces of
        /// the exception and its direct inner exception, closed by a dashed line. The file is
        /// created only if installPath exists; otherwise the append fails and is swallowed, so
        /// nothing is logged. Both catches swallow everything, so logging never throws into the
        /// many catch blocks that call it.
        /// </summary>
        public static void WriteException(Exception ex, string functionName, string installPath)
        {
            try
            {
                var IPath = installPath + @"\instErrorLog.txt";
                if (Directory.Exists(installPath))
                {
                    if (!File.Exists(IPath))
                        File.Create(IPath).Dispose();
                }
                var stringBuilder = new System.Text.StringBuilder();
                try
                {
                    stringBuilder.Append("Date -:" + DateTime.Now.ToString());
                    stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("Function Name -:" + functionName);
                    stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("Exception -:" + ex.Message);
                    stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("Inner Exception -:" + Convert.ToString(ex.InnerException?.Message));
                    stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("Exceptin Stack Trace -:" + Convert.ToString(ex.StackTrace));
                    stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("InnerException Stack Trace -:" + Convert.ToString(ex.InnerException?.StackTrace));
                    stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("--------------------------------------------------------------");
                    stringBuilder.Append(Environment.NewLine);
                    File.AppendAllText(IPath, stringBuilder.ToString());
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Posts an event to the V2 API on a background task, falling back to the Pending queue.
        /// Without epochTime, a call is a fresh event. With epochTime and isPending true, it
        /// resends a queued entry: datetime is added to the post, and the entry is removed on
        /// success. isPending true also keeps a failure from queuing another copy, so a failed
        /// resend leaves its entry as it was.
        /// </summary>
        public static void InstallEllaLioAPICallout_V2(string eventType, string _licenseState = null, double? epochTime = null, bool isPending = false)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        RegistryKey key = App.Generic.GetHKCURegistry();
                        // A missing HKCU key (null) is passed over until its null check further
                        // down.
                        var licenseState = string.IsNullOrWhiteSpace(_licenseState) ? Convert.ToString(key?.GetValue("LicenseType")) : _licenseState.Trim();
                        // The license state comes from the argument, then from the HKCU
                        // LicenseType value, then falls back to "Unlicensed".
                        licenseState = string.IsNullOrEmpty(licenseState) ? "Unlicensed" : licenseState;
                        // The queue is read once here; every later change builds on this copy
                        // before writing it back.
                        string updatedPending = Convert.ToString(key?.GetValue(Pending));
                        // When offline, a fresh event is queued with the current time, e.g.
                        // "install-Unlicensed-1000~", and nothing is posted; a resend changes
                        // nothing.
                        if (!CheckForInternetConnection())
                        {
                            if (!isPending)
                            {
                                //Update Pending                            
                                updatedPending += string.Format("{0}-{1}-{2}~", eventType, licenseState, GetCurrentEpochTime());
                                key?.SetValue(Pending, updatedPending);
                            }
                            return;
                        }
                        try
                        {
                            // With no HKCU key or an empty App.HKLM, nothing is posted and nothing
                            // is queued, even for a fresh event.
                            if (key != null && App.HKLM.Count > 0)
                            {
                                var email = string.Empty;
                                // Every event except install carries the escaped UserEmail; an
                                // install sends email as empty.
                                if (eventType != Helper.Install)
                                {
                                    email = Convert.ToString(key.GetValue("UserEmail"));
                                    email = email.ToEscapeDataString();
                                }
                                var GUID = GetRegistryValue("GUID", ishklm: false).ToEscapeDataString();
                                // A "disabled" state is reported as FreeLimited. The mapped and
                                // escaped form is only posted; the queue entries keep licenseState
                                // as it was queued, so the removal below matches its entry.
                                var postedLicenseState = licenseState;
                                if (!string.IsNullOrWhiteSpace(postedLicenseState) && postedLicenseState.ToLower() == "disabled")
                                    postedLicenseState = "FreeLimited";
                                postedLicenseState = postedLicenseState.ToEscapeDataString();

                                string appVersion = GetRegistryValue("app_version", ishklm: false).ToEscapeDataString();
                                // Falls back to App.appVersion when HKCU has no app_version.
                                appVersion = string.IsNullOrWhiteSpace(appVersion) ? App.appVersion : appVersion;

                                int PrivacyScore;
                                int.TryParse(GetRegistryValue("PrivacyScore", ishklm: false), out PrivacyScore);
                                var privacyScore = string.Format("{0}", PrivacyScore).ToEscapeDataString();
                                // These two fields are always posted as "0".
                                var fpChangesLeft = "0";
                                var cookiesLeftToClear = "0";
                                int TrackingAttemptsBlocked;
                                int.TryParse(GetRegistryValue("TrackingAttemptsBlocked", ishklm: false), out TrackingAttemptsBlocked);
                                var trackingAttemptsBlocked = string.Format("{0}", TrackingAttemptsBlocked).ToEscapeDataString();

                                int TotalCookies;
                                int.TryParse(GetRegistryValue("TotalCookies", ishklm: false), out TotalCookies);
                                var totalCookies = string.Format("{0}", TotalCookies).ToEscapeDataString();

                                bool IsFreemiumAvailable;
                                // bool.TryParse accepts only "true" or "false" in any case;
                                // anything else leaves false, which is posted as "0".
                                bool.TryParse(GetRegistryValue("IsFreemiumAvailable", ishklm: false), out IsFreemiumAvailable);
                                bool IsEliteAvailable;
                                bool.TryParse(GetRegistryValue("IsEliteAvailable", ishklm: false), out IsEliteAvailable);
                                var IsFreemium = IsFreemiumAvailable ? "1" : "0";
                                var IsElite = IsEliteAvailable ? "1" : "0";
                                string licenseKey = GetRegistryValue("ActivationKey", ishklm: false).ToEscapeDataString();
                                licenseKey = string.IsNullOrWhiteSpace(licenseKey) ? string.Empty : licenseKey;
                                var latestAppVersion = App.LatestAppVersion.ToEscapeDataString();

                                #region Additional Params                            
                                //Language
                                string installedLanguage = Convert.ToString(App.languageDictionary["LanguageCode"]).ToEscapeDataString();
                                //Operating System
                                string OSInfo = GetOSInfo().ToEscapeDataString();
                                #endregion
                                string postparam = string.Empty;
                                // ActivationKey is added only when the stored key is neither blank
                                // nor the literal text "null"; otherwise the two payloads are the
                                // same.
                                if (string.IsNullOrWhiteSpace(licenseKey) || licenseKey == "null")
                                {
                                    postparam = "GUID=" + GUID + "&LicenseState=" + postedLicenseState + "&app_version=" + appVersion + "&email=" + email + "&toast=-1&privacyScore=" + privacyScore +
                                                    "&fpChangesLeft=" + fpChangesLeft + "&cookiesLeftToClear=" + cookiesLeftToClear + "&trackingAttemptsBlocked=" + trackingAttemptsBlocked +
                                                    "&totalCookies=" + totalCookies + "&build_version=" + latestAppVersion + "&is_freemium=" + IsFreemium + "&is_elite=" + IsElite +
                                                    "&installed_language=" + installedLanguage + "&operating_system=" + OSInfo + "&EventType=" + eventType;
                                }
                                else
                                {
                                    postparam = "GUID=" + GUID + "&LicenseState=" + postedLicenseState + "&app_version=" + appVersion + "&email=" + email + "&toast=-1&privacyScore=" + privacyScore +
                                                            "&fpChangesLeft=" + fpChangesLeft + "&cookiesLeftToClear=" + cookiesLeftToClear + "&trackingAttemptsBlocked=" + trackingAttemptsBlocked +
                                                            "&totalCookies=" + totalCookies + "&build_version=" + latestAppVersion + "&is_freemium=" + IsFreemium + "&is_elite=" + IsElite +
                                                            "&installed_language=" + installedLanguage + "&operating_system=" + OSInfo + "&EventType=" + eventType + "&ActivationKey=" + licenseKey;

                                }
                                // datetime carries the original time of a queued event, e.g. an
                                // epochTime of 1000 appends "&datetime=1000".
                                if (epochTime.HasValue)
                                    postparam += string.Format("&datetime={0}", epochTime);
                                using (var APIWebClient = new System.Net.WebClient())
                                {
                                    APIWebClient.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                                    var response = APIWebClient.UploadString(EllaLioAPI_V2_URL, postparam);
                                    // Only "success" or "200", lowercased and trimmed, counts as
                                    // accepted; any other reply is handled as a failure.
                                    if (response?.ToLower().Trim() == "success" || response?.ToLower().Trim() == "200")
                                    {
                                        // The entry text is rebuilt from eventType, licenseState
                                        // and epochTime. A whole-number epochTime prints like the
                                        // int that queued it, e.g. 1000.0 as "1000", so
                                        // "install-Unlicensed-1000~" is found.
                                        if (epochTime.HasValue)
                                        {
                                            //Remove Pending                            
                                            string OldPendingData = string.Format("{0}-{1}-{2}~", eventType, licenseState, epochTime);
                                            // Removes every matching entry by text. The entry
                                            // must be formatted the same way it was queued, or it
                                            // stays in the queue.
                                            updatedPending = updatedPending.Replace(OldPendingData, "");
                                            // Trim removes only whitespace, not the ~ separators;
                                            // an emptied queue is stored as the empty string.
                                            updatedPending = string.IsNullOrWhiteSpace(updatedPending) ? string.Empty : updatedPending.Trim();
                                            key.SetValue(Pending, updatedPending);
                                        }
                                    }
                                    else
                                    {
                                        // A rejected fresh event is queued with the time of this
                                        // attempt, not the time of the event.
                                        if (!isPending)
                                        {
                                            //Update Pending                            
                                            updatedPending += string.Format("{0}-{1}-{2}~", eventType, licenseState, GetCurrentEpochTime());
                                            key.SetValue(Pending, updatedPending);
                                        }
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            WriteException(ex, "InstallEllaLioAPICallout_V2", App.TempPath);
                            // An exception while building or posting also queues a fresh event,
                            // just as a rejected reply does.
                            if (!isPending)
                            {
                                updatedPending += string.Format("{0}-{1}-{2}~", eventType, licenseState, GetCurrentEpochTime());
                                key.SetValue(Pending, updatedPending);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteException(ex, "InstallEllaLioAPICallout_V2", App.TempPath);
                    }
                });
            }
            catch (Exception ex)
            {
                WriteException(ex, "InstallEllaLioAPICallout_V2", App.TempPath);
            }
        }
        /// <summary>
        /// Reads ProductName from the WOW6432Node view first, then from the native CurrentVersion
        /// key, closing each key it opens. If neither has a name, or on error, it returns
        /// Environment.OSVersion.VersionString.
        /// </summary>
        public static string GetOSInfo()
        {
            try
            {
                string OSName = string.Empty;
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows NT\CurrentVersion");
                if (rk != null)
                    OSName = Convert.ToString(rk.GetValue("ProductName"));
                if (string.IsNullOrWhiteSpace(OSName))
                {
                    rk?.Close();
                    rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                    OSName = Convert.ToString(rk?.GetValue("ProductName"));
                }
                rk?.Close();
                if (!string.IsNullOrWhiteSpace(OSName))
                {
                    return OSName;
                }

                return Environment.OSVersion.VersionString;


            }
            catch (Exception ex)
            {
                WriteException(ex, "GetOSInfo", App.TempPath);
                return Environment.OSVersion.VersionString;
            }
        }

        /// <summary>
        /// Sends one event hit to the analytics collect endpoint on a background task. Fields are
        /// added in a fixed order and joined into a form body. The reply is only closed, and
        /// failures are logged, not retried. Nothing is sent while offline.
        /// </summary>
        public static void EventActionCallout(string screenName, string eventCategory, string eventAction, string eventLabel, string eventValue, Dictionary<string, string> additionalParam)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (!CheckForInternetConnection())
                            return;
                        Dictionary<string, string> data = new Dictionary<string, string>();
                        //Required - Set to the value 1.
                        data.Add("v", "1");
                        //Hit type
                        data.Add("t", "event");
                        //Required - UA-XXXX-Y tracking id
                        data.Add("tid", App.Generic.GetTrackingID());
                        //App name
                        data.Add("an", App.ProductName);
                        // ToTitleCase capitalises the start of each word, e.g. "screen" becomes
                        // "Screen". A null screenName comes back null and makes the escaping below
                        // throw, so the hit is dropped and logged.
                        data.Add("cd", screenName.ToTitleCase());
                        // Unlike in ScreenviewCallout, cid and cd2 are added here even when GUID
                        // is empty.
                        if (App.HKCU != null && App.HKCU.Count > 0)
                        {
                            data.Add("cd1", "1");
                            data.Add("cid", GetRegistryValue("GUID", ishklm: false));
                            data.Add("cd2", GetRegistryValue("GUID", ishklm: false));
                        }
                        if (!string.IsNullOrWhiteSpace(GetRegistryValue("app_version", ishklm: false)))
                            data.Add("av", GetRegistryValue("app_version", ishklm: false).ToTitleCase());
                        else
                            data.Add("av", App.appVersion.ToTitleCase());
                        //Application Installer ID.
                        data.Add("aiid", App.LatestAppVersion.ToTitleCase());
                        //User language.
                        data.Add("ul", Convert.ToString((App.languageDictionary["LanguageCode"])));
                        // Empty or whitespace event fields are left out rather than sent blank.
                        if (!string.IsNullOrWhiteSpace(eventAction))
                            data.Add("ea", eventAction.ToTitleCase());
                        if (!string.IsNullOrWhiteSpace(eventCategory))
                            data.Add("ec", eventCategory.ToTitleCase());
                        if (!string.IsNullOrWhiteSpace(eventLabel))
                            data.Add("el", eventLabel.ToTitleCase());
                        if (!string.IsNullOrWhiteSpace(eventValue))
                            data.Add("ev", eventValue.ToTitleCase());

                        #region Additional Params

                        // Dictionary.Add throws on a key that is already present, so an extra
                        // parameter named like a built-in field, e.g. "ea", makes the whole hit
                        // fail and be logged.
                        if (additionalParam != null && additionalParam.Count > 0)
                        {
                            foreach (var itemParam in additionalParam)
                            {
                                data.Add(itemParam.Key, itemParam.Value);
                            }
                        }
                        #endregion
                        // Each pair is appended as "&key=escapedValue" and the leading & is
                        // trimmed, e.g. v=1, t=event gives "&v=1&t=event" and then "v=1&t=event".
                        // Keys are not escaped.
                        var postData = data.Aggregate("", (string query, KeyValuePair<string, string> next) => string.Format("{0}&{1}={2}", query, next.Key, Uri.EscapeDataString(next.Value))).TrimStart('&').TrimEnd('&');

                        var request = (HttpWebRequest)WebRequest.Create("https://www.google-analytics.com/collect");

                        request.Method = "POST";
                        request.ContentType = "application/x-www-form-urlencoded";
                        request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                        request.KeepAlive = false;
                        // ContentLength must equal the bytes written. StreamWriter writes UTF-8
                        // without a byte-order mark, so this UTF-8 count matches.
                        request.ContentLength = Encoding.UTF8.GetByteCount(postData);

                        using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                        {
                            streamWriter.Write(postData);
                        }
                        try
                        {
                            // The response is closed unread; any error status or network failure
                            // is logged here.
                            var response = (HttpWebResponse)request.GetResponse();
                            response.Close();
                        }
                        catch (Exception ex)
                        {
                            WriteException(ex, "EventActionCallout", App.TempPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteException(ex, "EventActionCallout", App.TempPath);
                    }
                });
            }
            catch (Exception ex)
            {
                WriteException(ex, "EventActionCallout", App.TempPath);
            }
        }

        /// <summary>
        /// Builds the same request as EventActionCallout, but with hit type screenview and no event
        /// fields. It also leaves out cid, cd2, aiid and ul when they are empty.
        /// </summary>
        public static void ScreenviewCallout(string screenName, Dictionary<string, string> additionalParam)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (!CheckForInternetConnection())
                            return;
                        Dictionary<string, string> data = new Dictionary<string, string>();
                        //Required - Set to the value 1.
                        data.Add("v", "1");
                        //Hit type
                        data.Add("t", "screenview");
                        //Required - UA-XXXX-Y tracking id
                        data.Add("tid", App.Generic.GetTrackingID());
                        //App name
                        data.Add("an", App.ProductName);
                        data.Add("cd", screenName.ToTitleCase());
                        if (App.HKCU != null && App.HKCU.Count > 0)
                        {
                            data.Add("cd1", "1");
                            //Anonymous Client ID.
                            if (!string.IsNullOrWhiteSpace(GetRegistryValue("GUID", ishklm: false)))
                            {
                                data.Add("cid", GetRegistryValue("GUID", ishklm: false));
                                data.Add("cd2", GetRegistryValue("GUID", ishklm: false));
                            }
                        }
                        //App version.
                        if (!string.IsNullOrWhiteSpace(GetRegistryValue("app_version", ishklm: false)))
                            data.Add("av", GetRegistryValue("app_version", ishklm: false).ToTitleCase());
                        else
                            data.Add("av", App.appVersion.ToTitleCase());
                        //Application Installer ID.
                        if (!string.IsNullOrWhiteSpace(App.LatestAppVersion))
                            data.Add("aiid", App.LatestAppVersion.ToTitleCase());
                        //User language.
                        if (!string.IsNullOrWhiteSpace(Convert.ToString((App.languageDictionary["LanguageCode"]))))
                            data.Add("ul", Convert.ToString((App.languageDictionary["LanguageCode"])));

                        #region Additional Params

                        if (additionalParam != null && additionalParam.Count > 0)
                        {
                            foreach (var itemParam in additionalParam)
                            {
                                data.Add(itemParam.Key, itemParam.Value);
                            }
                        }
                        #endregion
                        var postData = data.Aggregate("", (string query, KeyValuePair<string, string> next) => string.Format("{0}&{1}={2}", query, next.Key, Uri.EscapeDataString(next.Value)))
                                            .TrimStart('&').TrimEnd('&');
                        // Values are already escaped, so this replacement only affects spaces in
                        // keys, such as keys from additionalParam.
                        postData = string.IsNullOrWhiteSpace(postData) ? string.Empty : postData.Replace(" ", "%20");
                        var request = (HttpWebRequest)WebRequest.Create("https://www.google-analytics.com/collect");

                        request.Method = "POST";
                        request.ContentType = "application/x-www-form-urlencoded";
                        request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                        request.KeepAlive = false;
                        request.ContentLength = Encoding.UTF8.GetByteCount(postData);

                        using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                        {
                            streamWriter.Write(postData);
                        }
                        try
                        {
                            var response = (HttpWebResponse)request.GetResponse();
                            response.Close();
                        }
                        catch (Exception ex)
                        {
                            WriteException(ex, "ScreenviewCallout", App.TempPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteException(ex, "ScreenviewCallout", App.TempPath);
                    }
                });
            }
            catch (Exception ex)
            {
                WriteException(ex, "ScreenviewCallout", App.TempPath);
            }
        }
        /// <summary>
        /// Uses the current thread's culture. Words written entirely in capitals are left as they
        /// are, e.g. "GENERAL click" becomes "GENERAL Click". On exception, such as null text, it
        /// logs and returns the input.
        /// </summary>
        public static string ToTitleCase(this string text)
        {
            try
            {
                CultureInfo ci = Thread.CurrentThread.CurrentCulture;
                TextInfo ti = ci.TextInfo;
                return ti.ToTitleCase(text);
            }
            catch (Exception ex)
            {
                WriteException(ex, "ToTitleCase", App.TempPath);
                return text;
            }
        }

        #endregion
    }
}

/*
 * Static utilities for an uninstaller: a connectivity probe, a recursive file count for a folder
 * being removed, opening a URL in a browser, and sending install, uninstall, feedback and
 * analytics reports. A browser launch first tries a browser that is already running, then the
 * user's default http handler from the registry, then browsers listed under the StartMenuInternet
 * registry keys. The install/uninstall report runs on a background task and reads its fields from
 * the current-user registry. When it fails or there is no connectivity, it appends an
 * event-license-time entry ended by a tilde to a queue registry value; a later successful post
 * that carries the same timestamp removes that entry. The analytics calls build a form body of
 * measurement-protocol fields, post it to the Google Analytics collect endpoint and close the
 * reply without reading it, and most methods catch their exceptions and return a fallback value
 * instead of throwing.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace AppUninstaller.Helper
{
    public static class Helper
    {
        #region v2 api constant
        /// <summary>
        /// Name of the current-user registry value that holds queued report entries. Each entry is
        /// event-license-epoch followed by a tilde, for example install-Free-1234~ followed by
        /// uninstall-Free-1250~.
        /// </summary>
        public static readonly string Pending = "V2APIPending";
        /// <summary>
        /// Endpoint that receives the form-encoded install and uninstall reports built by the V2
        /// callout below.
        /// </summary>
        static string EllaLioAPI_V2_URL = "https://reseller.ellalio.example/api/v2/freemium";
        /// <summary>
        /// Event type strings. Any event type other than Install makes the report include the
        /// stored user email.
        /// </summary>
        public const string Install = "install";
        public const string UnInstall = "uninstall";
        #endregion

        #region check internet connection

        /// <summary>
        /// To check Internet connection
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            // Any successful open of the probe URL counts as connectivity. Any exception, such as
            // a DNS failure, a timeout or an HTTP error status raised by WebClient, yields false.
            // The response stream is disposed without being read.
            try
            {
                using (var client = new WebClient())
                using (client.OpenRead("http://clients3.google.com/generate_204"))
                    return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region Uninstallation size
        /// <summary>
        /// To check deleting folder size.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static int GetSizeOfFileDeleting(string path)
        {
            // The result is a file count, not a byte size. Every file in the folder and in all of
            // its subfolders is counted, so a folder with 3 files plus a subfolder holding 2 files
            // yields 5. Zero is returned for a blank or missing path, and also when enumeration
            // throws.
            int sizeOfApp = 0;
            try
            {
                // Quotes are trimmed from both ends so that a quoted path, such as a value read
                // from the registry, still resolves. Blank or null input becomes empty, and
                // Directory.Exists returns false for it.
                path = string.IsNullOrWhiteSpace(path) ? string.Empty : path.Trim('"');
                if (Directory.Exists(path))
                {
                    // Enumeration is lazy, and Count walks the whole tree. An access error
                    // anywhere in the tree ends in the catch, which discards the partial count and
                    // leaves zero.
                    var files = Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories);
                    sizeOfApp = files.Count();
                }
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "GetSizeOfFileDeleting");
            }

            return sizeOfApp;//Return the files count
        }

        #endregion

        #region Open Uninstall Feedback URL

        /// <summary>
        /// Redirect the user to feedback URL, based on uninstall reason.
        /// </summary>
        public static void LaunchBrowserForSearch(string urlParameter)
        {
            // Order of preference: a browser that is already running, then the user's default http
            // handler, then the first installed browser in the fixed order below. If nothing
            // matches, the URL is not opened and no error is raised.
            try
            {
                // GetProcessesByName takes the executable name without its extension. The URL is
                // then passed as the command-line argument to that same executable name, so the
                // shell must be able to resolve it.
                Process[] process = Process.GetProcessesByName("chrome");
                if (process.Length > 0)
                {
                    Process.Start("chrome", urlParameter);
                    return;
                }
                process = Process.GetProcessesByName("firefox");
                if (process.Length > 0)
                {
                    Process.Start("firefox", urlParameter);
                    return;
                }
                process = Process.GetProcessesByName("microsoft-edge:");
                if (process.Length > 0)
                {
                    // This browser is started through its protocol scheme, so the URL is appended
                    // to the scheme text instead of being passed as an argument, and the shell
                    // picks the handler.
                    Process.Start("microsoft-edge:" + urlParameter);
                    return;
                }
                process = Process.GetProcessesByName("iexplore");
                if (process.Length > 0)
                {
                    Process.Start("iexplore", urlParameter);
                    return;
                }
                process = Process.GetProcessesByName("opera");
                if (process.Length > 0)
                {
                    Process.Start("opera", urlParameter);
                    return;
                }

                // Reached only when none of the five process names is running. A true result means
                // a launch was issued, so the installed-browser scan below is skipped.
                if (LaunchDefaultBrowserForSearch(urlParameter)) return;

                //Open the uninstall feedback url based on browser installed priority
                if (IsChromeBrowserInstalled())
                {
                    Process.Start("chrome", urlParameter);
                    return;
                }
                if (IsFirefoxBrowserInstalled())
                {
                    Process.Start("firefox", urlParameter);
                    return;
                }
                if (IsMicrosoftEdgeBrowserInstalled())
                {
                    Process.Start("microsoft-edge:" + urlParameter);
                    return;
                }
                if (IsIEBrowserInstalled())
                {
                    Process.Start("iexplore", urlParameter);
                    return;
                }
                if (IsOperaBrowserInstalled())
                {
                    Process.Start("opera", urlParameter);
                    return;
                }
            }
            catch (Exception ex)
            {
                // If Process.Start throws for one candidate, for example because an executable
                // cannot be resolved, the search ends here and later candidates are not tried.
                App.UpdateMessageFromException(ex, "LaunchBrowserForSearch");
            }
        }

        /// <summary>
        /// Will launch the feedback URL in the default browser.
        /// </summary>
        /// <param name="url"></param>
        private static bool LaunchDefaultBrowserForSearch(string url)
        {
            // Returns true only when the ProgId contains one of the BrowserKeys substrings and
            // Process.Start did not throw. Every other outcome returns false, which lets the
            // caller fall through to the installed-browser scan.
            var launched = false;
            try
            {
                // UserChoice holds the per-user default handler for http. If that key is absent,
                // OpenSubKey returns null, the GetValue call throws, and the catch reports false.
                var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice");
                // A missing Progid value becomes an empty string through Convert.ToString. An
                // empty string contains none of the BrowserKeys values, so nothing is launched.
                var _progId = Convert.ToString(key.GetValue("Progid"));
                key.Close();

                // Contains is used instead of equality, so a ProgId with extra text around a key
                // still matches. The checks run in the order written, and the first match wins.
                if (_progId.Contains(BrowserKeys.Google))
                {
                    Process.Start("chrome", url);
                    launched = true;
                }
                else if (_progId.Contains(BrowserKeys.Firefox))
                {
                    Process.Start("firefox", url);
                    launched = true;
                }
                else if (_progId.Contains(BrowserKeys.Opera))
                {
                    Process.Start("opera", url);
                    launched = true;
                }
                else if (_progId.Contains(BrowserKeys.IE))
                {
                    Process.Start("iexplore", url);
                    launched = true;
                }
                else if (_progId.Contains(BrowserKeys.Edge))
                {
                    Process.Start("microsoft-edge:" + url);
                    launched = true;
                }

                return launched;
            }
            catch (Exception ex)
            {
                // Logged and reported as false, so LaunchBrowserForSearch goes on to the
                // installed-browser checks.
                App.UpdateMessageFromException(ex, "LaunchDefaultBrowserForSearch");
                return false;
            }
        }

        /// <summary>
        /// Check whether the installed browser is chrome
        /// </summary>
        /// <returns></returns>
        public static bool IsChromeBrowserInstalled()
        {
            // Detection uses the display names returned by GetBrowserList, matched as a
            // case-sensitive substring. Each call rebuilds the whole list from the registry.
            bool _isChromeInstalled = false;
            try
            {
                var KeyNameValue = GetBrowserList();
                // The null test short-circuits before Any runs. On failure GetBrowserList returns
                // an empty dictionary, so Any gives false.
                if (KeyNameValue != null && KeyNameValue.Any(a => a.Key.Contains("Google Chrome")))
                {
                    _isChromeInstalled = true;
                }
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "IsChromeBrowserInstalled");
                _isChromeInstalled = false;
            }

            return _isChromeInstalled;
        }
        /// <summary>
        /// Check whether the installed browser is firefox
        /// </summary>
        /// <returns></returns>
        public static bool IsFirefoxBrowserInstalled()
        {
            // Uses the same registry scan as the other checks. Each check repeats the full scan,
            // so one LaunchBrowserForSearch call can read the StartMenuInternet keys up to five
            // times.
            bool _isFirefoxInstalled = false;
            try
            {
                var KeyNameValue = Helper.GetBrowserList();
                if (KeyNameValue != null && KeyNameValue.Any(a => a.Key.Contains("Mozilla Firefox")))
                {
                    _isFirefoxInstalled = true;
                }
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "IsFirefoxBrowserInstalled");
                _isFirefoxInstalled = false;
            }

            return _isFirefoxInstalled;
        }

        /// <summary>
        /// Check whether the installed browser is opera.
        /// </summary>
        /// <returns></returns>
        public static bool IsOperaBrowserInstalled()
        {
            // A substring match, so any registered display name that contains this word counts,
            // whatever else the name holds.
            bool _isOperaInstalled = false;
            try
            {
                var KeyNameValue = Helper.GetBrowserList();
                if (KeyNameValue != null && KeyNameValue.Any(a => a.Key.Contains("Opera")))
                {
                    _isOperaInstalled = true;
                }
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "IsOperaBrowserInstalled");
                _isOperaInstalled = false;
            }

            return _isOperaInstalled;
        }

        /// <summary>
        /// Check whether the installed browser is IE
        /// </summary>
        /// <returns></returns>
        public static bool IsIEBrowserInstalled()
        {
            // True when any registered display name contains this text. Only the registry entry is
            // checked; whether the executable exists on disk is not.
            bool _isIEInstalled = false;
            try
            {
                var KeyNameValue = Helper.GetBrowserList();
                if (KeyNameValue != null && KeyNameValue.Any(a => a.Key.Contains("Internet Explorer")))
                {
                    _isIEInstalled = true;
                }
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "IsOperaBrowserInstalled");
                _isIEInstalled = false;
            }

            return _isIEInstalled;
        }

        /// <summary>
        /// Check whether the installed browser is MS Edge
        /// </summary>
        /// <returns></returns>
        public static bool IsMicrosoftEdgeBrowserInstalled()
        {
            // Can also be true through the entry that GetBrowserList adds on Windows 10 and later
            // when the app-container storage key exists, even when no StartMenuInternet
            // registration is present.
            bool _isMEInstalled = false;
            try
            {
                var KeyNameValue = Helper.GetBrowserList();
                if (KeyNameValue != null && KeyNameValue.Any(a => a.Key.Contains("Microsoft Edge")))
                {
                    _isMEInstalled = true;
                }
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "IsMicrosoftEdgeBrowserInstalled");
                _isMEInstalled = false;
            }

            return _isMEInstalled;
        }

        /// <summary>
        /// Return all the installed Browsers info
        /// </summary>
        public static Dictionary<string, string> GetBrowserList()
        {
            // The result maps each browser's display name, which is the default value of its
            // StartMenuInternet subkey, to its open command with the outer quotes removed. The
            // four roots are read in order: current user, current-user WOW6432Node, local machine,
            // local-machine WOW6432Node. The first root that registers a name wins.
            try
            {
                // OpenSubKey returns null for an absent key, so this list can hold nulls. They are
                // skipped in the loop below instead of being filtered here.
                List<RegistryKey> foundBrowserKeys = new List<RegistryKey> {
        Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet", RegistryKeyPermissionCheck.ReadSubTree),
        Registry.CurrentUser.OpenSubKey(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet", RegistryKeyPermissionCheck.ReadSubTree),
        Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet", RegistryKeyPermissionCheck.ReadSubTree),
        Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet", RegistryKeyPermissionCheck.ReadSubTree)
      };

                var nameToKey = new Dictionary<string, string>();
                var keyToName = new Dictionary<string, string>();

                //Iterate over each browser found in the registry
                foreach (RegistryKey foundBrowsersKey in foundBrowserKeys)
                {
                    // A missing root is normal. Many systems have only some of these four keys.
                    if (foundBrowsersKey == null)
                    {
                        continue;
                    }

                    //Browser may end up supplied in either key
                    using (foundBrowsersKey)
                    {
                        // A failure while listing one root's subkeys is swallowed, so the
                        // remaining roots are still read.
                        try
                        {
                            //We want to open up each subkey and grab the install command to put into our dictionary
                            string[] browserNames = foundBrowsersKey.GetSubKeyNames();
                            // Subkey names are only registry identifiers. The name stored in the
                            // result comes from each subkey's default value instead.
                            foreach (string browserName in browserNames)
                            {
                                try
                                {
                                    // The using block disposes each browser subkey, and a continue
                                    // inside it still disposes the key.
                                    using (RegistryKey browserKey = foundBrowsersKey.OpenSubKey(browserName))
                                    {
                                        //Make sure we don't get a null key
                                        if (browserKey == null || browserKey.GetValue(null) == null)
                                            continue;
                                        // The display name has one pair of surrounding quotes
                                        // stripped, so a default value of "My Browser" becomes My
                                        // Browser. This is the text that the Is*BrowserInstalled
                                        // checks search.
                                        var name = StripQuotes(browserKey.GetValue(null).ToString());

                                        //If the dictionary doesn't already have it, let's add it
                                        if (!nameToKey.ContainsKey(name))
                                        {
                                            //Finally opens up the bit of the registry that contains the install command
                                            RegistryKey commandKey = browserKey.OpenSubKey(@"shell\open\command", false);
                                            // A browser without a shell\open\command subkey is
                                            // skipped and its name is not recorded. A later root
                                            // that registers the same name can still add it.
                                            if (commandKey == null) continue;
                                            // GetValue(null) reads the key's default value, which
                                            // holds the command line.
                                            var keyValue = commandKey.GetValue(null);
                                            commandKey.Close();
                                            if (keyValue == null) continue;
                                            //Store the values both keyed on the name and the path for use later on
                                            nameToKey[name] = StripQuotes(keyValue.ToString());
                                            keyToName[nameToKey[name]] = name;
                                        }
                                    }
                                }
                                catch
                                {
                                    // An unreadable browser subkey, for example one denied by
                                    // permissions, skips only that browser.
                                    continue;
                                }
                            }
                        }
                        catch { }
                    }
                }
                // Adding Microsoft Edge browser info to the browsers list on Windows 10 devices.
                try
                {
                    // CurrentMajorVersionNumber exists from Windows 10 on. On earlier systems it
                    // is absent, GetValue returns the null default, and no entry for this browser
                    // is added.
                    var version = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", null);
                    // The value is a DWORD, so it prints as a plain integer such as 10, which
                    // Double.Parse accepts in any culture.
                    if (version != null && Double.Parse(version.ToString()) >= 10)
                    {
                        // The existence of this per-user app-container storage key is taken as a
                        // sign that this browser is present. The value stored is the protocol
                        // scheme, not a command path, and the indexer overwrites any entry already
                        // under that name.
                        using (var edgeKey = Registry.CurrentUser.OpenSubKey(@"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppContainer\Storage\microsoft.microsoftedge_8wekyb3d8bbwe"))
                            if (edgeKey != null)
                                nameToKey["Microsoft Edge"] = "microsoft-edge:";
                    }
                }
                catch
                { }

                return nameToKey;
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "GetBrowserList");
                // Only an exception outside the inner catches reaches here, for example one thrown
                // while opening the root keys. Callers then see an empty dictionary.
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Clean the string for get the installed browser info from system.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string StripQuotes(this string s)
        {
            // Removes exactly one pair of surrounding double quotes, and only when both ends have
            // one: "abc" becomes abc, while "abc stays unchanged. A lone " both starts and ends
            // with a quote, so Substring(1, -1) throws and the catch returns empty. Null input
            // also throws and returns empty.
            try
            {
                if (s.EndsWith("\"") && s.StartsWith("\""))
                {
                    return s.Substring(1, s.Length - 2);
                }
                return s;
            }
            catch
            {
                return string.Empty;
            }
        }

        #endregion
        #region Install Insights
        /// <summary>
        /// version 2 API, will handle freemium and premium licenses calls.
        /// </summary>
        public static void InstallEllaLioAPICallout_V2(string eventType, string _licenseState = null, double? epochTime = null,bool isPending=false)
        {
            // Returns at once because the work runs on a thread-pool task, so the caller gets no
            // result and no completion signal. With isPending true, a failure adds no queue entry.
            // With epochTime set, the timestamp is posted as datetime, and a successful post
            // removes the queued entry built from the same event, license and time.
            try
            {
                Task.Factory.StartNew(() =>
                {
                    string licenseState = string.Empty;
                    string _pending = string.Empty;
                    // hkcu may be null. The ?. calls let the offline branch run without it, but
                    // the post itself needs both hkcu and a non-empty App.HKLM cache.
                    var hkcu = App.Generic.GetHKCURegistry();
                    try
                    {
                        // An explicit license state wins and is trimmed. Otherwise the stored
                        // LicenseType is used, and a missing value becomes empty through
                        // Convert.ToString.
                        licenseState = string.IsNullOrWhiteSpace(_licenseState) ? Convert.ToString(hkcu?.GetValue("LicenseType")) : _licenseState.Trim();
                        // The queue is read once here. Every later write stores this snapshot with
                        // one entry appended or removed.
                        _pending = Convert.ToString(hkcu?.GetValue(Pending));

                        if (!CheckForInternetConnection())
                        {
                            if (!isPending)
                            {
                                // Example: eventType uninstall, license Free and current time 1234
                                // append uninstall-Free-1234~ to whatever the queue already held.
                                _pending += String.Format("{0}-{1}-{2}~", eventType, licenseState, GetCurrentEpochTime());
                                hkcu?.SetValue(Pending, _pending);
                            }
                            return;
                        }

                        String classificationPeriod = "";
                        if (hkcu != null && App.HKLM.Count > 0)
                        {
                            var email = string.Empty;

                            // Only non-install events carry the email. An install report sends an
                            // empty email field.
                            if (eventType != Install)
                            {
                                email = Convert.ToString(hkcu.GetValue("UserEmail"));
                                email = ToEscapeDataString(email);
                            }

                            var guid = ToEscapeDataString(Convert.ToString(hkcu.GetValue("GUID")));

                            // "disabled" is reported as "FreeLimited", and the comparison ignores
                            // case. The mapped and escaped form is only posted; the queue entries
                            // keep licenseState as it was queued.
                            var postedLicenseState = licenseState;
                            if (!string.IsNullOrWhiteSpace(postedLicenseState) && postedLicenseState.ToLower() == "disabled")
                                postedLicenseState = "FreeLimited";

                            postedLicenseState = ToEscapeDataString(postedLicenseState);

                            classificationPeriod = postedLicenseState;

                            var _app_version = ToEscapeDataString(Convert.ToString(hkcu.GetValue("app_version")));

                            int privacyScore;
                            // A missing or non-numeric value leaves privacyScore at 0, because
                            // TryParse sets its out value to 0 on failure. The two counters below
                            // behave the same way.
                            int.TryParse(Convert.ToString(hkcu.GetValue("PrivacyScore")), out privacyScore);
                            var _privacyScore = ToEscapeDataString(String.Format("{0}", privacyScore));
                            // These two fields are always posted as 0.
                            var _fpChangesLeft = "0";
                            var _cookiesLeftToClear = "0";

                            int _trackingAttemptsBlocked;
                            int.TryParse(Convert.ToString(hkcu.GetValue("TrackingAttemptsBlocked")), out _trackingAttemptsBlocked);
                            var _trackingAttempts = ToEscapeDataString(String.Format("{0}", _trackingAttemptsBlocked));

                            int _totalCookies;
                            int.TryParse(Convert.ToString(hkcu.GetValue("TotalCookies")), out _totalCookies);
                            var _totalCookiesScan = ToEscapeDataString(String.Format("{0}", _totalCookies));

                            bool _freemium_available;
                            // bool.TryParse accepts true or false in any letter case. Anything
                            // else, including 1, gives false, and the flag is then sent as 0.
                            bool.TryParse(Convert.ToString(hkcu.GetValue("IsFreemiumAvailable")), out _freemium_available);
                            bool _elite_available;
                            bool.TryParse(Convert.ToString(hkcu.GetValue("IsEliteAvailable")), out _elite_available);

                            var _is_freemium = _freemium_available ? "1" : "0";
                            var _is_elite = _elite_available ? "1" : "0";

                            // ToEscapeDataString returns blank input unchanged, so the next line
                            // turns a whitespace-only key into empty.
                            var _activationkey = ToEscapeDataString(Convert.ToString(hkcu.GetValue("ActivationKey")));
                            _activationkey = string.IsNullOrWhiteSpace(_activationkey) ? string.Empty : _activationkey;


                            // The build version comes from the local-machine cache through
                            // GetRegistryValue, unlike the fields above, which are read directly
                            // from hkcu.
                            var _build_version = ToEscapeDataString(GetRegistryValue("DisplayVersion"));

                            // If reading the language code throws, the catch below queues the
                            // event.
                            var installed_language = ToEscapeDataString(Convert.ToString(App.languageDictionary["LanguageCode"]));
                            var operating_system = ToEscapeDataString(GetOSInfo());

                            var dataToPost = string.Empty;
                            // ActivationKey is appended as the last field only when it is
                            // non-blank and not the literal text null. Otherwise the body is the
                            // same without that field. Every value is escaped separately except
                            // eventType, which is inserted as given.
                            if (!string.IsNullOrWhiteSpace(_activationkey) && _activationkey != "null")
                                dataToPost = "GUID=" + guid + "&LicenseState=" + postedLicenseState + "&app_version=" + _app_version + "&email=" + email + "&toast=-1" + "&privacyScore=" + _privacyScore + "&fpChangesLeft=" + _fpChangesLeft + "&cookiesLeftToClear=" + _cookiesLeftToClear + "&trackingAttemptsBlocked=" + _trackingAttempts + "&totalCookies=" + _totalCookiesScan + "&build_version=" + _build_version + "&is_freemium=" + _is_freemium + "&is_elite=" + _is_elite + "&installed_language=" + installed_language + "&operating_system=" + operating_system + "&EventType=" + eventType + "&ActivationKey=" + _activationkey;
                            else
                                dataToPost = "GUID=" + guid + "&LicenseState=" + postedLicenseState + "&app_version=" + _app_version + "&email=" + email + "&toast=-1" + "&privacyScore=" + _privacyScore + "&fpChangesLeft=" + _fpChangesLeft + "&cookiesLeftToClear=" + _cookiesLeftToClear + "&trackingAttemptsBlocked=" + _trackingAttempts + "&totalCookies=" + _totalCookiesScan + "&build_version=" + _build_version + "&is_freemium=" + _is_freemium + "&is_elite=" + _is_elite + "&installed_language=" + installed_language + "&operating_system=" + operating_system + "&EventType=" + eventType;

                            // datetime is sent only when a timestamp was supplied, which is the
                            // case for a queued entry being sent again.
                            if (epochTime != null)
                                dataToPost += String.Format("&datetime={0}", epochTime);


                            String responseString = "";

                            using (WebClient client = new WebClient())
                            {
                                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                                // UploadString sends a POST. An HTTP error status throws, and the
                                // outer catch then queues the event unless isPending is set.
                                responseString = client.UploadString(EllaLioAPI_V2_URL, dataToPost);
                                // Success means the body equals success or 200 after lowercasing
                                // and trimming. Any other body counts as failure.
                                if (responseString?.ToLower().Trim() == "success" || responseString?.ToLower().Trim() == "200")
                                {
                                    if (epochTime != null)
                                    {
                                        // The entry is rebuilt from the same event, license and
                                        // time so that the matching queued text can be removed
                                        // exactly.
                                        string pendingEntry = String.Format("{0}-{1}-{2}~", eventType, licenseState, epochTime);
                                        // Replace drops every identical copy of the entry. A match
                                        // requires licenseState and the time to format to the text
                                        // that was queued; a whole double such as 1234.0 prints as
                                        // 1234.
                                        _pending = _pending.Replace(pendingEntry, "");
                                        // Trimming leaves the value empty once the last entry is
                                        // gone.
                                        _pending = string.IsNullOrWhiteSpace(_pending) ? string.Empty : _pending.Trim();
                                        hkcu.SetValue(Pending, _pending);
                                    }
                                }
                                else
                                {
                                    if (!isPending)
                                    {
                                        _pending += String.Format("{0}-{1}-{2}~", eventType, licenseState, GetCurrentEpochTime());
                                        hkcu.SetValue(Pending, _pending);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // This catch also covers failures before the post, such as reading
                        // registry values. The event is queued with the current time, not with
                        // epochTime.
                        if (!isPending)
                        {
                            _pending += String.Format("{0}-{1}-{2}~", eventType, licenseState, GetCurrentEpochTime());
                            hkcu.SetValue(Pending, _pending);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Reached only if starting the task fails. Errors inside the task never get here.
                App.UpdateMessageFromException(ex, "InstallEllaLioAPICallout_V2");
            }

        }

        #region helper method
        /// <summary>
        /// Get the Current Epoch Time.
        /// </summary>
        /// <returns></returns>
        public static int GetCurrentEpochTime()
        {
            try
            {
                // The subtraction ignores DateTimeKind, so UtcNow minus the unspecified-kind epoch
                // gives the UTC offset in seconds. The cast truncates toward zero, so 90.9 seconds
                // becomes 90.
                TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
                return (int)t.TotalSeconds;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// To Make string as Escape Data.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string ToEscapeDataString(this string text)
        {
            // Null, empty or whitespace-only text is returned unchanged, so callers may receive
            // null. Other text is percent-encoded, so a b&c becomes a%20b%26c. Empty is returned
            // if encoding throws.
            try
            {
                if (string.IsNullOrWhiteSpace(text))
                    return text;

                return Uri.EscapeDataString(text);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// To Get the OS Information.
        /// </summary>
        /// <returns></returns>
        public static string GetOSInfo()
        {
            // Reads ProductName first from the WOW6432Node view and then from the native view. It
            // falls back to Environment.OSVersion.VersionString when both are blank or when
            // reading throws.
            try
            {
                string _OSInfo = string.Empty; RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows NT\CurrentVersion");
                if (key != null)
                    _OSInfo = Convert.ToString(key.GetValue("ProductName"));

                if (string.IsNullOrWhiteSpace(_OSInfo))
                {
                    // The first key is closed before the variable is reassigned, so its handle is
                    // not left open.
                    key?.Close();
                    key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                    _OSInfo = Convert.ToString(key?.GetValue("ProductName"));
                }

                key?.Close();
                // A blank ProductName from both views falls through to the runtime's version
                // string, so the caller never receives empty.
                if (!string.IsNullOrWhiteSpace(_OSInfo))
                {
                    return _OSInfo;
                }
                else
                    return Environment.OSVersion.VersionString;
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "GetOSInfo");
                return Environment.OSVersion.VersionString;
            }
        }

        #endregion
        #endregion

        #region uninstallation insights

        public static readonly string uninstaller_006 = "uninstaller_006";
        public static readonly string uninstaller_007 = "uninstaller_007";
        public static readonly string uninstaller_008 = "uninstaller_008";
        public static readonly string uninstaller_009 = "uninstaller_009";
        public static readonly string GeneralClick = "General Click";
        public static readonly string Screen = "Screen";

        /// <summary>
        /// Method to fire an event on with category and action on google analytics
        /// </summary>
        public static void EventActionCallout(string screenName, string eventCategory, string eventAction, string eventLabel, string eventValue, Dictionary<string, string> additionalParam)
        {
            // Fire-and-forget: a task builds a Google Analytics event hit and posts it, and the
            // reply is closed without being read. With no connectivity the hit is dropped, not
            // queued. The fields follow the measurement protocol: ec, ea, el and ev are category,
            // action, label and value, cd is the screen name and cid is the client id.
            try
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (!CheckForInternetConnection()) return;
                        var _data = new Dictionary<string, string>();
                        _data.Add("v", "1");
                        _data.Add("t", "event");
                        _data.Add("tid", App.Generic.GetTrackingID());

                        _data.Add("an", App.Generic.GetLocalAppDataProductName());
                        _data.Add("cd", ToTitleCase(screenName));
                        // Fields taken from the registry are added only when the matching cache
                        // has entries. The GUID is used both as the client id and as custom
                        // dimension 2.
                        if (App.HKCU != null && App.HKCU.Count > 0)
                        {
                            _data.Add("cd1", GetRegistryValue("IsProduction", false));
                            _data.Add("cid", GetRegistryValue("GUID", false));
                            _data.Add("cd2", GetRegistryValue("GUID", false));

                            if (!string.IsNullOrWhiteSpace(GetRegistryValue("app_version", false)))
                                _data.Add("av", ToTitleCase(GetRegistryValue("app_version", false)));
                        }
                        if (App.HKLM != null && App.HKLM.Count > 0)
                        {
                            _data.Add("aiid", ToTitleCase(GetRegistryValue("DisplayVersion")));
                            _data.Add("ul", Convert.ToString(App.languageDictionary["LanguageCode"]));
                        }
                        // Optional event fields are title-cased in the current culture and skipped
                        // when blank. For example, uninstall clicked becomes Uninstall Clicked.
                        if (!string.IsNullOrWhiteSpace(eventAction))
                            _data.Add("ea", ToTitleCase(eventAction));

                        if (!string.IsNullOrWhiteSpace(eventCategory))
                            _data.Add("ec", ToTitleCase(eventCategory));

                        if (!string.IsNullOrWhiteSpace(eventLabel))
                            _data.Add("el", ToTitleCase(eventLabel));
                        if (!string.IsNullOrWhiteSpace(eventValue))
                            _data.Add("ev", ToTitleCase(eventValue));

                        // Dictionary.Add throws on a duplicate key, so an extra parameter that
                        // reuses a built-in name such as cd throws, and the outer catch drops the
                        // whole hit.
                        if (additionalParam != null && additionalParam.Count > 0)
                        {
                            foreach (var item in additionalParam)
                            {
                                _data.Add(item.Key, item.Value);
                            }
                        }

                        // Aggregate puts & before each pair, so the raw result starts with one and
                        // the trims remove it: v=1 and t=event give v=1&t=event. Keys are not
                        // escaped but values are, and a null value makes EscapeDataString throw,
                        // which drops the hit.
                        var data = _data.Aggregate(
                            "",
                            (string acc, KeyValuePair<string, string> next) => string.Format("{0}&{1}={2}", acc, next.Key, Uri.EscapeDataString(next.Value)))
                            .TrimStart('&').TrimEnd('&');

                        var request = (HttpWebRequest)WebRequest.Create("https://www.google-analytics.com/collect");
                        request.Method = "POST";
                        request.ContentType = "application/x-www-form-urlencoded";
                        request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                        request.KeepAlive = false;
                        // ContentLength must equal the bytes written. The body is percent-encoded
                        // ASCII, so bytes equal characters, and a StreamWriter built on a stream
                        // writes UTF-8 without a byte-order mark.
                        request.ContentLength = Encoding.UTF8.GetByteCount(data);

                        using (var writer = new StreamWriter(request.GetRequestStream()))
                        {
                            writer.Write(data);
                        }
                        try
                        {
                            // GetResponse completes the exchange. An HTTP error status throws and
                            // is logged here, while a successful reply is closed without reading
                            // its body.
                            var response = (HttpWebResponse)request.GetResponse();
                            response.Close();
                        }
                        catch (Exception ex)
                        {
                            App.UpdateMessageFromException(ex, "EventActionCallout");
                        }
                    }
                    catch (Exception)
                    {
                        // Do Nothing.
                    }
                });
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "EventActionCallout");
            }
        }

        /// <summary>
        /// Uses the current culture of the calling thread. TextInfo.ToTitleCase keeps all-uppercase
        /// words, so GUID stays GUID, and lowercases the rest of other words, so iPhone becomes
        /// Iphone. Null makes it throw, and the catch then returns null.
        /// </summary>
        public static string ToTitleCase(this string text)
        {
            try
            {
                var currentCulture = Thread.CurrentThread.CurrentCulture;
                var textInfo = currentCulture.TextInfo;

                return textInfo.ToTitleCase(text);
            }
            catch (Exception)
            {
                return text;
            }

        }

        /// <summary>
        /// Reads from the cached value maps, not from the registry: ishklm true uses App.HKLM and
        /// false uses App.HKCU. Any exception from the lookup is logged and empty is returned.
        /// </summary>
        public static string GetRegistryValue(string key, bool ishklm = true)
        {
            var value = string.Empty;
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
                App.UpdateMessageFromException(ex, "GetRegistryValue");
                return value;
            }
        }
        /// <summary>
        /// Every value under a key, for the App.HKLM and App.HKCU caches; empty when the key is
        /// missing. Surrounding double quotes are trimmed, since the installer stores paths quoted.
        /// The key is closed.
        /// </summary>
        public static Dictionary<string, string> GetRegistryValues(RegistryKey key)
        {
            // Value names are unique within a key, so no name is overwritten. The key's default
            // value, when set, appears under the empty name.
            var values = new Dictionary<string, string>();
            if (key != null)
            {
                using (key)
                {
                    // Convert.ToString formats non-string data, so a DWORD 5 becomes 5. Trim
                    // removes any run of quotes from each end on its own, so "a becomes a, unlike
                    // StripQuotes, which needs both ends quoted.
                    foreach (var name in key.GetValueNames())
                        values[name] = Convert.ToString(key.GetValue(name)).Trim('"');
                }
            }
            return values;
        }
        /// <summary>
        /// On a background task, posts the uninstall feedback text together with GUID, license,
        /// versions and counters taken from the cached maps. Blank feedback or no connectivity
        /// sends nothing. Failures are only logged and are never queued the way install reports
        /// are.
        /// </summary>
        public static void SendFeedback(string feedback)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        var apiUrl = "https://reseller.ellalio.example/api/v2/feedback";

                        if (!CheckForInternetConnection())
                        {
                            return;
                        }

                        if (!string.IsNullOrWhiteSpace(feedback))
                        {
                            var guid = ToEscapeDataString(GetRegistryValue("GUID", false));
                            // The escaped text replaces the captured parameter inside the task,
                            // and it is escaped once before being placed in the body.
                            feedback = ToEscapeDataString(feedback);
                            var licenseState = ToEscapeDataString(GetRegistryValue("LicenseType", false));

                            var _app_version = ToEscapeDataString(GetRegistryValue("app_version", false));
                            int _totalCookies;
                            // A missing or non-numeric cached value is sent as 0. This holds for
                            // each counter here.
                            int.TryParse(GetRegistryValue("TotalCookies", false), out _totalCookies);
                            var _totalCookiesScan = ToEscapeDataString(String.Format("{0}", _totalCookies));

                            int privacyScore;
                            int.TryParse(GetRegistryValue("PrivacyScore", false), out privacyScore);
                            var _privacyScore = ToEscapeDataString(String.Format("{0}", privacyScore));

                            int _trackingAttemptsBlocked;
                            int.TryParse(GetRegistryValue("TrackingAttemptsBlocked", false), out _trackingAttemptsBlocked);
                            var _trackingAttempts = ToEscapeDataString(String.Format("{0}", _trackingAttemptsBlocked));

                            var _build_version = ToEscapeDataString(GetRegistryValue("DisplayVersion"));

                            // datetime here is the send time in epoch seconds, not the time the
                            // feedback was written.
                            var epoctime = ToEscapeDataString(Convert.ToString(GetCurrentEpochTime()));

                            var dataToPost = string.Empty;

                            // The field names differ from the install report: guid and LicenseType
                            // replace GUID and LicenseState. source is fixed to Uninstall.
                            dataToPost = "guid=" + guid + "&app_version=" + _app_version + "&source=Uninstall&data=" + feedback + "&LicenseType=" + licenseState + "&build_version=" + _build_version + "&TotalCookies=" + _totalCookiesScan + "&PrivacyScore=" + _privacyScore + "&TrackingAttemptsBlocked=" + _trackingAttempts + "&datetime=" + epoctime;

                            String responseString = string.Empty;

                            try
                            {
                                using (var client = new WebClient())
                                {
                                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                                    responseString = client.UploadString(apiUrl, dataToPost);

                                    // The reply text is compared, but both branches return, so the
                                    // reply changes nothing that follows.
                                    if (responseString?.ToLower().Trim() == "feedback added" || responseString?.ToLower().Trim() == "200")
                                    {
                                        return;
                                    }
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Network and HTTP errors from UploadString are logged here. The
                                // outer catch silently swallows anything else, such as a failure
                                // while building the body.
                                App.UpdateMessageFromException(ex, "SendFeedback");
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Do Nothing.
                    }
                });
            }

            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "SendFeedback");
            }
        }

        /// <summary>
        /// Works like the event callout but sends t=screenview and has no event fields. cd1 is
        /// fixed to 0 instead of being read from IsProduction. GUID, app version and build version
        /// are each added only when non-blank, without checking the cache counts.
        /// </summary>
        public static void ScreenviewCallout(string screenName, Dictionary<string, string> additionalParam)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {

                        if (!CheckForInternetConnection()) return;

                        var _data = new Dictionary<string, string>();
                        _data.Add("v", "1");
                        _data.Add("t", "screenview");
                        _data.Add("tid", App.Generic.GetTrackingID());

                        _data.Add("an", App.Generic.GetLocalAppDataProductName());

                        _data.Add("cd1", "0");
                        _data.Add("cd", ToTitleCase(screenName));

                        if (!string.IsNullOrWhiteSpace(GetRegistryValue("GUID", false)))
                        {
                            _data.Add("cid", GetRegistryValue("GUID", false));
                            _data.Add("cd2", GetRegistryValue("GUID", false));
                        }
                        if (!string.IsNullOrWhiteSpace(GetRegistryValue("app_version", false)))
                            _data.Add("av", ToTitleCase(GetRegistryValue("app_version", false)));

                        if (!string.IsNullOrWhiteSpace(GetRegistryValue("DisplayVersion")))
                            _data.Add("aiid", ToTitleCase(GetRegistryValue("DisplayVersion")));


                        // The language is added every time here, whereas the event callout adds it
                        // only when HKLM has entries.
                        _data.Add("ul", Convert.ToString(App.languageDictionary["LanguageCode"]));

                        if (additionalParam != null && additionalParam.Count > 0)
                        {
                            foreach (var item in additionalParam)
                            {
                                _data.Add(item.Key, item.Value);
                            }
                        }

                        var data = _data.Aggregate(
                            "",
                            (string acc, KeyValuePair<string, string> next) => string.Format("{0}&{1}={2}", acc, next.Key, Uri.EscapeDataString(next.Value)))
                            .TrimStart('&').TrimEnd('&');

                        // EscapeDataString already encodes spaces in values as %20, so this
                        // replace only affects spaces in keys, which are not escaped.
                        data = string.IsNullOrWhiteSpace(data) ? string.Empty : data.Replace(" ", "%20");

                        var request = (HttpWebRequest)WebRequest.Create("https://www.google-analytics.com/collect");
                        request.Method = "POST";
                        request.ContentType = "application/x-www-form-urlencoded";
                        request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                        request.KeepAlive = false;
                        // The byte count is taken after the replace, so it matches the body that
                        // is actually written.
                        request.ContentLength = Encoding.UTF8.GetByteCount(data);

                        using (var writer = new StreamWriter(request.GetRequestStream()))
                        {
                            writer.Write(data);
                        }
                        try
                        {
                            var response = (HttpWebResponse)request.GetResponse();
                            response.Close();
                        }
                        catch (Exception ex)
                        {
                            App.UpdateMessageFromException(ex, "ScreenviewCallout");
                        }
                    }
                    catch (Exception)
                    {
                        // Do Nothing.
                    }
                });
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "ScreenviewCallout");
            }
        }
        #endregion
    }
}

/*
 * Selects per-product settings from the Products value fixed at construction: HKLM and HKCU
 * registry locations, a main executable name, an instance-check code and an analytics tracking id.
 * Each getter switches on Product and returns the matching constant; exceptions are written to the
 * log under App.TempPath and become null or an empty string. HKLM keys are opened for writing
 * through a private overload that chooses the WOW6432Node path on 64-bit Windows and can create
 * the key. HKCU keys are opened for writing from the path that GetHKCURegistryPath returns.
 */
using AppUninstaller.Helper;
using Microsoft.Win32;
using System;

namespace AppInstaller.Helper
{
    /// <summary>
    /// Maps the selected product to its registry locations, window codes and analytics tracking id.
    /// Every lookup falls back to the EllaLio values when the product is unknown.
    /// </summary>
    public class Generic
    {
        /// <summary>
        /// Set once by the constructor and read by every getter; it can't change afterward, so one
        /// instance always answers for one product.
        /// </summary>
        public Products Product { get; private set; }
        public Generic(Products product)
        {
            Product = product;
        }
        /// <summary>
        /// Returns the product's Uninstall key under HKLM, open for writing. It returns null when
        /// the key is absent and createIfNotExist is false, when creating it fails, or on error.
        /// The caller owns the returned key and must close it.
        /// </summary>
        public RegistryKey GetHKLMRegistry(bool createIfNotExist)
        {
            try
            {
                // Each case passes the WOW6432Node form and the native form of the same Uninstall
                // path; the private overload picks one of them.
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return GetHKLMRegistry(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\VelrarenAntiTrackPremium", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\VelrarenAntiTrackPremium", createIfNotExist);
                    case Products.MIDALINAntiTrack:
                        return GetHKLMRegistry(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\MIDALINAntiTrack", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\MIDALINAntiTrack", createIfNotExist);
                    case Products.EvviriaPrivacyProtector:
                        return GetHKLMRegistry(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\EvviriaPrivacyProtector", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\EvviriaPrivacyProtector", createIfNotExist);
                    case Products.talneniaPrivacyGuardian:
                        return GetHKLMRegistry(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\PrivacyGuardian", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\PrivacyGuardian", createIfNotExist);
                    case Products.EllaLio:
                    default:
                        // EllaLio shares its branch with default, so an unlisted enum value gets
                        // the EllaLio key instead of failing.
                        return GetHKLMRegistry(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\EllaLio", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\EllaLio", createIfNotExist);
                }
            }
            catch (Exception ex)
            {
                Helper.WriteException(ex, "GetHKLMRegistry", App.TempPath);
                return null;
            }
        }
        /// <summary>
        /// Opening with write access needs rights to HKLM. Without them OpenSubKey throws, and the
        /// catch below logs the exception and returns null instead of a read-only key.
        /// </summary>
        RegistryKey GetHKLMRegistry(string hklmWow64Path, string hklmPath, bool createIfNotExist)
        {
            try
            {
                // On a 64-bit OS the WOW6432Node path is used, otherwise the native path; the
                // other argument is ignored.
                var keyPath = Environment.Is64BitOperatingSystem ? hklmWow64Path : hklmPath;

                var hklm = Registry.LocalMachine.OpenSubKey(keyPath, true);
                // A key is created only when it is missing and the caller asked for it. A creation
                // failure is logged and null falls through to the return below rather than
                // throwing.
                if (hklm == null && createIfNotExist)
                {
                    try
                    {
                        hklm = Registry.LocalMachine.CreateSubKey(keyPath);
                    }
                    catch (Exception ex)
                    {
                        Helper.WriteException(ex, "GetHKLMRegistry", App.TempPath);
                    }
                }
                return hklm;
            }
            catch (Exception ex)
            {
                Helper.WriteException(ex, "GetHKLMRegistry", App.TempPath);
                return null;
            }
        }
        /// <summary>
        /// Every case opens the same path from GetHKCURegistryPath with write access, so results
        /// differ only by that path. It returns null when the key doesn't exist or on error, and it
        /// never creates the key.
        /// </summary>
        public RegistryKey GetHKCURegistry()
        {
            try
            {
                switch (Product)
                {
                    case Products.talneniaPrivacyGuardian:
                        return Registry.CurrentUser.OpenSubKey(GetHKCURegistryPath(), true);
                    case Products.VelrarenAntiTrack:
                        return Registry.CurrentUser.OpenSubKey(GetHKCURegistryPath(), true);
                    case Products.MIDALINAntiTrack:
                        return Registry.CurrentUser.OpenSubKey(GetHKCURegistryPath(), true);
                    case Products.EvviriaPrivacyProtector:
                        return Registry.CurrentUser.OpenSubKey(GetHKCURegistryPath(), true);
                    case Products.EllaLio:
                    default:
                        return Registry.CurrentUser.OpenSubKey(GetHKCURegistryPath(), true);
                }
            }
            catch (Exception ex)
            {
                Helper.WriteException(ex, "GetHKCURegistry", App.TempPath);
                return null;
            }
        }
        /// <summary>
        /// Only EllaLio has a name here; the other products return an empty string.
        /// </summary>
        public string GetMainExecutableName()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "";
                    case Products.MIDALINAntiTrack:
                        return "";
                    case Products.EvviriaPrivacyProtector:
                        return "";
                    case Products.talneniaPrivacyGuardian:
                        return "";
                    case Products.EllaLio:
                    default:
                        return "EllaLioApplication";
                }
            }
            catch (Exception ex)
            {
                Helper.WriteException(ex, "GetMainExecutableName", App.TempPath);
                return string.Empty;
            }
        }
        /// <summary>
        /// Only EllaLio has a code; the other products return an empty string.
        /// </summary>
        public string GetCheckInstanceCode()
        {
            try
            {
                switch (Product)
                {
                    case Products.EllaLio:
                        return "PG-GLOBAL_CloseApplication";
                    case Products.talneniaPrivacyGuardian:
                        return "";
                    case Products.VelrarenAntiTrack:
                        return "";
                    case Products.MIDALINAntiTrack:
                        return "";
                    case Products.EvviriaPrivacyProtector:
                        return "";
                    // Unlike the registry and executable-name getters, an unlisted product gets an
                    // empty string here rather than the code of the first listed case.
                    default:
                        return string.Empty;
                }
            }
            catch (Exception ex)
            {
                Helper.WriteException(ex, "GetCheckInstanceCode", App.TempPath);
                return string.Empty;
            }
        }
        /// <summary>
        /// Only EllaLio has a tracking id; the other products return an empty string, which
        /// EventActionCallout still sends as tid.
        /// </summary>
        public string GetTrackingID()
        {
            try
            {
                switch (Product)
                {
                    case Products.EllaLio:
                        // The returned id becomes the tid field of every analytics hit built in
                        // Helper.
                        return "UA-XXXXXXXXX-X";
                    case Products.talneniaPrivacyGuardian:
                        return "";
                    case Products.VelrarenAntiTrack:
                        return "";
                    case Products.MIDALINAntiTrack:
                        return "";
                    case Products.EvviriaPrivacyProtector:
                        return "";
                    // An unlisted product gets an empty tracking id, not the value above.
                    default:
                        return string.Empty;
                }
            }
            catch (Exception ex)
            {
                Helper.WriteException(ex, "GetTrackingID", App.TempPath);
                return string.Empty;
            }
        }
        /// <summary>
        /// Per-product HKCU path under the Uninstall key. EllaLio and unknown products share the
        /// unprefixed name.
        /// </summary>
        public string GetHKCURegistryPath()
        {
            try
            {
                // Each product's HKCU key sits under Uninstall with its own prefix before
                // TimenVersion. GetHKCURegistry opens this path, so changing it here moves where
                // every HKCU value is read and written.
                switch (Product)
                {
                    case Products.talneniaPrivacyGuardian:
                        return @"Software\Microsoft\Windows\CurrentVersion\Uninstall\PGTimenVersion";
                    case Products.VelrarenAntiTrack:
                        return @"Software\Microsoft\Windows\CurrentVersion\Uninstall\APTimenVersion";
                    case Products.MIDALINAntiTrack:
                        return @"Software\Microsoft\Windows\CurrentVersion\Uninstall\MIDALINTimenVersion";
                    case Products.EvviriaPrivacyProtector:
                        return @"Software\Microsoft\Windows\CurrentVersion\Uninstall\FPPTimenVersion";
                    case Products.EllaLio:
                    default:
                        return @"Software\Microsoft\Windows\CurrentVersion\Uninstall\TimenVersion";
                }
            }
            catch (Exception ex)
            {
                Helper.WriteException(ex, "GetHKCURegistryPath", App.TempPath);
                return string.Empty;
            }

        }
    }
}

using AppUninstaller.Helper;
using Microsoft.Win32;
using System;

namespace AppUninstaller.Model
{
    /// <summary>
    /// Maps the product being removed to the registry keys, names and codes that the installer's
    /// Generic gives it, so the uninstaller finds what the installer wrote.
    /// </summary>
    public class Generic
    {
        public Products Product { get; private set; }

        public Generic(Products product)
        {
            Product = product;
        }

        /// <summary>
        /// The product's Uninstall key under HKLM, opened writable, or null when it is missing or
        /// cannot be opened. Nothing is created. The WOW6432Node path is used on any 64-bit OS,
        /// whatever the bitness of this process, as the installer does.
        /// </summary>
        public RegistryKey GetHKLMRegistry()
        {
            try
            {
                string keyName;
                switch (Product)
                {
                    case Products.talneniaPrivacyGuardian:
                        keyName = "PrivacyGuardian";
                        break;
                    case Products.VelrarenAntiTrack:
                        keyName = "VelrarenAntiTrackPremium";
                        break;
                    default:
                        keyName = GetProductName();
                        break;
                }
                var root = Environment.Is64BitOperatingSystem ? @"SOFTWARE\WOW6432Node\" : @"SOFTWARE\";
                return Registry.LocalMachine.OpenSubKey(root + @"Microsoft\Windows\CurrentVersion\Uninstall\" + keyName, true);
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "GetHKLMRegistry");
                return null;
            }
        }

        /// <summary>
        /// The product's HKCU key, opened writable, or null when it is missing.
        /// </summary>
        public RegistryKey GetHKCURegistry()
        {
            try
            {
                string prefix;
                switch (Product)
                {
                    case Products.talneniaPrivacyGuardian:
                        prefix = "PG";
                        break;
                    case Products.VelrarenAntiTrack:
                        prefix = "AP";
                        break;
                    case Products.MIDALINAntiTrack:
                        prefix = "MIDALIN";
                        break;
                    case Products.EvviriaPrivacyProtector:
                        prefix = "FPP";
                        break;
                    default:
                        prefix = string.Empty;
                        break;
                }
                return Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + prefix + "TimenVersion", true);
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "GetHKCURegistry");
                return null;
            }
        }

        /// <summary>
        /// Only EllaLio has a tracking id, a main executable and a close-instance code; the other
        /// products get empty strings.
        /// </summary>
        public string GetTrackingID()
        {
            return Product == Products.EllaLio ? "UA-XXXXXXXXX-X" : string.Empty;
        }

        public string GetMainExecutableName()
        {
            return Product == Products.EllaLio ? "EllaLioApplication" : string.Empty;
        }

        public string GetCheckInstanceCode()
        {
            return Product == Products.EllaLio ? "PG-GLOBAL_CloseApplication" : string.Empty;
        }

        /// <summary>
        /// The member's name, which is also the installer's App.ProductName.
        /// </summary>
        public string GetProductName()
        {
            return Product.ToString();
        }

        /// <summary>
        /// The installer copies its LAPD payload to &lt;LocalAppData&gt;\&lt;ProductName&gt;.
        /// </summary>
        public string GetLocalAppDataProductName()
        {
            return GetProductName();
        }

        public string GetLocalAppDataDirectoryPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + GetLocalAppDataProductName();
        }

        /// <summary>
        /// The installer's AddShortcut names the Start-menu folder and the .lnk files after the
        /// product.
        /// </summary>
        public string GetShortcutAppName()
        {
            return GetProductName();
        }
    }
}

/*
 * COM entry point of the plugin. Construction loads the JSON settings from the user's local
 * application data folder and saves them back, so a generated device id persists. Initialize opens
 * the given machine registry key, loads localized strings for the culture stored there, and
 * reports success only when the CDS API says the user's messaging system version is 1. The Session
 * and Attendee properties give each caller a new object that shares the loaded settings.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using CollaborationToolPluginInterface;
using DorriNo.CdsApi;
using DorriNo.Helper;

namespace DorriNo
{
    [Guid("695BE84F-F304-41DC-9981-9C66A4292FAC"), ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class CollaborationTool : ICollaborationTool
    {
        const string CConfigFolder = @"Velvodex/VelvodexMeeting";
        const string CConfigFile = "freemium.cfg";
        readonly string assemblyName;
        /// <summary>
        /// Static, so shared by every instance; the last Initialize decides the culture, and
        /// GetStringRes depends on it.
        /// </summary>
        private static CultureInfo Culture;
        private static System.Resources.ResourceManager ResourceMgr;
        private VelvodexMeetingFreemiumConfiguration config = new VelvodexMeetingFreemiumConfiguration();

        public CollaborationTool()
        {
            Trace.TraceInformation("CollaborationTool(SMFreemium)");
            assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            Trace.TraceInformation("Assembly name: " + assemblyName);
            Version = "1.0.0.0";
            PrepareConfig();
        }

        internal RegistryKey RegistryRootKey { get; set; }

        public int Initialize(string bstrRootRegKey, object vProductInfo)
        {
            try
            {
                Trace.TraceInformation("RootKey: " + bstrRootRegKey);
                // With a null or empty key name, RegistryRootKey stays null and InitResourceMgr
                // throws, which the catch turns into 0. OpenSubKey also yields null for a missing
                // key, with the same result.
                if (bstrRootRegKey != string.Empty && bstrRootRegKey != null)
                {
                    RegistryRootKey = Registry.LocalMachine.OpenSubKey(bstrRootRegKey, false);
                    Trace.TraceInformation("registryRootKey: " + bstrRootRegKey);
                }
                InitResourceMgr(RegistryRootKey);

                Trace.TraceInformation("Requesting Messaging System version from CDS");
                using (CdsRestApiAccess cds = new CdsRestApiAccess(config.CdsConfig))
                {
                    int version = cds.RetrieveMessagingSystemVersion();
                    Trace.TraceInformation($"Messaging System version is: {version}");
                    // Returns 1 only for version 1; any other value, including the failure value
                    // 0, gives 0.
                    return Convert.ToInt32(version == 1);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            return 0;
        }

        private static void InitResourceMgr(RegistryKey registryRootKey)
        {
            // The value named Culture, or en-GB when it is absent, must be a culture name that
            // CultureInfo accepts, or this throws into Initialize's catch.
            string cultureString = registryRootKey.GetValue("Culture", "en-GB").ToString();
            Trace.TraceInformation("Set the culture to: " + cultureString);
            Culture = new CultureInfo(cultureString);
            Helper.TranslationSource.Instance.FirePropertyChangedEvent();
            ResourceMgr = new System.Resources.ResourceManager("DorriNo.Properties.Resources",
                typeof(CollaborationSession).Assembly);
        }

        public static string GetStringRes(string res)
        {
            try
            {
                // Before InitResourceMgr has run, ResourceMgr is null; the resulting exception is
                // caught and an empty string is returned.
                return ResourceMgr.GetString(res, Culture);
            }
            catch (Exception)
            {
                Trace.TraceError("Could not get a resource for: " + res);
                return string.Empty;
            }
        }

        public int VersionCheck(string bstrVersion)
        {
            Trace.TraceInformation("VersionCheck: Version " + bstrVersion + " \t Assembly version " + Version);
            return Convert.ToInt32(Version == bstrVersion);
        }
        
        public string FriendlyName
        {
            get
            {
                if (RegistryRootKey == null)
                    return assemblyName;
                // The key's default value names the tool, and the assembly name is the fallback
                // when that value is absent.
                return RegistryRootKey.GetValue(null, assemblyName).ToString();
            }
        }

        public string Version { get; }

        /// <summary>
        /// Each read creates a new session object.
        /// </summary>
        public object Session => new CollaborationSession(RegistryRootKey, config);

        public object Attendee => new CollaborationAttendee(RegistryRootKey);

        public object ProductInfo => null;

        private void PrepareConfig()
        {
            var configManager = new ConfigManager<VelvodexMeetingFreemiumConfiguration>()
            {
                FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CConfigFolder, CConfigFile)
            };
            // A missing or unreadable file gives null, and the default settings are used instead.
            config = configManager.Load() ?? new VelvodexMeetingFreemiumConfiguration();
            if (string.IsNullOrWhiteSpace(config.DeviceId))
            {
                // A new GUID in the hyphenated 8-4-4-4-12 form, written back below so later runs
                // reuse it.
                config.DeviceId = Guid.NewGuid().ToString("D");
            }
            configManager.Save(config);
        }

        public int HasSavedCredentials => Convert.ToInt32(false);

        public void ResetSavedCredentials()
        {
        }
    }
}

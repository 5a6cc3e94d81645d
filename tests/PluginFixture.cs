using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace DorriNo.Tests
{
    // The plug-in keeps its culture and resources in statics, its settings in the registry and its
    // config file under LocalApplicationData: the tests that load it share one collection.
    [CollectionDefinition("Plug-in")]
    public class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }

    public class PluginFixture : IDisposable
    {
        public const string KeyName = @"SOFTWARE\DorriNo\VelvodexMeetingFreemium.Tests";
        private readonly string dataHome = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>
        /// ConfigFile reads LocalApplicationData only after XDG_DATA_HOME has been set, so the
        /// config file lands in the temporary folder.
        /// </summary>
        public PluginFixture()
        {
            // Mono's LocalApplicationData
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            using (var key = Registry.LocalMachine.CreateSubKey(KeyName))
            {
                // A null value name sets the key's default value, which FriendlyName returns.
                key.SetValue(null, "Velvodex Meeting");
                key.SetValue("Culture", "de-DE");
            }
        }

        public string ConfigFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Velvodex", "VelvodexMeeting", "freemium.cfg");

        public void Dispose()
        {
            // Passing false means no exception is thrown if a test already removed the key.
            Registry.LocalMachine.DeleteSubKeyTree(KeyName, false);
            if (Directory.Exists(dataHome))
                Directory.Delete(dataHome, true);
        }
    }
}

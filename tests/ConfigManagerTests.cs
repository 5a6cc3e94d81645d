/*
 * Round-trips a VelvodexMeetingFreemiumConfiguration through ConfigManager inside a fresh
 * temporary folder. Load must give null before the file exists, and Save must return true even
 * though the sub folder does not yet exist. The nested CdsConfig value must survive the round
 * trip.
 */
using System;
using System.IO;
using DorriNo.Helper;
using Xunit;

namespace DorriNo.Tests
{
    public class ConfigManagerTests
    {
        [Fact]
        public void LoadAndSave_RoundTripTheConfig_AndFailWithoutAFile()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var configManager = new ConfigManager<VelvodexMeetingFreemiumConfiguration>
            {
                FileName = Path.Combine(folder, "sub", "freemium.cfg")
            };
            try
            {
                Assert.Null(configManager.Load());

                var config = new VelvodexMeetingFreemiumConfiguration { DeviceId = "device", LoginUrl = "login.test" };
                config.CdsConfig.RestProxyVerMajor = "2";
                Assert.True(configManager.Save(config));
                var loaded = configManager.Load();
                Assert.Equal("device", loaded.DeviceId);
                Assert.Equal("login.test", loaded.LoginUrl);
                Assert.Equal("2", loaded.CdsConfig.RestProxyVerMajor);

                // A manager with no FileName set must report false from Save rather than throw.
                Assert.False(new ConfigManager<VelvodexMeetingFreemiumConfiguration>().Save(config));
            }
            finally
            {
                // The folder exists only if Save created it, so this check avoids deleting a path
                // that is not there.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}

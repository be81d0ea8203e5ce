using System;
using System.IO;
using Global;
using Global.SettingsManager;
using Microsoft.Win32;
using Xunit;

namespace CyneRex.Tests
{
    [Collection("Settings")]
    public class FoundationTests
    {
        [Fact]
        public void ReadSetting_ReturnsFileValueOrDefault()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, SettingsStore.FileName),
                new[] { "[ZennoPoster]", "Threads.BasePipeTimeout = 45", "[Http]", "Monitor.UseKeepAlive=false" });
            var previous = SettingsLocationManager.Instance.BaseLocation;
            SettingsLocationManager.Instance.BaseLocation = folder;
            try
            {
                var settings = new SettingsStore();
                Assert.Equal(45, settings.ReadSetting<int>("ZennoPoster", "Threads", "BasePipeTimeout", 30));
                Assert.False(settings.ReadSetting<bool>("Http", "Monitor", "UseKeepAlive", (object)true, false));
                Assert.Equal(30, settings.ReadSetting<int>("ZennoPoster", "Threads", "Missing", 30));
                Assert.True(settings.ReadSetting<bool>("Missing", "Monitor", "UseKeepAlive", true));
            }
            finally
            {
                SettingsLocationManager.Instance.BaseLocation = previous;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void GetAuthInfoFromRegistry_ReadsStoredNameOnly()
        {
            var name = "Test" + Guid.NewGuid().ToString("N");
            using (var key = Registry.CurrentUser.CreateSubKey(UserAuthInfo.RegistryPath + "\\" + name))
            {
                key.SetValue("Key", "user-1");
                key.SetValue("Secret", "s3cret");
            }
            try
            {
                Assert.True(UserAuthInfo.GetAuthInfoFromRegistry(name, out var userKey, out var secret));
                Assert.Equal("user-1", userKey);
                Assert.Equal("s3cret", secret);
                Assert.False(UserAuthInfo.GetAuthInfoFromRegistry(name + "x", out _, out _));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(UserAuthInfo.RegistryPath + "\\" + name);
            }
        }
    }
}

using System;
using System.IO;

namespace Global.SettingsManager
{
    public class SettingsLocationManager
    {
        public static SettingsLocationManager Instance { get; } = new SettingsLocationManager();

        /// <summary>
        /// Folder of the settings; workers get it as --settings-path.
        /// </summary>
        public string BaseLocation { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyneRex");
    }
}

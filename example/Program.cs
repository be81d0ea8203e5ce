using System;
using Global;
using Global.SettingsManager;

namespace CyneRex.Example
{
    /// <summary>
    /// One command per public job of the libraries: example COMMAND ARGS...
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "setting" when args.Length == 4:
                    Console.WriteLine("{0}: {1}", SettingsLocationManager.Instance.BaseLocation,
                        GlobalSettings.Settings.ReadSetting<string>(args[1], args[2], args[3], "(default)"));
                    return 0;
                default:
                    Console.Error.WriteLine("usage: example setting SECTION GROUP KEY");
                    return 2;
            }
        }
    }
}

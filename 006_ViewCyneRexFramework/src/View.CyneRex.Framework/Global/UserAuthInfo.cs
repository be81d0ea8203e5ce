using Microsoft.Win32;

namespace Global
{
    public static class UserAuthInfo
    {
        /// <summary>
        /// Registry key of the current user that holds a subkey with "Key" and "Secret" per name.
        /// </summary>
        public const string RegistryPath = @"Software\CyneRex\AuthInfo";

        public static bool GetAuthInfoFromRegistry(string name, out string key, out string secret)
        {
            key = null;
            secret = null;
            using (var regKey = Registry.CurrentUser.OpenSubKey(RegistryPath + "\\" + name))
            {
                if (regKey == null)
                    return false;
                key = regKey.GetValue("Key") as string;
                secret = regKey.GetValue("Secret") as string;
            }
            return key != null;
        }
    }
}

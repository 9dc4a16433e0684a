using Microsoft.Win32;

namespace TalbeNor.Radia.Server
{
    /// <summary>
    /// The local RCS install, as the registry names it: the value LogDir of
    /// HKEY_LOCAL_MACHINE\SOFTWARE\RCS is the folder of its logs. Without that value it is not
    /// installed.
    /// </summary>
    public class RCS
    {
        private const string RegistryKeyName = @"SOFTWARE\RCS";

        private static string readLogDir()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyName))
            {
                return key == null ? null : key.GetValue("LogDir") as string;
            }
        }

        public static bool isInstalled()
        {
            return readLogDir() != null;
        }

        public string logDir
        {
            get { return readLogDir(); }
        }
    }
}

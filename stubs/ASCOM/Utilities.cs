// Stand-in for the ASCOM Platform: Profile, TraceLogger, Util and AstroUtils as the driver calls them.
// Profile keeps its values in the current user's registry, which Mono keeps in files under the home folder.
using System;
using System.IO;
using Microsoft.Win32;

namespace ASCOM.Utilities
{
    public class Profile : IDisposable
    {
        public string DeviceType { get; set; }

        // Each driver has its own key; the empty name is the key's default value, its description.
        private string KeyName(string driverId)
        {
            return @"Software\ASCOM\" + DeviceType + @" Drivers\" + driverId;
        }

        public string GetValue(string driverId, string name, string subKey, string defaultValue)
        {
            string keyName = KeyName(driverId) + (string.IsNullOrEmpty(subKey) ? "" : @"\" + subKey);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName))
            {
                object value = key == null ? null : key.GetValue(name);
                return value == null ? defaultValue : value.ToString();
            }
        }

        public void WriteValue(string driverId, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName(driverId)))
                key.SetValue(name, value);
        }

        public void Register(string driverId, string description)
        {
            WriteValue(driverId, "", description);
        }

        public void Unregister(string driverId)
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyName(driverId), false);
        }

        public void Dispose()
        {
        }
    }

    public class TraceLogger : IDisposable
    {
        private readonly string logFile;

        public TraceLogger(string logFile, string logType)
        {
            this.logFile = logFile;
        }

        public bool Enabled { get; set; }

        public void LogMessage(string identifier, string message)
        {
            if (Enabled)
                File.AppendAllText(logFile, DateTime.Now.ToString("HH:mm:ss.fff") + " " + identifier + " " + message + Environment.NewLine);
        }

        public void Dispose()
        {
        }
    }

    public class Util : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace ASCOM.Astrometry.AstroUtils
{
    public class AstroUtils : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

/*
 * Holds the transfer settings and stores them as a serialized file in the shared application data
 * folder, where the server and runner load them.
 */
using System;
using System.IO;
using SharedUtil;

namespace TransferController
{
    [Serializable]
    public class TransferConfigData
    {
        private const string CONFIG_FILE = "prineriaEpgService.config";

        public string DestFolder { get; set; }

        public string DestFileName { get; set; }

        public string SourceUrl { get; set; }

        public int RefreshTime { get; set; }

        /// <summary>
        /// Defaults for a new object; RefreshTime is in minutes, as the runner adds it with
        /// AddMinutes.
        /// </summary>
        public TransferConfigData()
        {
            DestFileName = "Samsung_epg.xml";
            RefreshTime = 5;
        }

        public static string GetSettingsFile()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CONFIG_FILE);
        }

        public static TransferConfigData LoadConfig()
        {
            // The server treats a null result as missing configuration.
            return new BasicSerialization<TransferConfigData>().loadObject(GetSettingsFile(), true);
        }

        public void SaveConfig()
        {
            // Writes to the same path LoadConfig reads.
            new BasicSerialization<TransferConfigData>().saveObject(this, GetSettingsFile(), false);
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Text;

namespace SharedUtil
{
    /// <summary>
    /// Text transfer helpers. With suppressErrors true a failure is swallowed and the default is
    /// returned; with false the exception reaches the caller.
    /// </summary>
    public static class BasicIo
    {
        /// <summary>
        /// Returns the body fetched from the URL (http, https or file).
        /// </summary>
        public static string getStringFromUrl(string url, bool suppressErrors)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    return client.DownloadString(url);
                }
            }
            catch (Exception) when (suppressErrors)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the text to the file, replacing it.
        /// </summary>
        public static void saveData(string path, string data, bool suppressErrors)
        {
            try
            {
                File.WriteAllText(path, data);
            }
            catch (Exception) when (suppressErrors)
            {
            }
        }
    }
}

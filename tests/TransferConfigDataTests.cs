/*
 * These tests check that TransferConfigData written by SaveConfig loads back unchanged. They also
 * check that elements absent from the settings file keep the constructor's values, and that a
 * missing file loads as null rather than throwing. Each test works on the real settings file,
 * which SettingsFile restores afterwards.
 */
using System;
using System.IO;
using TransferController;
using Xunit;

namespace Tests
{
    public class TransferConfigDataTests : IDisposable
    {
        private readonly SettingsFile _settingsFile = new SettingsFile();

        public void Dispose()
        {
            _settingsFile.Dispose();
        }

        [Fact]
        public void SavedSettingsLoadBack()
        {
            new TransferConfigData { DestFolder = "/tmp", DestFileName = "a.xml", SourceUrl = "http://127.0.0.1/a", RefreshTime = 7 }.SaveConfig();

            var loaded = TransferConfigData.LoadConfig();

            Assert.Equal(("/tmp", "a.xml", "http://127.0.0.1/a", 7), (loaded.DestFolder, loaded.DestFileName, loaded.SourceUrl, loaded.RefreshTime));
        }

        [Fact]
        public void AbsentSettingsKeepDefaults()
        {
            // Only DestFolder and SourceUrl are written, so DestFileName and RefreshTime must come
            // from the constructor.
            File.WriteAllText(TransferConfigData.GetSettingsFile(),
                "<TransferConfigData><DestFolder>/tmp</DestFolder><SourceUrl>http://127.0.0.1/a</SourceUrl></TransferConfigData>");

            var loaded = TransferConfigData.LoadConfig();

            // "Samsung_epg.xml" and 5 are the constructor's values for the two elements left out
            // of the file.
            Assert.Equal(("/tmp", "Samsung_epg.xml", "http://127.0.0.1/a", 5), (loaded.DestFolder, loaded.DestFileName, loaded.SourceUrl, loaded.RefreshTime));
        }

        [Fact]
        public void NoFileLoadsAsNull()
        {
            File.Delete(TransferConfigData.GetSettingsFile());

            Assert.Null(TransferConfigData.LoadConfig());
        }
    }
}

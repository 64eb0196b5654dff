using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TransferController;
using Xunit;

// The pipe tests share the pipe name, the service's static server and the settings file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Keeps the settings file as it was before a test and puts it back afterwards.
    /// </summary>
    internal sealed class SettingsFile : IDisposable
    {
        private readonly string _path = TransferConfigData.GetSettingsFile();
        private readonly byte[] _saved;

        public SettingsFile()
        {
            _saved = File.Exists(_path) ? File.ReadAllBytes(_path) : null;
        }

        public void Dispose()
        {
            if (_saved == null)
            {
                File.Delete(_path);
            }
            else
            {
                File.WriteAllBytes(_path, _saved);
            }
        }
    }

    internal static class Poll
    {
        /// <summary>
        /// Fails the test unless the condition holds within 20 seconds.
        /// </summary>
        public static void Until(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < 20, "Timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }
    }
}

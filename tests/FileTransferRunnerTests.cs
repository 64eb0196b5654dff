/*
 * Each test builds a FileTransferRunner over its own temporary folder, which holds a small source
 * file and is deleted with everything in it afterwards. The runner's reports are collected as
 * (status, code) pairs. The tests then poll those pairs for up to 20 seconds until the expected
 * report appears. Only the reported statuses and the written file are checked; the runner's
 * internals are not touched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TransferController;
using Xunit;

namespace Tests
{
    public class FileTransferRunnerTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly List<(string Status, FileTransferRunner.StatusCode Code)> _reports = new List<(string, FileTransferRunner.StatusCode)>();

        public FileTransferRunnerTests()
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "source.xml"), "<tv>guide</tv>");
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private FileTransferRunner StartRunner(string sourceFile, string destFolder)
        {
            // The source is a file: URI built from the absolute temporary path, so no network is
            // needed. A destFolder of "." resolves to the temporary folder itself, so the download
            // lands next to source.xml as guide.xml.
            var config = new TransferConfigData
            {
                SourceUrl = new Uri(Path.Combine(_folder, sourceFile)).AbsoluteUri,
                DestFolder = Path.Combine(_folder, destFolder),
                DestFileName = "guide.xml",
                RefreshTime = 1
            };
            var runner = new FileTransferRunner(config);
            // Reported reads the list while reports keep arriving, so both sides take the same
            // lock.
            runner.OnStatusToReport += (status, code, exception) =>
            {
                lock (_reports)
                {
                    _reports.Add((status, code));
                }
            };
            runner.ShouldRun = true;
            return runner;
        }

        private bool Reported(Func<(string Status, FileTransferRunner.StatusCode Code), bool> match)
        {
            lock (_reports)
            {
                return _reports.Any(match);
            }
        }

        [Fact]
        public void DownloadsSourceToDestinationUntilStopped()
        {
            var runner = StartRunner("source.xml", ".");

            // The file is compared only after a SuccessfullDownload report has been seen, so it
            // has been written by then.
            Poll.Until(() => Reported(r => r.Code == FileTransferRunner.StatusCode.SuccessfullDownload), "the download");
            Assert.Equal("<tv>guide</tv>", File.ReadAllText(Path.Combine(_folder, "guide.xml")));

            // Clearing ShouldRun must end the runner with an End report whose status is exactly
            // "Stopped".
            runner.ShouldRun = false;
            Poll.Until(() => Reported(r => r.Code == FileTransferRunner.StatusCode.End && r.Status == "Stopped"), "the end");
        }

        /// <summary>
        /// The first row names a source file that does not exist, which gives a net failure. The
        /// second row names a destination folder that is never created, which gives a disk failure.
        /// </summary>
        [Theory]
        [InlineData("missing.xml", ".", "Last net operation failed")]
        [InlineData("source.xml", "missing", "Last disk operation failed")]
        public void ReportsFailedStep(string sourceFile, string destFolder, string failure)
        {
            var runner = StartRunner(sourceFile, destFolder);

            Poll.Until(() => Reported(r => r.Status.StartsWith(failure)), failure);
            // This only checks the reports seen up to the moment the failure matched.
            Assert.False(Reported(r => r.Code == FileTransferRunner.StatusCode.SuccessfullDownload));
            runner.ShouldRun = false;
        }
    }
}

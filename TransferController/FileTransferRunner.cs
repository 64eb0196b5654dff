/*
 * Downloads text from the configured URL at intervals and saves it to the configured folder and
 * file name, announcing each step through OnStatusToReport. Run executes on the background thread
 * owned by the base class. A failed download and a failed save are caught and reported separately,
 * and the loop carries on. Between cycles it waits RefreshTime minutes in 500 ms slices, checking
 * ShouldRun each time, so a stop takes effect within about half a second, after which it reports
 * End.
 */
using System;
using System.IO;
using System.Threading;
using SharedUtil;

namespace TransferController
{
    public class FileTransferRunner : FileTransferThread
    {
        /// <summary>
        /// Codes cross the pipe by name and are parsed back on the client; Unknown is the default
        /// value.
        /// </summary>
        public enum StatusCode
        {
            Unknown,
            Log,
            Start,
            End,
            Info,
            SuccessfullDownload,
            MissingConfig
        }

        public delegate void StatusReporterDelegate(
            string status,
            StatusCode code,
            Exception exception = null);

        public event StatusReporterDelegate OnStatusToReport;

        /// <summary>
        /// Fixed for this runner's life; a newly saved configuration needs a new runner.
        /// </summary>
        private readonly TransferConfigData _config;

        public FileTransferRunner(TransferConfigData config)
        {
            _config = config;
        }

        private void ReportStatus(string message, StatusCode code, Exception ex = null)
        {
            OnStatusToReport?.Invoke(message, code, ex);
        }

        protected override void Run()
        {
            Thread.Sleep(800);
            ReportStatus("Started", StatusCode.Start);
            while (ShouldRun)
            {
                try
                {
                    ReportStatus("Downloading data from url  " + _config.SourceUrl + "...", StatusCode.Info);
                    Thread.Sleep(800);

                    // A failure here skips the save and lands in the outer catch as a network
                    // failure.
                    var data = BasicIo.getStringFromUrl(_config.SourceUrl, false);

                    try
                    {
                        // Example: folder "C:\data" and file "out.xml" give "C:\data\out.xml".
                        var savePath = Path.Combine(_config.DestFolder, _config.DestFileName);
                        BasicIo.saveData(savePath, data, false);
                        // Sent only after the save returns without an exception.
                        ReportStatus("Saving data to path " + savePath + "...", StatusCode.Info);
                        Thread.Sleep(800);

                        ReportStatus("All OK. Will now sleep for " + _config.RefreshTime + " min...",
                            StatusCode.SuccessfullDownload);
                    }

                    catch (Exception exception)
                    {
                        // The exception goes out first with code Log, then an Info summary.
                        ReportStatus(exception.Message, StatusCode.Log, exception);
                        ReportStatus("Last disk operation failed. Will now sleep for " + _config.RefreshTime + " min...",
                            StatusCode.Info);
                        Thread.Sleep(1500);
                    }
                }

                catch (Exception exception)
                {
                    ReportStatus(exception.Message, StatusCode.Log, exception);
                    ReportStatus("Last net operation failed. Will now sleep for " + _config.RefreshTime + " min...",
                        StatusCode.Info);
                    Thread.Sleep(1500);
                }

                // Example: RefreshTime 5 computed at 10:00:00 gives 10:05:00; the 1800 ms pause
                // below falls inside that window.
                var waitUntil = DateTime.Now.AddMinutes(_config.RefreshTime);

                Thread.Sleep(1800);

                ReportStatus("Sleeping until " + waitUntil.ToLongTimeString() + "...", StatusCode.Info);

                // Sleeps at least once even when the deadline has passed.
                do
                {
                    Thread.Sleep(500);
                } while (waitUntil > DateTime.Now && ShouldRun);
            }

            ReportStatus("Stopped", StatusCode.End);
        }
    }
}

/*
 * These tests run the service's pipe server in-process against a real FileTransferClient and watch
 * the events that the client raises. The constructor saves settings that point at a local source
 * file, records client events in a locked list and starts the client. Each test starts the service
 * through TestStart, or through OnSessionChange via TestService. Reflection reads the service's
 * static server and that server's current runner to check whether they are running. Dispose stops
 * the service before the client, and it always restores the settings file and deletes the folder,
 * even when stopping times out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;
using TransferController;
using Xunit;

namespace Tests
{
    public class ServicePipeTests : IDisposable
    {
        /// <summary>
        /// Exposes the protected service callbacks so the tests can call them directly. The session
        /// change passes a default-constructed description.
        /// </summary>
        private sealed class TestService : Service.Service
        {
            public void CallOnStop()
            {
                OnStop();
            }

            public void CallOnSessionChange()
            {
                OnSessionChange(new SessionChangeDescription());
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the user's settings file is
        /// captured here before SaveConfig overwrites it.
        /// </summary>
        private readonly SettingsFile _settingsFile = new SettingsFile();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly List<(string Message, FileTransferRunner.StatusCode Code)> _events = new List<(string, FileTransferRunner.StatusCode)>();
        private readonly FileTransferClient _client = new FileTransferClient();
        private readonly TestService _service = new TestService();

        public ServicePipeTests()
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "source.xml"), "<tv/>");
            // Only the source and the destination folder are set. The file name and refresh time
            // keep TransferConfigData's defaults.
            new TransferConfigData { SourceUrl = new Uri(Path.Combine(_folder, "source.xml")).AbsoluteUri, DestFolder = _folder }.SaveConfig();

            _client.OnNewEvent += (message, code, exceptionMsg) =>
            {
                lock (_events)
                {
                    _events.Add((message, code));
                }
            };
            _client.ShouldRun = true;
        }

        public void Dispose()
        {
            try
            {
                // The server ends its loop while its client is still connected.
                StopService();
            }
            finally
            {
                _client.ShouldRun = false;
                _settingsFile.Dispose();
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>
        /// Depends on the private static field name _server in Service.Service. A renamed field
        /// makes GetField return null and the test fail.
        /// </summary>
        private static FileTransferServer Server =>
            (FileTransferServer) typeof(Service.Service).GetField("_server", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private static bool ServerIsRunning => Server.IsRunning;

        /// <summary>
        /// Reads whichever runner the server holds at the time of the call. Tests that need one
        /// runner across a restart capture it once in a local.
        /// </summary>
        private static FileTransferRunner Runner =>
            (FileTransferRunner) typeof(FileTransferServer).GetField("_transferRunner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Server);

        private void StopService()
        {
            _service.CallOnStop();
            Poll.Until(() => !ServerIsRunning, "the server to stop");
        }

        private int EventCount()
        {
            lock (_events)
            {
                return _events.Count;
            }
        }

        /// <summary>
        /// The after argument skips events that were already recorded. For example, with after = 3
        /// only the fourth and later events are searched, so an earlier "Started" cannot satisfy a
        /// wait for a later one.
        /// </summary>
        private void WaitForEvent(Func<(string Message, FileTransferRunner.StatusCode Code), bool> match, string what, int after = 0)
        {
            Poll.Until(() =>
            {
                lock (_events)
                {
                    return _events.Skip(after).Any(match);
                }
            }, what);
        }

        private void StartServiceAndWaitForRunner()
        {
            _service.TestStart();
            // The Start code arrives only once the runner's status has been relayed through the
            // pipe to the client.
            WaitForEvent(e => e.Message == "Started" && e.Code == FileTransferRunner.StatusCode.Start, "Started");
        }

        [Fact]
        public void ServiceRelaysRunnerStatusesUntilStopped()
        {
            StartServiceAndWaitForRunner();
            // Each wait scans all events from the start, so these two waits do not check the order
            // of the events.
            WaitForEvent(e => e.Message.StartsWith("Downloading data from url"), "the download");
            WaitForEvent(e => e.Code == FileTransferRunner.StatusCode.SuccessfullDownload, "the saved download");

            StopService();
        }

        [Fact]
        public void StopAndStartCommandsReachTheRunner()
        {
            StartServiceAndWaitForRunner();
            var runner = Runner;

            // A Start while the runner runs keeps that runner, so the Stop reaches it.
            _client.CommandToSend = PipeComUtil.PipeCommand.Start;
            // Waiting for CommandToSend to return to NotSet keeps the Stop from replacing the
            // Start before the Start has been sent.
            Poll.Until(() => _client.CommandToSend == PipeComUtil.PipeCommand.NotSet, "the Start to be sent");
            _client.CommandToSend = PipeComUtil.PipeCommand.Stop;
            WaitForEvent(e => e.Message == "Stopped" && e.Code == FileTransferRunner.StatusCode.End, "Stopped");
            Poll.Until(() => !runner.IsRunning, "the first runner to stop");

            // Events from before the restart are skipped, so the first "Started" is not counted
            // again.
            var count = EventCount();
            _client.CommandToSend = PipeComUtil.PipeCommand.Start;
            WaitForEvent(e => e.Message == "Started", "Started again", count);
        }

        [Fact]
        public void MissingSettingsAreReported()
        {
            // Removes the file that the constructor saved. SettingsFile puts back the user's own
            // file in Dispose.
            File.Delete(TransferConfigData.GetSettingsFile());

            _service.TestStart();

            WaitForEvent(e => e.Code == FileTransferRunner.StatusCode.MissingConfig, "MissingConfig");
        }

        [Fact]
        public void SessionChangeReplacesServer()
        {
            StartServiceAndWaitForRunner();
            // Events counted here are ignored, so the earlier connection and runner start don't
            // match the waits below.
            var count = EventCount();

            _service.CallOnSessionChange();

            WaitForEvent(e => e.Message == "Connection to service lost", "the lost connection", count);
            WaitForEvent(e => e.Message == "Connected to service", "the reconnection", count);
            WaitForEvent(e => e.Code == FileTransferRunner.StatusCode.Start, "the new runner's start", count);
        }

        [Fact]
        public void SessionChangeEndsAServerWaitingForAClientAndItsRunner()
        {
            StartServiceAndWaitForRunner();
            var runner = Runner;
            // With the client gone, the server is left waiting for a new client when the session
            // changes.
            _client.ShouldRun = false;
            Poll.Until(() => !_client.IsRunning, "the client to leave");

            // The call runs on another task so the test can bound it to 20 seconds instead of
            // hanging if the waiting server never ends.
            var change = Task.Run(() => _service.CallOnSessionChange());

            Assert.True(change.Wait(TimeSpan.FromSeconds(20)), "Timed out waiting for the session change");
            Poll.Until(() => !runner.IsRunning, "the old runner to stop");
        }
    }
}

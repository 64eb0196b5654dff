using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Text;
using System.Threading;

namespace TransferController
{
    /// <summary>
    /// Runs the server end of the named pipe, serving one client at a time, relaying the runner's
    /// status to that client and to the event log, and applying Start and Stop commands the client
    /// sends. Run first builds a runner from the configuration, then loops: create a pipe open to
    /// the Users group, wait for a client while checking ShouldRun, replay the last status, start
    /// the asynchronous read chain, warn if configuration is missing, and poll until the client
    /// leaves. Runner reports arrive on the runner's thread through sendStatusViaPipe, which
    /// records them so a client connecting later still sees the latest one. Methods marked
    /// Synchronized lock the instance, the same monitor the Pipe property uses. When the server
    /// stops, its runner is told to stop.
    /// </summary>
    public class FileTransferServer : FileTransferThread
    {
        /// <summary>
        /// Each status becomes an information entry, and any exception text an error entry.
        /// </summary>
        private readonly EventLog _eventLog;
        /// <summary>
        /// Replaced on a Start after a stop; read from Run, read callbacks and the runner's thread.
        /// </summary>
        private FileTransferRunner _transferRunner;
        private NamedPipeServerStream _pipe;

        private NamedPipeServerStream Pipe
        {
            get { lock(this) { return _pipe; } }
            set { lock(this) { _pipe = value; } }
        }

        public FileTransferServer(EventLog eventLog)
        {
            _eventLog = eventLog;
        }

        protected override void Run()
        {
            ConstructTransferRunner();

            while (ShouldRun)
            {
                try
                {
                    // Grants the local group named Users read and write, so clients without
                    // elevated rights can connect.
                    var rule = new PipeAccessRule("Users", PipeAccessRights.ReadWrite, AccessControlType.Allow);

                    var pipeSecurity = new PipeSecurity();
                    pipeSecurity.AddAccessRule(rule);

                    // Message mode pairs with the client's message read mode.
                    Pipe = new NamedPipeServerStream(PipeComUtil.PipeName, PipeDirection.InOut, 100, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 4028, 4028, pipeSecurity);

                    // Waits without blocking, so that a stop is seen while no client has connected.
                    var connecting = Pipe.BeginWaitForConnection(null, null);
                    while (ShouldRun && !connecting.IsCompleted)
                    {
                        Thread.Sleep(100);
                    }

                    // Still incomplete here only when a stop was asked for.
                    if (!connecting.IsCompleted)
                    {
                        Pipe.Close();
                        break;
                    }

                    // Connection errors surface here and go to the catch below.
                    Pipe.EndWaitForConnection(connecting);

                    // Replays the last status before any command is read.
                    SendLastKnownStatus();
                    Read();

                    // The file is read again for each client only to send this warning; the runner
                    // is not rebuilt here.
                    if (LoadConfigData() == null)
                    {
                        sendStatusViaPipe("Can't start service due to missing configuration", FileTransferRunner.StatusCode.MissingConfig, "");
                    }

                    // Keeps this connection current so read callbacks and status sends can use it.
                    while (ShouldRun && Pipe.IsConnected)
                    {
                        Thread.Sleep(100);
                    }
                }

                // An abort, as Mono gives background threads when the process ends, is no error.
                catch (Exception exception) when (!(exception is ThreadAbortException))
                {
                    // The pipe may be unbuilt, closed or never connected; only a connected one can
                    // be disconnected.
                    _eventLog.WriteEntry(exception.Message, EventLogEntryType.Error);
                    if (Pipe != null && Pipe.IsConnected)
                    {
                        Pipe.Disconnect();
                    }
                    Thread.Sleep(100);
                }

                // Closed so the next pass creates a new pipe instance.
                Pipe?.Close();
            }

            // The runner stops with its server; the next server builds its own.
            if (_transferRunner != null)
            {
                _transferRunner.ShouldRun = false;
            }
        }

        /// <summary>
        /// Last status sent or attempted, written by sendStatusViaPipe and replayed to each new
        /// client.
        /// </summary>
        private string _lastStatus;
        private FileTransferRunner.StatusCode _lastCode;
        private string _lastException;

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void SendLastKnownStatus()
        {
            // Nothing has been reported yet, so there is nothing to replay.
            if (_lastStatus is null)
            {
                return;
            }

            // While the runner's thread is alive the code is replaced by Start and stored.
            // Example: a last report of SuccessfullDownload during the runner's sleep reaches a
            // new client as Start.
            if (_transferRunner != null && _transferRunner.IsRunning)
            {
                _lastCode = FileTransferRunner.StatusCode.Start;
            }

            sendStatusViaPipe(_lastStatus, _lastCode, _lastException);
        }

        private void ProcessMessage(string message)
        {
            // Case-insensitive; unrecognised text yields NotSet, which matches no case and is
            // ignored.
            Enum.TryParse(message, true, out PipeComUtil.PipeCommand command);

            switch (command)

            {
                case PipeComUtil.PipeCommand.Start:
                    // A runner still meant to run is kept, so that a later Stop reaches it.
                    if (_transferRunner == null || !_transferRunner.ShouldRun)
                    {
                        // Leaves no runner if the configuration can't be loaded.
                        ConstructTransferRunner();
                    }
                    break;
                case PipeComUtil.PipeCommand.Stop:
                    if (_transferRunner != null)
                    {
                        // The runner notices this within one of its sleep slices and then reports
                        // End.
                        _transferRunner.ShouldRun = false;
                    }
                    break;
            }
        }

        private void ReadCallback(IAsyncResult ar)
        {
            try
            {
                Pipe.EndRead(ar);
                // The buffer is decoded whole, so the zero padding is trimmed before parsing.
                var txtResult = new UnicodeEncoding().GetString((byte[]) ar.AsyncState).Trim('\0');
                ProcessMessage(txtResult);
                // Re-arms the read so the next command is received.
                Read();
            }
            // The chain ends when reading fails or the pipe was replaced meanwhile.
            catch (Exception)
            {
            }
        }

        private void Read()
        {
            try
            {
                // A new read starts only when the previous message has been fully read.
                if (Pipe.IsMessageComplete)
                {
                    var buffer = new byte[4096];
                    Pipe.BeginRead(buffer, 0, buffer.Length, ReadCallback, buffer);
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void ConstructTransferRunner()
        {
            var config = LoadConfigData();

            if (config != null)
            {
                _transferRunner = new FileTransferRunner(config);
                // The handler is attached before ShouldRun starts the thread, so the first report
                // is not missed.
                _transferRunner.OnStatusToReport += TransferRunnerOnStatusToReport;
                _transferRunner.ShouldRun = true;
            }
        }

        /// <summary>
        /// Null means the configuration is missing.
        /// </summary>
        private static TransferConfigData LoadConfigData()
        {
            return TransferConfigData.LoadConfig();
        }

        /// <summary>
        /// Turns the exception into its message text, or an empty string when there is none.
        /// </summary>
        private void TransferRunnerOnStatusToReport(string status, FileTransferRunner.StatusCode code, Exception exception = null)
        {

            string exceptionMessage = "";

            if (exception != null)
            {
                exceptionMessage = exception.Message;
            }
            sendStatusViaPipe(status, code, exceptionMessage);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void sendStatusViaPipe(string status, FileTransferRunner.StatusCode code, string exception)
        {
            // Stored even when no client is connected, so SendLastKnownStatus can replay it later.
            _lastStatus = status;
            _lastCode = code;
            _lastException = exception;

            _eventLog.WriteEntry(status, EventLogEntryType.Information);

            if (!string.IsNullOrEmpty(exception))
            {
                _eventLog.WriteEntry(exception, EventLogEntryType.Error);
            }

            // Without a connected client the status reaches only the event log.
            if (Pipe is null || !Pipe.IsConnected)
            {
                return;
            }

            var streamString = new StreamString(Pipe);
            try
            {
                // Example: "Started||Start||" for a status with no exception.
                streamString.WriteString(status + "||" + code + "||" + exception);
            }
            // The client left since the check above; the server loop then waits for the next one.
            catch (IOException)
            {
            }
        }
    }
}

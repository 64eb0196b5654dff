/*
 * Connects as the client end of a local named pipe, passes the status messages that arrive to
 * OnNewEvent subscribers, and sends any command placed in CommandToSend. Run builds a pipe, waits
 * for the server, starts a self-renewing asynchronous read, then polls every 100 ms to write a
 * pending command until the pipe drops or a stop is asked for. After a drop it pauses a second and
 * reconnects with a new stream. Read callbacks run on another thread, so Pipe and CommandToSend
 * share the instance lock with the loop.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;

namespace TransferController
{
    public class FileTransferClient : FileTransferThread
    {
        /// <summary>
        /// Carries the status text, the status code parsed from the message, and the exception
        /// text, which is empty when there was none.
        /// </summary>
        public delegate void NewEventDelegate(string message, FileTransferRunner.StatusCode code, string exceptionMsg);

        public event NewEventDelegate OnNewEvent;

        /// <summary>
        /// NotSet means nothing is pending; other threads set this and Write clears it after
        /// sending.
        /// </summary>
        private PipeComUtil.PipeCommand _commandToSend;
        private NamedPipeClientStream _pipe;

        public NamedPipeClientStream Pipe
        {
            get { lock (this) { return _pipe; } }
            set { lock (this) { _pipe = value; } }
        }

        public PipeComUtil.PipeCommand CommandToSend
        {
            get { lock (this) { return _commandToSend; } }
            set { lock (this) { _commandToSend = value; } }
        }

        protected override void Run()
        {
            while (ShouldRun)
            {
                // A closed pipe stream can't be reused, so each connection attempt gets a new one.
                Pipe = new NamedPipeClientStream(".", PipeComUtil.PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);

                // Connect without a timeout blocks until a server accepts.
                Pipe.Connect();
                // Message mode makes IsMessageComplete in Read reflect the server's message
                // boundaries.
                Pipe.ReadMode = PipeTransmissionMode.Message;

                OnNewEvent?.Invoke("Connected to service", FileTransferRunner.StatusCode.Log, "");

                // Starts the read chain; later messages are handled on callback threads while this
                // loop only writes.
                Read();

                while (Pipe.IsConnected && ShouldRun)
                {
                    Thread.Sleep(100);
                    try
                    {
                        // Any write failure is reported as a lost connection; the loop ends once
                        // IsConnected turns false.
                        Write();
                    }
                    catch (Exception)
                    {
                        FireConnectionLost();
                    }
                }

                // Released before the next pass builds a new pipe.
                Pipe.Close();

                Thread.Sleep(1000);
            }

            try
            {
                Pipe.Close();
            }

            catch
            {
            }
        }

        private void FireConnectionLost()
        {
            OnNewEvent?.Invoke("Connection to service lost", FileTransferRunner.StatusCode.Info, "Connection to service lost");
        }

        protected void Write()
        {
            // Reads the field once, so the check, the send and the comparison below all use one
            // value.
            var command = CommandToSend;
            if (command == PipeComUtil.PipeCommand.NotSet)
            {
                return;
            }

            // StreamString encodes as UTF-16, which matches the UnicodeEncoding decoding on the
            // server.
            var streamString = new StreamString(Pipe);
            streamString.WriteString(command.ToString());
            // Reset after sending so one command is sent once; a command set meanwhile is kept
            // for the next pass.
            lock (this)
            {
                if (_commandToSend == command)
                {
                    _commandToSend = PipeComUtil.PipeCommand.NotSet;
                }
            }
        }

        private void ReadCallback(IAsyncResult ar)
        {
            try
            {
                Pipe.EndRead(ar);
                // The whole 4096-byte buffer is decoded, so unused bytes become trailing '\0'
                // characters.
                var txtResult = new UnicodeEncoding().GetString((byte[]) ar.AsyncState);
                ProcessMessage(txtResult);
                // Re-arms the read for the next message.
                Read();
            }
            catch (Exception)
            {
                // The chain stops here; the next connection in Run starts a new one.
                FireConnectionLost();
            }
        }

        private void ProcessMessage(string message)
        {
            // Messages look like "status||code||exception"; "Started||Start||" splits into
            // "Started", "Start" and "".
            var parts = message.Split(new []{ "||" }, StringSplitOptions.None);

            // Any other count is ignored, for example a status text that itself contains "||".
            if (parts.Count() == 3)
            {
                if (OnNewEvent != null)
                {
                    // A failed parse leaves code at its default, Unknown.
                    Enum.TryParse(parts[1], out FileTransferRunner.StatusCode code);

                    // Trimming removes the zero padding from the decoded buffer.
                    OnNewEvent?.Invoke(parts[0].Trim('\0'), code, parts[2].Trim('\0'));
                }
            }
        }

        private void Read()
        {
            if (Pipe.IsMessageComplete)
            {
                var buffer = new byte[4096];

                try
                {
                    // The buffer goes along as state so the callback can decode it.
                    Pipe.BeginRead(buffer, 0, buffer.Length, ReadCallback, buffer);
                }
                catch (InvalidOperationException)
                {
                    // Thrown when the pipe is not connected any more.
                    FireConnectionLost();
                }
            }
        }
    }
}

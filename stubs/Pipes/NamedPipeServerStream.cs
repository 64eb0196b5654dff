// Stand-in for the Windows named pipe server of System.IO.Pipes (see PipeStream.cs).
using System.Net;
using System.Net.Sockets;

namespace System.IO.Pipes
{
    public sealed class NamedPipeServerStream : PipeStream
    {
        private readonly string _pipeName;
        private TcpListener _listener;

        public NamedPipeServerStream(string pipeName, PipeDirection direction, int maxNumberOfServerInstances,
            PipeTransmissionMode transmissionMode, PipeOptions options, int inBufferSize, int outBufferSize,
            PipeSecurity pipeSecurity)
        {
            _pipeName = pipeName;
        }

        /// <summary>
        /// Listens on a free port, written to the pipe's port file, for one client.
        /// </summary>
        public IAsyncResult BeginWaitForConnection(AsyncCallback callback, object state)
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            File.WriteAllText(PortFile(_pipeName), ((IPEndPoint) _listener.LocalEndpoint).Port.ToString());
            return _listener.BeginAcceptTcpClient(callback, state);
        }

        public void EndWaitForConnection(IAsyncResult asyncResult)
        {
            try
            {
                SetConnection(_listener.EndAcceptTcpClient(asyncResult));
            }
            finally
            {
                _listener.Stop();
            }
        }

        /// <summary>
        /// Drops the connection.
        /// </summary>
        public void Disconnect()
        {
            Break();
        }

        protected override void Dispose(bool disposing)
        {
            // Closing a pipe that still waits for a client stops the wait.
            _listener?.Stop();
            base.Dispose(disposing);
        }
    }
}

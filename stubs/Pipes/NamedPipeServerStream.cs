// Stand-in for the Windows named pipe server of System.IO.Pipes (see PipeStream.cs).
using System.Net;
using System.Net.Sockets;

namespace System.IO.Pipes
{
    public sealed class NamedPipeServerStream : PipeStream
    {
        private readonly string _pipeName;

        public NamedPipeServerStream(string pipeName, PipeDirection direction, int maxNumberOfServerInstances,
            PipeTransmissionMode transmissionMode, PipeOptions options, int inBufferSize, int outBufferSize,
            PipeSecurity pipeSecurity)
        {
            _pipeName = pipeName;
        }

        /// <summary>
        /// Listens on a free port, written to the pipe's port file, until one client connects.
        /// </summary>
        public void WaitForConnection()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                File.WriteAllText(PortFile(_pipeName), ((IPEndPoint) listener.LocalEndpoint).Port.ToString());
                SetConnection(listener.AcceptTcpClient());
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// Drops the connection. As on Windows, a pipe that never connected throws; except while
        /// the process ends, when Mono aborts a thread waiting here, which Windows never does.
        /// </summary>
        public void Disconnect()
        {
            if (!HasConnected && !Environment.HasShutdownStarted)
            {
                throw new InvalidOperationException("Pipe hasn't been connected yet.");
            }
            Break();
        }
    }
}

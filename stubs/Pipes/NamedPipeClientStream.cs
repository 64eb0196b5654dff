// Stand-in for the Windows named pipe client of System.IO.Pipes (see PipeStream.cs).
using System.Net.Sockets;
using System.Threading;

namespace System.IO.Pipes
{
    public sealed class NamedPipeClientStream : PipeStream
    {
        private readonly string _pipeName;

        public NamedPipeClientStream(string serverName, string pipeName, PipeDirection direction, PipeOptions options)
        {
            _pipeName = pipeName;
        }

        /// <summary>
        /// Messages are always read whole; the mode is kept only.
        /// </summary>
        public PipeTransmissionMode ReadMode { get; set; }

        /// <summary>
        /// Waits until a server of the pipe accepts, trying again every 100 ms.
        /// </summary>
        public void Connect()
        {
            while (true)
            {
                try
                {
                    var port = int.Parse(File.ReadAllText(PortFile(_pipeName)));
                    SetConnection(new TcpClient("127.0.0.1", port));
                    return;
                }
                catch (Exception)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}

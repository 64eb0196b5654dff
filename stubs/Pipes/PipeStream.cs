// Stand-in for the Windows named pipes of System.IO.Pipes, which Mono on Linux has in byte mode
// only. A pipe is a TCP connection on 127.0.0.1 that keeps Windows' message mode: each Write is
// one message, sent as its length in four bytes and then its bytes.
using System.Net.Sockets;

namespace System.IO.Pipes
{
    /// <summary>
    /// One end of a pipe in message mode. A read returns at most the rest of the current message;
    /// once the other side closes, a read fails or the pipe is closed here, the pipe is broken.
    /// </summary>
    public abstract class PipeStream : Stream
    {
        private readonly object _writeLock = new object();
        private TcpClient _client;
        private NetworkStream _stream;
        private int _messageLeft;
        private bool _messageComplete = true;
        private volatile bool _broken;

        /// <summary>
        /// The file in the temporary folder that holds the port of the pipe's listening server.
        /// </summary>
        protected static string PortFile(string pipeName)
        {
            return Path.Combine(Path.GetTempPath(), pipeName);
        }

        protected void SetConnection(TcpClient client)
        {
            _client = client;
            _stream = client.GetStream();
        }

        public bool IsConnected => _client != null && !_broken;

        public bool IsMessageComplete
        {
            get
            {
                if (!IsConnected)
                {
                    throw new InvalidOperationException("Pipe is broken.");
                }
                return _messageComplete;
            }
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                if (_messageComplete)
                {
                    var header = new byte[4];
                    ReadExactly(header, 0, 4);
                    _messageLeft = BitConverter.ToInt32(header, 0);
                }

                var read = Math.Min(count, _messageLeft);
                ReadExactly(buffer, offset, read);
                _messageLeft -= read;
                _messageComplete = _messageLeft == 0;
                return read;
            }
            catch (Exception)
            {
                Break();
                return 0;
            }
        }

        private void ReadExactly(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                var read = _stream.Read(buffer, offset, count);
                if (read == 0)
                {
                    throw new EndOfStreamException();
                }
                offset += read;
                count -= read;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!IsConnected)
            {
                throw new IOException("Pipe is broken.");
            }

            var message = new byte[4 + count];
            BitConverter.GetBytes(count).CopyTo(message, 0);
            Array.Copy(buffer, offset, message, 4, count);
            try
            {
                lock (_writeLock)
                {
                    _stream.Write(message, 0, message.Length);
                }
            }
            catch (Exception e)
            {
                Break();
                throw new IOException("Pipe is broken.", e);
            }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Drops the connection and marks the pipe broken.
        /// </summary>
        protected void Break()
        {
            _broken = true;
            _client?.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Break();
            }
            base.Dispose(disposing);
        }
    }
}

/*
 * Sends and receives strings as UTF-16 bytes with a two-byte, high-byte-first length in front.
 */
using System.IO;
using System.Text;

namespace TransferController
{
    public class StreamString
    {
        private readonly Stream _ioStream;
        private readonly UnicodeEncoding _streamEncoding;

        public StreamString(Stream ioStream)
        {
            this._ioStream = ioStream;
            _streamEncoding = new UnicodeEncoding();
        }

        public string ReadString()
        {
            // Example: the bytes 0x01 and 0x2C give 1 × 256 + 44 = 300.
            var len = _ioStream.ReadByte() * 256;
            len += _ioStream.ReadByte();
            // Reads until the whole body has come, or the stream ends.
            var inBuffer = new BinaryReader(_ioStream).ReadBytes(len);

            return _streamEncoding.GetString(inBuffer);
        }

        public int WriteString(string outString)
        {
            var outBuffer = _streamEncoding.GetBytes(outString);
            var len = outBuffer.Length;

            // Bodies over 65535 bytes are cut to fit the two-byte length; the return value still
            // counts the full encoded length plus two.
            if (len > ushort.MaxValue)
            {
                len = ushort.MaxValue;
            }

            // Example: a length of 300 is written as 1, then 44.
            _ioStream.WriteByte((byte) (len / 256));
            _ioStream.WriteByte((byte) (len & 255));
            _ioStream.Write(outBuffer, 0, len);
            _ioStream.Flush();

            return outBuffer.Length + 2;
        }
    }
}

/*
 * Pipe name and commands shared by client and server.
 */
namespace TransferController
{
    public class PipeComUtil
    {
        public const string PipeName = "PrineriaEPGPipe";

        public enum PipeCommand
        {
            NotSet,
            Start,
            Stop
        }
    }
}

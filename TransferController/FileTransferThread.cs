/*
 * Base for the pipe and transfer workers: each instance owns one background thread that runs Run.
 * Setting ShouldRun to true starts that thread, setting it to false asks the Run loop to end, and
 * IsRunning reports whether the thread is still alive.
 */
using System.Threading;

namespace TransferController
{
    public abstract class FileTransferThread
    {
        private readonly Thread _thread;
        /// <summary>
        /// Guarded by the instance lock, because it is set from other threads while Run polls it.
        /// </summary>
        private bool _shouldRun;

        protected FileTransferThread()
        {
            // A background thread does not keep the process alive.
            _thread = new Thread(Run) { IsBackground = true };
        }

        protected abstract void Run();

        public bool IsRunning => _thread.IsAlive;

        public bool ShouldRun
        {
            get
            {
                lock (this)
                {
                    return _shouldRun;
                }
            }
            set
            {
                lock (this)
                {
                    _shouldRun = value;
                    if (_shouldRun)
                    {
                        // A Thread can be started only once, so a stopped worker is replaced
                        // rather than restarted.
                        _thread.Start();
                    }
                }
            }
        }
    }
}

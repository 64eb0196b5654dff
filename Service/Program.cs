using System.ServiceProcess;
using System.Windows.Forms;

namespace Service
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Runs as a service only; starting the executable directly does nothing useful.
            ServiceBase.Run(new ServiceBase[]
            {
                new Service()
            });
        }
    }
}

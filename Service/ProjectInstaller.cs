/*
 * Marked with RunInstaller so installer tools find it, and the constructor adds the
 * designer-defined service installers.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Service
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}

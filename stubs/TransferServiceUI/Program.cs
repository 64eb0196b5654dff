// Stand-in for the control application that the service starts and keeps alive (see ControlForm).
using System;
using System.Windows.Forms;

namespace TransferServiceUI
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new ControlForm());
        }
    }
}

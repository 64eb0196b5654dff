// Stand-in for the control application that the service starts and keeps alive: one form that
// lists the service's statuses, also on standard output, and sends its Start and Stop commands.
using System;
using System.Windows.Forms;
using TransferController;

namespace TransferServiceUI
{
    public class ControlForm : Form
    {
        private readonly ListBox _events = new ListBox { Dock = DockStyle.Fill };
        private FileTransferClient _client;

        public ControlForm()
        {
            Text = "Transfer service";

            var start = new Button { Text = "Start", Dock = DockStyle.Bottom };
            start.Click += (sender, e) => _client.CommandToSend = PipeComUtil.PipeCommand.Start;
            var stop = new Button { Text = "Stop", Dock = DockStyle.Bottom };
            stop.Click += (sender, e) => _client.CommandToSend = PipeComUtil.PipeCommand.Stop;

            Controls.Add(_events);
            Controls.Add(stop);
            Controls.Add(start);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _client = new FileTransferClient();
            _client.OnNewEvent += AddEvent;
            _client.ShouldRun = true;
        }

        private void AddEvent(string message, FileTransferRunner.StatusCode code, string exceptionMsg)
        {
            var line = code + " | " + message + " | " + exceptionMsg;
            Console.WriteLine(line);
            BeginInvoke((Action) (() => _events.Items.Add(line)));
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            _client.ShouldRun = false;
            base.OnFormClosing(e);
        }
    }
}

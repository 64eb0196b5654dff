using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;

using System.Security.Principal;

using System.Threading;
using TransferController;
using SharedUtil;

namespace Service
{
    public partial class Service : ServiceBase
    {
        private const string NAME_OF_UI_APPLICATION = "TransferServiceUI";

        private System.Threading.Timer _timer = null;
        private static FileTransferServer _server = null;

        public Service()
        {
            InitializeComponent();

            string eventLogTitle = "LogForPrineriaEPGTransfer";

            try
            {
                // Create the source, if it does not already exist.
                if (!EventLog.SourceExists(EVENT_LOG_SOURCE))
                {
                    //An event log source should not be created and immediately used.
                    //There is a latency time to enable the source, it should be created
                    //prior to executing the application that uses the source.
                    EventLog.CreateEventSource(EVENT_LOG_SOURCE, eventLogTitle);
                }

                // Create an EventLog instance and assign its source.
                eventLog.Source = EVENT_LOG_SOURCE;
            }
            catch (Exception) // When creating event source does not have permission. Run loger this way.
            {
                this.EventLog.Source = "Application";
            }

            // Without this flag, OnSessionChange is never called.
            this.CanHandleSessionChangeEvent = true;

            this.ServiceName = "Prineria EPG Transfer Service";
            ((System.ComponentModel.ISupportInitialize)(this.eventLog)).EndInit();
        }

        private void KeepUIAlive(Object o)
        {

            // Leaves at most one UI instance, so the timer never piles up copies.
            KillTransferServiceUI(true);
            // Safety so we don't start it before it has ben closed.
            Thread.Sleep(100);

            // The UI is started only when no instance survived the kill step.
            if (Process.GetProcessesByName(NAME_OF_UI_APPLICATION).Count() == 0)
            {
                this.StartUI();
            }
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            base.OnSessionChange(changeDescription);

            // The old server is told to stop, and this waits until it reports stopped. That way
            // two servers never run at the same time. The wait has no timeout.
            if (_server != null && _server.IsRunning)
            {
                _server.ShouldRun = false;

                KeepUIAlive(null);

                do
                {
                    Thread.Sleep(100);
                }
                while (_server.IsRunning);
            }
            else
            {
                KeepUIAlive(null);
                // Gives the UI restart a moment before the new server is created.
                Thread.Sleep(100);
            }

            // A fresh server is created on every session change, replacing the previous one.
            _server = new FileTransferServer(this.EventLog);
            _server.ShouldRun = true;
        }

        private void KillTransferServiceUI(bool keepOneAlive)
        {
            var uis = Process.GetProcessesByName(NAME_OF_UI_APPLICATION);
            foreach (var ui in uis)
            {
                // Kills every process except the last one returned, unless keepOneAlive is false,
                // in which case it kills them all.
                if (uis.Last() != ui || !keepOneAlive)
                {
                    ui.Kill();
                    EventLog.WriteEntry("Did kill UI process");
                }
            }
        }

        private void StartUI()
        {
            string uiPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, NAME_OF_UI_APPLICATION + ".exe");

            // The UI is launched in the signed-in user's session, not in the service's own
            // session.
            bool success = Win32_API_wrappers.ProcessAsCurrentUser.CreateUserProcess(this.EventLog, uiPath);

            this.EventLog.WriteEntry("Did start extern app with success: " + success);
        }

        /// <summary>
        /// Runs the start logic outside the service control manager, with no arguments.
        /// </summary>
        public void TestStart()
        {
            this.OnStart(null);
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // The timer first fires after 10000 ms, then every 10000 ms. The direct call below
                // covers the first ten seconds.
                _timer = new System.Threading.Timer(this.KeepUIAlive, null, 10000, 10000); 
                this.KeepUIAlive(null);

                this.EventLog.WriteEntry("Service will start");

                _server = new FileTransferServer(this.EventLog);
                _server.ShouldRun = true;

                this.EventLog.WriteEntry("Service did start");
            }
            catch (Exception e)
            {
                this.EventLog.WriteEntry("Service did NOT start. Reason:" + e.Message);
            }
        }

        protected override void OnStop()
        {
            try
            { 
                _server.ShouldRun = false;

                // Unlike the timer path, this closes every UI instance.
                KillTransferServiceUI(false);

                this.EventLog.WriteEntry("Service did stop");
            }
            catch (Exception e)
            {
                this.EventLog.WriteEntry("Service did NOT stop. Reason:" + e.Message);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

using System.ServiceProcess;

namespace Service
{
    partial class Service
    {
        private const string EVENT_LOG_SOURCE = "PrineriaService";

        private System.Windows.Forms.NotifyIcon notifyIcon;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Service));
            this.eventLog = new System.Diagnostics.EventLog();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.eventLog)).BeginInit();
            // 
            // notifyIcon 
            // 
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "Prineria EPG Transfer Service";
            //
            // Service
            //
            this.ServiceName = "PrineriaEPGTransferService";
            ((System.ComponentModel.ISupportInitialize)(this.eventLog)).EndInit();

        }

        #endregion
    }

    partial class Service 
    {
        // stuff for UI
        private System.Diagnostics.EventLog eventLog;
    }
}

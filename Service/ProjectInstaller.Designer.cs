namespace Service {
    partial class ProjectInstaller {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.PrineriaEPGTransferServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.PrineriaEPGTransferServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // PrineriaEPGTransferServiceProcessInstaller
            // 
            this.PrineriaEPGTransferServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.PrineriaEPGTransferServiceProcessInstaller.Password = null;
            this.PrineriaEPGTransferServiceProcessInstaller.Username = null;
            // 
            // PrineriaEPGTransferServiceInstaller
            // 
            this.PrineriaEPGTransferServiceInstaller.Description = "Prineria EPG transfer Service can transfer EPG data from an URL to a local folder";
            this.PrineriaEPGTransferServiceInstaller.DisplayName = "Prineria EPG transfer Service";
            this.PrineriaEPGTransferServiceInstaller.ServiceName = "PrineriaEPGTransferService";
            this.PrineriaEPGTransferServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.PrineriaEPGTransferServiceProcessInstaller,
            this.PrineriaEPGTransferServiceInstaller});
        }

        #endregion

        private System.ServiceProcess.ServiceProcessInstaller PrineriaEPGTransferServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller PrineriaEPGTransferServiceInstaller;
    }
}

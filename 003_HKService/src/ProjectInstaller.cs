/*
 * Registers one Windows service named PrireRia under the LocalSystem account, so that installer
 * tools can create its service entry.
 */
using System.ComponentModel;
using System.ServiceProcess; 
using System.Configuration.Install;

namespace HKService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;
        ServiceProcessInstaller PrireRiaProcessInstaller;
        ServiceInstaller PrireRiaInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// With LocalSystem the null username and password go unused, so installation asks for no
        /// credentials.
        /// </summary>
        private void InitializeComponent()
        {
            this.PrireRiaProcessInstaller = new ServiceProcessInstaller();
            this.PrireRiaInstaller = new ServiceInstaller();
            // 
            // PrireRiaProcessInstaller
            // 
            this.PrireRiaProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.PrireRiaProcessInstaller.Password = null;
            this.PrireRiaProcessInstaller.Username = null;
            // 
            // PrireRiaInstaller
            // 
            this.PrireRiaInstaller.Description = "PrireRia";
            this.PrireRiaInstaller.DisplayName = "PrireRia";
            this.PrireRiaInstaller.ServiceName = "PrireRia";
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[] {
            this.PrireRiaProcessInstaller,
            this.PrireRiaInstaller});

        }
    }
}

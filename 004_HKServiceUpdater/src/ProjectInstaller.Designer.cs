namespace HKServiceUpdater
{
    partial class ProjectInstaller
    {
        /// <summary> 
        /// Kræves af Windows-komponentdesigneren.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.ServiceProcess.ServiceProcessInstaller WellaVexHKServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller WellaVexHKServiceInstaller;

        /// <summary> 
        /// Ryd eventuelle ressourcer, der er i brug.
        /// </summary>
        /// <param name="disposing">sand, hvis administrerede ressourcer skal bortskaffes; ellers falsk.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Komponent Designer-genererede kode

        /// <summary> 
        /// Metoden til understøttelse af Designer - ændr ikke 
        /// indholdet af denne metode med kodeeditoren.
        /// </summary>
        private void InitializeComponent()
        {
            this.WellaVexHKServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.WellaVexHKServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // WellaVexHKServiceProcessInstaller
            // 
            this.WellaVexHKServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.WellaVexHKServiceProcessInstaller.Password = null;
            this.WellaVexHKServiceProcessInstaller.Username = null;
            // 
            // WellaVexHKServiceInstaller
            // 
            this.WellaVexHKServiceInstaller.Description = "WellaVexHKServiceUpdater";
            this.WellaVexHKServiceInstaller.DisplayName = "WellaVexHKServiceUpdater";
            this.WellaVexHKServiceInstaller.ServiceName = "WellaVexHKServiceUpdater";
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.WellaVexHKServiceProcessInstaller,
            this.WellaVexHKServiceInstaller});
        }

        #endregion
    }
}

/*
 * RunInstaller makes install tools run this class, and the constructor loads the designer-built
 * service installers.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace HKServiceUpdater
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

/*
 * Installer picked up through RunInstaller(true). Its constructor applies the designer-built
 * process and service installer settings.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace NetSchedulerService
{
    //Установщик.
    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}

/*
 * Installs the process as a service named Audio Recording Service under the LocalService account,
 * which needs no user name or password.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace AudioRecordingWinService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceInstaller serviceInstaller;
        private ServiceProcessInstaller serviceProcessInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.serviceInstaller = new ServiceInstaller();
            this.serviceProcessInstaller = new ServiceProcessInstaller();
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.Description = "Audio Recording Windows Service";
            this.serviceInstaller.DisplayName = "Audio Recording Service";
            this.serviceInstaller.ServiceName = "Audio Recording Service";
            // 
            // serviceProcessInstaller
            // 

            //setup as LocalService
            this.serviceProcessInstaller.Account = ServiceAccount.LocalService;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;

            // 
            // AudioRecordingWindowsService
            this.Installers.AddRange(new Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});
        }
    }
}

using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace DallaTor
{
    /// <summary>
    /// Installs DallaTor.exe as the DallaTorService Windows service (used by InstallHelper and -u)
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller { ServiceName = "DallaTorService", DisplayName = "DallaTor", StartType = ServiceStartMode.Automatic });
        }
    }
}

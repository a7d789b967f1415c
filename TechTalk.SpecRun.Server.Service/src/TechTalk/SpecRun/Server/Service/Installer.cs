/*
 * Registers the Windows service with the installer tooling. The constructor builds a process
 * installer that runs the service under the NetworkService account, and a service installer that
 * takes its name, display name and description from the Service constants and starts
 * automatically. Both are added to the Installers collection, which the install run works through.
 * Dispose releases the designer container.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace TechTalk.SpecRun.Server.Service
{
    /// <summary>
    /// Without RunInstaller(true), the install utility would not find and run this installer.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public Installer()
        {
            InitializeComponent();
            var processInstaller = new System.ServiceProcess.ServiceProcessInstaller
                {                    
                    Account = System.ServiceProcess.ServiceAccount.NetworkService
                };
            // ServiceName must equal the name that Service gives itself, so both use
            // Service.ShortName.
            var serviceInstaller = new System.ServiceProcess.ServiceInstaller
                {
                    ServiceName = Service.ShortName,
                    DisplayName = Service.LongName,
                    Description = Service.Description,
                    StartType = System.ServiceProcess.ServiceStartMode.Automatic
                };

            Installers.Add(serviceInstaller);            
            Installers.Add(processInstaller);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}

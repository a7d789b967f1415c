using System.ServiceProcess;

namespace TechTalk.SpecRun.Server.Service
{
    class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Blocks while the service control manager drives start and stop.
            ServiceBase.Run(new Service());
        }
    }
}

/*
 * Runs a ServerHost on localhost port 6365 as a stoppable Windows service named by ShortName.
 */
using System.ComponentModel;
using System.ServiceProcess;
namespace TechTalk.SpecRun.Server.Service
{
    partial class Service : System.ServiceProcess.ServiceBase
    {
		public const string ShortName = "SpecRun";
		public const string LongName = "TechTalk SpecRun";
        public const string Description = "SpecRun statistics host and adaptive test run service";

		/// <summary>
		/// Stays null until the first OnStart, and OnStop acts only when it is set.
		/// </summary>
		private ServerHost host;

        public Service()
        {
            InitializeComponent();
            CanStop = true;
			ServiceName = ShortName;
        }

        protected override void OnStart(string[] args)
        {
            // Closes and disposes any host left from an earlier start before the new one is
            // created.
            OnStop();
			host = new ServerHost("http://localhost:6365");
        }

        protected override void OnStop()
        {
			if (host != null)
			{
                host.Close();
                host.Dispose();
			}
        }
    }
}

/*
 * Loads the service assembly by name, creates its Service and Installer by reflection, and checks
 * that both use the same service name. It then calls OnStart and OnStop as the service host would,
 * and checks that the server on port 6365 answers while started and refuses after stopping.
 */
using System;
using System.Configuration.Install;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.ServiceProcess;
using TechTalk.SpecRun.Server;
using Xunit;

namespace Tests
{
    public class ServiceTests
    {
        [Fact]
        public void Service_serves_from_start_to_stop()
        {
            DatabaseInitializer.InitDatabase();
            var assembly = Assembly.Load("TechTalk.SpecRun.Server.Service");
            var service = (ServiceBase)Activator.CreateInstance(assembly.GetType("TechTalk.SpecRun.Server.Service.Service"));
            var installer = (Installer)Activator.CreateInstance(assembly.GetType("TechTalk.SpecRun.Server.Service.Installer"));
            // Runs under the name that the installer registers.
            Assert.Equal(installer.Installers.OfType<ServiceInstaller>().Single().ServiceName, service.ServiceName);

            // Called as the service host calls them.
            Call(service, "OnStart", new object[] { new string[0] });
            try
            {
                // One registered run yields the three test items of RunJson.
                Assert.Equal(3, Programs.RegisterRunAndRead("http://localhost:6365").Length);
            }
            finally
            {
                // Stops the service even when the assertion fails, so the port is freed.
                Call(service, "OnStop");
            }

            // A refused connection surfaces as AggregateException from the blocking Result.
            Assert.Throws<AggregateException>(() => Programs.Http(HttpMethod.Get, "http://localhost:6365/read/"));
        }

        private static void Call(ServiceBase service, string name, params object[] args)
        {
            // OnStart and OnStop are protected virtual methods of ServiceBase, so invoking them
            // through ServiceBase runs the service's overrides.
            typeof(ServiceBase).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }
    }
}

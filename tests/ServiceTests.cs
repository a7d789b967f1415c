using System;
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
            var service = (ServiceBase)Activator.CreateInstance(Assembly.Load("TechTalk.SpecRun.Server.Service").GetType("TechTalk.SpecRun.Server.Service.Service"));

            // Called as the service host calls them.
            Call(service, "OnStart", new object[] { new string[0] });
            try
            {
                Assert.Equal(3, Programs.RegisterRunAndRead("http://localhost:6365").Length);
            }
            finally
            {
                Call(service, "OnStop");
            }

            Assert.Throws<AggregateException>(() => Programs.Http(HttpMethod.Get, "http://localhost:6365/read/"));
        }

        private static void Call(ServiceBase service, string name, params object[] args)
        {
            typeof(ServiceBase).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }
    }
}

/*
 * Opens the read-model data service at the server URL plus /read. Close shuts it down gracefully,
 * and Dispose aborts it only if Close has not already run.
 */
using System.Data.Services;
using System;
using Microsoft.ApplicationServer.Http;

namespace TechTalk.SpecRun.Server
{
    public class ReadModelHost : IServiceHost
    {
        private DataServiceHost readModelServiceHost;

        public ReadModelHost(string serverUrl)
        {
            readModelServiceHost = new DataServiceHost(typeof(ReadModelDataService),
                                                       new[] { new Uri(serverUrl.TrimEnd('/') + "/read") });
            readModelServiceHost.Open();
        }

        #region IServiceHost Members

        public void Close()
        {
            readModelServiceHost.Close();
            readModelServiceHost = null;
        }


        public void Dispose()
        {
            if (readModelServiceHost != null)
            {
                readModelServiceHost.Abort();
                readModelServiceHost = null;
            }
        }

        #endregion
    }
}

/*
 * Runs both server endpoints on one base URL: the command service host and then the read-model
 * host. If the read-model host fails, the command host that is already open is disposed and the
 * error is rethrown. Close shuts both down gracefully and Dispose releases both; Program calls
 * Close and then Dispose through its using block. Only the second constructor takes a trace
 * writer, which gets start, close and dispose messages.
 */
using System;
using System.IO;
using TechTalk.SpecRun.Server.Model.Domain;
using Microsoft.ApplicationServer.Http;
using TechTalk.SpecRun.Server.Model.ReadModel;
using TechTalk.SpecRun.Server.Model.Denormalizers;
using TechTalk.SpecRun.Server.CommandServiceHosting;

namespace TechTalk.SpecRun.Server
{
    public class ServerHost : IServiceHost
    {
        private readonly TextWriter trace;
        private readonly CommandServiceHost commandServiceHost;
        private readonly ReadModelHost readModelHost;

        public CommandServiceHost CommandServiceHost
        {
            get
            {
                return commandServiceHost;
            }
        }

        public ReadModelHost ReadModelHost
        {
            get
            {
                return readModelHost;
            }
        }

        /// <summary>
        /// This constructor keeps no trace writer, so this instance writes no trace messages.
        /// </summary>
        public ServerHost(string serverUrl = "http://localhost:6365")
        {
            commandServiceHost = new CommandServiceHosting.CommandServiceHost(serverUrl);
            try
            {
                readModelHost = new ReadModelHost(serverUrl);
            }
            catch
            {
                // Frees the command host's endpoint, so that a later start can take it.
                commandServiceHost.Dispose();
                throw;
            }
        }


        public ServerHost(string serverUrl, TextWriter trace)
        {
            this.trace = trace;

            // The same trace writer is passed on to the command host.
            commandServiceHost = new CommandServiceHosting.CommandServiceHost(serverUrl, trace);
            try
            {
                readModelHost = new ReadModelHost(serverUrl);
            }
            catch
            {
                // Frees the command host's endpoint, so that a later start can take it.
                commandServiceHost.Dispose();
                throw;
            }
            if (trace != null)
            {
                trace.WriteLine("Server started");
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Disposes the command host first, then the read-model host; after Close, the
            // read-model host's Dispose does nothing.
            commandServiceHost.Dispose();
            readModelHost.Dispose();
            if (trace != null)
            {
                trace.WriteLine("Server disposed");
            }
        }

        #endregion

        #region IServiceHost Members


        public void Close()
        {
            commandServiceHost.Close();
            readModelHost.Close();
            if (trace != null)
            {
                trace.WriteLine("Server closed");
            }
        }

        #endregion
    }
}

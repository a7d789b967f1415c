/*
 * Resource factory that builds a new service object through its parameterless constructor and
 * disposes it on release if it implements IDisposable; the caching factory and HttpWebService fall
 * back to it.
 */
using System;
using System.Net.Http;
using System.ServiceModel;
using Microsoft.ApplicationServer.Http;
using Microsoft.ApplicationServer.Http.Dispatcher;
using Microsoft.ApplicationServer.Http.Description;
using IResourceFactory = Microsoft.ApplicationServer.Http.Description.IResourceFactory;

namespace Microsoft.ApplicationServer.Http
{
    class ActivatorResourceFactory : IResourceFactory
    {
        #region IResourceFactory Members

        public object GetInstance(Type serviceType, InstanceContext instanceContext, HttpRequestMessage request)
        {
            // serviceType needs a public parameterless constructor; the context and request are
            // ignored.
            return Activator.CreateInstance(serviceType);
        }

        public void ReleaseInstance(InstanceContext instanceContext, object service)
        {
            if (service is IDisposable)
            {
                ((IDisposable)service).Dispose();
            }
        }

        #endregion

    }
}

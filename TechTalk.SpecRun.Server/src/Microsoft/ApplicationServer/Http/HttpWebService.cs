/*
 * Hosts a service class as an HTTP endpoint on an HttpServiceHost and keeps it open until
 * disposal. The static Create helper and both public constructors lead to one private constructor,
 * which picks a resource factory, builds the host for the resource address, lifts the message size
 * limits and opens the host. SingletonResourceFactory gives one supplied instance to every call,
 * CachingResourceFactory keeps one instance per type, and SafeHostDisposer opens a plain
 * ServiceHost and closes it only while it is still open.
 */
using System;
using System.IO;
using System.Net.Http;
using System.ServiceModel;
using System.ServiceModel.Description;
using Microsoft.ApplicationServer.Http;
using Microsoft.ApplicationServer.Http.Activation;
using Microsoft.ApplicationServer.Http.Dispatcher;
using Microsoft.ApplicationServer.Http.Description;
using Newtonsoft.Json;

namespace Microsoft.ApplicationServer.Http
{
    static class HttpWebService
    {
        public static HttpWebService<TService> Create<TService>(TService serviceInstance, string serviceBaseUrl, string serviceResourcePath, IHttpHostConfigurationBuilder serviceConfiguration = null) where TService : class
        {
            return new HttpWebService<TService>(serviceBaseUrl, serviceResourcePath, serviceConfiguration, serviceInstance);
        }
    }

    class HttpWebService<TService> : IDisposable where TService : class
    {
        private HttpServiceHost serviceHost;
        private readonly Uri serviceUri;

        public HttpWebService(string serviceBaseUrl, string serviceResourcePath, bool cacheServiceInstance, IHttpHostConfigurationBuilder serviceConfiguration = null)
            : this(serviceBaseUrl, serviceResourcePath, cacheServiceInstance, serviceConfiguration, default(TService))
        {
        }

        public HttpWebService(string serviceBaseUrl, string serviceResourcePath, IHttpHostConfigurationBuilder serviceConfiguration = null, TService serviceInstance = null)
            : this(serviceBaseUrl, serviceResourcePath, false, serviceConfiguration, serviceInstance)
        {
        }

        /// <summary>
        /// A supplied instance takes priority over cacheServiceInstance; with neither, the
        /// configuration keeps whatever factory it already has.
        /// </summary>
        private HttpWebService(string serviceBaseUrl, string serviceResourcePath, bool cacheServiceInstance, IHttpHostConfigurationBuilder serviceConfiguration, TService serviceInstance)
        {
            BaseUri = new Uri(serviceBaseUrl);
            serviceUri = new Uri(new Uri(serviceBaseUrl), serviceResourcePath);

            if (serviceConfiguration == null)
            {
                serviceConfiguration = HttpHostConfiguration.Create();
            }

            if (serviceInstance != null)
            {
                serviceConfiguration.SetResourceFactory(new SingletonResourceFactory(serviceInstance));
            }
            else if (cacheServiceInstance)
            {
                // Wraps the configuration's InstanceFactory, or a new ActivatorResourceFactory
                // when that is null, so each service type is built only once.
                serviceConfiguration.SetResourceFactory(new CachingResourceFactory(serviceConfiguration.Configuration.InstanceFactory ?? new ActivatorResourceFactory()));
            }

            serviceHost = new HttpConfigurableServiceHost(typeof(TService), serviceConfiguration, new Uri[] { serviceUri });

            // This runs before Open because binding settings changed after a WCF host has opened
            // do not take effect.
            SetMessageSizeUnlimited(serviceHost);

            serviceHost.Open();
        }

        /// <summary>
        /// Only endpoints whose binding is an HttpBinding are changed; other endpoints keep their
        /// defaults.
        /// </summary>
        private void SetMessageSizeUnlimited(HttpServiceHost host)
        {
            foreach (var endpoint in host.Description.Endpoints)
            {
                var httpBinding = endpoint.Binding as HttpBinding;
                if (httpBinding != null)
                {
                    httpBinding.MaxReceivedMessageSize = Int32.MaxValue;
                    httpBinding.MaxBufferPoolSize = Int32.MaxValue;
                    httpBinding.MaxBufferSize = Int32.MaxValue;
                }
            }
        }

        public Uri BaseUri { get; private set; } 

        /// <summary>
        /// Relies on id.ToString(), so a null id throws here.
        /// </summary>
        public Uri Uri(object id)
        {
            return Uri(id.ToString());
        }

        public Uri Uri(string relativeUri)
        {
            return new Uri(serviceUri + @"/" + relativeUri);
        }

        public void Dispose()
        {
            serviceHost.Close();
        }
    }

    class SafeHostDisposer : IDisposable
    {
        ServiceHost host;

        public SafeHostDisposer(ServiceHost host)
        {
            this.host = host;
            if (this.host.State != CommunicationState.Opened)
            {
                this.host.Open(); // begin listening for incoming messages
            }
        }

        public void Dispose()
        {
            if (host.State == CommunicationState.Opened)
            {   // good policy: if state is not opened (e.g. faulted), don't call Close
                host.Close();
            }
        }
    }

    /// <summary>
    /// Every call gets the one object passed in, and ReleaseInstance does nothing, so the host
    /// never disposes that object.
    /// </summary>
    class SingletonResourceFactory : IResourceFactory
    {
        private object serviceInstance;

        public SingletonResourceFactory(object serviceInstance)
        {
            this.serviceInstance = serviceInstance;
        }

        #region IResourceFactory Members

        public object GetInstance(Type serviceType, InstanceContext instanceContext, HttpRequestMessage request)
        {
            return serviceInstance;
        }

        public void ReleaseInstance(InstanceContext instanceContext, object service)
        {
        }

        #endregion

    }
}

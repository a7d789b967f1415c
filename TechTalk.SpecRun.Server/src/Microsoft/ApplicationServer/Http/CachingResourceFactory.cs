/*
 * Resource factory that asks an inner factory once per service type and then returns that same
 * object for every later request; with no inner factory it uses ActivatorResourceFactory.
 */
using System;
using System.Net.Http;
using System.ServiceModel;
using System.Collections.Concurrent;
using Microsoft.ApplicationServer.Http.Description;

namespace Microsoft.ApplicationServer.Http
{
    class CachingResourceFactory : IResourceFactory
    {
        private IResourceFactory originalFactory;
        private ConcurrentDictionary<Type, object> cachedTypes = new ConcurrentDictionary<Type, object>();

        public CachingResourceFactory(IResourceFactory originalFactory = null)
        {
            this.originalFactory = originalFactory ?? new ActivatorResourceFactory();
        }

        public object GetInstance(Type serviceType, InstanceContext instanceContext, HttpRequestMessage request)
        {
            // The first request for a type fixes the instance; concurrent first calls may run the
            // inner factory more than once, but only one result is stored.
            return
                cachedTypes.GetOrAdd(serviceType,
                                     (type) => originalFactory.GetInstance(serviceType, instanceContext, request));
        }

        /// <summary>
        /// Cached instances are never released or disposed here, so they live as long as this
        /// factory.
        /// </summary>
        public void ReleaseInstance(InstanceContext instanceContext, object service)
        {
        }
    }
}

// Stand-in for the HTTP hosting library (Microsoft.ApplicationServer.Http), which is not served:
// serves the [WebInvoke] operations of a service's [ServiceContract] on HttpListener, with the
// instance from the configured resource factory and the body read and written by the first
// formatter that takes the type and the content type.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using Microsoft.ApplicationServer.Http.Description;
using Microsoft.ApplicationServer.Http.Dispatcher;

namespace Microsoft.ApplicationServer.Http.Description
{
    public interface IResourceFactory
    {
        object GetInstance(Type serviceType, InstanceContext instanceContext, HttpRequestMessage request);
        void ReleaseInstance(InstanceContext instanceContext, object service);
    }

    public interface IHttpHostConfigurationBuilder
    {
        HttpHostConfiguration Configuration { get; }
        IHttpHostConfigurationBuilder SetResourceFactory(IResourceFactory factory);
    }
}

namespace Microsoft.ApplicationServer.Http.Dispatcher
{
    public class HttpOperationHandlerFactory
    {
        public MediaTypeFormatterCollection Formatters { get; } = new MediaTypeFormatterCollection();
    }
}

namespace Microsoft.ApplicationServer.Http
{
    /// <summary>
    /// Without a resource factory, each request gets a new instance of the service type.
    /// </summary>
    public class HttpHostConfiguration : IHttpHostConfigurationBuilder
    {
        public static IHttpHostConfigurationBuilder Create()
        {
            return new HttpHostConfiguration();
        }

        public HttpHostConfiguration Configuration => this;

        public HttpOperationHandlerFactory OperationHandlerFactory { get; } = new HttpOperationHandlerFactory();

        public IResourceFactory InstanceFactory { get; private set; }

        public IHttpHostConfigurationBuilder SetResourceFactory(IResourceFactory factory)
        {
            InstanceFactory = factory;
            return this;
        }
    }

    public class HttpBinding : WebHttpBinding
    {
    }

    public class HttpServiceHost
    {
        private readonly Type serviceType;
        private readonly HttpHostConfiguration configuration;
        private readonly Uri baseAddress;
        private Listener listener;

        public HttpServiceHost(Type serviceType, IHttpHostConfigurationBuilder builder, params Uri[] baseAddresses)
        {
            this.serviceType = serviceType;
            configuration = builder.Configuration;
            // Only the first base address is served in this stub, while a WCF host listens on each
            // one.
            baseAddress = baseAddresses[0];
            Description = new ServiceDescription
            {
                Endpoints = { new ServiceEndpoint(new ContractDescription(serviceType.Name), new HttpBinding(), new EndpointAddress(baseAddress)) }
            };
        }

        public ServiceDescription Description { get; }

        public void Open()
        {
            listener = new Listener(baseAddress, Serve);
        }

        public void Close()
        {
            listener.Close();
        }

        private void Serve(HttpListenerContext context, string path)
        {
            // Only [WebInvoke] operations are found here, and their template is compared as plain
            // text, so [WebGet] operations and templates with {variables}, which WCF serves,
            // answer 404 in this stub.
            var operation = serviceType.GetInterfaces().Where(i => i.IsDefined(typeof(ServiceContractAttribute))).SelectMany(i => i.GetMethods())
                .FirstOrDefault(m => m.GetCustomAttribute<WebInvokeAttribute>() is WebInvokeAttribute invoke && invoke.Method == context.Request.HttpMethod
                                     && string.Equals(invoke.UriTemplate, path, StringComparison.OrdinalIgnoreCase));
            if (operation == null)
            {
                context.Response.StatusCode = 404;
                return;
            }

            var factory = configuration.InstanceFactory;
            // In this stub the factory gets a null instance context and a request that holds only
            // the method and the URI; the library hands over the call's instance context.
            var service = factory != null
                ? factory.GetInstance(serviceType, null, new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url))
                : Activator.CreateInstance(serviceType);
            try
            {
                var formatters = configuration.OperationHandlerFactory.Formatters;
                var body = new StreamContent(context.Request.InputStream);
                var mediaType = body.Headers.ContentType = MediaTypeHeaderValue.Parse(context.Request.ContentType);
                var result = operation.Invoke(service, operation.GetParameters().Select(p => body.ReadAsAsync(p.ParameterType, formatters).Result).ToArray());
                context.Response.ContentType = mediaType.ToString();
                new ObjectContent(operation.ReturnType, result, formatters.FindWriter(operation.ReturnType, mediaType), mediaType).CopyToAsync(context.Response.OutputStream).Wait();
            }
            finally
            {
                factory?.ReleaseInstance(null, service);
            }
        }
    }
}

namespace Microsoft.ApplicationServer.Http.Activation
{
    public class HttpConfigurableServiceHost : HttpServiceHost
    {
        public HttpConfigurableServiceHost(Type serviceType, IHttpHostConfigurationBuilder builder, params Uri[] baseAddresses)
            : base(serviceType, builder, baseAddresses)
        {
        }
    }
}

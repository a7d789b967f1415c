// Stand-in for the WCF Data Services server (System.Data.Services), whose Mono build is an empty
// skeleton: answers GET on the root with the entity sets that may be read, and GET on a set with
// its entities, as JSON on HttpListener; refuses every write.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Services.Common;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace System.Data.Services.Common
{
    public enum DataServiceProtocolVersion
    {
        V1,
        V2
    }
}

namespace System.Data.Services
{
    public enum EntitySetRights
    {
        None,
        AllRead
    }

    public enum ServiceOperationRights
    {
        None,
        AllRead
    }

    public class DataServiceBehavior
    {
        public DataServiceProtocolVersion MaxProtocolVersion { get; set; }
    }

    public class DataServiceConfiguration
    {
        private readonly Dictionary<string, EntitySetRights> entitySetRights = new Dictionary<string, EntitySetRights>();

        public DataServiceBehavior DataServiceBehavior { get; } = new DataServiceBehavior();

        public bool UseVerboseErrors { get; set; }

        public void SetEntitySetAccessRule(string name, EntitySetRights rights)
        {
            entitySetRights[name] = rights;
        }

        /// <summary>
        /// Does nothing: this stand-in serves no service operations.
        /// </summary>
        public void SetServiceOperationAccessRule(string name, ServiceOperationRights rights)
        {
        }

        internal EntitySetRights RightsOf(string name)
        {
            return entitySetRights.TryGetValue(name, out var rights) || entitySetRights.TryGetValue("*", out rights) ? rights : EntitySetRights.None;
        }
    }

    public class DataServiceException : Exception
    {
        public DataServiceException(int statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    interface IDataService
    {
        object CreateSource();
    }

    public class DataService<T> : IDataService
    {
        protected virtual T CreateDataSource()
        {
            return Activator.CreateInstance<T>();
        }

        object IDataService.CreateSource()
        {
            return CreateDataSource();
        }
    }

    public class DataServiceHost
    {
        // InitializeService runs once for each service type.
        private static readonly ConcurrentDictionary<Type, DataServiceConfiguration> configurations = new ConcurrentDictionary<Type, DataServiceConfiguration>();
        private readonly Type serviceType;
        private readonly Uri baseAddress;
        private Listener listener;

        public DataServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            this.serviceType = serviceType;
            // Only the first base address is served in this stub; a WCF service host listens on
            // each one.
            baseAddress = baseAddresses[0];
        }

        public void Open()
        {
            listener = new Listener(baseAddress, Serve);
        }

        public void Close()
        {
            listener.Close();
        }

        /// <summary>
        /// Same as Close in this stub; in WCF, Abort skips the graceful close.
        /// </summary>
        public void Abort()
        {
            listener.Close();
        }

        private void Serve(HttpListenerContext context, string path)
        {
            var configuration = configurations.GetOrAdd(serviceType, type =>
            {
                var created = new DataServiceConfiguration();
                type.GetMethod("InitializeService").Invoke(null, new object[] { created });
                return created;
            });
            context.Response.AddHeader("DataServiceVersion", (int)configuration.DataServiceBehavior.MaxProtocolVersion + 1 + ".0;");
            context.Response.ContentType = "application/json";
            object answer;
            try
            {
                answer = new { d = Read() };
            }
            catch (Exception exception)
            {
                var refused = exception as DataServiceException;
                context.Response.StatusCode = refused?.StatusCode ?? 500;
                answer = new { error = new { message = refused != null || configuration.UseVerboseErrors ? exception.Message : "An error occurred while processing this request." } };
            }
            using (var writer = new StreamWriter(context.Response.OutputStream))
            {
                writer.Write(JsonConvert.SerializeObject(answer));
            }

            object Read()
            {
                if (context.Request.HttpMethod != "GET")
                {
                    throw new DataServiceException(405, "The data service is read-only.");
                }
                var source = ((IDataService)Activator.CreateInstance(serviceType)).CreateSource();
                try
                {
                    var sets = source.GetType().GetProperties().Where(p => typeof(IQueryable).IsAssignableFrom(p.PropertyType));
                    if (path == "")
                    {
                        return new { EntitySets = sets.Where(p => configuration.RightsOf(p.Name) == EntitySetRights.AllRead).Select(p => p.Name) };
                    }
                    // Only a bare set name matches in this stub: a key such as TestItems(1) gives
                    // 404, and query options such as $top are ignored, where WCF Data Services
                    // serves both.
                    var set = sets.FirstOrDefault(p => p.Name == path) ?? throw new DataServiceException(404, "Resource not found for the segment '" + path + "'.");
                    if (configuration.RightsOf(set.Name) != EntitySetRights.AllRead)
                    {
                        throw new DataServiceException(403, "Forbidden");
                    }
                    // Sets are written as a bare array under d, even for V2, where WCF Data
                    // Services wraps them in results.
                    return ((IEnumerable)set.GetValue(source)).Cast<object>().ToList();
                }
                finally
                {
                    (source as IDisposable)?.Dispose();
                }
            }
        }
    }
}

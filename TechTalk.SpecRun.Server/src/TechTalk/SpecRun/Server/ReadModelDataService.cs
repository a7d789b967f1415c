/*
 * Read-only OData service over the read-model context, opened by ReadModelHost.
 */
using System.Data.Services;
using TechTalk.SpecRun.Server.Model.ReadModel;
using System.Data.Services.Common;

namespace TechTalk.SpecRun.Server
{
    public class ReadModelDataService : DataService<ReadModelDbContext>
    {
        public static void InitializeService(DataServiceConfiguration config)
        {
            // The * pattern gives read rights to every entity set and service operation, so
            // nothing can be written through this service.
            config.SetEntitySetAccessRule("*", EntitySetRights.AllRead);
            config.SetServiceOperationAccessRule("*", ServiceOperationRights.AllRead);
            config.DataServiceBehavior.MaxProtocolVersion = DataServiceProtocolVersion.V2;
            config.UseVerboseErrors = true;
        }

        protected override ReadModelDbContext CreateDataSource()
        {
            // Each data-service request gets a new context; proxy creation is off so entities are
            // returned as their own types, not as generated proxy subclasses.
            var dbContext = new ReadModelDbContext();
            dbContext.Configuration.ProxyCreationEnabled = false;
            return dbContext;
        }
    }
}

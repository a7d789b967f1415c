/*
 * Sets up the Ncqrs environment for the server. A Windsor container is filled with the dynamic
 * snapshot facility, a snapshotting policy, the command service, an in-process event bus, the SQL
 * Server event store and a command enumerator. The container is then handed to NcqrsEnvironment.
 * The buffer passed to BootUp is the one that receives every published event, so anything reading
 * that buffer sees those events.
 */
using Castle.MicroKernel.Facilities;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Ncqrs;
using Ncqrs.Commanding;
using Ncqrs.Commanding.CommandExecution.Mapping.Attributes;
using Ncqrs.Commanding.ServiceModel;
using Ncqrs.CommandService.Infrastructure;
using Ncqrs.Config.Windsor;
using Ncqrs.Eventing.Sourcing.Snapshotting;
using Ncqrs.Eventing.Sourcing.Snapshotting.DynamicSnapshot;
using Ncqrs.Eventing.Storage;
using Ncqrs.Eventing.Storage.SQL;
using Ncqrs.Eventing.ServiceModel.Bus;
using Ncqrs.EventBus;
using TechTalk.SpecRun.Server.Model.Commands;
using TechTalk.SpecRun.Server.Model.Domain;

namespace TechTalk.SpecRun.Server.CommandServiceHosting
{
    static public class BootStrapper
    {
        static public void BootUp(InMemoryBufferedBrowsableElementStore buffer)
        {
            IEventStore eventStore = new MsSqlServerEventStore(CommandServiceHost.GetConnectionString());
            var sessionContainer = new WindsorContainer();
            
            var assemblyWithEvents = typeof (TestRunResult).Assembly;
            // Dynamic snapshots cover the assembly that holds TestRunResult, and TestRunResult
            // itself is registered as snapshotable below.
            sessionContainer.AddFacility("ncqrs.ds", new DynamicSnapshotFacility(assemblyWithEvents, false));
            sessionContainer.Register(Component.For<ISnapshottingPolicy>().ImplementedBy<SimpleSnapshottingPolicy>(),

                                      Component.For<Ncqrs.Commanding.ServiceModel.ICommandService>().Instance(InitializeCommandService()),
                                      Component.For<IEventBus>().Instance(InitializeEventBus(buffer)),
                                      Component.For<IEventStore>().Forward<ISnapshotStore>().Instance(eventStore),
                                      Component.For<IKnownCommandsEnumerator>().Instance(new AllCommandsInAppDomainEnumerator()),
                                      Component.For<TestRunResult>().AsSnapshotable<TestRunResult>()
                                    );

            // This runs after all registrations, so Ncqrs resolves its services from the filled
            // container.
            NcqrsEnvironment.Configure(new WindsorConfiguration(sessionContainer));
        }


        static private Ncqrs.Commanding.ServiceModel.ICommandService InitializeCommandService()
        {
            var assemblyWithCommandHandlers = typeof (TechTalk.SpecRun.Server.Model.Commands.RegisterTestRunResultCqrsCommand).Assembly;

            var commandService = new Ncqrs.Commanding.ServiceModel.CommandService();
            // Executors are found only in the assembly that holds
            // RegisterTestRunResultCqrsCommand.
            commandService.RegisterExecutorsInAssembly(assemblyWithCommandHandlers);
            commandService.AddInterceptor(new ThrowOnExceptionInterceptor());

            return commandService;
        }

        static private IEventBus InitializeEventBus(InMemoryBufferedBrowsableElementStore buffer)
        {
            var eventBus = new InProcessEventBus();

            // catch all for InMemoryBufferedEventHandler
            eventBus.RegisterHandler<object>(new InMemoryBufferedEventHandler(buffer));

            return eventBus;
        }

    }
}

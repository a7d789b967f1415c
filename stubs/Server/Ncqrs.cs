// Stand-in for Ncqrs, which is not served: commands mapped to aggregate roots, events stored in
// MariaDB and published in process, and the pipeline that hands every stored event on once and in
// order. DynamicSnapshotFacility, SimpleSnapshottingPolicy, AsSnapshotable, ISnapshottingPolicy,
// IKnownCommandsEnumerator and AllCommandsInAppDomainEnumerator are only registered, never called:
// they are plain stand-ins that do nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Transactions;
using Castle.MicroKernel.Facilities;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using MySql.Data.MySqlClient;
using Ncqrs.Commanding;
using Ncqrs.Commanding.CommandExecution.Mapping.Attributes;
using Ncqrs.Commanding.ServiceModel;
using Ncqrs.Domain;
using Ncqrs.Eventing.ServiceModel.Bus;
using Ncqrs.Eventing.Sourcing;
using Ncqrs.Eventing.Storage;
using Newtonsoft.Json;

namespace Ncqrs
{
    public interface IEnvironmentConfiguration
    {
        T Get<T>() where T : class;
    }

    public static class NcqrsEnvironment
    {
        private static IEnvironmentConfiguration configuration;

        public static void Configure(IEnvironmentConfiguration source)
        {
            configuration = source;
        }

        public static T Get<T>() where T : class
        {
            return configuration.Get<T>();
        }
    }
}

namespace Ncqrs.Config.Windsor
{
    public class WindsorConfiguration : IEnvironmentConfiguration
    {
        private readonly IWindsorContainer container;

        public WindsorConfiguration(IWindsorContainer container)
        {
            this.container = container;
        }

        public T Get<T>() where T : class
        {
            return container.Resolve<T>();
        }
    }
}

namespace Ncqrs.Commanding
{
    public interface ICommand
    {
    }
}

namespace Ncqrs.Commanding.CommandExecution.Mapping.Attributes
{
    /// <summary>
    /// The command's properties are handed to the constructor's parameters of the same name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MapsToAggregateRootConstructorAttribute : Attribute
    {
        public MapsToAggregateRootConstructorAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }
}

namespace Ncqrs.Commanding.ServiceModel
{
    public interface ICommandService
    {
        void Execute(ICommand command);
    }

    public interface ICommandServiceInterceptor
    {
        void OnException(ICommand command, Exception exception);
    }

    public class CommandService : ICommandService
    {
        // Events are stored and published one command at a time, so they are published in the
        // order of the store.
        private static readonly object storing = new object();
        private readonly HashSet<Type> commandTypes = new HashSet<Type>();
        private readonly List<ICommandServiceInterceptor> interceptors = new List<ICommandServiceInterceptor>();

        public void RegisterExecutorsInAssembly(Assembly assembly)
        {
            commandTypes.UnionWith(assembly.GetTypes().Where(t => t.IsDefined(typeof(MapsToAggregateRootConstructorAttribute))));
        }

        public void AddInterceptor(ICommandServiceInterceptor interceptor)
        {
            interceptors.Add(interceptor);
        }

        /// <summary>
        /// An exception of the execution goes to the interceptors, and is dropped when none throws.
        /// </summary>
        public void Execute(ICommand command)
        {
            try
            {
                var commandType = command.GetType();
                if (!commandTypes.Contains(commandType))
                {
                    throw new InvalidOperationException("No executor is registered for " + commandType);
                }
                var properties = commandType.GetProperties().ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
                var constructor = commandType.GetCustomAttribute<MapsToAggregateRootConstructorAttribute>().Type.GetConstructors()
                    .First(c => c.GetParameters().All(p => properties.ContainsKey(p.Name)));
                var root = (AggregateRoot)constructor.Invoke(constructor.GetParameters().Select(p => properties[p.Name].GetValue(command)).ToArray());
                lock (storing)
                {
                    NcqrsEnvironment.Get<IEventStore>().Store(root.GetUncommittedEvents());
                    foreach (var evnt in root.GetUncommittedEvents())
                    {
                        NcqrsEnvironment.Get<IEventBus>().Publish(evnt);
                    }
                }
            }
            catch (Exception exception)
            {
                var cause = (exception as TargetInvocationException)?.InnerException ?? exception;
                interceptors.ForEach(i => i.OnException(command, cause));
            }
        }
    }
}

namespace Ncqrs.CommandService.Infrastructure
{
    public class ThrowOnExceptionInterceptor : ICommandServiceInterceptor
    {
        public void OnException(ICommand command, Exception exception)
        {
            ExceptionDispatchInfo.Capture(exception).Throw();
        }
    }

    public interface IKnownCommandsEnumerator
    {
    }

    public class AllCommandsInAppDomainEnumerator : IKnownCommandsEnumerator
    {
    }
}

namespace Ncqrs.Eventing.Sourcing
{
    public abstract class SourcedEvent
    {
        public Guid EventIdentifier { get; set; } = Guid.NewGuid();

        public Guid EventSourceId { get; set; }

        public long EventSequence { get; set; }

        /// <summary>
        /// The place of the event in the event store, given when it is stored.
        /// </summary>
        internal long Position { get; set; }
    }
}

namespace Ncqrs.Domain
{
    public abstract class AggregateRoot
    {
        private readonly List<SourcedEvent> uncommittedEvents = new List<SourcedEvent>();

        public Guid EventSourceId { get; } = Guid.NewGuid();

        /// <summary>
        /// In this stub ApplyEvent only numbers and keeps the event; in Ncqrs it also hands the
        /// event to the aggregate's own handler for its type.
        /// </summary>
        protected void ApplyEvent(SourcedEvent evnt)
        {
            evnt.EventSourceId = EventSourceId;
            evnt.EventSequence = uncommittedEvents.Count + 1;
            uncommittedEvents.Add(evnt);
        }

        public IEnumerable<SourcedEvent> GetUncommittedEvents()
        {
            return uncommittedEvents;
        }
    }
}

namespace Ncqrs.Eventing.Storage
{
    public interface IEventStore
    {
        void Store(IEnumerable<SourcedEvent> events);
    }

    public interface ISnapshotStore
    {
    }

    static class Sql
    {
        /// <summary>
        /// The values are the parameters @0, @1 and so on of text.
        /// </summary>
        public static T Run<T>(string connectionString, string text, Func<MySqlCommand, T> run, params object[] values)
        {
            using (var connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                var command = new MySqlCommand(text, connection);
                for (var i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@" + i, values[i]);
                }
                return run(command);
            }
        }
    }
}

namespace Ncqrs.Eventing.Storage.SQL
{
    /// <summary>
    /// Stores each event as JSON in the Events table of the database of the connection string.
    /// </summary>
    public class MsSqlServerEventStore : IEventStore, ISnapshotStore
    {
        private readonly string connectionString;

        /// <summary>
        /// This stub talks to MySQL or MariaDB through MySqlConnection, unlike the Ncqrs class of
        /// this name, which uses SQL Server.
        /// </summary>
        public MsSqlServerEventStore(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void Store(IEnumerable<SourcedEvent> events)
        {
            foreach (var evnt in events)
            {
                evnt.Position = Sql.Run(connectionString, "INSERT INTO Events (EventSourceId, Sequence, Name, Data) VALUES (@0, @1, @2, @3)", command =>
                {
                    command.ExecuteNonQuery();
                    return command.LastInsertedId;
                }, evnt.EventSourceId.ToString(), evnt.EventSequence, evnt.GetType().AssemblyQualifiedName, JsonConvert.SerializeObject(evnt));
            }
        }
    }
}

namespace Ncqrs.Eventing.ServiceModel.Bus
{
    public interface IEventBus
    {
        void Publish(SourcedEvent evnt);
    }

    public interface IEventHandler<in TEvent>
    {
        void Handle(TEvent evnt);
    }

    /// <summary>
    /// Hands each event to the handlers of its type, in the publishing thread.
    /// </summary>
    public class InProcessEventBus : IEventBus
    {
        private readonly List<Action<SourcedEvent>> handlers = new List<Action<SourcedEvent>>();
        private readonly bool useTransactionScope;

        /// <summary>
        /// With useTransactionScope, the handlers of an event write in one transaction.
        /// </summary>
        public InProcessEventBus(bool useTransactionScope = false)
        {
            this.useTransactionScope = useTransactionScope;
        }

        public void RegisterHandler<TEvent>(IEventHandler<TEvent> handler)
        {
            handlers.Add(evnt =>
            {
                if (evnt is TEvent)
                {
                    handler.Handle((TEvent)(object)evnt);
                }
            });
        }

        public void RegisterAllHandlersInAssembly(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
            {
                foreach (var handlerType in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEventHandler<>)))
                {
                    GetType().GetMethod("RegisterHandler").MakeGenericMethod(handlerType.GetGenericArguments()).Invoke(this, new[] { Activator.CreateInstance(type) });
                }
            }
        }

        public void Publish(SourcedEvent evnt)
        {
            using (var scope = useTransactionScope ? new TransactionScope() : null)
            {
                handlers.ForEach(handle => handle(evnt));
                scope?.Complete();
            }
        }
    }
}

namespace Ncqrs.Eventing.Sourcing.Snapshotting
{
    public interface ISnapshottingPolicy
    {
    }

    public class SimpleSnapshottingPolicy : ISnapshottingPolicy
    {
    }
}

namespace Ncqrs.Eventing.Sourcing.Snapshotting.DynamicSnapshot
{
    public class DynamicSnapshotFacility : AbstractFacility
    {
        public DynamicSnapshotFacility(Assembly assemblyWithSnapshotables, bool generateSnapshots)
        {
        }

        protected override void Init()
        {
        }
    }

    public static class SnapshotableRegistration
    {
        public static ComponentRegistration<T> AsSnapshotable<T>(this ComponentRegistration<T> registration) where T : class
        {
            return registration;
        }
    }
}

namespace Ncqrs.EventBus
{
    public interface IProcessingElement
    {
        long SequenceNumber { get; }
    }

    public class SourcedEventProcessingElement : IProcessingElement
    {
        public SourcedEventProcessingElement(SourcedEvent evnt)
        {
            Event = evnt;
        }

        public SourcedEvent Event { get; }

        public long SequenceNumber => Event.Position;
    }

    public interface IElementProcessor
    {
        void Process(IProcessingElement evnt);
    }

    public interface IBrowsableElementStore
    {
        IEnumerable<IProcessingElement> Fetch(string pipelineName, int maxCount);
        void MarkLastProcessedElement(string pipelineName, IProcessingElement element);
    }

    /// <summary>
    /// Reads the stored events after the pipeline's last processed one, which it records in the
    /// PipelineState table.
    /// </summary>
    public class MsSqlServerEventStoreElementStore : IBrowsableElementStore
    {
        private readonly string connectionString;

        /// <summary>
        /// As with the event store, the SQL in this stub is MySQL's, with LIMIT and REPLACE INTO,
        /// unlike the SQL Server queries of the Ncqrs class of this name.
        /// </summary>
        public MsSqlServerEventStoreElementStore(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public IEnumerable<IProcessingElement> Fetch(string pipelineName, int maxCount)
        {
            return Sql.Run(connectionString, "SELECT SequentialId, Name, Data FROM Events WHERE SequentialId > COALESCE((SELECT LastProcessedId FROM PipelineState WHERE PipelineName = @0), 0) ORDER BY SequentialId LIMIT @1", command =>
            {
                var elements = new List<IProcessingElement>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var evnt = (SourcedEvent)JsonConvert.DeserializeObject(reader.GetString(2), Type.GetType(reader.GetString(1), true));
                        evnt.Position = reader.GetInt64(0);
                        elements.Add(new SourcedEventProcessingElement(evnt));
                    }
                }
                return elements;
            }, pipelineName, maxCount);
        }

        public void MarkLastProcessedElement(string pipelineName, IProcessingElement element)
        {
            Sql.Run(connectionString, "REPLACE INTO PipelineState (PipelineName, LastProcessedId) VALUES (@0, @1)", command => command.ExecuteNonQuery(), pipelineName, element.SequenceNumber);
        }
    }

    /// <summary>
    /// Keeps the last bufferSize published events for the pipeline. Where they do not follow the
    /// last processed event without a gap (after a restart, or when the buffer has overflowed),
    /// the stored events are read from the wrapped store instead, until it has no more.
    /// </summary>
    public class InMemoryBufferedBrowsableElementStore : IBrowsableElementStore
    {
        private readonly IBrowsableElementStore store;
        private readonly int bufferSize;
        private readonly List<IProcessingElement> buffer = new List<IProcessingElement>();
        private bool readStore = true;
        private long lastProcessed;

        public InMemoryBufferedBrowsableElementStore(IBrowsableElementStore store, int bufferSize)
        {
            this.store = store;
            this.bufferSize = bufferSize;
        }

        public void Push(SourcedEvent evnt)
        {
            lock (buffer)
            {
                buffer.Add(new SourcedEventProcessingElement(evnt));
                if (buffer.Count > bufferSize)
                {
                    buffer.RemoveAt(0);
                }
            }
        }

        public IEnumerable<IProcessingElement> Fetch(string pipelineName, int maxCount)
        {
            if (!readStore)
            {
                lock (buffer)
                {
                    buffer.RemoveAll(e => e.SequenceNumber <= lastProcessed);
                    var fresh = buffer.OrderBy(e => e.SequenceNumber).TakeWhile((e, i) => e.SequenceNumber == lastProcessed + 1 + i).Take(maxCount).ToList();
                    if (fresh.Count > 0 || buffer.Count == 0)
                    {
                        return fresh;
                    }
                }
            }
            var stored = store.Fetch(pipelineName, maxCount).ToList();
            readStore = stored.Count == maxCount;
            return stored;
        }

        public void MarkLastProcessedElement(string pipelineName, IProcessingElement element)
        {
            store.MarkLastProcessedElement(pipelineName, element);
            lastProcessed = element.SequenceNumber;
        }
    }

    public class InMemoryBufferedEventHandler : IEventHandler<object>
    {
        private readonly InMemoryBufferedBrowsableElementStore buffer;

        public InMemoryBufferedEventHandler(InMemoryBufferedBrowsableElementStore buffer)
        {
            this.buffer = buffer;
        }

        public void Handle(object evnt)
        {
            buffer.Push((SourcedEvent)evnt);
        }
    }

    /// <summary>
    /// Hands the elements of the store to the processor on a background thread, in order.
    /// </summary>
    public class Pipeline
    {
        private readonly string name;
        private readonly IElementProcessor processor;
        private readonly IBrowsableElementStore store;
        private Thread thread;
        private volatile bool running;

        private Pipeline(string name, IElementProcessor processor, IBrowsableElementStore store)
        {
            this.name = name;
            this.processor = processor;
            this.store = store;
        }

        public static Pipeline Create(string name, IElementProcessor processor, IBrowsableElementStore store)
        {
            return new Pipeline(name, processor, store);
        }

        public void Start()
        {
            running = true;
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            running = false;
            thread.Join();
        }

        private void Run()
        {
            while (running)
            {
                try
                {
                    var elements = store.Fetch(name, 20).ToList();
                    foreach (var element in elements)
                    {
                        processor.Process(element);
                        store.MarkLastProcessedElement(name, element);
                    }
                    if (elements.Count == 0)
                    {
                        Thread.Sleep(100);
                    }
                }
                catch (Exception exception)
                {
                    // The failed element is tried again.
                    Console.Error.WriteLine("Pipeline {0}: {1}", name, exception.GetBaseException().Message);
                    Thread.Sleep(1000);
                }
            }
        }
    }
}

/*
 * Hosts the server's command side. An in-process event bus carries every handler in the
 * denormalizer assembly, and a pipeline reads stored events through a buffered SQL Server element
 * store and republishes each one on that bus. An HTTP web service exposes CommandService under
 * "commands". The constructor wires these together and starts the pipeline last. Close stops the
 * pipeline, and Dispose stops it only if Close has not already done so, then disposes the HTTP
 * service.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using Microsoft.ApplicationServer.Http;
using Microsoft.ApplicationServer.Http.Description;
using Ncqrs;
using Ncqrs.EventBus;
using Ncqrs.Eventing.ServiceModel.Bus;
using TechTalk.SpecRun.Server.Model;
using TechTalk.SpecRun.Server.Model.Denormalizers;

namespace TechTalk.SpecRun.Server.CommandServiceHosting
{
	public class CommandServiceHost : IServiceHost
	{
		private readonly HttpWebService<CommandService> httpWebService;
		private readonly CommandService commandService;
		private Pipeline pipeline;

		public CommandService CommandService
		{
			get { return commandService; }
		}

		public CommandServiceHost(string serverUrl)
			: this(serverUrl, Console.Error)
		{
		}

		public CommandServiceHost(string serverUrl, TextWriter trace)
		{
			var eventBus = new InProcessEventBus(true);

			// setup bus
			eventBus.RegisterAllHandlersInAssembly(typeof(TestItemDenormalizer).Assembly);

			// The same buffered store feeds both the pipeline and BootStrapper.BootUp, which runs
			// before the command service is read from NcqrsEnvironment.
			var store = new InMemoryBufferedBrowsableElementStore(GetBuiltInBrowsableElementStore(), 20);
			pipeline = Pipeline.Create("Default", new EventBusProcessor(eventBus), store);

			BootStrapper.BootUp(store);

			// http hosting
			var httpConfiguration = HttpHostConfiguration.Create().UseJsonNet();
			commandService = new CommandService(NcqrsEnvironment.Get<Ncqrs.Commanding.ServiceModel.ICommandService>(), trace);
			httpWebService = new HttpWebService<CommandService>(serverUrl, "commands", httpConfiguration, commandService);

			pipeline.Start();
		}

		internal static string GetConnectionString()
		{
			// If no "EventStore" connection string is configured, the "Database" one is used
			// instead.
			if (ConfigurationManager.ConnectionStrings["EventStore"] == null)
			{
				// fallback: use database
				return ConfigurationManager.ConnectionStrings["Database"].ConnectionString;
			} else {
				return ConfigurationManager.ConnectionStrings["EventStore"].ConnectionString;
			}
		}

		private static IBrowsableElementStore GetBuiltInBrowsableElementStore()
		{
			return new MsSqlServerEventStoreElementStore(GetConnectionString());
		}

		#region IServiceHost Members

		public void Close()
		{
			StopPipeline();

			Thread.Sleep(50);
		}

		private void StopPipeline()
		{
			pipeline.Stop();
			pipeline = null;
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// StopPipeline nulls the field, so Dispose after Close skips a second Stop.
			if (pipeline != null)
			{
				StopPipeline();
			}

			httpWebService.Dispose();
		}

		#endregion
	}

	public class EventBusProcessor : IElementProcessor
	{
		private readonly IEventBus _bus;

		public EventBusProcessor(IEventBus bus)
		{
			_bus = bus;
		}

		public void Process(IProcessingElement evnt)
		{
			// An element of any other type makes this cast throw InvalidCastException, and nothing
			// is published.
			var evt = (SourcedEventProcessingElement)evnt;

			Console.WriteLine("Processing event {0} (id {1})", evt.Event.EventSequence, evt.Event.EventIdentifier);

			_bus.Publish(evt.Event);
		}
	}
}

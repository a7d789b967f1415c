/*
 * WCF endpoint that accepts a test-run result, writes an optional summary by result type to a
 * trace writer, and forwards the result as a RegisterTestRunResultCqrsCommand to the injected
 * Ncqrs command service. A new instance is created for each call. Any exception is logged and
 * turned into a false result instead of reaching the client.
 */
using System;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.IO;
using System.Linq;
using TechTalk.SpecRun.Server.Commands;
using TechTalk.SpecRun.Server.Model.Commands;
using NLog;

namespace TechTalk.SpecRun.Server.CommandServiceHosting
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed), 
     ServiceBehavior(Namespace = "http://testrunner.example/services/2011/08/", InstanceContextMode=InstanceContextMode.PerCall)]
    public class CommandService : ICommandService
    {
        private readonly Ncqrs.Commanding.ServiceModel.ICommandService commandService;
        private readonly TextWriter trace;

        public CommandService(Ncqrs.Commanding.ServiceModel.ICommandService commandService, TextWriter trace)
        {
            this.commandService = commandService;
            this.trace = trace;
        }

        public RegisterTestRunResultCommandResult RegisterTestRunResult(RegisterTestRunResultCommand command)
        {
            try
            {
                // Example summary: for three items, two of one result type and one of another, the
                // line is (ProjectId:<id>;TestItems:3;<first>:2;<second>:1. Types appear in enum
                // order and zero counts are left out.
                if (trace != null)
                {
                    var statistics = new StringBuilder();
                    // A missing command.TestItems fails here, and is answered false like any failure.
                    statistics.AppendFormat("RegisterTestRunResult(ProjectId:{0};TestItems:{1}",
                                            command.ProjectId, command.TestItems.Length);
                    foreach (var resultType in Enum.GetValues(typeof(TestItemResultType)).Cast<TestItemResultType>())
                    {
                        // Scans all items once for each enum value.
                        var count = command.TestItems.Count(ti => ti.Result == resultType);
                        if (count > 0)
                        {
                            statistics.AppendFormat(";{0}:{1}", resultType, count);
                        }
                    }
                    trace.WriteLine(statistics.ToString());
                }

                // Only reached after tracing succeeds, so a failure while tracing also skips
                // execution and returns false.
                commandService.Execute(new RegisterTestRunResultCqrsCommand(command));
                return new RegisterTestRunResultCommandResult(true);
            }
            catch(Exception ex)
            {
                if (trace != null)
                {
                    trace.WriteLine("RegisterTestRunResult error: {0}", ex);
                }

                // Logs through NLog whether or not a trace writer is set.
                LogManager.GetLogger("CommandService").Log(LogLevel.Error, ex, "RegisterTestRunResult error");
                return new RegisterTestRunResultCommandResult(false);
            }
        }

    }
}

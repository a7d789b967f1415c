/*
 * Command-service form of the posted command: its ProjectId and TestItems are handed by name to
 * the TestRunResult constructor, which records the run. TestItems shares the posted array rather
 * than copying it.
 */
using System;
using Ncqrs.Commanding;
using Ncqrs.Commanding.CommandExecution.Mapping.Attributes;
using TechTalk.SpecRun.Server.Commands;
using TechTalk.SpecRun.Server.Model.Domain;

namespace TechTalk.SpecRun.Server.Model.Commands
{
    [MapsToAggregateRootConstructor(typeof(TestRunResult))]
    public class RegisterTestRunResultCqrsCommand : ICommand
    {
        public RegisterTestRunResultCqrsCommand(RegisterTestRunResultCommand command)
        {
            ProjectId = command.ProjectId;
            TestItems = command.TestItems;
        }

        public Guid ProjectId { get; }

        public TestItemResult[] TestItems { get; }
    }
}

/*
 * Event for a registered run; its EventSourceId becomes the TestRunId of each read-model row.
 */
using System;
using Ncqrs.Eventing.Sourcing;
using TechTalk.SpecRun.Server.Commands;

namespace TechTalk.SpecRun.Server.Model
{
    public class TestRunResultRegistered : SourcedEvent
    {
        public Guid ProjectId { get; set; }

        public TestItemResult[] TestItems { get; set; }
    }
}

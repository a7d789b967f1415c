/*
 * Aggregate for one test run: creating it records a single TestRunResultRegistered event with the
 * project and the test items.
 */
using System;
using Ncqrs.Domain;
using TechTalk.SpecRun.Server.Commands;

namespace TechTalk.SpecRun.Server.Model.Domain
{
    /// <summary>
    /// One registered test run.
    /// </summary>
    public class TestRunResult : AggregateRoot
    {
        public TestRunResult(Guid projectId, TestItemResult[] testItems)
        {
            ApplyEvent(new TestRunResultRegistered { ProjectId = projectId, TestItems = testItems });
        }
    }
}

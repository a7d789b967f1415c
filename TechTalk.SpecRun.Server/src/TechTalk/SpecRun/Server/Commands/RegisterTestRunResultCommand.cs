/*
 * Carries one test run's results as the runner posts them: a project id and, for each test, its
 * name and one of five outcomes. The server answers with just a success flag.
 */
using System;

namespace TechTalk.SpecRun.Server.Commands
{
    /// <summary>
    /// The results of one test run, as the test runner posts them.
    /// </summary>
    public class RegisterTestRunResultCommand
    {
        public Guid ProjectId { get; set; }

        public TestItemResult[] TestItems { get; set; }
    }

    public class TestItemResult
    {
        public string Name { get; set; }

        public TestItemResultType Result { get; set; }
    }

    public enum TestItemResultType
    {
        Succeeded,
        Failed,
        Pending,
        Ignored,
        Inconclusive
    }

    public class RegisterTestRunResultCommandResult
    {
        public RegisterTestRunResultCommandResult(bool success)
        {
            Success = success;
        }

        public bool Success { get; }
    }
}

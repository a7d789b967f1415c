/*
 * Exercises the out-of-process executor and the plug-in types that it loads. The theory starts
 * each executor build under Mono with an assembly and test names, then compares the printed report
 * and the exit code. The facts run OutProcConsoleApp in-process on a single type, and write
 * through SpecRunListener when no run is active. Console output is captured with Programs.Console,
 * and the expected text is built with Lines.
 */
using System;
using BoDi;
using TechTalk.SpecRun;
using TechTalk.SpecRun.Framework.Executor.OutProc;
using TechTalk.SpecRun.SpecFlowPlugin;
using Xunit;

namespace Tests
{
    public class ExecutorTests
    {
        [Theory]
        [InlineData("TechTalk.SpecRun.Framework.Executor.anycpu.clr20.exe")]
        [InlineData("TechTalk.SpecRun.Framework.Executor.x86.clr20.exe")]
        public void Executor_runs_the_named_example_tests_and_reports_each(string executor)
        {
            // Passing, pending and ignored tests together still give exit code 0, so pending and
            // ignored tests don't fail the run.
            var run = Programs.Mono(executor + " Example.dll Example.Scenarios.Passing Example.Scenarios.PendingStep Example.Scenarios.Ignored");
            Assert.Equal(Lines("Example.Scenarios.Passing", "  Arrange", "    Given a calculator", "    -> done: Calculator() (0.0s)",
                               "  Act", "    When I add 2 and 3", "  Assert", "    Then the result is 5", "  Succeeded",
                               "Example.Scenarios.PendingStep", "  Arrange", "    Given a calculator",
                               "  Pending: No matching step definition found for: When I divide 1 by 0",
                               "Example.Scenarios.Ignored", "  Ignored: Ignored scenario"), run.Output);
            Assert.Equal(0, run.ExitCode);

            // One failing test and one name that matches no test together give exit code 1.
            run = Programs.Mono(executor + " Example.dll Example.Scenarios.Failing Example.Scenarios.Missing");
            Assert.Equal(Lines("Example.Scenarios.Failing", "  Act", "    When I subtract 3 from 2", "  Assert", "    Then the result is 1",
                               "  Failed: Expected 1 but was -1", "Example.Scenarios.Missing", "  Not found"), run.Output);
            Assert.Equal(1, run.ExitCode);

            // With an assembly but no test names, the executor prints its usage and exits with 1.
            run = Programs.Mono(executor + " Example.dll");
            Assert.StartsWith("Usage:", run.Output);
            Assert.Equal(1, run.ExitCode);
        }

        [Fact]
        public void Runtime_provider_ends_a_test_as_inconclusive_in_a_run_of_a_type()
        {
            // The test name is the full type name plus the method name, resolved within the given
            // type.
            var output = Programs.Console(() => OutProcConsoleApp.Run(new[] { "Tests.InconclusiveScenario.Run" }, typeof(InconclusiveScenario)));

            Assert.Equal(Lines("Tests.InconclusiveScenario.Run", "  Inconclusive: no data"), output);
            // An inconclusive test leaves the exit code at 0, and the runner is no longer
            // initialized after the run.
            Assert.Equal(0, Environment.ExitCode);
            Assert.False(SpecRunner.Current.IsInitialized);
        }

        [Fact]
        public void Listener_writes_to_the_default_listener_outside_a_run()
        {
            // Only SpecRunner.Current is registered, so the stub container throws if the listener
            // resolves any other type.
            var container = new ObjectContainer();
            container.RegisterInstanceAs(SpecRunner.Current);
            var listener = new SpecRunListener(container);

            var output = Programs.Console(() =>
            {
                listener.WriteTestOutput("Given a calculator");
                listener.WriteToolOutput("done");
            });

            // The plain line and the "-> " prefix are what the stub's DefaultListener prints,
            // which shows the listener falls back to it outside a run.
            Assert.Equal(Lines("Given a calculator", "-> done"), output);
        }

        /// <summary>
        /// Ends with a newline, as Console.WriteLine does: Lines("a", "b") gives "a" + NewLine +
        /// "b" + NewLine.
        /// </summary>
        private static string Lines(params string[] lines)
        {
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }
    }

    /// <summary>
    /// Public so that the run can reach Run by the name "Tests.InconclusiveScenario.Run".
    /// </summary>
    public class InconclusiveScenario
    {
        public void Run()
        {
            new SpecRunRuntimeProvider().TestInconclusive("no data");
        }
    }
}

/*
 * Plays out four sample scenarios, passing, pending, ignored and failing, for the executor to run
 * and report. Each step sets the scenario block in the shared context manager before it writes the
 * step text through the listener; the pending and ignored cases end through the runtime provider,
 * and the failing one ends by throwing.
 */
using System;
using BoDi;
using TechTalk.SpecFlow;
using TechTalk.SpecFlow.Infrastructure;
using TechTalk.SpecRun;
using TechTalk.SpecRun.SpecFlowPlugin;

namespace Example
{
    /// <summary>
    /// Each method does the BDD framework's part: the container holds the run's runner and the
    /// context manager, and the plug-in's listener and runtime provider are called as the
    /// framework calls them.
    /// </summary>
    public class Scenarios
    {
        private readonly ContextManager contextManager = new ContextManager();
        private readonly SpecRunListener listener;
        private readonly SpecRunRuntimeProvider runtimeProvider = new SpecRunRuntimeProvider();

        public Scenarios()
        {
            var container = new ObjectContainer();
            container.RegisterInstanceAs(SpecRunner.Current);
            container.RegisterInstanceAs<IContextManager>(contextManager);
            listener = new SpecRunListener(container);
        }

        public void Passing()
        {
            Step(ScenarioBlock.Given, "Given a calculator");
            listener.WriteToolOutput("done: Calculator() (0.0s)");
            Step(ScenarioBlock.When, "When I add 2 and 3");
            Step(ScenarioBlock.Then, "Then the result is 5");
        }

        public void PendingStep()
        {
            Step(ScenarioBlock.Given, "Given a calculator");
            runtimeProvider.TestPending("No matching step definition found for: When I divide 1 by 0");
        }

        public void Ignored()
        {
            runtimeProvider.TestIgnore("Ignored scenario");
        }

        public void Failing()
        {
            Step(ScenarioBlock.When, "When I subtract 3 from 2");
            Step(ScenarioBlock.Then, "Then the result is 1");
            // The executor unwraps this from the reflection call and, since it is no
            // TestEndedException, prints "Failed: Expected 1 but was -1" and sets exit code 1.
            throw new Exception("Expected 1 but was -1");
        }

        private void Step(ScenarioBlock block, string text)
        {
            contextManager.ScenarioContext.CurrentScenarioBlock = block;
            listener.WriteTestOutput(text);
        }
    }
}

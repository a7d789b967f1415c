/*
 * Sends SpecFlow trace output to the spec runner when that runner reports itself initialized, and
 * to a fallback default listener otherwise. Test output is first tagged with the arrange, act or
 * assert step that matches the current scenario block, then written as a business message. Tool
 * output is written as a technical message. The runner is resolved from the container on every
 * access, not cached.
 */
using BoDi;
using TechTalk.SpecFlow;
using TechTalk.SpecFlow.Infrastructure;
using TechTalk.SpecFlow.Tracing;

namespace TechTalk.SpecRun.SpecFlowPlugin
{
    public class SpecRunListener : ITraceListener
    {
        private readonly IObjectContainer _objectContainer;
        private readonly ITraceListener defaultListener = new DefaultListener();

        public SpecRunListener(IObjectContainer objectContainer)
        {
            _objectContainer = objectContainer;
        }

        /// <summary>
        /// This is checked on every write, so output changes path as soon as the runner's
        /// initialized state changes.
        /// </summary>
        private bool IsUsedFromSpecRun
        {
            get { return SpecRunner.IsInitialized; }
        }

        private ISpecRunner SpecRunner
        {
            get
            {
                return _objectContainer.Resolve<ISpecRunner>();
            }
        }

        public void WriteTestOutput(string message)
        {
            if (!IsUsedFromSpecRun)
            {
                defaultListener.WriteTestOutput(message);
                return;
            }

            var contextManager = _objectContainer.Resolve<IContextManager>();
            // Any block other than Given, When or Then starts no new step, so the message is
            // written under whichever step was started last.
            switch (contextManager.ScenarioContext.CurrentScenarioBlock)
            {
                case ScenarioBlock.Given:
                    SpecRunner.StartArrangeStep();
                    break;
                case ScenarioBlock.When:
                    SpecRunner.StartActStep();
                    break;
                case ScenarioBlock.Then:
                    SpecRunner.StartAssertStep();
                    break;
            }
            SpecRunner.WriteBusinessMessage(message);
        }

        public void WriteToolOutput(string message)
        {
            if (!IsUsedFromSpecRun)
            {
                defaultListener.WriteToolOutput(message);
                return;
            }

            SpecRunner.WriteTechMessage(message);
        }
    }
}

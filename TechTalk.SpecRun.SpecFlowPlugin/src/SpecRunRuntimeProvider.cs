/*
 * Maps SpecFlow's pending, inconclusive and ignore outcomes one-to-one onto calls on SpecRunner,
 * passing each message through unchanged.
 */
using System.Runtime.CompilerServices;
using TechTalk.SpecFlow.UnitTestProvider;

namespace TechTalk.SpecRun.SpecFlowPlugin
{
    public class SpecRunRuntimeProvider : IUnitTestRuntimeProvider
    {
        public void TestPending(string message)
        {
            SpecRunner.TestPending(message);
        }

        public void TestInconclusive(string message)
        {
            SpecRunner.TestInconclusive(message);
        }

        public void TestIgnore(string message)
        {
            SpecRunner.TestIgnored(message);
        }

        /// <summary>
        /// This is a constant false rather than a configurable setting.
        /// </summary>
        public bool DelayedFixtureTearDown => false;
    }
}

using System;
using TechTalk.SpecRun.Framework.Executor.OutProc;

namespace TechTalk.SpecRun
{
    /// <summary>
    /// Takes the steps and messages of the running test.
    /// </summary>
    public interface ISpecRunner
    {
        bool IsInitialized { get; }
        void StartArrangeStep();
        void StartActStep();
        void StartAssertStep();
        void WriteBusinessMessage(string message);
        void WriteTechMessage(string message);
    }

    /// <summary>
    /// Ends the running test with a result other than Succeeded or Failed.
    /// </summary>
    public static class SpecRunner
    {
        /// <summary>
        /// The runner of this process, initialized only while the executor runs tests.
        /// </summary>
        public static ISpecRunner Current { get; } = new ConsoleSpecRunner();

        public static void TestPending(string message)
        {
            throw new TestEndedException("Pending", message);
        }

        public static void TestInconclusive(string message)
        {
            throw new TestEndedException("Inconclusive", message);
        }

        public static void TestIgnored(string message)
        {
            throw new TestEndedException("Ignored", message);
        }
    }

    class TestEndedException : Exception
    {
        public TestEndedException(string result, string message) : base(message)
        {
            Result = result;
        }

        public string Result { get; }
    }
}

using System;
using System.Linq;
using System.Reflection;

namespace TechTalk.SpecRun.Framework.Executor.OutProc
{
    /// <summary>
    /// Runs the named tests in this process and reports each on the console.
    /// </summary>
    public static class OutProcConsoleApp
    {
        /// <summary>
        /// Without testAssemblyType, args[0] is the path of the test assembly. The other args name
        /// the tests as Namespace.Class.Method.
        /// </summary>
        public static void Run(string[] args, Type testAssemblyType)
        {
            var testNames = args.Skip(testAssemblyType == null ? 1 : 0).ToArray();
            if (testNames.Length == 0)
            {
                Console.WriteLine("Usage: <executor> <test assembly> <Namespace.Class.Method>...");
                Environment.ExitCode = 1;
                return;
            }

            var assembly = testAssemblyType?.Assembly ?? Assembly.LoadFrom(args[0]);
            var runner = (ConsoleSpecRunner)SpecRunner.Current;
            runner.IsInitialized = true;
            try
            {
                // Count runs every test, and the exit code tells whether any failed or is missing.
                if (testNames.Count(testName => !RunTest(runner, assembly, testName)) > 0)
                {
                    Environment.ExitCode = 1;
                }
            }
            finally
            {
                runner.IsInitialized = false;
            }
        }

        private static bool RunTest(ConsoleSpecRunner runner, Assembly assembly, string testName)
        {
            runner.StartTest(testName);
            var dot = testName.LastIndexOf('.');
            var testClass = dot > 0 ? assembly.GetType(testName.Substring(0, dot)) : null;
            var method = testClass?.GetMethod(testName.Substring(dot + 1), Type.EmptyTypes);
            if (method == null)
            {
                Console.WriteLine("  Not found");
                return false;
            }

            try
            {
                method.Invoke(Activator.CreateInstance(testClass), null);
                Console.WriteLine("  Succeeded");
                return true;
            }
            catch (Exception exception)
            {
                var cause = (exception as TargetInvocationException)?.InnerException ?? exception;
                var ended = cause as TestEndedException;
                Console.WriteLine("  {0}: {1}", ended?.Result ?? "Failed", cause.Message);
                return ended != null;
            }
        }
    }

    /// <summary>
    /// Prints the messages of a test under the kind of step that they belong to.
    /// </summary>
    class ConsoleSpecRunner : ISpecRunner
    {
        private string step;

        public bool IsInitialized { get; set; }

        public void StartArrangeStep()
        {
            StartStep("Arrange");
        }

        public void StartActStep()
        {
            StartStep("Act");
        }

        public void StartAssertStep()
        {
            StartStep("Assert");
        }

        public void WriteBusinessMessage(string message)
        {
            Console.WriteLine("    " + message);
        }

        public void WriteTechMessage(string message)
        {
            Console.WriteLine("    -> " + message);
        }

        internal void StartTest(string testName)
        {
            step = null;
            Console.WriteLine(testName);
        }

        private void StartStep(string kind)
        {
            if (step != kind)
            {
                Console.WriteLine("  " + kind);
            }
            step = kind;
        }
    }
}

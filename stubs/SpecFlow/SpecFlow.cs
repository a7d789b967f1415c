// Stand-in for the BDD framework that loads the plug-in (TechTalk.SpecFlow) and its container
// (BoDi): only the members that the plug-in and the example call.
using System;
using System.Collections.Generic;

namespace TechTalk.SpecFlow
{
    /// <summary>
    /// In this stub, resolving a type that was never registered throws KeyNotFoundException from
    /// the dictionary, whereas BoDi builds an unregistered concrete class by itself.
    /// </summary>
    public enum ScenarioBlock
    {
        None,
        Given,
        When,
        Then
    }

    public class ScenarioContext
    {
        public ScenarioBlock CurrentScenarioBlock { get; set; }
    }
}

namespace TechTalk.SpecFlow.Infrastructure
{
    public interface IContextManager
    {
        ScenarioContext ScenarioContext { get; }
    }

    public class ContextManager : IContextManager
    {
        public ScenarioContext ScenarioContext { get; } = new ScenarioContext();
    }
}

namespace TechTalk.SpecFlow.Tracing
{
    public interface ITraceListener
    {
        void WriteTestOutput(string message);
        void WriteToolOutput(string message);
    }

    public class DefaultListener : ITraceListener
    {
        public void WriteTestOutput(string message)
        {
            Console.WriteLine(message);
        }

        public void WriteToolOutput(string message)
        {
            Console.WriteLine("-> " + message);
        }
    }
}

namespace TechTalk.SpecFlow.UnitTestProvider
{
    public interface IUnitTestRuntimeProvider
    {
        void TestPending(string message);
        void TestInconclusive(string message);
        void TestIgnore(string message);
        bool DelayedFixtureTearDown { get; }
    }
}

namespace BoDi
{
    public interface IObjectContainer
    {
        T Resolve<T>();
    }

    public class ObjectContainer : IObjectContainer
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public void RegisterInstanceAs<T>(T instance)
        {
            instances[typeof(T)] = instance;
        }

        public T Resolve<T>()
        {
            return (T)instances[typeof(T)];
        }
    }
}

// Stand-in for NConsoler, which is not served: runs the [Action] method that the first argument
// names, or lists the actions.
using System;
using System.Linq;
using System.Reflection;

namespace NConsoler
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public static class Consolery
    {
        public static void Run(Type targetType, string[] args)
        {
            var actions = targetType.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.IsDefined(typeof(ActionAttribute))).ToList();
            var action = actions.FirstOrDefault(m => args.Length > 0 && string.Equals(m.Name, args[0], StringComparison.OrdinalIgnoreCase));
            if (action != null)
            {
                // Actions are invoked without arguments in this stub; NConsoler fills an action's
                // parameters from the command line.
                action.Invoke(null, null);
                return;
            }

            Console.WriteLine("Actions:");
            foreach (var method in actions)
            {
                Console.WriteLine("  {0}: {1}", method.Name, method.GetCustomAttribute<ActionAttribute>().Description);
            }
        }
    }
}

/*
 * Validates method arguments and takes the parameter name from a lambda such as () => arg, so the
 * exception carries that name without a string literal.
 */
using System;
using System.Diagnostics;

using System.Linq.Expressions;

[DebuggerStepThrough]
internal static class Guard
{
    public static void NotNull<T>(Expression<Func<T>> reference, T value)
    {
        if (value == null)
        {
            throw new ArgumentNullException(GetParameterName(reference), "Parameter cannot be null.");
        }
    }

    public static void NotNullOrEmpty(Expression<Func<string>> reference, string value)
    {
        // The null check runs first, so Length below is only read on a non-null string.
        NotNull(reference, value);

        if (value.Length == 0)
        {
            throw new ArgumentException("Parameter cannot be empty.", GetParameterName(reference));
        }
    }

    /// <summary>
    /// The lambda body must be a plain member access; with any other shape the as-cast yields null
    /// and this line throws.
    /// </summary>
    private static string GetParameterName(Expression reference)
    {
        return ((reference as LambdaExpression).Body as MemberExpression).Member.Name;
    }
}

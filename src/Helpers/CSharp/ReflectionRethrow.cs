using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Dalleno.Helpers.CSharp
{
    /// <summary>
    /// Runs a reflection call and rethrows the exception thrown inside the invoked member instead
    /// of the TargetInvocationException that wraps it.
    /// </summary>
    public static class ReflectionRethrow
    {
        public static T Do<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }

        public static void Do(Action action)
        {
            Do<object>(() => { action(); return null; });
        }
    }
}

/*
 * Thrown by the dependency container when a service cannot be registered, resolved or built,
 * optionally wrapping the underlying cause.
 */
using System;

namespace Velvelin.DependencyInjection
{
    public class DependencyInjectionException : Exception
    {
        public DependencyInjectionException() : base() { }

        public DependencyInjectionException(string message) : base(message) { }

        public DependencyInjectionException(string message, Exception innerException) : base(message, innerException) { }
    }
}

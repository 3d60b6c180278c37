/*
 * Keeps a static, process-wide registry that maps service types to implementation types and
 * lifetimes, and builds instances on request. Every registration overload funnels into
 * RegisterImplementation, which fills the lifetime table, the implementation table and, if given,
 * the factory table for that service type. Resolve checks the registration, then either builds a
 * new object on each call for transients or builds once and caches for singletons. GetInstance
 * prefers a registered factory; otherwise it calls the implementation's single instance
 * constructor, resolving each parameter recursively through Resolve and tracking in-progress types
 * to detect self-dependency. Clear empties all tables, cached singletons included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Velvelin.DependencyInjection
{
    public static class DependencyContainer
    {
        /// <summary>
        /// The static constructor calls Clear so every table exists before the first registration
        /// or resolve.
        /// </summary>
        static DependencyContainer() => Clear();


        private static Dictionary<Type, Type>         _serviceImplementations;
        private static Dictionary<Type, Lifetime>     _scopes;
        private static Dictionary<Type, object>       _singletons;
        private static Dictionary<Type, Func<object>> _constructors;
        /// <summary>
        /// Holds service types whose constructors are being built right now; a cycle A -&gt; B
        /// -&gt; A is caught when A is added a second time.
        /// </summary>
        private static HashSet<Type>                  _resolving;


        public static void Clear()
        {
            _serviceImplementations = new Dictionary<Type, Type>();
            _scopes                 = new Dictionary<Type, Lifetime>();
            _singletons             = new Dictionary<Type, object>();
            _constructors           = new Dictionary<Type, Func<object>>();
            _resolving              = new HashSet<Type>();
        }


        /// <summary>
        /// The overloads differ only in lifetime, in whether the implementation differs from the
        /// service type, and in whether a factory is supplied; a given factory is used instead of
        /// reflecting over TInstance.
        /// </summary>
        public static void RegisterSingleton<TService>() where TService : class
            => RegisterImplementation<TService, TService>(Lifetime.Singleton, null);

        public static void RegisterSingleton<TService>(Func<TService> constructor) where TService : class
            => RegisterImplementation<TService, TService>(Lifetime.Singleton, constructor);

        public static void RegisterSingleton<TService, TInstance>() where TService : class where TInstance : class, TService
            => RegisterImplementation<TService, TInstance>(Lifetime.Singleton, null);

        public static void RegisterSingleton<TService, TInstance>(Func<TService> constructor) where TService : class where TInstance : class, TService
            => RegisterImplementation<TService, TInstance>(Lifetime.Singleton, constructor);


        public static void RegisterTransient<TService>() where TService : class
            => RegisterImplementation<TService, TService>(Lifetime.Transient, null);

        public static void RegisterTransient<TService>(Func<TService> constructor) where TService : class
            => RegisterImplementation<TService, TService>(Lifetime.Transient, constructor);

        public static void RegisterTransient<TService, TInstance>() where TService : class where TInstance : class, TService
            => RegisterImplementation<TService, TInstance>(Lifetime.Transient, null);

        public static void RegisterTransient<TService, TInstance>(Func<TService> constructor) where TService : class where TInstance : class, TService
            => RegisterImplementation<TService, TInstance>(Lifetime.Transient, constructor);


        /// <summary>
        /// The non-generic Resolve returns object, and the as-cast turns it back into TService.
        /// </summary>
        public static TService Resolve<TService>() where TService : class => Resolve(typeof(TService)) as TService;


        private static void RegisterImplementation<TService, TInstance>(Lifetime lifetime, Func<TService> constructor) where TService : class where TInstance : class, TService
        {
            var serviceType = typeof(TService);

            // Dictionary.Add throws ArgumentException if the service type is already registered,
            // and since this is the first write, a duplicate registration fails before any table
            // changes.
            _scopes.Add(serviceType, lifetime);
            _serviceImplementations.Add(serviceType, typeof(TInstance));

            // A Func<TService> can be stored as Func<object> because TService is constrained to a
            // reference type.
            if (constructor != null)
                { _constructors.Add(serviceType, constructor); }
        }

        private static object Resolve(Type serviceType)
        {
            // Constructor parameter types also pass through here, so a parameter of type int, for
            // example, is rejected by this check.
            if (!serviceType.GetTypeInfo().IsClass && !serviceType.GetTypeInfo().IsInterface)
                { throw new DependencyInjectionException($"Cannot resolve service {serviceType}: Type requested is not a class."); }

            if (!_scopes.ContainsKey(serviceType))
                { throw new DependencyInjectionException($"Cannot resolve service {serviceType}: Type is not registered with dependency container."); }


            if (_scopes[serviceType] == Lifetime.Transient)
                { return GetInstance(serviceType); }

            // The first resolve of a singleton builds and caches it; later calls, and constructors
            // that need it, get the same object until Clear runs.
            if (!_singletons.ContainsKey(serviceType))
                { _singletons.Add(serviceType, GetInstance(serviceType)); }

            return _singletons[serviceType];
        }

        private static object GetInstance(Type serviceType)
        {
            try
            {
                // Only exceptions thrown by the factory are wrapped here, with the original kept
                // as the inner exception.
                if (_constructors.ContainsKey(serviceType))
                    { return _constructors[serviceType].Invoke(); }
            }
            catch (Exception e)
            {
                throw new DependencyInjectionException($"Error invoking custom constructor for service {serviceType}: {e.Message}.", e);
            }


            var implementationType = _serviceImplementations[serviceType];

            // A service met again while its own constructor parameters are resolved depends on
            // itself, and would otherwise be resolved without end.
            if (!_resolving.Add(serviceType))
                { throw new DependencyInjectionException($"Cannot resolve service {serviceType}: Its constructor depends on the service itself."); }

            try
            {
                // Static constructors are filtered out, and any count other than exactly one
                // instance constructor throws.
                var constructors = implementationType.GetTypeInfo().DeclaredConstructors.Where(c => !c.IsStatic).ToList();
                if (constructors.Count != 1)
                    { throw new DependencyInjectionException($"Implementation class {implementationType} of service {serviceType} has more than one constructor."); }

                var parameters = constructors[0].GetParameters();
                if (parameters.Count() == 0)
                    { return Activator.CreateInstance(implementationType); }

                var parameterInstances = new List<object>();
                foreach (var parameter in parameters)
                {
                    var parameterType = parameter.ParameterType;
                    // Each parameter follows its own registration, so a transient dependency is
                    // new for every construction while a singleton one is shared.
                    parameterInstances.Add(Resolve(parameterType));
                }

                return Activator.CreateInstance(implementationType, parameterInstances.ToArray());
            }
            catch (ArgumentException argumentException)
            {
                // Only ArgumentException is wrapped; other exceptions, such as those raised by the
                // constructor body, propagate.
                throw new DependencyInjectionException($"Error creating instance of implementation class {implementationType} for service {serviceType}: {argumentException.Message}.", argumentException);
            }
            finally
            {
                // Runs on every exit, including failure, so a failed build does not leave the type
                // marked and block later resolves.
                _resolving.Remove(serviceType);
            }
        }
    }



    /// <summary>
    /// Decides per service whether Resolve caches one instance or builds a new one on each call.
    /// </summary>
    internal enum Lifetime
    {
        Singleton,
        Transient,
    }
}

/*
 * Checks the static DependencyContainer: singleton and transient lifetimes, factory registrations,
 * and the error each bad registration or resolution raises. The container is shared static state,
 * so it is cleared in the constructor and in Dispose around every test. The Collection attribute
 * keeps these tests from running in parallel with others in the same collection. The nested types
 * are minimal services, each shaped to trigger one case.
 */
using System;
using Velvelin.DependencyInjection;
using Xunit;

namespace Security.Tests
{
    [Collection(nameof(DependencyContainer))]
    public class DependencyContainerTests : IDisposable
    {
        public interface IClock { }
        public class Clock : IClock { }
        public class Alarm
        {
            public IClock Clock { get; }
            public Alarm(IClock clock) { Clock = clock; }
        }
        /// <summary>
        /// Its only constructor takes an int, which the container reports as "not a class".
        /// </summary>
        public class NeedsNumber
        {
            public NeedsNumber(int number) { }
        }
        /// <summary>
        /// Chicken needs an Egg and Egg needs a Chicken, a cycle for the container to detect.
        /// </summary>
        public class Chicken
        {
            public Chicken(Egg egg) { }
        }
        public class Egg
        {
            public Egg(Chicken chicken) { }
        }
        /// <summary>
        /// Two public constructors, which leaves the container no single one to choose.
        /// </summary>
        public class TwoConstructors
        {
            public TwoConstructors() { }
            public TwoConstructors(IClock clock) { }
        }

        public DependencyContainerTests()
        {
            DependencyContainer.Clear();
        }

        public void Dispose()
        {
            DependencyContainer.Clear();
        }

        [Fact]
        public void SingletonsAreSharedAndTransientsAreNew()
        {
            // The singleton IClock is injected into every transient Alarm, so two Alarms differ
            // but share one Clock.
            DependencyContainer.RegisterSingleton<IClock, Clock>();
            DependencyContainer.RegisterTransient<Alarm>();

            var first = DependencyContainer.Resolve<Alarm>();
            var second = DependencyContainer.Resolve<Alarm>();

            Assert.NotSame(first, second);
            Assert.IsType<Clock>(first.Clock);
            Assert.Same(first.Clock, second.Clock);
        }

        [Fact]
        public void FactoryIsCalledForEachTransientAndOnceForASingleton()
        {
            var calls = 0;
            // The counter shows that the transient factory runs on each of the two resolves.
            DependencyContainer.RegisterTransient<IClock>(() => { calls++; return new Clock(); });
            DependencyContainer.RegisterSingleton<Alarm>(() => new Alarm(null));

            DependencyContainer.Resolve<IClock>();
            DependencyContainer.Resolve<IClock>();

            Assert.Equal(2, calls);
            // Resolving Alarm twice returns the same object, so the singleton factory's result is
            // kept.
            Assert.Same(DependencyContainer.Resolve<Alarm>(), DependencyContainer.Resolve<Alarm>());
        }

        [Fact]
        public void ContainerErrors()
        {
            DependencyContainer.RegisterTransient<Alarm>();
            DependencyContainer.RegisterTransient<NeedsNumber>();
            DependencyContainer.RegisterTransient<TwoConstructors>();
            DependencyContainer.RegisterSingleton<Chicken>();
            DependencyContainer.RegisterTransient<Egg>();
            // This factory throws. Resolving Alarm, which needs IClock, is expected to fail with a
            // DependencyInjectionException mentioning "custom constructor" rather than with the
            // InvalidOperationException.
            DependencyContainer.RegisterTransient<IClock>(() => throw new InvalidOperationException("broken"));

            // Only the IClock interface is registered, not the concrete Clock class.
            Assert.Contains("not registered", Assert.Throws<DependencyInjectionException>(() => DependencyContainer.Resolve<Clock>()).Message);
            Assert.Contains("not a class", Assert.Throws<DependencyInjectionException>(() => DependencyContainer.Resolve<NeedsNumber>()).Message);
            Assert.Contains("more than one constructor", Assert.Throws<DependencyInjectionException>(() => DependencyContainer.Resolve<TwoConstructors>()).Message);
            Assert.Contains("depends on the service itself", Assert.Throws<DependencyInjectionException>(() => DependencyContainer.Resolve<Chicken>()).Message);
            Assert.Contains("custom constructor", Assert.Throws<DependencyInjectionException>(() => DependencyContainer.Resolve<Alarm>()).Message);
            // Alarm is already registered above, so a second registration is refused.
            Assert.Throws<ArgumentException>(() => DependencyContainer.RegisterSingleton<Alarm>());
        }
    }
}

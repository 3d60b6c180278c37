/*
 * Registers all services when the application object is built, and provides a helper that forces a
 * full garbage collection which compacts the large object heap once.
 */
namespace Normetra.InspectionsApp
{
    using System;
    using System.Runtime;
    using System.Windows;

    public partial class App : Application
    {
        public const string Title = "Normetra Reports";

        public App()
        {
            DependencyInjectionConfig.ConfigureServices();
        }

        internal static void GCCollect()
        {
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
        }
    }
}

/*
 * Registers the mapper, cache settings, endpoints, services and the Word report generator with the
 * dependency container; App calls it from its constructor before any window uses these.
 */
namespace Normetra.InspectionsApp
{
    using AutoMapper;
    using Normetra.InspectionsApp.Endpoints;
    using Normetra.InspectionsApp.Reports;
    using Normetra.InspectionsApp.Services;
    using Velvelin.DependencyInjection;

    internal class DependencyInjectionConfig
    {
        public static void ConfigureServices()
        {
            // The AutoMapper configuration is compiled once here, and the registration lambda
            // hands back that same mapper rather than building a new one.
            var config = new MapperConfiguration(cfg => { cfg.AddProfile<AutomapperConfig>(); });
            var mapper = config.CreateMapper();
            DependencyContainer.RegisterSingleton<IMapper, Mapper>(() => mapper);
            // CacheConfig is registered under its own type, with the factory supplying all its
            // paths.
            DependencyContainer.RegisterSingleton<CacheConfig, CacheConfig>(() => CacheConfigFactory.Create());
            DependencyContainer.RegisterSingleton<IAccountEndpoint, AccountEndpoint>();
            DependencyContainer.RegisterSingleton<ICustomerEndpoint, CustomerEndpoint>();
            DependencyContainer.RegisterSingleton<IReportEndpoint, ReportEndpoint>();
            DependencyContainer.RegisterSingleton<IUserService, UserService>();
            DependencyContainer.RegisterSingleton<ICustomerService, CustomerService>();
            DependencyContainer.RegisterSingleton<IReportService, ReportService>();
            DependencyContainer.RegisterSingleton<ICacheService, CacheService>();
            DependencyContainer.RegisterSingleton<ILocalHistoryService, LocalHistoryService>();
            DependencyContainer.RegisterSingleton<WordReportGeneratorOpenXml, WordReportGeneratorOpenXml>();
        }
    }
}

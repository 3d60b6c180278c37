using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ApplicationUtils;
using AutoMapper;
using Microsoft.AspNetCore.Builder;
using Normetra.InspectionsApp;
using Normetra.InspectionsApp.Data;
using Normetra.InspectionsApp.Endpoints;
using Normetra.InspectionsApp.Helpers;
using Normetra.InspectionsApp.Properties;
using Normetra.InspectionsApp.Reports;
using Normetra.InspectionsApp.Services;
using Normetra.InspectionsApp.ViewModels;
using NormetraApiStandIn;
using Velvelin.Authentication.Results;
using Velvelin.DependencyInjection;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The Normetra API stand-in on 127.0.0.1, with a folder for what is uploaded to it.
    /// </summary>
    public class ApiStandIn : IAsyncLifetime
    {
        public string UploadFolder { get; } = Path.Combine(Path.GetTempPath(), "normetra-uploads-" + Guid.NewGuid());

        public string Url { get; private set; }

        private WebApplication _api;

        public async Task InitializeAsync()
        {
            // Port 0 lets the OS pick a free port, so the real address is known only after
            // StartAsync, when it is read back from Urls.
            _api = NormetraApi.Create(new[] { "--urls", "http://127.0.0.1:0", "--UploadFolder", UploadFolder });
            await _api.StartAsync();
            Url = _api.Urls.First() + "/";
        }

        public async Task DisposeAsync()
        {
            await _api.DisposeAsync();
        }
    }

    /// <summary>
    /// The app's services as DependencyInjectionConfig joins them, with the app's data folder in a
    /// new temporary folder for each test.
    /// </summary>
    [Collection(nameof(DependencyContainer))]
    public class AppTests : IClassFixture<ApiStandIn>
    {
        private const string Engineer = "engineer@normetra.example";
        private const string Password = "Inspect123";
        private readonly ApiStandIn _api;
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "normetra-app-" + Guid.NewGuid());

        public AppTests(ApiStandIn api)
        {
            _api = api;
            // The folder and XDG_CONFIG_HOME must be in place before StartApp builds the services.
            // EveryRegistrationResolves checks that the cache paths land under this folder.
            Directory.CreateDirectory(_dataFolder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dataFolder);
            // Set on every construction because ApiOffline in an earlier test leaves this shared
            // static setting pointing elsewhere.
            Settings.Default.ApiBaseUrl = api.Url;
            StartApp();
        }

        /// <summary>
        /// Drops the container's registrations and builds them again, as an app restart would, so
        /// state the old services held only in memory is lost.
        /// </summary>
        private static void StartApp()
        {
            DependencyContainer.Clear();
            DependencyInjectionConfig.ConfigureServices();
        }

        private static T Resolve<T>() where T : class => DependencyContainer.Resolve<T>();

        /// <summary>
        /// The tests call this without restarting the app, so they expect the services to read the
        /// setting on each call; afterwards the API cannot be reached.
        /// </summary>
        private static void ApiOffline() => Settings.Default.ApiBaseUrl = "http://127.0.0.1:9/";

        [Fact]
        public void EveryRegistrationResolves()
        {
            Assert.NotNull(Resolve<IMapper>());
            Assert.NotNull(Resolve<IAccountEndpoint>());
            Assert.NotNull(Resolve<ICustomerEndpoint>());
            Assert.NotNull(Resolve<IReportEndpoint>());
            Assert.NotNull(Resolve<IUserService>());
            Assert.NotNull(Resolve<ICustomerService>());
            Assert.NotNull(Resolve<IReportService>());
            Assert.NotNull(Resolve<ILocalHistoryService>());
            Assert.NotNull(Resolve<WordReportGeneratorOpenXml>());
            // The cache service is expected to be one shared instance.
            Assert.Same(Resolve<ICacheService>(), Resolve<ICacheService>());
            Assert.StartsWith(Path.Combine(_dataFolder, "Normetra"), Resolve<CacheConfig>().CustomerCacheFileName);
        }

        [Fact]
        public async Task SignInIsKeptAsCurrentAndRefusesWrongOrDisabledAccounts()
        {
            Assert.Equal(SignInStatus.Failed, (await Resolve<IUserService>().SignIn(Engineer, "Wrong123")).Status);
            Assert.Equal(SignInStatus.AccountDisabled, (await Resolve<IUserService>().SignIn("former@normetra.example", Password)).Status);
            Assert.Null(Resolve<IUserService>().CurrentUser);

            var result = await Resolve<IUserService>().SignIn(Engineer, Password);

            Assert.Equal(SignInStatus.Success, result.Status);
            Assert.Equal("Sam Engineer", result.Identity.DisplayName);
            // After a restart the signed-in user is restored from the data folder; after SignOut
            // and another restart it is not.
            StartApp();
            Assert.Equal("Sam Engineer", Resolve<IUserService>().CurrentUser.Identity.DisplayName);
            Resolve<IUserService>().SignOut();
            StartApp();
            Assert.Null(Resolve<IUserService>().CurrentUser);
        }

        [Fact]
        public async Task SignsInFromCachedCredentialsWhenTheApiCannotBeReached()
        {
            // The online sign-in fills the credentials cache. SignOut clears the current user but
            // must leave the cache for the offline sign-ins below.
            await Resolve<IUserService>().SignIn(Engineer, Password);
            Resolve<IUserService>().SignOut();
            ApiOffline();

            // Offline, the cache must still refuse a wrong password and an email it never stored,
            // yet match the stored email regardless of case.
            Assert.Equal(SignInStatus.Failed, (await Resolve<IUserService>().SignIn(Engineer, "Wrong123")).Status);
            Assert.Equal(SignInStatus.Failed, (await Resolve<IUserService>().SignIn("other@normetra.example", Password)).Status);
            var result = await Resolve<IUserService>().SignIn(Engineer.ToUpperInvariant(), Password);

            Assert.Equal(SignInStatus.Success, result.Status);
            Assert.Equal("Sam Engineer", Resolve<IUserService>().CurrentUser.Identity.DisplayName);
            // The cache file must not hold the password as plain text.
            Assert.DoesNotContain(Password, File.ReadAllText(Resolve<CacheConfig>().CredentialsCacheFileName));
        }

        [Fact]
        public async Task CustomersComeFromTheApiWhenNewerElseFromTheCache()
        {
            await Resolve<IUserService>().SignIn(Engineer, Password);

            var customers = await Resolve<ICustomerService>().GetCustomers();

            // Names are expected exactly as listed, HTML entities included, and in this order.
            Assert.Equal(new[] { "Smith &amp; Sons Engineering", "O&#39;Brien Plastics", "Acme Tooling Ltd" }, customers.Select(c => c.Name));
            ApiOffline();
            // Offline, the three customers come back from the cache the first call filled.
            Assert.Equal(3, (await Resolve<ICustomerService>().GetCustomers()).Count);

            Settings.Default.ApiBaseUrl = _api.Url;
            var cache = Resolve<ICacheService>();
            // A far-future LastUpdatedUtc makes the cached list newer than the API's, so it wins.
            // The collection initializer adds to the Customers list that the new CustomerList
            // already holds.
            cache.StoreCustomers(new CustomerList { LastUpdatedUtc = new DateTime(2030, 1, 1), Customers = { new Customer { Name = "Cached" } } });
            Assert.Equal("Cached", (await Resolve<ICustomerService>().GetCustomers()).Single().Name);
        }

        [Fact]
        public void MapsAnInspectionToTheFormAndBack()
        {
            var mapper = Resolve<IMapper>();
            var sample = Samples.Inspection();
            // Only the engineer's signature is set, to check that it lands in the view model's
            // signature Content.
            sample.EngineerSignature = new byte[] { 5 };
            var viewModel = mapper.Map<InspectionViewModel>(sample);
            Assert.Equal(new byte[] { 5 }, viewModel.EngineerSignature.Content);
            // As the form does: the signatures are set apart from the mapping.
            viewModel.CustomerSignature = new SignatureViewModel();
            viewModel.CustomerSignature.SetContent(new byte[] { 7 });
            // Replaced as the form does. An empty signature maps back to a null EngineerSignature,
            // while the customer's content comes back as its bytes.
            viewModel.EngineerSignature = new SignatureViewModel();

            var inspection = mapper.Map<Inspection>(viewModel);

            Assert.Equal("Acme &amp; Sons", inspection.Customer);
            Assert.Equal(new DateTime(2026, 3, 4), inspection.Date);
            Assert.Equal(new[] { "Seal", "Labour" }, inspection.Parts.Select(p => p.Description));
            Assert.Equal(1234.5m, inspection.Parts[0].UnitPrice);
            Assert.Equal("photo.jpg", inspection.Attachments.Single().FileName);
            Assert.Equal(new byte[] { 7 }, inspection.CustomerSignature);
            Assert.Null(inspection.EngineerSignature);
        }

        [Fact]
        public async Task SubmitMakesAPackagePendingUploadAndUploadMarksItUploaded()
        {
            await Resolve<IUserService>().SignIn(Engineer, Password);
            // The cast reaches TemplateFileName, which IReportService does not expose. The
            // template goes into this test's own data folder.
            var reportService = (ReportService)Resolve<IReportService>();
            reportService.TemplateFileName = Path.Combine(_dataFolder, "template.docx");
            File.WriteAllBytes(reportService.TemplateFileName, Samples.Template());
            // Stored first so the check below can show that Submit clears the cached inspection.
            Resolve<ICacheService>().StoreCachedInspection(Samples.Inspection());

            var submitted = reportService.Submit(Samples.Inspection());

            Assert.Equal(ActionStatus.Success, submitted.Status);
            var package = Assert.Single(reportService.GetReportPackages());
            Assert.Equal(ReportStatus.PendingUpload, package.Status);
            Assert.Equal("Acme & Sons", package.Customer);
            // The file name is built from the order number, the customer and the date, with the
            // day before the month.
            Assert.Equal("ORD-1 Acme & Sons 04-03-2026.docx", package.Report.ReportPdf.FileName);
            Assert.Contains("Line two", Samples.Open(package.Report.ReportPdf.Content).InnerText);
            // Submit is expected to give each attachment a new non-empty Id and to link it to the
            // package through ReportId.
            var attachment = Assert.IsType<Attachment>(Assert.Single(submitted.Entity.Attachments));
            Assert.Equal(package.Id, attachment.ReportId);
            Assert.NotEqual(Guid.Empty, attachment.Id);
            Assert.False(Resolve<ICacheService>().HasCachedInspection());
            // Submitting also records the machine type and part number as suggestions.
            Assert.Contains("Press", Resolve<ILocalHistoryService>().GetSuggestions(HistoryField.MachineType));
            Assert.Contains("P-1", Resolve<ILocalHistoryService>().GetSuggestions(HistoryField.PartNumber));

            // The package must serialize with the report nested as an object and the attachments
            // as an array.
            var json = JsonSettings.Serialize(package);
            Assert.Contains("\"Report\": {", json);
            Assert.Contains("\"Attachments\": [", json);

            Assert.Equal(ActionStatus.Success, (await reportService.Upload(package)).Status);

            var uploaded = Assert.Single(reportService.GetReportPackages());
            Assert.Equal(ReportStatus.Uploaded, uploaded.Status);
            Assert.NotNull(uploaded.UploadedTimestamp);
            Assert.True(File.Exists(Path.Combine(Resolve<CacheConfig>().InspectionCachePath, package.Id + ".json")));
            Assert.True(File.Exists(Path.Combine(_api.UploadFolder, package.Id + ".json")));
        }

        [Fact]
        public async Task UploadRefusedByTheApiLeavesThePackagePending()
        {
            await Resolve<IUserService>().SignIn(Engineer, Password);
            var reportService = Resolve<IReportService>();
            var package = new ReportPackage { Report = new Report { Id = Guid.NewGuid(), ReportPdf = new Document { FileName = "report.docx" } } };
            Resolve<IUserService>().CurrentUser.Credentials.Password = "Wrong123";

            var result = await reportService.Upload(package);

            Assert.Equal("The report was refused: Denied", result.Message);
            // A refused upload must not mark the package as uploaded.
            Assert.Equal(ReportStatus.PendingUpload, package.Status);
        }
    }
}

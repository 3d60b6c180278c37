/*
 * Runs the app's one window through three panels: sign-in, the report package list and the
 * inspection form. Services are resolved from the container when the window is constructed. A
 * successful sign-in, or a user already signed in, leads to ShowReports, which fills the list and
 * loads customers into a field that ShowInspection hands to the form. Submitting maps the form's
 * inspection with AutoMapper and submits it, then uploads every package still pending, one at a
 * time, with progress in the status line.
 */
namespace Normetra.InspectionsApp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using AutoMapper;
    using Normetra.InspectionsApp.Data;
    using Normetra.InspectionsApp.Helpers;
    using Normetra.InspectionsApp.Services;
    using Normetra.InspectionsApp.ViewModels;
    using Velvelin.Authentication.Results;
    using Velvelin.DependencyInjection;

    /// <summary>
    /// Sign-in, the list of report packages with their upload status, and the inspection form.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these are resolved before
        /// InitializeComponent.
        /// </summary>
        private readonly IUserService _userService = DependencyContainer.Resolve<IUserService>();
        private readonly ICustomerService _customerService = DependencyContainer.Resolve<ICustomerService>();
        private readonly IReportService _reportService = DependencyContainer.Resolve<IReportService>();
        private readonly ICacheService _cacheService = DependencyContainer.Resolve<ICacheService>();
        /// <summary>
        /// Starts empty so a form opened before GetCustomers finishes gets an empty list, not null.
        /// </summary>
        private IList<Customer> _customers = new List<Customer>();

        public MainWindow()
        {
            InitializeComponent();
            // Bindings under LayoutRoot read this window's properties, such as AppScaling.
            LayoutRoot.DataContext = this;
            Style = (Style)FindResource(typeof(Window));

            if (_userService.CurrentUser != null)
                ShowReports();
        }

        public AppScaling AppScaling => AppScaling.Instance;

        private async void SignIn_Clicked(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while the await runs, and the password is cleared whatever
            // the outcome.
            SignInButton.IsEnabled = false;
            var result = await _userService.SignIn(UserNameTextBox.Text, PasswordBox.Password);
            SignInButton.IsEnabled = true;
            PasswordBox.Clear();

            // Failed gets fixed text, and any other non-success status is shown by its enum name,
            // e.g. AccountDisabled gives "You can't sign in: AccountDisabled."
            if (result.Status == SignInStatus.Success)
                ShowReports();
            else
                SignInMessage.Text = result.Status == SignInStatus.Failed ? "The email or password is not right." : $"You can't sign in: {result.Status}.";
        }

        private void SignOut_Clicked(object sender, RoutedEventArgs e)
        {
            _userService.SignOut();
            SignInMessage.Text = string.Empty;
            SignInPanel.Visibility = Visibility.Visible;
            ReportsPanel.Visibility = Visibility.Collapsed;
            InspectionForm.Visibility = Visibility.Collapsed;
            SignOutButton.Visibility = Visibility.Collapsed;
            UserTextBlock.Text = string.Empty;
        }

        /// <summary>
        /// As async void, the panels and list change at once, but _customers is replaced only when
        /// GetCustomers completes, and no caller waits for it.
        /// </summary>
        private async void ShowReports()
        {
            SignInPanel.Visibility = Visibility.Collapsed;
            InspectionForm.Visibility = Visibility.Collapsed;
            ReportsPanel.Visibility = Visibility.Visible;
            SignOutButton.Visibility = Visibility.Visible;
            // Falls back to the credentials' user name when there is no identity or it has no
            // display name.
            UserTextBlock.Text = _userService.CurrentUser.Identity?.DisplayName ?? _userService.CurrentUser.Credentials.UserName;
            ContinueInspectionButton.Visibility = _cacheService.HasCachedInspection() ? Visibility.Visible : Visibility.Collapsed;
            ReportPackagesListView.ItemsSource = _reportService.GetReportPackages();

            _customers = await _customerService.GetCustomers();
        }

        private void NewInspection_Clicked(object sender, RoutedEventArgs e) => ShowInspection(false);

        private void ContinueInspection_Clicked(object sender, RoutedEventArgs e) => ShowInspection(true);

        private void ShowInspection(bool loadCachedInspection)
        {
            InspectionForm.NewInspection(_customers, loadCachedInspection);
            ReportsPanel.Visibility = Visibility.Collapsed;
            InspectionForm.Visibility = Visibility.Visible;
        }

        private async void InspectionForm_Submit(object sender, EventArgs e)
        {
            var inspection = DependencyContainer.Resolve<IMapper>().Map<Inspection>(InspectionForm.Inspection);
            var result = _reportService.Submit(inspection);
            // On failure the form stays open and keeps its data.
            if (result.Status == ApplicationUtils.ActionStatus.Failure)
            {
                MessageBox.Show(result.Message, App.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // ShowReports sets the list before the upload, and UploadPending sets it again
            // afterwards so that the new statuses appear.
            InspectionForm.ClearInspection();
            ShowReports();
            await UploadPending();
        }

        private void InspectionForm_Cancel(object sender, EventArgs e)
        {
            InspectionForm.ClearInspection();
            ShowReports();
        }

        private async void Upload_Clicked(object sender, RoutedEventArgs e) => await UploadPending();

        private async System.Threading.Tasks.Task UploadPending()
        {
            // ToList fixes the set and its count before the first upload runs.
            var pending = _reportService.GetReportPackages().Where(p => p.Status == ReportStatus.PendingUpload).ToList();
            var failures = new List<string>();
            // Uploads run one after another, and a failure is recorded while the loop goes on.
            foreach (var reportPackage in pending)
            {
                StatusTextBlock.Text = $"Uploading {reportPackage.Report.ReportPdf?.FileName}...";
                var result = await _reportService.Upload(reportPackage);
                if (result.Status == ApplicationUtils.ActionStatus.Failure)
                    failures.Add(result.Message);
            }

            // Shows only the first failure, or otherwise the count, e.g. two pending that both
            // succeed give "2 report(s) uploaded." and none pending gives "0 report(s) uploaded."
            StatusTextBlock.Text = failures.Any() ? failures.First() : $"{pending.Count} report(s) uploaded.";
            ReportPackagesListView.ItemsSource = _reportService.GetReportPackages();
        }

        private void Info_Clicked(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is its row's item, and the cast requires that item
            // to be a ReportPackage.
            var reportPackage = (ReportPackage)((FrameworkElement)sender).DataContext;
            new InspectionInfoWindow(reportPackage, JsonSettings.Serialize(reportPackage)) { Owner = this }.ShowDialog();
        }
    }
}

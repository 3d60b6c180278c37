/*
 * Edits one inspection report through an InspectionViewModel held in the Inspection dependency
 * property, which NewInspection must fill before the form is used. NewInspection builds that view
 * model either fresh or from the inspection held by the cache service, then attaches history
 * suggestion lists. While the user edits, every loss of keyboard focus inside the form, and also
 * the Cancel button, maps the view model back to an Inspection and stores it in the cache, so
 * unfinished work can be reloaded. Submit pushes and validates the bound fields and both
 * signatures, asks for confirmation, then raises Submit. ClearInspection empties and drops the
 * view model.
 */
using AutoMapper;
using Normetra.InspectionsApp.Data;
using Normetra.InspectionsApp.Services;
using Normetra.InspectionsApp.ViewModels;
using Velvelin.DependencyInjection;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Normetra.InspectionsApp.UserControls
{
    /// <summary>
    /// Interaction logic for InspectionForm.xaml
    /// </summary>
    public partial class InspectionForm : UserControl
    {
        /// <summary>
        /// Written on focus loss and cancel, and read back by NewInspection when
        /// loadCachedInspection is true.
        /// </summary>
        private readonly ICacheService _cacheService;
        /// <summary>
        /// Supplies the suggestion lists; LoadHistorySuggestions does nothing when this is null.
        /// </summary>
        private readonly ILocalHistoryService _historyService;

        /// <summary>
        /// Null until NewInspection assigns a view model; most handlers below use Inspection
        /// without a null check, so they rely on a form having been started.
        /// </summary>
        public static readonly DependencyProperty InspectionProperty = DependencyProperty.Register(nameof(Inspection), typeof(InspectionViewModel), typeof(InspectionForm), new PropertyMetadata(null));

        #region Properties
        public InspectionViewModel Inspection
        {
            get { return (InspectionViewModel)GetValue(InspectionProperty); }
            set { SetValue(InspectionProperty, value); }
        }
        #endregion

        public event EventHandler Submit;

        public event EventHandler Cancel;

        #region Constructors
        public InspectionForm()
        {
            InitializeComponent();
            // Bindings inside LayoutRoot resolve against this control's own properties, such as
            // Inspection, rather than a DataContext inherited from the parent.
            LayoutRoot.DataContext = this;
            _cacheService = DependencyContainer.Resolve<ICacheService>();
            _historyService = DependencyContainer.Resolve<ILocalHistoryService>();
            // Registered on this control, so it fires when an element of the form loses keyboard
            // focus, and goes with the form.
            PreviewLostKeyboardFocus += OnPreviewLostKeyboardFocus;
            // Shown on every construction; its handler fills the form with sample values.
            ButtonTestData.Visibility = Visibility.Visible;
        }

        private void OnPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The handler stays registered after ClearInspection sets Inspection to null, so this
            // guard is what stops focus changes in the cleared form from throwing.
            if (Inspection is null) return;
            // Runs on each focus change inside the form, so the cache follows edits field by field
            // rather than only on cancel.
            IMapper mapper = DependencyContainer.Resolve<IMapper>();
            Inspection inspection = mapper.Map<Inspection>(Inspection);
            _cacheService.StoreCachedInspection(inspection);
        }
        #endregion

        public void NewInspection(IList<Customer> customers, bool loadCachedInspection)
        {
            // Shallow copy: the view model gets its own list, so later changes to the caller's
            // list don't reach the form, but the Customer objects are shared.
            List<Customer> customersListCopy = new List<Customer>(customers);
            if (loadCachedInspection)
            {
                Inspection inspection = _cacheService.GetCachedInspection();
                IMapper mapper = DependencyContainer.Resolve<IMapper>();
                Inspection = mapper.Map<InspectionViewModel>(inspection);
                Inspection.Customers = customersListCopy;
                // Signatures get fresh view models with content copied only when the cached
                // inspection has one, so a missing signature becomes an empty SignatureViewModel
                // rather than null, which Validate depends on.
                Inspection.CustomerSignature = new SignatureViewModel();
                if (inspection.CustomerSignature != null) Inspection.CustomerSignature.SetContent(inspection.CustomerSignature);
                Inspection.EngineerSignature = new SignatureViewModel();
                if (inspection.EngineerSignature != null) Inspection.EngineerSignature.SetContent(inspection.EngineerSignature);
            }
            else
            {
                Inspection = new InspectionViewModel() { Customers = customersListCopy };
            }

            // Runs on both branches, so a restored inspection also gets current suggestions.
            LoadHistorySuggestions(Inspection);
        }

        private void LoadHistorySuggestions(InspectionViewModel inspection)
        {
            if (inspection is null || _historyService is null) return;

            // ToList takes a snapshot, so history recorded later is not offered until the next
            // NewInspection.
            inspection.MachineTypeSuggestions = _historyService.GetSuggestions(HistoryField.MachineType).ToList();
            inspection.SerialNumberSuggestions = _historyService.GetSuggestions(HistoryField.SerialNumber).ToList();
            inspection.PartNumberSuggestions = _historyService.GetSuggestions(HistoryField.PartNumber).ToList();
        }

        public void ClearInspection()
        {
            // Requires a started form; a second call without a NewInspection in between
            // dereferences null here.
            Inspection.Clear();
            Inspection = null;
            App.GCCollect();
        }

        #region Events
        private void ButtonAttachFile_Clicked(object sender, RoutedEventArgs e)
        {
            string initialDirectory = Properties.Settings.Default.LastAttachmentFolder;
            // An unset, blank or since-deleted remembered folder falls back to the user's
            // Documents folder.
            if (string.IsNullOrWhiteSpace(initialDirectory) || !Directory.Exists(initialDirectory)) initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            OpenFileDialog openDialog = new OpenFileDialog()
            {
                Filter = "All files (*.*)|*.*",
                Multiselect = true,
                Title = "Select Attachments",
                InitialDirectory = initialDirectory
            };
            if (openDialog.ShowDialog() == true)
            {
                try
                {
                    // The folder is taken from the first selected file, since one dialog selection
                    // comes from a single folder, and it is saved before any file is read, so it
                    // is remembered even if reading fails.
                    Properties.Settings.Default.LastAttachmentFolder = Path.GetDirectoryName(openDialog.FileNames.First());
                    Properties.Settings.Default.Save();

                    // Each file is read whole into memory; if one read throws, the files already
                    // added stay attached, the rest are skipped and a single warning is shown.
                    foreach (string filePath in openDialog.FileNames)
                    {
                        Document document = new Document()
                        {
                            Id = Guid.NewGuid(),
                            Content = File.ReadAllBytes(filePath),
                            FileName = Path.GetFileName(filePath)
                        };
                        Inspection.Attachments.Add(document);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Could not add attachment.\r\n\r\n{ex.Message}", App.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            // Runs whether the dialog was accepted or cancelled.
            App.GCCollect();
        }

        private void ButtonRemoveAttachment_Click(object sender, RoutedEventArgs e)
        {
            var senderButton = (FrameworkElement)sender;
            // The clicked button's DataContext must be the attachment it belongs to; the same
            // object is then removed from the collection.
            var attachment = (IFileContent)senderButton.DataContext;
            Inspection.Attachments.Remove(attachment);
        }

        private void ButtonSubmit_Clicked(object sender, RoutedEventArgs e)
        {
            // Validation comes first, so an invalid report never reaches the confirmation prompt.
            if (!Validate())
            {
                MessageBox.Show("One or more fields have errors. Please review the report.", App.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            
            MessageBoxResult result = MessageBox.Show("This report is complete, do you want to submit it?", App.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // Raised only on Yes; answering No leaves the form open and unchanged.
                Submit?.Invoke(this, new EventArgs());
            }
        }

        private bool Validate()
        {
            // Errors are accumulated rather than returned early, so every field gets its binding
            // pushed and its error shown in one pass.
            var valid = true;
            var fieldsToValidate = new (FrameworkElement, DependencyProperty)[]
            {
                (AddressTextBox, TextBox.TextProperty),
                (ContactTextBox, TextBox.TextProperty),
                (MachineTypeTextBox, ComboBox.TextProperty),
                (CycleCountTextBox, TextBox.TextProperty),
                (SerialNumberTextBox, ComboBox.TextProperty),
                (EngineerTextBox, TextBox.TextProperty),
                (EngineersReportTextBox, TextBox.TextProperty),
                (CustomerNameTextBox, TextBox.TextProperty),
                (CustomerPositionTextBox, TextBox.TextProperty)
            };

            foreach (var (control, property) in fieldsToValidate)
            {
                // UpdateSource writes the control's current value to the view model and runs its
                // validation, so untouched fields are checked too; the null-conditional skips a
                // control with no binding on that property.
                control.GetBindingExpression(property)?.UpdateSource();
                if (Validation.GetHasError(control)) valid = false;
            }

            // No null-conditional here: the date picker's SelectedDate binding must exist or this
            // throws.
            DatePicker.GetBindingExpression(DatePicker.SelectedDateProperty).UpdateSource();
            if (Validation.GetHasError(DatePicker)) valid = false;

            // Both signatures are validated before their results are combined, so each one updates
            // its own state even when the other is already invalid.
            Inspection.CustomerSignature.Validate();
            Inspection.EngineerSignature.Validate();
            valid = valid && Inspection.CustomerSignature.IsValid && Inspection.EngineerSignature.IsValid;
            return valid;
        }

        private void ButtonCancel_Clicked(object sender, RoutedEventArgs e)
        {
            // Unvalidated state is cached before Cancel is raised, so a later NewInspection with
            // loadCachedInspection true restores it.
            IMapper mapper = DependencyContainer.Resolve<IMapper>();
            Inspection inspection = mapper.Map<Inspection>(Inspection);
            _cacheService.StoreCachedInspection(inspection);
            Cancel?.Invoke(this, new EventArgs());
        }

        private void GetCustomerSignature_Click(object sender, MouseButtonEventArgs e)
        {
            SignatureWindow sigWin = new SignatureWindow();
            sigWin.Title = "Customer Signature";
            // Modal over the main window; the signature is replaced only when the dialog returns
            // true, so closing it keeps the previous one.
            sigWin.Owner = Application.Current.MainWindow;
            if (sigWin.ShowDialog() == true)
                Inspection.CustomerSignature.SetContent(sigWin.Signature);
        }

        private void ClearCustomerSignature_Click(object sender, RoutedEventArgs e)
        {
            // Passing null empties the signature while keeping its view model, which Validate
            // still calls into.
            Inspection.CustomerSignature.SetContent(null);
        }

        private void GetEngineerSignature_Click(object sender, MouseButtonEventArgs e)
        {
            SignatureWindow sigWin = new SignatureWindow();
            sigWin.Title = "Engineer Signature";
            sigWin.Owner = Application.Current.MainWindow;
            if (sigWin.ShowDialog() == true)
                Inspection.EngineerSignature.SetContent(sigWin.Signature);
        }

        private void ClearEngineerSignature_Click(object sender, RoutedEventArgs e)
        {
            Inspection.EngineerSignature.SetContent(null);
        }

        private void ButtonTestData_Clicked(object sender, RoutedEventArgs e)
        {
            // The price matches the sample quantity: unitPrice 15 times Quantity 100 gives 1500.
            int unitPrice = 15;
            int price = 1500;

            Inspection.SelectedCustomer = Inspection.Customers.First();
            Inspection.Contact = "Test Contact";
            Inspection.OrderNumber = "ORDER1234";
            Inspection.MachineType = "Machine A";
            Inspection.CycleCount = "100000";
            Inspection.SerialNumber = "MA-1234";
            Inspection.Engineer = "Test Engineer";
            Inspection.Time = "12:34";
            Inspection.EngineersReport = "This is a report by the engineer.\r\nLorem ipsum dolor sit amet, consectetur adipiscing elit. Aliquam pellentesque sodales magna volutpat mattis. Nunc vitae arcu risus. Nulla scelerisque, quam dapibus pulvinar vehicula, dui nisi ultrices orci, eu venenatis est purus sit amet turpis. Nullam ac eros nec nisl sollicitudin molestie bibendum vitae dui. Aliquam lobortis velit neque, nec interdum libero pulvinar quis. Curabitur porttitor ante risus. Ut consequat metus in elit vestibulum, elementum euismod ante vulputate.\r\nNunc tempus pharetra libero ut iaculis. Phasellus elementum, neque sit amet dapibus ullamcorper, tortor magna ornare diam, at egestas est mi non lorem.";
            Inspection.Parts[0].Description = "Generic Part A";
            Inspection.Parts[0].Quantity = 100;
            Inspection.Parts[0].Source = "Supplier A";
            Inspection.Parts[0].PartNumber = "PART-01";
            Inspection.Parts[0].UnitPrice = unitPrice;
            Inspection.Parts[0].Price = price;
            Inspection.CustomerName = "Test A. Contact";
            Inspection.CustomerPosition = "Supervisor";
            Inspection.EngineerName = "Test A. Enginner";
            Inspection.OrderNumber2 = "ORDER1234 Again";
        }
        #endregion
    }
}

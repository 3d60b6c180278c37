/*
 * Holds every field of the inspection form, the customers to choose from and the suggestion lists,
 * each behind a property that sets its backing field with Set. Picking a customer copies its name
 * and address into editable text fields, which can still be changed afterwards. Parts starts with
 * one empty row for each template row. Clear lets go of the file bytes held by the attachments and
 * signatures.
 */
namespace Normetra.InspectionsApp.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Normetra.InspectionsApp.Data;

    /// <summary>
    /// The inspection form's state; AutoMapper maps it to and from Inspection by member name.
    /// Text starts empty rather than null, as the report fills each token with it.
    /// </summary>
    public class InspectionViewModel : ViewModelBase
    {
        /// <summary>
        /// The report template has this many numbered part rows.
        /// </summary>
        public const int PartRows = 5;

        /// <summary>
        /// Starts as an empty list, not null, and stays so until a new list is set.
        /// </summary>
        private List<Customer> _customers = new List<Customer>();
        /// <summary>
        /// Null until the user picks a customer.
        /// </summary>
        private Customer _selectedCustomer;
        private string _customer = string.Empty;
        private string _address = string.Empty;
        private string _contact = string.Empty;
        private string _orderNumber = string.Empty;
        private string _machineType = string.Empty;
        private string _cycleCount = string.Empty;
        /// <summary>
        /// Defaults to the day the model is made; it is nullable, so the date can be cleared.
        /// </summary>
        private DateTime? _date = DateTime.Today;
        private string _time = string.Empty;
        private string _serialNumber = string.Empty;
        private string _engineer = string.Empty;
        private string _engineersReport = string.Empty;
        /// <summary>
        /// Starts with PartRows (five) empty rows, each its own InspectionPartViewModel, so the
        /// table shows every row before anything is typed.
        /// </summary>
        private ObservableCollection<InspectionPartViewModel> _parts = new ObservableCollection<InspectionPartViewModel>(Enumerable.Range(0, PartRows).Select(i => new InspectionPartViewModel()));
        /// <summary>
        /// The totals are separate fields; nothing in this class works them out from Parts.
        /// </summary>
        private decimal? _totalPartsLabour;
        private decimal? _vat;
        private decimal? _invoiceTotal;
        private string _customerName = string.Empty;
        private string _customerPosition = string.Empty;
        /// <summary>
        /// The signature models exist from the start, but Clear still checks for null because the
        /// setter accepts null.
        /// </summary>
        private SignatureViewModel _customerSignature = new SignatureViewModel();
        private string _engineerName = string.Empty;
        private string _orderNumber2 = string.Empty;
        private SignatureViewModel _engineerSignature = new SignatureViewModel();
        /// <summary>
        /// Holds any IFileContent; Clear empties this same collection instead of setting a new one.
        /// </summary>
        private ObservableCollection<IFileContent> _attachments = new ObservableCollection<IFileContent>();
        /// <summary>
        /// The suggestion lists start empty, so a form with no history offers nothing.
        /// </summary>
        private List<string> _machineTypeSuggestions = new List<string>();
        private List<string> _serialNumberSuggestions = new List<string>();
        private List<string> _partNumberSuggestions = new List<string>();

        public List<Customer> Customers { get => _customers; set => Set(ref _customers, value); }

        /// <summary>
        /// Choosing a customer fills the inspection's customer name and address.
        /// </summary>
        public Customer SelectedCustomer
        {
            get => _selectedCustomer;
            set
            {
                Set(ref _selectedCustomer, value);
                // A null selection leaves Customer and Address as they are, so clearing the choice
                // does not wipe what was typed.
                if (value != null)
                {
                    // The values are copied once: later edits to Customer or Address do not change
                    // SelectedCustomer, and choosing another customer overwrites them.
                    Customer = value.Name;
                    Address = value.Address;
                }
            }
        }

        /// <summary>
        /// This is the text that goes into the inspection, kept apart from SelectedCustomer, so it
        /// can hold a name that is not in Customers.
        /// </summary>
        public string Customer { get => _customer; set => Set(ref _customer, value); }
        public string Address { get => _address; set => Set(ref _address, value); }
        public string Contact { get => _contact; set => Set(ref _contact, value); }
        public string OrderNumber { get => _orderNumber; set => Set(ref _orderNumber, value); }
        public string MachineType { get => _machineType; set => Set(ref _machineType, value); }
        public string CycleCount { get => _cycleCount; set => Set(ref _cycleCount, value); }
        public DateTime? Date { get => _date; set => Set(ref _date, value); }
        public string Time { get => _time; set => Set(ref _time, value); }
        public string SerialNumber { get => _serialNumber; set => Set(ref _serialNumber, value); }
        public string Engineer { get => _engineer; set => Set(ref _engineer, value); }
        public string EngineersReport { get => _engineersReport; set => Set(ref _engineersReport, value); }
        /// <summary>
        /// Setting a new collection replaces all rows, and nothing checks that it has PartRows of
        /// them.
        /// </summary>
        public ObservableCollection<InspectionPartViewModel> Parts { get => _parts; set => Set(ref _parts, value); }
        public decimal? TotalPartsLabour { get => _totalPartsLabour; set => Set(ref _totalPartsLabour, value); }
        public decimal? Vat { get => _vat; set => Set(ref _vat, value); }
        public decimal? InvoiceTotal { get => _invoiceTotal; set => Set(ref _invoiceTotal, value); }
        public string CustomerName { get => _customerName; set => Set(ref _customerName, value); }
        public string CustomerPosition { get => _customerPosition; set => Set(ref _customerPosition, value); }
        public SignatureViewModel CustomerSignature { get => _customerSignature; set => Set(ref _customerSignature, value); }
        public string EngineerName { get => _engineerName; set => Set(ref _engineerName, value); }
        public string OrderNumber2 { get => _orderNumber2; set => Set(ref _orderNumber2, value); }
        public SignatureViewModel EngineerSignature { get => _engineerSignature; set => Set(ref _engineerSignature, value); }
        public ObservableCollection<IFileContent> Attachments { get => _attachments; set => Set(ref _attachments, value); }
        public List<string> MachineTypeSuggestions { get => _machineTypeSuggestions; set => Set(ref _machineTypeSuggestions, value); }
        public List<string> SerialNumberSuggestions { get => _serialNumberSuggestions; set => Set(ref _serialNumberSuggestions, value); }
        public List<string> PartNumberSuggestions { get => _partNumberSuggestions; set => Set(ref _partNumberSuggestions, value); }

        /// <summary>
        /// Lets go of the attachments' and signatures' bytes before the form drops this model.
        /// </summary>
        public void Clear()
        {
            // Empties the collection in place, so a view still bound to it shows no attachments.
            Attachments.Clear();
            // The null check is needed because either signature property can be set to null.
            CustomerSignature?.SetContent(null);
            EngineerSignature?.SetContent(null);
        }
    }
}

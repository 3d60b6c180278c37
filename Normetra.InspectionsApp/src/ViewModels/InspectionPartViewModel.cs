namespace Normetra.InspectionsApp.ViewModels
{
    /// <summary>
    /// One row of the parts table; text starts empty rather than null, as the report fills each
    /// token with it.
    /// </summary>
    public class InspectionPartViewModel : ViewModelBase
    {
        private string _description = string.Empty;
        private int? _quantity;
        private string _source = string.Empty;
        private string _partNumber = string.Empty;
        private decimal? _unitPrice;
        private decimal? _price;

        public string Description { get => _description; set => Set(ref _description, value); }
        public int? Quantity { get => _quantity; set => Set(ref _quantity, value); }
        public string Source { get => _source; set => Set(ref _source, value); }
        public string PartNumber { get => _partNumber; set => Set(ref _partNumber, value); }
        public decimal? UnitPrice { get => _unitPrice; set => Set(ref _unitPrice, value); }
        public decimal? Price { get => _price; set => Set(ref _price, value); }
    }
}

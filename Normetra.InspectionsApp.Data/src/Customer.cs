namespace Normetra.InspectionsApp.Data
{
    /// <summary>
    /// A customer as the API lists it; the inspection form copies Name and Address into the
    /// inspection.
    /// </summary>
    public class Customer
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }
}

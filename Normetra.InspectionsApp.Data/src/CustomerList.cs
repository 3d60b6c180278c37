/*
 * Holds a list of customers together with the UTC time it was last updated.
 */
using System;
using System.Collections.Generic;

namespace Normetra.InspectionsApp.Data
{
    public class CustomerList
    {
        public DateTime LastUpdatedUtc { get; set; }
        public List<Customer> Customers { get; set; }

        public CustomerList()
        {
            // MinValue marks a list never updated, so any real timestamp compares later.
            LastUpdatedUtc = DateTime.MinValue;
            Customers = new List<Customer>();
        }
    }
}

/*
 * Carries one business partner between BusinessPartnerProvider and its callers.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Partner
{
    /// <summary>
    /// A business partner (customer) of a company.
    /// </summary>
    public class BusinessPartnerInfo : FleetDataItem
    {
        /// <summary>
        /// Id is the int partnerid that the provider's other calls take.
        /// </summary>
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string SalespersonCode { get; set; }
        public string SalespersonName { get; set; }
        public string Notes { get; set; }
    }
}

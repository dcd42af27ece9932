using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Customer
{
    /// <summary>
    /// The parameters configured for a company.
    /// </summary>
    public class CustomerParams : FleetDataItem
    {
    }
}

using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// The header and footer of the fuel truck reports.
    /// </summary>
    public class FuelReportHeaderFooterItem : FleetDataItem
    {
    }
}

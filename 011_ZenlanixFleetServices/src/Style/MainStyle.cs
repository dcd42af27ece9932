using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Style
{
    /// <summary>
    /// The main style of a site (the page title it shows).
    /// </summary>
    public class MainStyle : FleetDataItem
    {
        public string PageTitle { get; set; }
    }
}

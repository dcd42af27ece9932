using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Styles
{
    /// <summary>
    /// A UI style of a company: the colours of the title bar, the menu and the charts (HTML colours).
    /// </summary>
    public class CustUIStyle : FleetDataItem
    {
        public int UIStyleID { get; set; }
        public string UIStyleName { get; set; }
        public bool IsDefault { get; set; }
        public string TitleBarColor { get; set; }
        public string MenuBackgroundColor { get; set; }
        public string ChartTitleBackgroundColor { get; set; }
        public string ChartBorderColor { get; set; }
    }
}

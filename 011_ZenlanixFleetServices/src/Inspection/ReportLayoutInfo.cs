/*
 * Carries one report layout between client and service: an Id, the TemplateTargets value it
 * belongs to, three logo images as raw bytes (LOGO, CenterLOGO, RightLOGO) and left, centre and
 * right text for the page header and footer.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// The header, footer and logos of an inspection report.
    /// </summary>
    public class ReportLayoutInfo : FleetDataItem
    {
        public string Id { get; set; }
        public TemplateTargets Target { get; set; }
        public byte[] LOGO { get; set; }
        public byte[] CenterLOGO { get; set; }
        public byte[] RightLOGO { get; set; }
        public string PageHeaderLeft { get; set; }
        public string PageHeaderCenter { get; set; }
        public string PageHeaderRight { get; set; }
        public string PageFooterLeft { get; set; }
        public string PageFooterCenter { get; set; }
        public string PageFooterRight { get; set; }
    }
}

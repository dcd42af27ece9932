/*
 * Holds a named style with an ID, a description and seven FICColor settings for the workspace
 * title, chart title, chart border and board. None carries a column mapping, and each color keeps
 * its type's default until assigned.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class StyleInfo : FICDataTransferObject
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public FICColor WorkspaceTitleBackgroundColor { get; set; }
        public FICColor WorkspaceTitleForegroundColor { get; set; }
        public FICColor ChartTitleBackgroundColor { get; set; }
        public FICColor ChartTitleForegroundColor { get; set; }
        public FICColor ChartBorderColor { get; set; }
        public FICColor BoardBackgroundColor { get; set; }
        public FICColor BoardForegroundColor { get; set; }
    }
}

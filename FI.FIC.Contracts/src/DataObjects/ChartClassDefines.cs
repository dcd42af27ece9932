/*
 * Gives each chart class IID a short name and tests a chart for the FRPT, free chart and
 * column-line classes; every lookup first runs the IID through Normalize, which turns null into an
 * empty string and strips surrounding whitespace and braces.
 */
using System;
using System.Collections.Generic;

namespace FI.FIC.Contracts.DataObjects
{
    /// <summary>
    /// The chart classes by their class IID (the ChartClassIID of a chart), as the chart
    /// structures are told apart when read back: the name of each class and tests for the classes
    /// that are handled apart. IIDs are compared without regard to case or braces.
    /// </summary>
    public static class ChartClassDefines
    {
        /// <summary>
        /// The IIDs are stored bare and uppercase; callers may pass them braced or in lower case,
        /// since lookups normalize and ignore case.
        /// </summary>
        public const string Grid2DIID = "A570F4BD-79A9-488B-8D26-7D3871061718";
        public const string Grid3DIID = "10FDC141-4F5E-4EA8-AD69-1D1040CD3A5F";
        public const string ListIID = "0C0D543E-C659-4E9F-B408-CE9392A495AD";
        public const string RSSIID = "A43A7DC9-F8F3-4202-84F8-34B3239960CC";
        public const string VideoIID = "1A810091-A69B-4FD0-9A4C-5D57AF7EBE7F";
        public const string StockIID = "2CA6E0D1-D675-4A2C-8BEF-325CFCD674BB";
        public const string FavoritesIID = "FBA92B54-E4A1-4CED-8C71-72BA307909C5";
        public const string AlertIID = "DD84F196-0028-4E38-A36D-27C214F65C53";
        public const string Column2DIID = "2F9F6C14-FA70-4F31-8BAB-01A32933EFCE";
        public const string Column3DIID = "228D7392-9BE7-4D22-87A0-61444B48F7D2";
        public const string Bar2DIID = "2EF390CC-AB7A-402B-8624-6B38ECCC1440";
        public const string Bar3DIID = "F7233BA2-B13C-4062-9E68-F2AE102B2ED2";
        public const string Line2DIID = "04941378-D5B2-462A-8A5F-C92BC344F1F1";
        public const string Line3DIID = "9A6CBBEA-9108-4FC1-9A2E-1411139F41CF";
        public const string ColumnLineIID = "2254A334-3C12-4F1C-A12C-82FADA556BA4";
        public const string PieIID = "18923B34-9288-4079-B16A-C04ED1E09A63";
        public const string GaugeIID = "FD555BDE-8BAC-4F89-99CC-09C5D9C11F58";
        public const string ScatterPlotIID = "3E47D021-F7E6-42EC-96E3-C4626C7E176B";
        /// <summary>
        /// The financial report (FIFRS / FRPT) chart.
        /// </summary>
        public const string FRPTIID = "DFEB1C9A-10A3-4BA3-BAD1-DA5108C703EA";
        public const string FreeChartIID = "7F8C5164-5960-4A65-9501-3DF88F90F4E5";
        public const string WebFormIID = "6F35DB66-32A8-43AE-8B4E-FB74FC8BA971";
        public const string MapViewIID = "0C71443C-49B5-474D-B1CD-1A53030DEC53";

        /// <summary>
        /// A repeated key in this initializer would throw when the class is first used, so each
        /// constant must stay distinct; the ignore-case comparer is what lets a lowercase IID find
        /// its name.
        /// </summary>
        private static readonly Dictionary<string, string> Names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { Grid2DIID, "Grid" }, { Grid3DIID, "Grid3D" }, { ListIID, "List" }, { RSSIID, "RSS" },
            { VideoIID, "Video" }, { StockIID, "Stock" }, { FavoritesIID, "Favorites" }, { AlertIID, "Alert" },
            { Column2DIID, "Column" }, { Column3DIID, "Column3D" }, { Bar2DIID, "Bar" }, { Bar3DIID, "Bar3D" },
            { Line2DIID, "Line" }, { Line3DIID, "Line3D" }, { ColumnLineIID, "ColumnLine" }, { PieIID, "Pie" },
            { GaugeIID, "Gauge" }, { ScatterPlotIID, "ScatterPlot" }, { FRPTIID, "FRPT" }, { FreeChartIID, "FreeChart" },
            { WebFormIID, "WebForm" }, { MapViewIID, "MapView" }
        };

        /// <summary>
        /// The class name of a chart class IID, or an empty string for an unknown IID.
        /// </summary>
        public static string GetNameByChartClassID(string chartClassIID)
        {
            string name;
            // For example, " {04941378-d5b2-462a-8a5f-c92bc344f1f1} " normalizes to the bare GUID
            // and yields "Line", while null normalizes to empty and yields an empty string.
            return Names.TryGetValue(Normalize(chartClassIID), out name) ? name : string.Empty;
        }

        /// <summary>
        /// True only for FRPTIID, in any case or bracing.
        /// </summary>
        public static bool IsFifrsChart(string chartClassIID)
        {
            return Is(chartClassIID, FRPTIID);
        }

        public static bool IsFreeChart(string chartClassIID)
        {
            return Is(chartClassIID, FreeChartIID);
        }

        public static bool IsColumnLine(string chartClassIID)
        {
            return Is(chartClassIID, ColumnLineIID);
        }

        private static bool Is(string chartClassIID, string classIID)
        {
            // Only the caller's value is normalized; classIID is compared as given, so it must be
            // one of the bare constants above.
            return string.Equals(Normalize(chartClassIID), classIID, StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(string iid)
        {
            // Trim runs before the brace trim, and Trim('{', '}') removes every leading and
            // trailing brace, so "{{X}}" becomes "X", but "{ X }" keeps its inner spaces and
            // matches nothing.
            return iid == null ? string.Empty : iid.Trim().Trim('{', '}');
        }
    }
}

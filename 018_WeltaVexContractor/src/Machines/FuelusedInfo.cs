/*
 * Holds one fuel-used reading and one idle-hours reading for an asset, each tagged with its data
 * source and whether it is the primary source.
 */
using System;

namespace WeltaVex.Contractor.Machines
{
    public class FuelusedInfo
    {
        public long AssetID { get; set; }
        public string DataSource { get; set; }
        public string SubSource { get; set; }
        public string DataSourceName { get; set; }
        public DateTime AsofTime { get; set; }
        public DateTime AsofTimeLocal { get; set; }
        public bool IsPrimary { get; set; }
        public double Amount { get; set; }
        public double Percent { get; set; }
        public string UOM { get; set; }
        public string PercentText { get; set; }

        /// <summary>
        /// Formats only the local timestamp, using the current culture's default pattern; because
        /// it is a non-nullable DateTime, there is no empty case, and an unset value prints as
        /// DateTime.MinValue.
        /// </summary>
        public string ReceivedDateStr { get => AsofTimeLocal.ToString(); }
    }

    public class IdlehoursInfo
    {
        public long AssetID { get; set; }
        public string DataSource { get; set; }
        public string SubSource { get; set; }
        public string DataSourceName { get; set; }
        public DateTime AsofTime { get; set; }
        public DateTime AsofTimeLocal { get; set; }
        public bool IsPrimary { get; set; }
        public double Hours { get; set; }


        public string UOM { get; set; }
        public string ReceivedDateStr { get => AsofTimeLocal.ToString(); }
    }
}

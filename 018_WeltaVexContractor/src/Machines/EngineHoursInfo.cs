/*
 * Serializable records for engine-hour data: a reading from one data source with a corrected
 * value, a request to adjust an asset's hours, three device-specific raw-versus-calculated reading
 * shapes, and a logged adjustment entry. Each hour value that has a backing field is clamped and
 * rounded inside its setter, so stored values never go negative however they are assigned,
 * deserialization included. Read-only text properties format DateTime fields for display, and only
 * those tagged [DataMember] belong to the contract.
 */
using System;
using System.Runtime.Serialization;

namespace WeltaVex.Contractor.Machines
{
    [DataContract]
    public class EngineHoursInfo
    {
        [DataMember]
        public long AssetID { get; set; }
        [DataMember]
        public string DataSource { get; set; }
        [DataMember]
        public string SubSource { get; set; }
        [DataMember]
        public string DataSourceName { get; set; }
        [DataMember]
        public DateTime AsofTime { get; set; }
        [DataMember]
        public DateTime AsofTimeLocal { get; set; }
        [DataMember]
        public bool IsPrimary { get; set; }
        [DataMember]
        public double Hours { get; set; }
        [DataMember]
        public string UOM { get; set; }
        /// <summary>
        /// Backing store for Corrected; starts at 0 and changes only through the setter below.
        /// </summary>
        private double _Corrected = 0;
        [DataMember]
        public double Corrected
        {
            get { return _Corrected; }
            set
            {
                // Anything not above zero becomes 0, negatives and NaN included, since NaN > 0 is
                // false. Math.Round then keeps two decimals, e.g. -3.5 → 0 and 1234.5678 →
                // 1234.57.
                value = value > 0 ? value : 0;
                _Corrected = Math.Round(value, 2);
            }
        }

        /// <summary>
        /// Not a [DataMember], so it is not serialized. It formats AsofTimeLocal with the default
        /// DateTime.ToString, which follows the current thread culture rather than the fixed
        /// pattern the EventTimeText properties use.
        /// </summary>
        public string ReceivedDateStr
        {
            get
            {
                return this.AsofTimeLocal.ToString();
            }
        }
    }

    /// <summary>
    /// Input for changing an asset's engine hours: the new value and its date, notes, a minute
    /// offset, and the data source it applies to.
    /// </summary>
    [DataContract]
    public class AdjustEngineHoursInfo
    {
        /// <summary>
        /// Backing store for EngineHours, written only through the clamping setter.
        /// </summary>
        private double _EngineHours = 0;
        [DataMember]
        public string CustomerID { get; set; }
        [DataMember]
        public long AssetID { get; set; }
        [DataMember]
        public DateTime EngineHoursDate { get; set; }
        [DataMember]
        public double EngineHours {
            get 
            {
                return _EngineHours;
            }
            set
            {
                // Same clamp-and-round rule as EngineHoursInfo.Corrected, e.g. 250.004 → 250 and
                // -1 → 0.
                value = value > 0 ? value : 0;
                _EngineHours = Math.Round(value, 2);
            }
        }
        [DataMember]
        public string Notes { get; set; }
        [DataMember]
        public int OffsetMinute { get; set; }
        [DataMember]
        public string DataSource { get; set; }
    }

    /// <summary>
    /// One timestamped reading keyed by a device identifier, holding two channel pairs that each
    /// put a raw value beside its calculated value. None of these doubles is clamped or rounded.
    /// </summary>
    [DataContract]
    public class CalampEngineHoursInfo
    {
        [DataMember]
        public Int64 AssetId { get; set; }
        [DataMember]
        public string DeviceAirId { get; set; }
        [DataMember]
        public DateTime AsofTime { get; set; }
        [DataMember]
        public string UOM { get; set; }
        [DataMember]
        public double Gps { get; set; }
        [DataMember]
        public double Gps_Calc { get; set; }
        [DataMember]
        public double VBUS { get; set; }
        [DataMember]
        public double VBUS_Calc { get; set; }
        /// <summary>
        /// Recomputed from AsofTime on each read as month/day/four-digit year with a 12-hour clock
        /// and AM/PM. It has no [DataMember], so it stays out of the serialized form.
        /// </summary>
        public string EventTimeText
        {
            get
            {
                return AsofTime.ToString("M/d/yyyy h:mm tt");
            }
        }

        [DataMember]
        public DateTime AsofTimeLocal { get; set; }
        public string EventTimeLocalText
        {
            get
            {
                return AsofTimeLocal.ToString("M/d/yyyy h:mm tt");
            }
        }
    }

    /// <summary>
    /// Same shape as CalampEngineHoursInfo, but keyed by a device serial number and with only the
    /// VBUS raw/calculated pair.
    /// </summary>
    [DataContract]
    public class PedigreeEngineHoursInfo
    {
        [DataMember]
        public Int64 AssetId { get; set; }
        [DataMember]
        public string DeviceSN { get; set; }
        [DataMember]
        public DateTime AsofTime { get; set; }
        [DataMember]
        public string UOM { get; set; }
        [DataMember]
        public double VBUS { get; set; }
        [DataMember]
        public double VBUS_Calc { get; set; }
        public string EventTimeText
        {
            get
            {
                return AsofTime.ToString("M/d/yyyy h:mm tt");
            }
        }

        [DataMember]
        public DateTime AsofTimeLocal { get; set; }
        public string EventTimeLocalText
        {
            get
            {
                return AsofTimeLocal.ToString("M/d/yyyy h:mm tt");
            }
        }
    }

    /// <summary>
    /// A reading with a serial number and a single Raw/Calculated pair in place of named channels;
    /// neither value is clamped.
    /// </summary>
    [DataContract]
    public class OEMDD2EngineHoursInfo
    {
        [DataMember]
        public Int64 AssetId { get; set; }
        [DataMember]
        public string SN { get; set; }
        [DataMember]
        public DateTime AsofTime { get; set; }
        [DataMember]
        public string UOM { get; set; }
        [DataMember]
        public double Raw { get; set; }
        [DataMember]
        public double Calculated { get; set; }
        public string EventTimeText
        {
            get
            {
                return AsofTime.ToString("M/d/yyyy h:mm tt");
            }
        }

        [DataMember]
        public DateTime AsofTimeLocal { get; set; }
        public string EventTimeLocalText
        {
            get
            {
                return AsofTimeLocal.ToString("M/d/yyyy h:mm tt");
            }
        }
    }

    /// <summary>
    /// One logged adjustment of an asset's engine hours, with plain and local timestamps, the new
    /// value, notes and the acting user name.
    /// </summary>
    [DataContract]
    public class AssetEngineHoursAdjustItem
    {
        /// <summary>
        /// Backing store for EngineHours, written only through the clamping setter.
        /// </summary>
        private double _EngineHours = 0;

        [DataMember]
        public Int64 LogId { get; set; }
        [DataMember]
        public Int64 AssetId { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public string VIN { get; set; }
        [DataMember]
        public DateTime AdjustmentTime { get; set; }
        /// <summary>
        /// Tagged [DataMember] yet get-only: the text is rebuilt from AdjustmentTime on every read,
        /// so it changes only when that field does.
        /// </summary>
        [DataMember]
        public string AdjustmentTimeText {
            get
            {
                return AdjustmentTime.ToString("M/d/yyyy h:mm tt");
            }
        }
        [DataMember]
        public DateTime EngineHoursTime { get; set; }
        [DataMember]
        public string EngineHoursTimeText
        {
            get
            {
                return EngineHoursTime.ToString("M/d/yyyy h:mm tt");
            }
        }
        [DataMember]
        public DateTime AdjustmentLocalTime { get; set; }
        [DataMember]
        public string AdjustmentLocalTimeText
        {
            get
            {
                return AdjustmentLocalTime.ToString("M/d/yyyy h:mm tt");
            }
        }

        [DataMember]
        public DateTime EngineHoursLocalTime { get; set; }
        [DataMember]
        public string EngineHoursLocalTimeText
        {
            get
            {
                return EngineHoursLocalTime.ToString("M/d/yyyy h:mm tt");
            }
        }
        [DataMember]
        public double EngineHours
        {
            get
            {
                return _EngineHours;
            }
            set
            {
                // Negative or NaN hours are stored as 0, and every other value is rounded to two
                // decimals before storing.
                value = value > 0 ? value : 0;
                _EngineHours = Math.Round(value, 2);
            }
        }
        [DataMember]
        public string Notes { get; set; }
        [DataMember]
        public string UserName { get; set; }
    }
}

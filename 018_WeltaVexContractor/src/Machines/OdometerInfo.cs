/*
 * Serializable records for odometer data, in parallel with the engine-hour types. They cover a
 * reading per data source with raw and corrected distances, an adjustment request that also
 * carries its unit, raw-versus-calculated readings in three device-specific shapes, a record
 * naming an asset's data source and sub-source, and a logged adjustment entry. Every odometer
 * value with a backing field passes through a setter that turns non-positive input into 0 and
 * rounds to two decimals. In the adjustment log the timestamp text properties are serialized, but
 * their empty private setters drop any incoming text, so the text always follows the DateTime
 * fields.
 */
using System;
using System.Runtime.Serialization;

namespace WeltaVex.Contractor.Machines
{
    [DataContract]
    public class OdometerInfo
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
        /// <summary>
        /// Backing store for Odometer; it is 0 until a value passes through the setter.
        /// </summary>
        private double _Odometer = 0;
        [DataMember]
        public double Odometer
        {
            get { return _Odometer; }
            set
            {
                // Clamp, then round: -12 → 0, NaN → 0, 10523.456 → 10523.46.
                value = value > 0 ? value : 0;
                _Odometer = Math.Round(value, 2);
            }
        }
        [DataMember]
        public string UOM { get; set; }
        /// <summary>
        /// Corrected has its own backing field and the same rule as Odometer, but is independent of
        /// it; setting one never changes the other.
        /// </summary>
        private double _Corrected = 0;
        [DataMember]
        public double Corrected
        {
            get { return _Corrected; }
            set
            {
                value = value > 0 ? value : 0;
                _Corrected = Math.Round(value, 2);
            }
        }

        /// <summary>
        /// Uses the culture-dependent default formatting of AsofTimeLocal rather than a fixed
        /// pattern, and is not serialized.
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
    /// Request to set an asset's odometer at a given date. Unlike AdjustEngineHoursInfo it also
    /// carries the unit of measure.
    /// </summary>
    [DataContract]
    public class AdjustOdometerInfo
    {
        private double _Odometer = 0;
        [DataMember]
        public string CustomerID { get; set; }
        [DataMember]
        public long AssetID { get; set; }
        [DataMember]
        public DateTime OdometerDate { get; set; }
        [DataMember]
        public string UOM { get; set; }
        [DataMember]
        public double Odometer
        {
            get
            {
                return _Odometer;
            }
            set
            {
                // Values at or below zero are stored as 0; all others keep two decimals.
                value = value > 0 ? value : 0;
                _Odometer = Math.Round(value, 2);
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
    /// One timestamped reading keyed by a device identifier, with two raw/calculated channel pairs.
    /// Unlike OdometerInfo, none of these doubles is clamped or rounded.
    /// </summary>
    [DataContract]
    public class CalampOdometerInfo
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
        /// Rebuilt from AsofTime on each read and not serialized; AsofTimeLocal has its own text
        /// property below.
        /// </summary>
        public string EventTimeText {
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
    /// Same channels as CalampOdometerInfo, keyed by a device serial number instead.
    /// </summary>
    [DataContract]
    public class PedigreeOdometerInfo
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
        public double Gps { get; set; }
        [DataMember]
        public double Gps_Calc { get; set; }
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
    /// Has only the Gps raw/calculated pair and no VBUS fields.
    /// </summary>
    [DataContract]
    public class SmartWitnessOdometerInfo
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
        public double Gps { get; set; }
        [DataMember]
        public double Gps_Calc { get; set; }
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
    /// A plain record naming a customer, an asset, a data source and a sub-source, with an integer
    /// Type and notes; it has no logic.
    /// </summary>
    [DataContract]
    public class PrimaryDataSourceInfo
    {
        [DataMember]
        public int Type { get; set; }
        [DataMember]
        public string CustomerID { get; set; }
        [DataMember]
        public long AssetID { get; set; }
        [DataMember]
        public string DataSource { get; set; }
        [DataMember]
        public string SubSource { get; set; }
        [DataMember]
        public string Notes { get; set; }
    }

    /// <summary>
    /// Logged odometer adjustment with plain and local timestamps, the value and its unit, notes
    /// and the user name.
    /// </summary>
    [DataContract]
    public class AssetOdometerAdjustItem
    {
        private double _Odometer = 0;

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
        [DataMember]
        public string AdjustmentTimeText
        {
            get
            {
                return AdjustmentTime.ToString("M/d/yyyy h:mm tt");
            }
            // Empty private setter: any assigned value, such as one a deserializer writes, is
            // discarded, so the text always matches AdjustmentTime. The other three text
            // properties behave the same way.
            private set { }
        }
        [DataMember]
        public DateTime OdometerTime { get; set; }
        [DataMember]
        public string OdometerTimeText
        {
            get
            {
                return OdometerTime.ToString("M/d/yyyy h:mm tt");
            }
            private set { }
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
            private set { }
        }

        [DataMember]
        public DateTime OdometerLocalTime { get; set; }
        [DataMember]
        public string OdometerLocalTimeText
        {
            get
            {
                return OdometerLocalTime.ToString("M/d/yyyy h:mm tt");
            }
            private set { }
        }
        [DataMember]
        public double Odometer
        {
            get
            {
                return _Odometer;
            }
            set
            {
                // Same clamp-and-round rule as OdometerInfo.Odometer.
                value = value > 0 ? value : 0;
                _Odometer = Math.Round(value, 2);
            }
        }
        [DataMember]
        public string UOM { get; set; }
        [DataMember]
        public string Notes { get; set; }
        [DataMember]
        public string UserName { get; set; }

    }
}

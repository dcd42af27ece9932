/*
 * Defines the data carriers for a map view: asset detail, location history, alert layers and their
 * query parameters, lookup data, groups, positions and shape files. The only logic is in a few
 * properties. Hour and odometer setters clamp and round their values. Date-text getters return ""
 * for an unset DateTime.
 */
using System;
using System.Collections.Generic;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.Customer;
using WeltaVex.Contractor.OTRConfig;

namespace WeltaVex.Contractor.MapView
{
    /// <summary>
    /// Both EngineHours and Odometer are stored in the private fields declared further down the
    /// class. The setters map values that are not greater than zero, including NaN, to 0 and round
    /// the rest to two decimals. For example, -5 becomes 0 and 1234.567 becomes 1234.57.
    /// </summary>
    public class AssetDetailViewItem
    {
        public double EngineHours
        {
            get { return _EngineHours; }
            set
            {
                value = value > 0 ? value : 0;
                _EngineHours = Math.Round(value, 2);
            }
        }

        public DateTime EngineHoursDate { get; set; }

        public string GroupNames { get; set; }

        public double Odometer
        {
            get { return _Odometer; }
            set
            {
                value = value > 0 ? value : 0;
                _Odometer = Math.Round(value, 2);
            }
        }

        public string OdometerUOM { get; set; }
        public int MakeYear { get; set; }
        public string AssetType { get; set; }
        public string Model { get; set; }
        public string Make { get; set; }
        public string VIN { get; set; }

        public string Name2 { get; set; }
        public string Name { get; set; }
        public long ID { get; set; }
        public string IconUrl { get; set; }
        public string AssetIconUrl { get; set; }

        public string Description { get; set; }

        private double _EngineHours;
        private double _Odometer;

        public LocationViewItem Location { get; set; }

        public string CompanyID { get; set; } = "";

        public string CompanyName { get; set; } = "";
        /// <summary>
        /// Returns "" while EngineHoursDate is DateTime.MinValue. Otherwise it returns the
        /// current-culture ToString() text.
        /// </summary>
        public string EngineHoursDateText
        {
            get
            {
                if (this.EngineHoursDate != DateTime.MinValue)
                {
                    return this.EngineHoursDate.ToString();
                }
                return "";
            }
        }
        public string DisplayName { get; set; }
    }
    public class AssetLocationHistoryViewItem
    {
        public AssetBasicInfo Machine { get; set; }
        public LocationViewItem[] Locations { get; set; }
    }
    public class AlertLayerPivotViewItem
    {
        public string ID { get; set; }
        public string Caption { get; set; }
        public string Name { get; set; }
        public Zenlanix.Fleet.Services.MapView.DataTypes DataType { get; set; }
        public string DefaultValue { get; set; }
        public string ParameterValue { get; set; }
        public Zenlanix.Fleet.Services.MapView.QueryParameterDisplayStyles DisplayStyle { get; set; }
        public string LookupDatasourceID { get; set; }
        public bool DisplayCaptionField { get; set; }
        public bool IsField { get; set; }
        public bool IsAllAllowed { get; set; }
        public bool MutipleSelect { get; set; }
        public bool IsCriteriaSQL { get; set; }
    }

    /// <summary>
    /// Extends the library pin item with company fields that start as "" rather than null.
    /// </summary>
    public class AssetMapViewPinItemClient : Zenlanix.Fleet.Services.MapView.AssetMapViewPinItem
    {
        public string CompanyID { get; set; } = "";

        public string CompanyName { get; set; } = "";
    }

    public class AssetGroupViewItem
    {
        public string CompanyID { get; set; } = "";

        public string CompanyName { get; set; } = "";

        public string ID { get; set; }
        public string Name { get; set; }
        public long[] Assets { get; set; }
    }
    public class MapAlertViewDefinitionItem
    {
        public List<LookupDataSourceDataItem> LookupDataSources { get; set; } = new List<LookupDataSourceDataItem>();

        public string ID { get; set; }

        public string Name { get; set; }

        public MapAlertLayerDefinitionItem[] Layers { get; set; }
    }
    public class LookupDataSourceDataItem
    {
        public string ID { get; set; }
        /// <summary>
        /// Only a getter is exposed. The list is created with the object, and callers fill it in
        /// place rather than assigning a new one.
        /// </summary>
        public List<KeyValuePair<string, string>> Items
        {
            get
            {
                return _Items;
            }
        }
        private List<KeyValuePair<string, string>> _Items = new List<KeyValuePair<string, string>>();
        public string Name { get; set; }
    }
    public class DbQueryParameterItem
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string Caption { get; set; }
        public string Description { get; set; }
        public Zenlanix.Fleet.Services.MapView.DataTypes DataType { get; set; }
        public string DefaultValue { get; set; }
        public string ParameterValue { get; set; }
        public Zenlanix.Fleet.Services.MapView.QueryParameterDisplayStyles DisplayStyle { get; set; }
        public string LookupDatasourceID { get; set; }
        public bool DisplayCaptionField { get; set; }
        public bool IsField { get; set; }
        public bool IsAllAllowed { get; set; }
        public bool MutipleSelect { get; set; }
    }

    public class QueryParameterSource
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }
    public class LocationViewItem
    {
        public long LogId { get; set; } = 0;
        public double Latitude { get; set; } = 0;
        public double Longitude { get; set; } = 0;
        public DateTime LocationTime { get; set; }
        /// <summary>
        /// An unset LocationTime (DateTime.MinValue) gives an empty string.
        /// </summary>
        public string LocationTimeText
        {
            get
            {
                if (this.LocationTime != DateTime.MinValue)
                {
                    return this.LocationTime.ToString();
                }
                else
                {
                    return "";
                }
            }
        }
        public string DataSource { get; set; }
        public string SubSource { get; set; }
        public string EventType { get; set; } = string.Empty;
        public string MsgUID { get; set; } = string.Empty;
        public string SpeedUnit { get; set; }
        public string PostedSpeedUnit { get; set; }
        /// <summary>
        /// Speed and PostedSpeed start at -1 rather than 0, so a value of 0 comes only from an
        /// explicit assignment.
        /// </summary>
        public double Speed { get; set; } = -1;
        public double PostedSpeed { get; set; } = -1;

        public string Street { get; set; } = string.Empty;

        public List<KeyValuePair<string, string>> SmartWitnessVideoUrl { get; set; }

        public string IconURL { get; set; } = string.Empty;

        public bool FromSmartWitness { get; set; } = false;

        public HarshDrivingEvents HarshDringEvent { get; set; }

        public SpeedingBehaviors SpeedingBehavior { get; set; }
    }
    public class MachineTypeItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// As a struct, a default PostionItem has Latitude and Longitude both at 0, and copying it
    /// copies both values.
    /// </summary>
    public struct PostionItem
    {
        public double Latitude;
        public double Longitude;
        public PostionItem(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }
    }
    public class ShapeFileItem
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string Notes { get; set; }
        public string FileName { get; set; }

        public string CompanyID { get; set; } = "";

        public string CompanyName { get; set; } = "";

    }
}

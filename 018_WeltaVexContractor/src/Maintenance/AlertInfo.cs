/*
 * Turns one alert row into a display object and then into a single delimited string. The setters
 * on the hour fields clamp and round their values. The *Str properties turn an unset DateTime into
 * an empty string. ToString writes the fields one by one, in a fixed order, through a two-argument
 * Append that takes SPLITCHAR. Any list of repeated alert ids goes into one field, joined with the
 * second separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlanix.Standard;
using WeltaVex.Contractor.Users;
using Zenlanix.Fleet.Services.User;
using Zenlanix.Fleet.Services.AssetHealth;

namespace WeltaVex.Contractor.Maintenance
{
    public class AlertInfo
    {
        public long AlertID { get; set; }

        public long WorkOrderID { get; set; }

        public string WorkOrderStatus { get; set; }

        public string AlertType { get; set; }
        public DateTime AlertTime_UTC { get; set; }

        /// <summary>
        /// Returns "" while AlertTime_UTC is still DateTime.MinValue, which is the value of an
        /// unset DateTime. Otherwise it returns ToString() in the current culture. The other *Str
        /// properties in this class follow the same rule.
        /// </summary>
        public string AlertTime_UTCStr
        {
            get
            {
                return this.AlertTime_UTC == DateTime.MinValue ? "" : this.AlertTime_UTC.ToString();
            }
        }

        public DateTime AlertLocalTime { get; set; }

        public string AlertLocalTimeStr
        {
            get
            {
                return this.AlertLocalTime == DateTime.MinValue ? "" : this.AlertLocalTime.ToString();
            }
        }

        public bool Completed { get; set; }

        public long MachineID { get; set; }

        public int ModelID { get; set; }
        public string Model { get; set; }
        public int MakeID { get; set; }
        public string Make { get; set; }
        public string VIN { get; set; }
        public string MachineName { get; set; }

        private double _EngineHours;
        /// <summary>
        /// The setter maps any value that is not greater than zero to 0, including negatives and
        /// NaN, and rounds the rest to two decimals. For example, -3 is stored as 0 and 12.3456 as
        /// 12.35. CurrentHours works the same way.
        /// </summary>
        public double EngineHours
        {
            get
            {
                return this._EngineHours;
            }
            set
            {
                value = value > 0 ? value : 0;
                this._EngineHours = Math.Round(value,2);
            }
        }

        private double _CurrentHours;
        public double CurrentHours
        {
            get
            {
                return this._CurrentHours;
            }
            set
            {
                value = value > 0 ? value : 0;
                this._CurrentHours = Math.Round(value,2);
            }
        }


        public string Description { get; set; }

        public string ServiceDescription { get; set; } = "";
        
        
        /// <summary>
        /// Keeps only the first line of a description. For example, "Oil low\r\nCheck filter"
        /// becomes "Oil low". Null or empty input is returned unchanged.
        /// </summary>
        public string FormatDescription(string desc)
        {
            if (!string.IsNullOrEmpty(desc))
            {
                // The check is > 0 rather than >= 0, so a line break at index 0 does not cut the
                // text. The "\r\n" pass runs first so that no trailing '\r' is left behind.
                if (desc.IndexOf("\r\n") > 0)
                    desc = desc.Substring(0, desc.IndexOf("\r\n"));
                if (desc.IndexOf("\n") > 0)
                    desc = desc.Substring(0, desc.IndexOf("\n"));
            }
            return desc;
        }

        public string ScheduleID { get; set; }

        public string IntervalID { get; set; }

        public bool Recurring { get; set; }

        public int Priority { get; set; }

        public double ExpectedCost { get; set; }

        public int AlertCount { get; set; }

        public List<long> RepeatedAlerts { get; set; }

        public int OpenWorkOrderCount { get; set; }

        public string PMType { get; set; }

        public string AcknowledgedBy { get; set; }

        public string AcknowledgedByName { get; set; }
        public DateTime AcknowledgedTime_UTC { get; set; }

        public string AcknowledgedTime_UTCStr
        {
            get
            {
                return this.AcknowledgedTime_UTC == DateTime.MinValue ? "" : this.AcknowledgedTime_UTC.ToString();
            }
        }

        public DateTime AcknowledgedTime_Local { get; set; }

        public string AcknowledgedTime_LocalStr
        {
            get
            {
                return this.AcknowledgedTime_Local == DateTime.MinValue ? "" : this.AcknowledgedTime_Local.ToString();
            }
        }

        public string AcknowledgedComment { get; set; }

        private const char SPLITCHAR = '¯';

        private const char SPLITCHAR1 = 'µ';

        /// <summary>
        /// The order of these calls fixes the position of every field in the output. Inserting,
        /// removing or moving one call shifts every field after it.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.AlertID);
            sb.Append(SPLITCHAR, this.WorkOrderID);
            sb.Append(SPLITCHAR, this.WorkOrderStatus);
            sb.Append(SPLITCHAR, this.AlertType);
            sb.Append(SPLITCHAR, this.AlertTime_UTC);
            sb.Append(SPLITCHAR, this.AlertTime_UTCStr);
            sb.Append(SPLITCHAR, this.AlertLocalTime);
            sb.Append(SPLITCHAR, this.AlertLocalTimeStr);
            sb.Append(SPLITCHAR, this.Completed ? "1" : "0");
            sb.Append(SPLITCHAR, this.MachineID);
            // The cast to object is needed for int values. Without it the call would bind to
            // StringBuilder.Append(char, int repeatCount), which repeats the separator instead of
            // writing the number. The long and string fields do not bind to that overload.
            sb.Append(SPLITCHAR, (object)this.ModelID);
            sb.Append(SPLITCHAR, this.Model);
            sb.Append(SPLITCHAR, (object)this.MakeID);
            sb.Append(SPLITCHAR, this.Make);
            sb.Append(SPLITCHAR, this.VIN);
            sb.Append(SPLITCHAR, this.MachineName);
            sb.Append(SPLITCHAR, this.EngineHours);
            sb.Append(SPLITCHAR, this.CurrentHours);
            sb.Append(SPLITCHAR, this.Description);
            sb.Append(SPLITCHAR, this.ServiceDescription);
            sb.Append(SPLITCHAR, this.ScheduleID);
            sb.Append(SPLITCHAR, this.IntervalID);
            sb.Append(SPLITCHAR, this.Recurring ? "1" : "0");
            sb.Append(SPLITCHAR, (object)this.Priority);
            sb.Append(SPLITCHAR, this.ExpectedCost);
            sb.Append(SPLITCHAR, (object)this.AlertCount);
            // The field is written even when the list is null or empty. The empty-string branch
            // keeps the number and position of the later fields the same. For ids [5, 9] the field
            // is "5µ9".
            if (RepeatedAlerts != null && RepeatedAlerts.Count > 0)
            {
                string repeatedalerts = string.Join<long>(SPLITCHAR1.ToString(), this.RepeatedAlerts);
                sb.Append(SPLITCHAR, repeatedalerts);
            }
            else
                sb.Append(SPLITCHAR, "");

            sb.Append(SPLITCHAR, (object)this.OpenWorkOrderCount);
            sb.Append(SPLITCHAR, this.PMType);
            sb.Append(SPLITCHAR, this.AcknowledgedBy);
            sb.Append(SPLITCHAR, this.AcknowledgedByName);
            sb.Append(SPLITCHAR, this.AcknowledgedTime_UTC);
            sb.Append(SPLITCHAR, this.AcknowledgedTime_UTCStr);
            sb.Append(SPLITCHAR, this.AcknowledgedTime_Local);
            sb.Append(SPLITCHAR, this.AcknowledgedTime_LocalStr);
            sb.Append(SPLITCHAR, this.AcknowledgedComment);

            return sb.ToString();
        }
    }
}

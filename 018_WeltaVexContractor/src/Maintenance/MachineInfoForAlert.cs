/*
 * Groups the alerts of one machine with its identity, rounded engine hours, per-type alert counts
 * and latest alert time. ToString writes these fields in a fixed order with the ¶ separator. It
 * then adds every alert's own AlertInfo.ToString text as one last field, with the alerts separated
 * by ´. The separators here differ from the ones AlertInfo uses inside each alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlanix.Standard;

namespace WeltaVex.Contractor.Maintenance
{
    public class MachineInfoForAlert
    {
        public long MachineID { get; set; }

        public string VIN { get; set; }

        public string MachineName { get; set; }

        public string Make { get; set; }

        public string Model { get; set; }
        private double _EngineHours;
        /// <summary>
        /// Values that are not greater than zero become 0, and the rest are rounded to two
        /// decimals.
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

        //Alerts 
        public int DTCAlertCount { get; set; }

        public int PMAlertCount { get; set; }

        public int InspectAlertCount { get; set; }

        public int OpenWorkOrders { get; set; }

        public DateTime LatestAlertDateTime { get; set; }

        /// <summary>
        /// An unset LatestAlertDateTime (DateTime.MinValue) gives "".
        /// </summary>
        public string LatestAlertDateTimeStr
        {
            get
            {
                return this.LatestAlertDateTime == DateTime.MinValue ? "" : this.LatestAlertDateTime.ToString();
            }
        }

        /// <summary>
        /// The property is read-only but the list it returns can be changed. Callers add to it
        /// instead of replacing it.
        /// </summary>
        public List<AlertInfo> Alerts { get; } = new List<AlertInfo>();

        private const char SPLITCHAR = '¶';

        private const char SPLITCHAR1 = '´';

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.MachineID);
            sb.Append(SPLITCHAR, this.VIN);
            sb.Append(SPLITCHAR, this.MachineName);
            sb.Append(SPLITCHAR, this.Make);
            sb.Append(SPLITCHAR, this.Model);
            sb.Append(SPLITCHAR, this.EngineHours);
            // The casts to object stop these int counts from binding to StringBuilder.Append(char,
            // int repeatCount).
            sb.Append(SPLITCHAR, (object)this.DTCAlertCount);
            sb.Append(SPLITCHAR, (object)this.PMAlertCount);
            sb.Append(SPLITCHAR, (object)this.InspectAlertCount);
            sb.Append(SPLITCHAR, (object)this.OpenWorkOrders);
            sb.Append(SPLITCHAR, this.LatestAlertDateTime);
            sb.Append(SPLITCHAR, this.LatestAlertDateTimeStr);
            // The separator goes only between alerts, so two alerts give "A1´A2". With no alerts
            // an empty field is still appended, which keeps the field count fixed.
            if(this.Alerts!=null && this.Alerts.Count > 0)
            {
                StringBuilder sb1 = new StringBuilder();
                foreach(var alert in this.Alerts)
                {
                    if (sb1.Length > 0)
                        sb1.Append($"{SPLITCHAR1}{alert.ToString()}");
                    else
                        sb1.Append(alert.ToString());
                }
                sb.Append(SPLITCHAR, sb1.ToString());
            }
            else
                sb.Append(SPLITCHAR, "");
            return sb.ToString();
        }
    }
}

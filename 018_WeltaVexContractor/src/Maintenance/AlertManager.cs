/*
 * Reads and updates alert rows through SQL sent to the base class's data access. It lists the
 * distinct alert types and loads the alerts linked to a work order, turning each row into an
 * AlertInfo with times converted to the user's zone. It acknowledges alerts together with their
 * open siblings, and replaces a work order's alert links. AssetAlertInfo is a separate display
 * type holding the alert fields for an asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlanix.Data;
using Zenlanix.Standard;
using Zenlanix.ServiceModel;
using Zenlanix.Fleet.Services.Customer;
using System.Data;
using Zenlanix.Fleet.Services.User;
using Zenlanix.Fleet.Services.AssetHealth;
using StringKeyValue = Zenlanix.ServiceModel.StringKeyValue;

namespace WeltaVex.Contractor.Maintenance
{
    public class AlertManager : BusinessBase
    {
        public AlertManager(string dbstr) : base(dbstr) { }

        public StringKeyValue[] GetAlertTypes()
        {
            // Values are trimmed in SQL before DISTINCT is applied. So " DTC" and "DTC" come back
            // as one type, and blank or NULL types are excluded.
            DataTable dt = GetDataTableBySQL("select distinct ltrim(rtrim(ALERTTYPE)) as ALERTTYPE from ALERTS with(nolock) where ISNULL(ALERTTYPE,'')<>''");

            if (dt.Rows.Count == 0)
            {
                return new StringKeyValue[0];
            }

            List<StringKeyValue> items = new List<StringKeyValue>();

            foreach (DataRow dr in dt.Rows)
            {
                string id = FIDbAccess.GetFieldString(dr["ALERTTYPE"], string.Empty);

                StringKeyValue item = new StringKeyValue();
                item.Key = id;
                item.Value = id;
                items.Add(item);
            }

            // Key and Value both hold the type text. The result is sorted by that text with the
            // default string comparer.
            return items.OrderBy(t => t.Key).ToArray();
        }

        public AlertInfo[] GetAlertsByWorkOrder(long workorderid, UserInfo user)
        {
            // The left joins keep alerts that have no PM_ALERTS or interval row; for those,
            // SERVICEDESCRIPTION is NULL. An alert linked to several PM_ALERTS rows comes back
            // once per row.
            DataTable dt = GetDataTableBySQL("select a.ALERTID,ALERTTYPE,a.ALERTTIME_UTC,COMPLETED,a.MACHINEID,a.VIN,a.MACHINENAME,a.ENGINGHOURS,a.ALERTDESC,pit.SERVICEDESCRIPTION,a.PMTYPE from ALERTS a\r\n\t\t  left join PM_ALERTS pa on a.ALERTID=pa.ALERTID left join PM_INTERAVLS pit on pa.PMINTERVALID=pit.PMINTERVALID\r\n\t\t  where a.ALERTID in (select ALERTID from WORKORDER_ALERTS where WORKORDERID={0}) order by ALERTID", workorderid);

            if (dt.Rows.Count == 0)
            {
                return new AlertInfo[0];
            }
            List<AlertInfo> alerts = new List<AlertInfo>(dt.Rows.Count);
            foreach (DataRow dr in dt.Rows)
            {
                AlertInfo alert = ConvertToAlertInfo(dr, user);
                // ServiceDescription is set here rather than in ConvertToAlertInfo because only
                // this query selects SERVICEDESCRIPTION.
                alert.ServiceDescription = FIDbAccess.GetFieldString(dr["SERVICEDESCRIPTION"], string.Empty);
                alerts.Add(alert);
            }

            return alerts.ToArray();
        }

        /// <summary>
        /// Acknowledges each given alert together with every other unacknowledged, uncompleted
        /// alert on the same machine that has the same ALERTDESC. A null or empty id list does
        /// nothing.
        /// </summary>
        public void AcknowledgeAlert(string useriid, long[] alertids, string acknowledgmentcomment)
        {
            if (alertids == null || alertids.Length == 0)
                return;


            FISqlConnection cnn = new FISqlConnection(this.DbConnectionString);

            foreach (long alertid in alertids)
            {
                // The subqueries look up the machine and description of the given alert. If the id
                // does not exist, they return NULL and no rows match. A duplicate id in the list
                // finds nothing on its second pass, because its group is already acknowledged.
                DataTable dt = cnn.GetDataTableBySQL("select ALERTID from ALERTS where ISNULL(ACKNOWLEDGED,0)<>1 and ISNULL(COMPLETED,0)<>1 and MACHINEID=(select MACHINEID from ALERTS where ALERTID={0}) and ALERTDESC=(select ALERTDESC from ALERTS where ALERTID={0}) ", alertid);

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        long alertid1 = FIDbAccess.GetFieldInt64(dr["ALERTID"], 0);
                        // The reads go through the local cnn connection, while the updates go
                        // through this.ExecSQL. Each matching alert is updated separately, with
                        // the time taken from GETUTCDATE() on the server.
                        this.ExecSQL("update ALERTS set ACKNOWLEDGED=1,ACKNOWLEDGEDBY={1},ACKNOWLEDGMENTCOMMENT={2},ACKNOWLEDGEDDATE_UTC=GETUTCDATE() where ALERTID={0}", alertid1,useriid, acknowledgmentcomment);
                    }
                }
            }            

        }

        public void AssignedAlertsToWorkOrder(long workorderid, long[] alertid)
        {
            // Every existing link for the work order is deleted before the inserts, so the array
            // replaces the set of links rather than adding to it. Passing null or an empty array
            // clears all the links.
            this.ExecSQL("delete from WORKORDER_ALERTS where WORKORDERID={0}", workorderid);
            if(alertid!=null && alertid.Length > 0)
            {
                foreach (long id in alertid)
                {
                    this.ExecSQL("insert into WORKORDER_ALERTS(WORKORDERID,ALERTID,ADDEDON_UTC) values({0},{1},GETUTCDATE())", workorderid, id);
                }
            }
        }
        

        /// <summary>
        /// Fills only the columns the work-order query selects. ServiceDescription and the make,
        /// model and acknowledgement fields keep their defaults.
        /// </summary>
        private static AlertInfo ConvertToAlertInfo(DataRow dr, UserInfo user)
        {
            AlertInfo alert = new AlertInfo();

            alert.AlertID = FIDbAccess.GetFieldInt(dr["ALERTID"], 0);
            alert.AlertType = FIDbAccess.GetFieldString(dr["ALERTTYPE"], string.Empty);
            alert.AlertTime_UTC = FIDbAccess.GetFieldDateTime(dr["ALERTTIME_UTC"], DateTime.MinValue);
            // The local time is converted only when a UTC time was read. Otherwise it stays at
            // MinValue and AlertLocalTimeStr returns "".
            if (alert.AlertTime_UTC != DateTime.MinValue)
                alert.AlertLocalTime = SystemParams.ConvertToUserTimeFromUtc(user, alert.AlertTime_UTC);
            // COMPLETED counts as true only when it is exactly 1. NULL falls back to 0 and reads
            // as false.
            alert.Completed = FIDbAccess.GetFieldInt(dr["COMPLETED"], 0) == 1;
            alert.MachineID = FIDbAccess.GetFieldInt(dr["MACHINEID"], 0);
            alert.VIN = FIDbAccess.GetFieldString(dr["VIN"], string.Empty);
            alert.MachineName = FIDbAccess.GetFieldString(dr["MACHINENAME"], string.Empty);
            alert.EngineHours = FIDbAccess.GetFieldDouble(dr["ENGINGHOURS"], 0);
            alert.Description = FIDbAccess.GetFieldString(dr["ALERTDESC"], string.Empty);
            alert.Description = alert.FormatDescription(alert.Description);
            alert.PMType = FIDbAccess.GetFieldString(dr["PMTYPE"], string.Empty);
            return alert;
        }
    }

    /// <summary>
    /// The same clamp-and-round rule on EngineHours and the same first-line FormatDescription as
    /// AlertInfo apply here.
    /// </summary>
    public class AssetAlertInfo
    {
        public long ID { get; set; }

        public DateTime AlertTime { get; set; }
        public string AlertTimeStr
        {
            get
            {
                return this.AlertTime == DateTime.MinValue ? "" : this.AlertTime.ToString();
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

        public string AlertType { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string FormatDescription(string desc)
        {
            if (!string.IsNullOrEmpty(desc))
            {
                if (desc.IndexOf("\r\n") > 0)
                    desc = desc.Substring(0, desc.IndexOf("\r\n"));
                if (desc.IndexOf("\n") > 0)
                    desc = desc.Substring(0, desc.IndexOf("\n"));
            }
            return desc;
        }

        public long AssetID { get; set; }

        public string VIN { get; set; }

        public string AssetName { get; set; }

        public string ModelName { get; set; }

        public string MakeName { get; set; }

        public string AssetTypeName { get; set; }

        private double _EngineHours;

        public double EngineHours
        {
            get
            {
                return this._EngineHours;
            }
            set
            {
                value = value > 0 ? value : 0;
                this._EngineHours = Math.Round(value, 2);
            }
        }

        public bool Completed { get; set; }

        public DateTime? CompletedDate { get; set; }

        public string CompletedDateStr
        {
            get
            {
                // Returns "" for null. A set value gives the DateTime's own ToString() text.
                return this.CompletedDate == null ? "" : this.CompletedDate.ToString();
            }
        }

        public AssetAlertCategory Category { get; set; }

        public string ServiceDescription { get; set; }
    }
}

using System;

namespace WeltaVex.Contractor.Maintenance
{
    /// <summary>
    /// A maintenance log record (MAINTENANCELOG) with its asset and linked alert.
    /// </summary>
    public class MaintenanceLogInfo
    {
        public string MaintenanceID { get; set; }
        public long MachineID { get; set; }
        public string MachinePin { get; set; }
        public string MachineName { get; set; }
        public string MachineName2 { get; set; }
        public string MachineMake { get; set; }
        public string MachineModel { get; set; }
        public string MachineType { get; set; }
        public double EngineHours { get; set; }
        public DateTime MaintenanceDate { get; set; }
        public double MaintenanceHours { get; set; }
        public double ODOMeter { get; set; }
        public string ODOMemterUOM { get; set; }
        /// <summary>
        /// e.g. Hours, Distance, TimeOffRoad, TimeOverRoad.
        /// </summary>
        public string LogType { get; set; }
        public string Notes { get; set; }
        public double Cost { get; set; }
        public string InvoiceNumber { get; set; }
        public string CompletedByName { get; set; }
        public bool Completed { get; set; }
        /// <summary>
        /// The linked alert; zero or less means none.
        /// </summary>
        public long AlertID { get; set; }
        public string AlertTitle { get; set; }
        public string AlertType { get; set; }
        public DateTime AlertTime { get; set; }
        public bool HasAttachment { get; set; }
        public string[] AttachmentIDs { get; set; }

        /// <summary>
        /// Name2, else Name, else VIN, else the id.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string name = MachineName2;
                if (string.IsNullOrWhiteSpace(name))
                    name = MachineName;
                if (string.IsNullOrWhiteSpace(name))
                    name = MachinePin;
                if (string.IsNullOrWhiteSpace(name))
                    name = MachineID.ToString();
                return name;
            }
        }

        /// <summary>
        /// The date part; "" when unset (MinValue).
        /// </summary>
        public string StrForMaintenanceDate
        {
            get { return MaintenanceDate == DateTime.MinValue ? "" : MaintenanceDate.ToShortDateString(); }
        }

        /// <summary>
        /// Date and time; "" when there is no alert time (MinValue).
        /// </summary>
        public string StrForAlertTime
        {
            get { return AlertTime == DateTime.MinValue ? "" : AlertTime.ToString(); }
        }
    }
}

/*
 * Holds one asset's identity, type, hide flag, current meters and its start date and start
 * readings, and DisplayName picks the first non-blank of its names for showing it.
 */
using System;

namespace WeltaVex.Contractor.Maintenance
{
    /// <summary>
    /// An asset as the maintenance pages list it.
    /// </summary>
    public class MaintenanceMachineInfo
    {
        public long MachineID { get; set; }
        public string VIN { get; set; }
        public string MachineName { get; set; }
        public string MachineName2 { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public int TypeID { get; set; }
        public string MachineType { get; set; }
        public bool Hide { get; set; }
        public double EngineHours { get; set; }
        public double Odometer { get; set; }
        public DateTime StartDate { get; set; }
        public double StartHours { get; set; }
        public double StartOdometer { get; set; }

        /// <summary>
        /// Name2, else Name, else VIN, else the id.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Whitespace-only names count as blank. For example, Name2 " " with Name "Loader
                // 7" gives "Loader 7", and with all three text fields blank, MachineID 42 gives
                // "42".
                string name = MachineName2;
                if (string.IsNullOrWhiteSpace(name))
                    name = MachineName;
                if (string.IsNullOrWhiteSpace(name))
                    name = VIN;
                if (string.IsNullOrWhiteSpace(name))
                    name = MachineID.ToString();
                return name;
            }
        }
    }
}

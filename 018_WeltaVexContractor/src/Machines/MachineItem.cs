using System;
using System.Linq;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.ServiceModel;

namespace WeltaVex.Contractor.Machines
{
    /// <summary>
    /// Store all the info that need to kept for a machine for the user interface. The name of the class might not be very accurate.
    /// This is intended for the user interface.
    /// </summary>
    public class MachineItem
    {

        /// <summary>
        /// Backing fields, so the setters can clamp and round the readings.
        /// </summary>
        private double _EngineHours, _ODOMeter;

        public long MachineID { get; set; }

        /// <summary>
        /// The type id
        /// </summary>
        public int TypeID { get; set; }

        /// <summary>
        /// The machine type string
        /// </summary>
        public string MachineType { get; set; }

        /// <summary>
        /// The Model id
        /// </summary>
        public int ModelID { get; set; }

        /// <summary>
        /// The Model string
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// The Make ID
        /// </summary>
        public int MakeID { get; set; }

        /// <summary>
        /// The Make string
        /// </summary>
        public string Make { get; set; }
        public string MakeIconColor { get; set; }

        /// <summary>
        /// VIN number
        /// </summary>
        public string VIN { get; set; }
        /// <summary>
        /// The name for display
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Alternative Name for display
        /// </summary>
        public string Name2 { get; set; }


        /// <summary>
        /// The modal year
        /// </summary>
        public int MakeYear { get; set; }

        /// <summary>
        /// The user notes
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// The service provider id, the contractor
        /// </summary>
        public string ContractorID { get; set; }

        /// <summary>
        /// The contractor string
        /// </summary>
        public string Contractor { get; set; }

        /// <summary>
        /// The subcontractor id, the dealer
        /// </summary>
        public string DealerID { get; set; }

        /// <summary>
        /// The dealer sting
        /// </summary>
        public string Dealer { get; set; }

        /// <summary>
        /// 0 : Active
        /// 1 Inactive
        /// 2: Dispatched
        /// 3: Returned
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// The GPSDevice id, if no Device information needed, we will leave it blank. Otherwise, we need to make sure we have an id
        /// </summary>
        public long GpsDeviceID { get; set; }

        /// <summary>
        /// GPS Device Serial Number will be added in since the machine data is simluated. The Serial Number will not point to a valid device.
        /// </summary>
        public string GpsDeviceSN { get; set; } = string.Empty;

        /// <summary>
        /// The Starting EngineHours, this is the engine hours when we receive our machine or we start our tracking. This will add to the calculated off the reported data.
        /// </summary>
        public double StartingEngineHours { get; set; }


        /// <summary>
        /// Current Engine Hours
        /// </summary>
        public double EngineHours
        {
            get
            {
                return _EngineHours;
            }
            set
            {
                // we will not allow negative engine hours, it means something wrong with the phys device!!!!
                value = (value > 0) ? value : 0;
                // Rounds half to even, so 10.005 may become 10 or 10.01 depending on how the
                // double is represented.
                _EngineHours = Math.Round(value, 2); // two digit is enough!!
            }
        }

        /// <summary>
        /// The time of when the EngineHours is last updated.
        /// </summary>
        public DateTime EngineHoursDate { get; set; }
        /// <summary>
        /// DateTime.MinValue marks an unset date and renders as "".
        /// </summary>
        public string EngineHoursDateStr { get => EngineHoursDate == DateTime.MinValue ? "" : EngineHoursDate.ToShortDateString(); }
        public string EngineHoursDateTimeStr { get => EngineHoursDate == DateTime.MinValue ? "" : EngineHoursDate.ToString(); }

        public bool Hide { get; set; }

        /// <summary>
        /// Starting Odo Meter reading when we start tracking, this will be added to the OdoMeter we receive from the device. 
        /// In most case this will be zero
        /// </summary>
        public double ODOStart2 { get; set; }


        /// <summary>
        /// Odo meter reading
        /// </summary>
        public double ODOMeter
        {
            get
            {
                return _ODOMeter;
            }
            set
            {
                // we will not allow negative values 
                value = (value > 0) ? value : 0;
                _ODOMeter = Math.Round(value, 2); // two digit is enough!!
            }
        }

        /// <summary>
        /// The time when the ODOMeter data last accessed
        /// </summary>
        public DateTime ODOMeterDate { get; set; }
        public string ODOMeterDateStr { get => ODOMeterDate == DateTime.MinValue ? "" : ODOMeterDate.ToShortDateString(); }
        public string ODOMeterDateTimeStr { get => ODOMeterDate == DateTime.MinValue ? "" : ODOMeterDate.ToString(); }
        public string ODOMeterUom { get; set; }

        /// <summary>
        /// The cost of fuel per gallon, we will use USA currency for now.
        /// This in $(cost)/unit(Gallons)
        /// </summary>
        public double FuelCost { get; set; }
        public string FuelCostUom { get; set; }

        /// <summary>
        /// The rate of machine in $cost per hour of use (billable work time)
        /// </summary>
        public double MachineRate { get; set; }

        /// <summary>
        /// The name of the gropu that the machine suppose to perform.
        /// </summary>
        public string WorkType { get; set; }

        /// <summary>
        /// The Engine hour in hours that machine suppose to be retired.
        /// </summary>
        public double RetirementHours { get; set; }

        /// <summary>
        /// The Engine hour of Odometer in miles, that machine suppose to be retired
        /// </summary>
        public double RetirementOdo { get; set; }

        /// <summary>
        /// Whether a machine can run on road, liscience plate or be pulled by a truck on road.
        /// </summary>
        public bool OnRoad { get; set; }

        /// <summary>
        /// The lease startig date
        /// </summary>
        public DateTime LeaseStart { get; set; }
        /// <summary>
        /// An unset lease date (MinValue) shows blank.
        /// </summary>
        public string LeaseStartStr { get => LeaseStart == DateTime.MinValue ? "" : LeaseStart.ToShortDateString(); }

        /// <summary>
        /// The lease ending date
        /// </summary>
        public DateTime LeaseEnd { get; set; }
        public string LeaseEndStr { get => LeaseEnd == DateTime.MinValue ? "" : LeaseEnd.ToShortDateString(); }

        public double LeaseTerm { get; set; }

        public double UndercarriageHours { get; set; }

        public string AquisitionType { get; set; }

        /// <summary>
        /// This is the job site id that the asset assigned to.
        /// </summary>
        public int OnSiteJobsiteID { get; set; }

        public string[] ContactIDs { get; set; }

        /// <summary>
        /// All the custom Machine Attributes
        /// </summary>
        public MachineAttributeClient[] MachineAttributes { get; set; }

        /// <summary>
        /// The icon file that is used to render the machine on maps.
        /// </summary>
        public string MachineIconFileName { get; set; }

        /// <summary>
        /// The ODO Meter  or EngineHours, how do we explain to them which one we should use for calc.
        /// Can be ODO or Engine Hour or None - No distance calc
        /// </summary>
        public string DistanceCalcBy { get; set; }
        /// <summary>
        /// Whether the telematics is enabled for the machine.
        /// </summary>
        public bool TelematicsEnabled { get; set; }

        /// <summary>
        /// The cost center
        /// </summary>
        public string CostCenter { get; set; }

        /// <summary>
        /// The equipment classis
        /// </summary>
        public string EqClass { get; set; }

        /// <summary>
        /// The description if there is any.
        /// </summary>
        public string Description { get; set; }

        public string[] MachineGroupIDs { get; set; }

        public MachineRentalInfo MachineRental { get; set; }

        /// <summary>
        /// Item that should display on a workOrder
        /// </summary>
        public StringKeyValue[] VisibleOnWorkOrders { get; set; }

        /// <summary>
        /// The date and time for the asset is added
        /// </summary>
        public DateTime AddedOn { get; set; }
        public string AddedOnStr { get => AddedOn == DateTime.MinValue ? "" : AddedOn.ToShortDateString(); }
        /// <summary>
        /// The user name who added the asset
        /// </summary>
        public string AddedBy { get; set; }
        /// <summary>
        /// The full username who added the asset
        /// </summary>
        public string AddedByName { get; set; }
        /// <summary>
        /// Return Name or VIN or ID for display it makes our idea a little bit clearer.
        /// </summary>
        public string DisplayName {
            // Falls back from Name2 to Name to VIN to MachineID, skipping any value that is null
            // or whitespace. If all the text fields are blank, the ID is shown, such as "42".
            get
            {
                var name = this.Name2;
                if (string.IsNullOrWhiteSpace(name))
                    name = this.Name;

                if (string.IsNullOrWhiteSpace(name))
                    name = this.VIN;

                if (string.IsNullOrWhiteSpace(name))
                    name = this.MachineID.ToString();
                return name;
            }
        }

    }
}

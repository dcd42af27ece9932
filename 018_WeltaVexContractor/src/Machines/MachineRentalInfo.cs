/*
 * A serializable rental record for a machine. It adds display helpers: blank-safe short-date
 * strings for each nullable date, a display name that falls back through several identifiers, and
 * a status computed by comparing the rental and return dates with today's server date. A subclass
 * extends the record with the operation type, user and time of a change for history listings. None
 * of the helpers is serialized, because none carries [DataMember].
 */
using System;
using System.Runtime.Serialization;

namespace WeltaVex.Contractor.Machines
{
    [DataContract]
    public class MachineRentalInfo
    {
        [DataMember]
        public long RentalID { get; set; }

        [DataMember]
        public long MachineID { get; set; }

        [DataMember]
        public string MachineName { get; set; }

        [DataMember]
        public string VIN { get; set; }

        [DataMember]
        public string AquisitionType { get; set; }

        [DataMember]
        public string AssetID { get; set; }

        [DataMember]
        public string Division { get; set; }

        [DataMember]
        public string EQClass { get; set; }

        [DataMember]
        public string Outside { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Vendor { get; set; }

        [DataMember]
        public int Term { get; set; }

        [DataMember]
        public string TermUnit { get; set; }

        [DataMember]
        public decimal RentalRate { get; set; }

        [DataMember]
        public DateTime? RentalDate { get; set; }
        /// <summary>
        /// Empty string when RentalDate is null, otherwise the culture-dependent short date; the
        /// other *DateStr properties follow the same rule.
        /// </summary>
        public string RentalDateStr
        {
            get
            {
                return RentalDate.HasValue ? RentalDate.Value.ToShortDateString() : "";
            }
        }

        [DataMember]
        public DateTime? ProjectReturnDate { get; set; }
        public string ProjectReturnDateStr
        {
            get
            {
                return ProjectReturnDate.HasValue ? ProjectReturnDate.Value.ToShortDateString() : "";
            }
        }

        [DataMember]
        public DateTime? ReturnDate { get; set; }
        public string ReturnDateStr
        {
            get
            {
                return ReturnDate.HasValue ? ReturnDate.Value.ToShortDateString() : "";
            }
        }

        [DataMember]
        public string PONumber { get; set; }
        
        [DataMember]
        public string Comments { get; set; }

        [DataMember]
        public double InsuredValue { get; set; }

        [DataMember]
        public DateTime? RentalTermBillingDate { get; set; }
        public string RentalTermBillingDateStr
        {
            get
            {
                return RentalTermBillingDate.HasValue ? RentalTermBillingDate.Value.ToShortDateString() : "";
            }
        }

        [DataMember]
        public int BillingCycleDays { get; set; }

        [DataMember]
        public bool Selected { get; set; }

        [DataMember]
        public bool Hide { get; set; }

        /// <summary>
        /// Falls back from MachineName to VIN to MachineID whenever a value is null, empty or
        /// whitespace. For example, MachineName " " with VIN null and MachineID 42 gives "42".
        /// </summary>
        public string DisplayName
        {
            get
            {
                string s = MachineName;
                if (String.IsNullOrWhiteSpace(s))
                    s = VIN;
                if (String.IsNullOrWhiteSpace(s))
                    s = MachineID.ToString();
                return s;
            }
        }


        /// <summary>
        /// Comparisons on the nullable dates are lifted: any comparison with a null date is false,
        /// so a null RentalDate can never give ON RENT or OVERDUE. Example, today 10th: rented on
        /// the 1st with no return date and a projected return on the 20th → ON RENT. The same
        /// rental with a projected return on the 5th → OVERDUE. Returned on the 8th → RETURNED. A
        /// rental starting today is not "&lt; today", so with no return date it gives "".
        /// </summary>
        public string RentalStatus
        {
            get
            {
                // Server-local date at midnight; RentalDate keeps its time part, so only rentals
                // before today's midnight count as started.
                DateTime today = DateTime.Now.Date;

                if (RentalDate < today
                    && (ReturnDate == null || ReturnDate > today)
                    && (ProjectReturnDate == null || ProjectReturnDate >= today))
                {
                    // ON RENT
                    return "ON RENT";
                }
                else if (RentalDate < today
                    && ProjectReturnDate < today
                    && ReturnDate == null)
                {
                    // OVERDUE
                    return "OVERDUE";
                }
                else if (ReturnDate <= today)
                {
                    return "RETURNED";
                }
                else
                {
                    return "";
                }
            }
        }

    }

    /// <summary>
    /// The full rental record plus who changed it, how, and when, for change-history listings.
    /// </summary>
    [DataContract]
    public class RentalChangeHistoryInfo : MachineRentalInfo
    {
        [DataMember]
        public string OperateType { get; set; }
        [DataMember]
        public string LastUpdateUserName { get; set; }
        [DataMember]
        public string LastUpdatedBy { get; set; }
        [DataMember]
        public DateTime? LastUpdateDate { get; set; }
        public string LastUpdateDateStr
        {
            get
            {
                // Unlike the inherited short-date strings, this one includes the time on a 12-hour
                // clock; it is empty when LastUpdateDate is null.
                return LastUpdateDate.HasValue ? LastUpdateDate.Value.ToString("M/d/yyyy h:mm tt") : "";
            }
        }
    }
}

/*
 * Holds one harsh driving event for an asset. It carries the asset's identity and make, model and
 * type, the event time, location, speed, duration and magnitude with their units, and an exclusion
 * flag. HarshDrivingManagement fills it from service items and filters on its fields, and the
 * read-only properties derive display text from the stored values.
 */
using System;

namespace WeltaVex.Contractor.OTRConfig
{
    public class HarshDrivingItem
    {
        public long LogID { get; set; }
        public long AssetID { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public string VIN { get; set; }
        public int MakeID { get; set; }
        public int TypeID { get; set; }
        public int ModelID { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
        public string TypeName { get; set; }
        public DateTime AsofTime { get; set; }
        /// <summary>
        /// Returns an empty string when AsofTime was never set and still holds DateTime.MinValue,
        /// otherwise the current culture's default date/time text; AsofTimeLocalStr below follows
        /// the same rule.
        /// </summary>
        public string AsofTimeStr { get { return AsofTime == DateTime.MinValue ? "" : AsofTime.ToString(); } }
        public DateTime AsofTimeLocal { get; set; }
        public string AsofTimeLocalStr { get { return AsofTimeLocal == DateTime.MinValue ? "" : AsofTimeLocal.ToString(); } }
        public string EventType { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public double StartingSpeed { get; set; }
        public string SpeedUnits { get; set; }
        public double Duration { get; set; }
        public string DurationUnits { get; set; }
        public double Magnitude { get; set; }
        public string MagnitudeUnits { get; set; }
        public bool Excluded { get; set; }

        public HarshDrivingEvents HarshDringEvent { get; set; }
        public SpeedingBehaviors SpeedingBehavior { get; set; }

        /// <summary>
        /// Picks the first of Name2, Name and VIN that is not null, empty or whitespace, and falls
        /// back to AssetID as text; e.g. Name2 "  ", Name null and VIN "X1" give "X1", and all
        /// three blank with AssetID 42 give "42".
        /// </summary>
        public string DisplayName
        {
            get
            {
                string s = Name2;
                if (string.IsNullOrWhiteSpace(s))
                    s = Name;
                if (string.IsNullOrWhiteSpace(s))
                    s = VIN;
                if (string.IsNullOrWhiteSpace(s))
                    s = AssetID.ToString();
                return s;
            }
        }

        /// <summary>
        /// Maps event codes case-insensitively to readable text, with both cornering directions
        /// sharing one label; any other code, including null, is returned unchanged.
        /// </summary>
        public string EventDesc
        {
            get
            {
                string s = EventType;
                if (string.Compare(s, "ACCEL", true) == 0)
                    s = "Hard Acceleration";
                else if (string.Compare(s, "DECEL", true) == 0)
                    s = "Hard Brake";
                else if (string.Compare(s, "HARD_CORNERING_LEFT", true) == 0 || string.Compare(EventType, "HARD_CORNERING_RIGHT", true) == 0)
                    s = "Hard Turn";
                return s;
            }
        }
    }
}

/*
 * Extends the service's asset record with display strings for its added, engine-hours and odometer
 * dates, and flattens the record into one delimited string. Each string property returns empty
 * text when its nullable date is missing or not later than Helper.DBMinDateTime, so placeholder
 * database dates never show up as real dates.
 */
using System;
using System.Linq;
using System.Text;
using Zenlanix.Fleet.Services.Asset;

namespace WeltaVex.Contractor.Machines
{
    public class AssetBasicItem : AssetBasicInfo
    {
        /// <summary>
        /// The Split character, using a none english character that is not easy to type in.
        /// </summary>
        private const char SPLITCHAR = '¯';


        public string AddedTimeStr => AddedLocalTime != null && AddedLocalTime > Helper.DBMinDateTime ? ((DateTime)AddedLocalTime).ToShortDateString() : "";
        public string EngineHoursDateStr => EngineHoursDate != null && EngineHoursDate > Helper.DBMinDateTime ? ((DateTime)EngineHoursDate).ToShortDateString() : "";
        public string EngineHoursDateTimeStr => EngineHoursDate != null && EngineHoursDate > Helper.DBMinDateTime ? ((DateTime)EngineHoursDate).ToString() : "";
        public string OdometerDateStr => OdometerDate != null && OdometerDate > Helper.DBMinDateTime ? ((DateTime)OdometerDate).ToShortDateString() : "";

        /// <summary>
        /// Appends the four date strings after the base text, each preceded by SPLITCHAR, so there
        /// are always four extra fields; with every date missing, the result is the base text
        /// followed by four consecutive '¯' characters.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(base.ToString());
            sb.Append(SPLITCHAR + AddedTimeStr);
            sb.Append(SPLITCHAR + EngineHoursDateStr);
            sb.Append(SPLITCHAR + EngineHoursDateTimeStr);
            sb.Append(SPLITCHAR + OdometerDateStr);

            return sb.ToString();
        }


    }
}

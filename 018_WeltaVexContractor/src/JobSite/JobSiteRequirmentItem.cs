/*
 * Adds display strings for a job site requirement's begin and end dates, formatted as
 * month/day/year without leading zeros.
 */
using Zenlanix.Fleet.Services.JobSite;

namespace WeltaVex.Contractor.JobSite
{
    public class JobSiteRequirmentItem : JobSiteRequirmentInfo
    {
        public string BeginDateStr
        {
            get
            {
                return BeginDate.ToString("M/d/yyyy");
            }
        }

        public string EndDateStr
        {
            get
            {
                return EndDate.ToString("M/d/yyyy");
            }
        }
    }
}

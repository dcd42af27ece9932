/*
 * Holds job site requirement query filters: a start date as text, job site ids, regions, search
 * text and an unscheduled-only flag.
 */
namespace WeltaVex.Contractor.JobSite
{
    public class JobSiteRequirementQueryItem
    {
        public string LatestStartDate { set; get;}
        public long[] JobSites { set; get;}
        public string[] Regions { set; get; }
        public string SearchText { set; get;}
        public bool UnScheduledOnly { set; get; }
    }
}

/*
 * Carries the settings for automatic survey sending: a template id, day counts for timing and
 * resends, an integer Randomization value, excluded work order types, and the send times as one
 * string.
 */
namespace WeltaVex.Contractor.Site.Maintenance
{
    class SurveyAutomationItem
    {
        public int TemplateId { get; set; }
        public int DaysFromCompletedDate { get; set; }
        public int DaysSinceLastReceivedSurvey { get; set; }
        public int Resend { get; set; }
        public int ResendAfterDays { get; set; }
        public int Randomization { get; set; }
        public string[] ExcludeWorkOrderTypes { get; set; }
        public string SurveySendTimes { get; set; }
    }
}

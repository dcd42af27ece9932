/*
 * Extends survey records for display and adds a result wrapper and a template flag.
 * WorkOrderSurveyInfo shows the submit and sent times as short dates only, without the time of
 * day. It shows the contact as given when Helper.IsEmail accepts it and phone-formats it
 * otherwise. WorkOrderSurveyResultItem reads the submit time from its result's question and falls
 * back to an empty string. SurveyTemplateClient adds an InUse flag to a template.
 */
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.Standard;

namespace WeltaVex.Contractor.Site.Maintenance
{
    public class WorkOrderSurveyInfo : WorkOrderSurveyItem
    {
        public string SubmitTimeStr
        {
            get
            {
                if (SubmitTime.HasValue) return SubmitTime.Value.ToShortDateString();
                return "";
            }
        }

        public string SentTimeStr
        {
            get
            {
                if (SentTime.HasValue) return SentTime.Value.ToShortDateString();
                return "";
            }
        }

        public string ContactNumberStr
        {
            get
            {
                string result = "";
                if (Helper.IsEmail(ContactNumber)) result = ContactNumber;
                else result = PhoneNumber.FormatPhoneNumber(ContactNumber);
                return result;
            }
        }

    }


    public class WorkOrderSurveyResultItem
    {
        public WorkOrderSurveyResult SurveyData { get; set; }
        public string SubmitTimeStr
        {
            get
            {
                // An empty string is returned both when the result has no question and when the
                // question has no submit time.
                if (SurveyData.Question != null && SurveyData.Question.SubmitTime.HasValue) return SurveyData.Question.SubmitTime.Value.ToString();
                return "";
            }
        }
    }


    public class SurveyTemplateClient: SurveyTemplateItem
    {
        public bool InUse { get; set; }
    }
}

/*
 * Three kinds of survey question; SurveyQuestionInfo and SurveyReportQuestionInfo each carry one.
 */
namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    public enum SurveyQuestionTypes
    {
        CharCode,
        TrueOrFalse,
        Level
    }
}

/*
 * Property-only data holders for emailed chart schedules: a list of addresses with the schedule
 * items to send, each item tying a user, chart and recipient email to a schedule and pivot
 * settings, plus a record type describing a resend with its error message.
 */
using FI.FIC.Models;
using System;

namespace FI.FIC
{
    public class EmailSchedule
    {
        public string[] Emails { get; set; }
        public EmailScheduleItem[] ScheduleItems { get; set; }
    }

    public class ReSendEmailSchedule
    {
        public string IID { get; set; }
        public int OrderIndex { get; set; }
        public string Subject { get; set; }
        public string ChartName { get; set; }
        public string UserName { get; set; }
        public string ExecuteTime { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class EmailScheduleItem
    {
        public string IID { get; set; }
        public int OrderIndex { get; set; }
        public string UserIID { get; set; }
        public string ChartIID { get; set; }
        public string ChartName { get; set; }
        public string ChartTitle { get; set; }
        public string ChartType { get; set; }
        public bool Active { get; set; }
        public string Subject { get; set; }
        public string UserEmailIID { get; set; }
        public string UserEmail { get; set; }
        public FI.FIC.Models.Schedule.ScheduleItem Schedule { get; set; }
        public FI.FIC.Models.Schedule.SchedulePivotItem[] Pivots { get; set; }
        /// <summary>
        /// When never set, this holds DateTime.MinValue, the default for a DateTime property.
        /// </summary>
        public DateTime LastExecuteTime { get; set; }
    }
}

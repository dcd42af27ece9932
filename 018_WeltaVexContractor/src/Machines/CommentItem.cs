/*
 * Adds display formatting to comment and install-note records: dates equal to DateTime.MinValue
 * become empty strings, and FormatFollowUp normalizes the follow-up list.
 */
using Zenlanix;
using Zenlanix.Fleet.Services;
using Zenlanix.Standard;
using System;
using System.Linq;

namespace WeltaVex.Contractor.Machines
{
    public class CommentItem : CommentInfo
    {
        public string SubmitDateStr { get => SubmitLocalDate == DateTime.MinValue ? "" : SubmitLocalDate.ToString("M/d/yyyy h:mm tt"); }

        public void FormatFollowUp()
        {
            if (!string.IsNullOrEmpty(FollowUp))
            {
                // Each ';'-separated entry that Helper.IsEmail rejects, including empty ones, goes
                // through PhoneNumber.FormatPhoneNumber; emails stay unchanged, and the list is
                // rejoined in its original order.
                var emails = FollowUp.Split(';');
                for (int i = 0; i < emails.Length; i++)
                {
                    if (!Helper.IsEmail(emails[i]))
                        emails[i] = PhoneNumber.FormatPhoneNumber(emails[i]);
                }
                FollowUp = string.Join(";", emails);
            }
        }
    }
    public class InstallNotesItemC : Zenlanix.Fleet.Services.Device.InstallNotesItem
    {
        public string InstallTimeLocalStr { get => InstallTimeLocal == DateTime.MinValue ? "" : InstallTimeLocal.ToString("M/d/yyyy h:mm:ss tt"); }
    }
}

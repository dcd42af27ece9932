/*
 * Holds one notification subscription as a single text line of six separator-joined fields. It is
 * the element type that JDAPIProvider.GetNotificationSubscriptions returns.
 */
using System;
using System.Text;

using Zenlanix.Standard;

namespace Zenlanix.Service.Credential.JDAPI
{
    public class SubscriptionItem : TextableDTO
    {
        private const char SPLITCHAR = 'ª';

        public string Id { get; set; }
        public string AppName { get; set; }
        public string DisplayName { get; set; }
        public string AccountName { get; set; }
        public string Status { get; set; }
        public DateTime CreateTimeUtc { get; set; }

        public override void LoadText(string txt)
        {
            // The text needs at least six parts, or indexing throws. Values that contain the
            // separator shift every later field.
            string[] parts = txt.Split(SPLITCHAR);
            Id = parts[0];
            AppName = parts[1];
            DisplayName = parts[2];
            AccountName = parts[3];
            Status = parts[4];
            CreateTimeUtc = ParseDateTime(parts[5]).Value;
        }

        public override void ToString(StringBuilder sb)
        {
            sb.Append(Id); sb.Append(SPLITCHAR);
            sb.Append(AppName); sb.Append(SPLITCHAR);
            sb.Append(DisplayName); sb.Append(SPLITCHAR);
            sb.Append(AccountName); sb.Append(SPLITCHAR);
            sb.Append(Status); sb.Append(SPLITCHAR);
            // The creation time is written as its raw tick count, not through the base Append
            // helper, and LoadText reads it back with ParseDateTime.
            sb.Append(CreateTimeUtc.Ticks);
        }
    }
}

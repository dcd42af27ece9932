/*
 * Extends a work-order text message with display helpers: a sender label for replies, participant
 * numbers normalized for sending, a formatted timestamp, and a flag that compares the message time
 * with a fixed cutoff.
 */
using System;
using System.Collections.Generic;
using Zenlanix.Standard;

namespace WeltaVex.Contractor.Maintenance
{
    public class TextMessageClient : Zenlanix.Fleet.Services.AssetHealth.WorkOrder.TextMessage
    {
        public bool StatusIncorrect
        {
            get
            {
                // Time is converted from the customer's time zone to UTC before the comparison, so
                // the cutoff is judged in UTC.
                return SystemParams.CustomerDetail.CustomerTimeToUtc(Time) < DateTime.Parse("2022-09-20 17:50:00");
            }
        }

        public string FormatSender
        {
            get {
                // A message that is not a reply gets an empty label; a reply shows an email or
                // non-numeric sender as-is, and only a numeric sender is phone-formatted.
                string sender = "";
                if (IsReply)
                {
                    if (Helper.IsEmail(Sender) || !Helper.IsNumber(Sender))
                        sender = Sender;
                    else
                        sender = PhoneNumber.FormatPhoneNumber(Sender);
                }
                return sender;
            }
        }
        public string[] OriPhoneNumbers {
            get {
                List<string> list = new List<string>();
                if (Participator != null && Participator.Count > 0)
                {
                    foreach (var t in Participator)
                    {
                        if (Helper.IsEmail(t.CustomerNumber))
                            list.Add(t.CustomerNumber);
                        else
                        {
                             // Reading this property rewrites each non-email participant's
                             // CustomerNumber in place to its formatted form, then adds the
                             // prepared version of that formatted number.
                             t.CustomerNumber = PhoneNumber.FormatPhoneNumber(t.CustomerNumber);
                             list.Add(PhoneNumber.PreparePhonenumber(t.CustomerNumber));
                        }
                    }
                }
                return list.ToArray();
            }
        }

        public string TimeStr
        {
            get { return Time == DateTime.MinValue ? "" : Time.ToString("M/d/yyyy h:mm tt"); }
        }
    }

}

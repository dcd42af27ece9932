/*
 * Flattens a work-order list row into one delimited string by appending derived date text, status,
 * assignees, departments, locations, salespersons, contacts and completion to the base class's
 * ToString output. SPLITCHAR separates fields; inside list fields, SPLIT_CHAR182 separates items
 * and SPLIT_CHAR183 separates each item's id from its name. Empty collections still emit their
 * separator, so field positions stay fixed for whatever splits the string.
 */
using System;
using System.Text;

namespace WeltaVex.Contractor.Maintenance
{
    public class WorkOrderListItemClient : Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderListItem
    {
        /// <summary>
        /// Three separator levels: SPLITCHAR between top-level fields, SPLIT_CHAR182 between the
        /// items of a list field, and SPLIT_CHAR183 between an item's key and its name.
        /// </summary>
        const char SPLITCHAR = 'ª';
        const char SPLIT_CHAR182 = '¶';
        const char SPLIT_CHAR183 = '·';
        public string DueDateStr
        {
            get { return !DueDate.HasValue ? "" : DueDate.Value.ToShortDateString(); }
        }
        public string CompleteDateStr
        {
            get { return !CompleteDate.HasValue ? "" : CompleteDate.Value.ToShortDateString(); }
        }
        public string NextFollowUpDateStr
        {
            get { return !NextFollowUpDate.HasValue ? "" : NextFollowUpDate.Value.ToShortDateString(); }
        }
        public string CreateDateStr
        {
            get { return !CreateDate.HasValue ? "" : CreateDate.Value.ToShortDateString(); }
        }
        public string CreationDateStr
        {
            get { return !CreationDate.HasValue ? "" : CreationDate.Value.ToShortDateString(); }
        }
        public string LastCommunicationDateStr
        {
            // Unlike the other date strings, this one also treats DateTime.MinValue as no date and
            // returns empty.
            get { return LastCommunicationDate.HasValue && LastCommunicationDate != DateTime.MinValue ? LastCommunicationDate.Value.ToShortDateString() : ""; }
        }

        public string LastInternalCommunicationDateStr
        {
            get { return LastInternalCommunicationDate.HasValue && LastInternalCommunicationDate != DateTime.MinValue ? LastInternalCommunicationDate.Value.ToShortDateString() : ""; }
        }
        public string PartsExpectedDateStr
        {
            get { return !PartsExpectedDate.HasValue ? "" : PartsExpectedDate.Value.ToShortDateString(); }
        }
        public string LastLaborDateStr
        {
            get { return !LastLaborDate.HasValue ? "" : LastLaborDate.Value.ToShortDateString(); }
        }
        public string MaintenanceID { get; set; }
        public Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderStatus[] WorkOrderStatus { get; set; }
       
        public WeltaVex.Contractor.Users.UserInfo[] AssignedToUsers { get; set; }

        public Zenlanix.Fleet.Services.Customer.DepartmentInfo[] Departments { get; set; }
        public Zenlanix.Fleet.Services.Customer.CustomerLocation[] Locations { get; set; }

        public Zenlanix.ServiceModel.StringKeyValue[] Salespersons { get; set; }
        /// <summary>
        /// Builds one line per contact, joined with newlines: the name, then a marker and a contact
        /// detail chosen by preference. For example, a text-message contact Ann with display number
        /// 555-0100 becomes "Ann – T – 555-0100". A phone-call contact gets " – P" instead, and any
        /// other preference yields just the name.
        /// </summary>
        public string ContactsStr
        {
            get
            {
                string contacts = "";
                if (Contacts != null && Contacts.Count > 0)
                {
                    for (int i = 0; i < Contacts.Count; i++)
                    {
                        Zenlanix.Fleet.Services.AssetHealth.WorkOrder.ContactInfo contactInfo = Contacts[i];
                        string strContact = contactInfo.Name;
                        if (contactInfo.ContactPreference == Zenlanix.Fleet.Services.User.ContactPreferences.TextMessage)
                        {
                            strContact += " – T";
                            if (contactInfo.MobilePhoneDisplayText != "")
                                strContact += " – " + contactInfo.MobilePhoneDisplayText;
                        }
                        else if (contactInfo.ContactPreference == Zenlanix.Fleet.Services.User.ContactPreferences.Email)
                        {
                            if (contactInfo.Email != "")
                                strContact += " - " + contactInfo.Email;
                        }
                        else if (contactInfo.ContactPreference == Zenlanix.Fleet.Services.User.ContactPreferences.PhoneCall)
                        {
                            strContact += " – P";
                            if (contactInfo.MobilePhoneDisplayText != "")
                                strContact += " – " + contactInfo.MobilePhoneDisplayText;
                        }

                        // The first entry is added without a newline; if the entries so far
                        // produced only empty text, contacts is still empty and the next entry
                        // also starts without one.
                        if (String.IsNullOrEmpty(contacts))
                            contacts += strContact;
                        else
                            contacts = contacts + "\n" + strContact;
                    }
                }
                return contacts;
            }
        }

        /// <summary>
        /// Output order is fixed: the base fields, then 17 SPLITCHAR-prefixed fields in the order
        /// they are appended below, ending with the completion flag.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // base.ToString() supplies the leading fields; this class only appends after them.
            sb.Append(base.ToString());
            sb.Append(SPLITCHAR + this.DueDateStr);
            sb.Append(SPLITCHAR + this.CompleteDateStr);
            sb.Append(SPLITCHAR + this.NextFollowUpDateStr);
            sb.Append(SPLITCHAR + this.CreateDateStr);
            sb.Append(SPLITCHAR + this.CreationDateStr);
            sb.Append(SPLITCHAR + this.LastCommunicationDateStr);
            sb.Append(SPLITCHAR + this.LastInternalCommunicationDateStr);
            sb.Append(SPLITCHAR + this.PartsExpectedDateStr);
            sb.Append(SPLITCHAR + this.LastLaborDateStr);
            sb.Append(SPLITCHAR + this.MaintenanceID);
            // Only the first status is emitted; a null or empty array gives an empty field.
            sb.Append(SPLITCHAR + (this.WorkOrderStatus != null && this.WorkOrderStatus.Length > 0 ? this.WorkOrderStatus[0].ToString() : ""));
            if (this.AssignedToUsers != null && this.AssignedToUsers.Length > 0)
            {
                StringBuilder users = new StringBuilder();
                foreach (var user in this.AssignedToUsers)
                {
                    // Each assignee becomes its IID, SPLIT_CHAR183, then its display name, and
                    // every item after the first is prefixed with SPLIT_CHAR182. Two users a1/Ann
                    // and b2/Bob give "a1·Ann¶b2·Bob".
                    string name = user.IID + SPLIT_CHAR183 + user.DisplayName;
                    if (users.Length == 0)
                        users.Append(name);
                    else
                        users.Append(SPLIT_CHAR182 + name);
                }
                sb.Append(SPLITCHAR + users.ToString());
            }
            else
            {
                // An empty field still needs its separator so that later fields keep their
                // positions.
                sb.Append(SPLITCHAR);
            }

            if (this.Departments != null && this.Departments.Length > 0)
            {
                StringBuilder users = new StringBuilder();
                // Departments, locations and salespersons reuse the assignee format, keyed by Id,
                // ID and Key respectively.
                foreach (var user in this.Departments)
                {
                    string name = user.Id.ToString() + SPLIT_CHAR183 + user.Name;
                    if (users.Length == 0)
                        users.Append(name);
                    else
                        users.Append(SPLIT_CHAR182 + name);
                }
                sb.Append(SPLITCHAR + users.ToString());
            }
            else
            {
                sb.Append(SPLITCHAR);
            }

            //Locations
            if (this.Locations != null && this.Locations.Length > 0)
            {
                StringBuilder users = new StringBuilder();
                foreach (var user in this.Locations)
                {
                    string name = user.ID.ToString() + SPLIT_CHAR183 + user.Name;
                    if (users.Length == 0)
                        users.Append(name);
                    else
                        users.Append(SPLIT_CHAR182 + name);
                }
                sb.Append(SPLITCHAR + users.ToString());
            }
            else
            {
                sb.Append(SPLITCHAR);
            }

            //Salesperson
            if (this.Salespersons != null && this.Salespersons.Length > 0)
            {
                StringBuilder users = new StringBuilder();
                foreach (var user in this.Salespersons)
                {
                    string name = user.Key + SPLIT_CHAR183 + user.Value;
                    if (users.Length == 0)
                        users.Append(name);
                    else
                        users.Append(SPLIT_CHAR182 + name);
                }
                sb.Append(SPLITCHAR + users.ToString());
            }
            else
            {
                sb.Append(SPLITCHAR);
            }

            // Contact lines stay joined by newlines inside this single field.
            sb.Append(SPLITCHAR + this.ContactsStr);
            // Completion is encoded as "1" or "0" in the last field.
            sb.Append(SPLITCHAR + (Completed ? "1" : "0"));
            return sb.ToString();
        }
    }
}

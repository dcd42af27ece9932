/*
 * Serves the filter queue page's AJAX calls. ProcessRequest reads the method query parameter and
 * dispatches to a loader or a saver; each reads JSON from the ClientData form field, writes a
 * reply and ends the response. The loader sorts all task notifications, narrows them to the
 * selected ship dates, and nests them by current job and then organization into FilterQGroup rows
 * under one FilterQGroupByShipDate. Ship dates travel both ways as M/d/yyyy strings, so the date
 * list, the filter and the item fields must share that format. Both handlers require a login
 * session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;


using Newtonsoft.Json;
using WeltaVex.Contractor.FilterQ;

namespace WeltaVex.Contractor.Site
{
    public class FilterQBasePage : ContractorBasePage
    {
        /// <summary>
        /// The method name is upper-cased, so it matches in any case; a missing or unrecognized
        /// name writes nothing and does not end the response.
        /// </summary>
        protected void ProcessRequest()
        {
            var func = Request.QueryString["method"];
            if (func != null)
            {
                switch (func.ToUpper())
                {
                    case "GETFILTERQGROUPS":
                        this.GetFilterQGroups();
                        break;
                    case "SAVEFILTERQ":
                        this.SaveFilterQ();
                        break;

                }
            }
        }

        /// <summary>
        /// Copies a task notification into the row shape sent to the client. The serial number is
        /// cut to its last six characters, so "ABC1234567" becomes "234567", while null or shorter
        /// values pass through unchanged. Both estimated dates become M/d/yyyy strings.
        /// OrganizationName is filled only for dealers, so non-dealer rows keep its default.
        /// </summary>
        private FilterQItem ConvertToFilterQItem(MachineTasksNotificationInfo c, bool isdealer)
        {
            var item = new FilterQItem
            {
                TaskID = c.TaskID,
                JobContact = c.JobContact,
                JobContactNumber = c.JobContactNumber,
                JobAddress1 = c.JobAddress1,
                JobAddress2 = c.JobAddress2,
                JobAddressCity = c.JobAddressCity,
                JobAddressState = c.JobAddressState,
                JobAddressZip = c.JobAddressZip,
                MachineID = c.MachineID,
                CurrentJob = c.CurrentJob,
                OrgMachineCode = c.OrgMachineCode,
                ManufactuerMake = c.ManufactuerMake,
                Model = c.Model,
                SN = c.SN == null || c.SN.Length <= 6 ? c.SN : c.SN.Substring(c.SN.Length - 6),
                CumulativeHours = c.CumulativeHours,
                MachineTaskHourCheck = c.MachineTaskHourCheck,
                DiffToService = c.DiffToService,
                EstDueDate = c.ESTServiceNeededBy.ToString("M/d/yyyy"),
                EstShipDate = c.ESTShopDate.ToString("M/d/yyyy"),
                TaskComplete = c.TaskComplete,
                UPSTrackingNumber = c.UPSTrackingNumber,
                TaskCompletedHours = c.TaskCompletedHours,
                RequestJREToService = c.RequestJREToService,
                Approved = c.Approved,
                Priority = c.Priority,
                CustomerPO = c.CustomerPO,
                CustomerWO = c.CustomerWO,
                AlternateAddress1 = c.AlternateAddress1,
                AlternateAddress2 = c.AlternateAddress2,
                AlternateAddressCity = c.AlternateAddressCity,
                AlternateAddressState = c.AlternateAddressState,
                AlternateAddressZip = c.AlternateAddressZip,
                AltJob = c.AltJob,
                AltJobSiteContact = c.AltJobSiteContact,
                ShipNotes = c.ShipNotes,
            };
            if (isdealer)
            {
                item.OrganizationName = c.OrganizationName;
            }


            return item;
        }

        /// <summary>
        /// On success it writes a JSON array holding exactly one FilterQGroupByShipDate. On any
        /// failure, including having no session, it writes the exception message as a JSON string
        /// and logs it, so the client must tell the two shapes apart.
        /// </summary>
        private void GetFilterQGroups()
        {
            try
            {
                string data = Request.Form["ClientData"];
                var query = JsonConvert.DeserializeObject<FilterQueryParam>(data);

                FilterQGroupByShipDate[] groups;
                if (GetCurrentLoginSession() != null)
                {
                    var isdealer = SystemParams.CustomerDetail.IsDealer;
                    var origItems = FilterQManagememt.GetTasksNotofications().ToList();

                    var comparer = new FilterQItemComparer { Query = query };
                    // Sorting happens before grouping because LINQ GroupBy keeps groups in
                    // first-appearance order and keeps source order within each group. This sort
                    // therefore decides both the job-site order and the child order.
                    if (string.IsNullOrWhiteSpace(query.ColumnSort))
                    {
                        // Default order puts the newest estimated ship date first, because m2 is
                        // compared with m1.
                        origItems.Sort((m1, m2) => m2.ESTShopDate.CompareTo(m1.ESTShopDate));
                    }
                    else
                    {

                        origItems.Sort(comparer);
                    }

                    List<FilterQGroupByShipDate> listGroupByShipDates = new List<FilterQGroupByShipDate>();
                    // Distinct dates are turned into strings before ordering, so they sort as
                    // text: "10/1/2020" comes before "2/1/2020".
                    var shipDates = from m in origItems.Distinct(new ShipDateEqualityComparer())
                                    select m.ESTShopDate.ToString("M/d/yyyy") into d
                                    orderby d
                                    select d;
                    // ShipDates lists every date in the unfiltered set, and SelectedShipDates
                    // echoes the request so the client can restore its selection.
                    FilterQGroupByShipDate f = new FilterQGroupByShipDate()
                    {
                        ShipDates = shipDates.ToArray(),
                        SelectedShipDates = query.ShipDates,
                    };


                    

                    
                    IEnumerable<MachineTasksNotificationInfo> d1 = origItems;
                    // An empty or missing selection means no date filter. Matching compares
                    // formatted strings, so the client must send "3/5/2021", not "03/05/2021".
                    if (query.ShipDates != null && query.ShipDates.Length > 0)
                    {
                        d1 = origItems.Where(m => query.ShipDates.Contains(m.ESTShopDate.ToString("M/d/yyyy")));
                    }
                    else
                    {
                        d1 = origItems;
                    }
                    var orignewdata = d1;

                    var newdata = orignewdata.ToList();
                    var groupcurerntJobs = from g in newdata
                                           group g by g.CurrentJob;
                    List<FilterQGroup> groups1 = new List<FilterQGroup>();
                    foreach (var currentJObGroup in groupcurerntJobs)
                    {
                        // Splitting again by organization gives one FilterQGroup for each pair of
                        // job site and organization, for dealers and non-dealers alike.
                        var orgGroups = from gr in currentJObGroup
                                        group gr by gr.OrganizationName;

                        foreach (var orgGroup in orgGroups)
                        {
                            FilterQGroup q = new FilterQGroup
                            {
                                JobSite = currentJObGroup.Key,
                                OrganizationName = orgGroup.Key
                            };
                            List<FilterQItem> children = new List<FilterQItem>();
                            foreach (var c1 in orgGroup)
                            {

                                // Each row maps to 0 when complete and 1 when open, and rows that
                                // match the request value are skipped. So TaskComplete 0 drops
                                // completed rows, 1 drops open rows, and any negative value keeps
                                // all rows.
                                if (query.TaskComplete >= 0 && query.TaskComplete == (c1.TaskComplete ? 0 : 1))
                                {
                                    continue;
                                }

                                children.Add(ConvertToFilterQItem(c1, isdealer));
                                // The group takes the contact of its first kept row. If every row
                                // is skipped, the group is still added, with no children and a
                                // null contact.
                                if (q.JobContact == null)
                                {
                                    q.JobContact = c1.JobContact;
                                }
                            }

                            q.Children = children.ToArray();
                            groups1.Add(q);

                        }

                    }

                    f.Groups = groups1.ToArray();
                    listGroupByShipDates.Add(f);
                    groups = listGroupByShipDates.ToArray();
                }
                else
                {
                    // This is caught below, so the client receives "not login." as a JSON string.
                    throw new Exception("not login.");
                }
                string outstr = JsonConvert.SerializeObject(groups);
                Response.Write(outstr);
            }
            catch (Exception ex)
            {
                Response.Write(JsonConvert.SerializeObject(ex.Message));
                AddLog("ERROR", "FilterQBasePage.GetFilterQGroups", ex.Message, ex.ToString());
            }
            // This call sits outside the try because in ASP.NET Response.End raises
            // ThreadAbortException, which the catch would otherwise write and log.
            Response.End();
        }

        /// <summary>
        /// Replies "true" after saving, "false" when there is no session, or the exception message
        /// as a JSON string; unlike the loader it logs nothing.
        /// </summary>
        private void SaveFilterQ()
        {
            try
            {
                if (GetCurrentLoginSession() != null)
                {

                    string data = Request.Form["ClientData"];
                    // The posted text is HTML-decoded first, so an entity such as &quot; becomes a
                    // real quote before parsing.
                    data = HttpUtility.HtmlDecode(data);
                    var items = JsonConvert.DeserializeObject<MachineTasksNotificationInfo[]>(data);
                    // The saving user's UID comes from the session, not from the posted data.
                    FilterQManagememt.SaveMachineTasks(items, GetCurrentLoginSession().User.UID);

                    Response.Write("true");
                }
                else
                {
                    Response.Write("false");
                }
            }
            catch (Exception ex)
            {
                Response.Write(JsonConvert.SerializeObject(ex.Message));
            }
            Response.End();
        }
    }
    /// <summary>
    /// Two notifications are equal when their ESTShopDate values match exactly, including time of
    /// day. Two nulls are equal, and a null never equals a non-null. The hash uses the same field,
    /// so Distinct stays consistent.
    /// </summary>
    public class ShipDateEqualityComparer : IEqualityComparer<MachineTasksNotificationInfo>
    {
        public bool Equals(MachineTasksNotificationInfo x, MachineTasksNotificationInfo y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            return x.ESTShopDate == y.ESTShopDate;
        }

        public int GetHashCode(MachineTasksNotificationInfo obj)
        {
            return obj == null ? 0 : obj.ESTShopDate.GetHashCode();
        }
    }
    /// <summary>
    /// Orders notifications by the column named in Query.ColumnSort, which must match these labels
    /// exactly, including case. IsAsc swaps the operands to reverse the order. Most text columns
    /// compare ordinally, PO compares culture-aware and ORGANIZATION NAME ignores case. Query must
    /// be set before sorting.
    /// </summary>
    public class FilterQItemComparer : IComparer<MachineTasksNotificationInfo>
    {
        public FilterQueryParam Query { get; set; }
        public int Compare(MachineTasksNotificationInfo m1, MachineTasksNotificationInfo m2)
        {
            switch (Query.ColumnSort)
            {

                case "INFO":
                    return Query.IsAsc ? string.CompareOrdinal(m1.ManufactuerMake, m2.ManufactuerMake) : string.CompareOrdinal(m2.ManufactuerMake, m1.ManufactuerMake);
                case "EQUIPMENT CODE":
                    return Query.IsAsc ? string.CompareOrdinal(m1.OrgMachineCode, m2.OrgMachineCode) : string.CompareOrdinal(m2.OrgMachineCode, m1.OrgMachineCode);
                case "CURRENT JOBSITE":
                    return Query.IsAsc ? string.CompareOrdinal(m1.CurrentJob, m2.CurrentJob) : string.CompareOrdinal(m2.CurrentJob, m1.CurrentJob);
                case "JOBSITE CONTACT":
                    return Query.IsAsc ? string.CompareOrdinal(m1.JobContact, m2.JobContact) : string.CompareOrdinal(m2.JobContact, m1.JobContact);
                case "ESTIMATED SHIP DATE":
                    return Query.IsAsc ? DateTime.Compare(m1.ESTShopDate, m2.ESTShopDate) : DateTime.Compare(m2.ESTShopDate, m1.ESTShopDate);
                case "HOURS TO SERVICE":
                    return Query.IsAsc ? (m1.DiffToService.CompareTo(m2.DiffToService)) : (m2.DiffToService.CompareTo(m1.DiffToService));
                case "TASK COMPLETE?":
                    return Query.IsAsc ? (m1.TaskComplete.CompareTo(m2.TaskComplete)) : (m2.TaskComplete.CompareTo(m1.TaskComplete));
                case "UPS TRACKING NUMBER":
                    return Query.IsAsc ? (string.CompareOrdinal(m1.UPSTrackingNumber, m2.UPSTrackingNumber)) : (string.CompareOrdinal(m2.UPSTrackingNumber, m1.UPSTrackingNumber));
                case "REQUEST JRE TO SERVICE":
                    return Query.IsAsc ? (m1.RequestJREToService.CompareTo(m2.RequestJREToService)) : (m2.RequestJREToService.CompareTo(m1.RequestJREToService));
                case "APPROVED":
                    return Query.IsAsc ? (m1.Approved.CompareTo(m2.Approved)) : (m2.Approved.CompareTo(m1.Approved));
                case "WONUMBER":
                    return Query.IsAsc ? string.CompareOrdinal(m1.CustomerWO, m2.CustomerWO) : string.CompareOrdinal(m2.CustomerWO, m1.CustomerWO);
                case "SHIP NOTES":
                    return Query.IsAsc ? string.CompareOrdinal(m1.ShipNotes, m2.ShipNotes) : string.CompareOrdinal(m2.ShipNotes, m1.ShipNotes);
                case "PO":
                    return Query.IsAsc ? string.Compare(m1.CustomerPO, m2.CustomerPO) : string.Compare(m2.CustomerPO, m1.CustomerPO);
                case "ORGANIZATION NAME":
                    return Query.IsAsc ? string.Compare(m1.OrganizationName, m2.OrganizationName, true) : string.Compare(m2.OrganizationName, m1.OrganizationName, true);

                // An unknown column makes every pair compare equal, and List.Sort is unstable, so
                // the input order is not guaranteed to survive.
                default:
                    break;
            }

            return 0;
        }
    }
    /// <summary>
    /// The top-level reply holds every available ship date, the dates the request selected, and the
    /// nested job-site groups.
    /// </summary>
    public class FilterQGroupByShipDate
    {
        public string[] ShipDates { get; set; }
        public string[] SelectedShipDates { get; set; }
        public FilterQGroup[] Groups { get; set; }
    }
    public class FilterQGroup
    {
        public string JobSite { get; set; }
        public string JobContact { get; set; }
        public string OrganizationName { get; set; }
        public FilterQItem[] Children { get; set; }
    }
    public class FilterQItem : MachineTasksNotificationInfo
    {
        public string EstDueDate { get; set; }
        public string EstShipDate { get; set; }
    }
    /// <summary>
    /// Request body for the loader. An empty ColumnSort selects the default descending ship-date
    /// order, and a negative TaskComplete turns off the completion filter.
    /// </summary>
    public class FilterQueryParam
    {
        public string ColumnSort { get; set; }
        public bool IsAsc { get; set; }
        public int TaskComplete { get; set; }
        public string[] ShipDates { get; set; }


    }
}

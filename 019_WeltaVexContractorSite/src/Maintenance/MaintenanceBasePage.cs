/*
 * Builds and returns, as JSON, the list of maintenance navigation links that the current user may
 * see. ProcessRequest is protected, so a derived page calls it with a method name. "GETNAVS"
 * routes to GetNavigations. That method starts from the fixed ten-item list that GetNavigateItems
 * builds and removes entries by ID. It filters first by license features that are missing or not
 * enabled, then by user type, and for company users by permission ids. The remaining items are
 * serialized with Json.NET and written straight to the response, which is then ended.
 */
namespace WeltaVex.Contractor.Site.Maintenance
{
    using Zenlanix.Fleet.Services.Customer;
    using WeltaVex.Contractor.Users;
    using System.Collections.Generic;
    using System.Linq;

    public class MaintenanceBasePage : ContractorBasePage
    {
        #region Structures

        /// <summary>
        /// One navigation link as the client receives it. ID is the key that GetNavigations matches
        /// against when it removes entries, so a new filter must use exactly the ID set in
        /// GetNavigateItems.
        /// </summary>
        public class MaintenanceNavigateItem
        {
            public string ID { get; set; }
            public string Title { get; set; }
            public string Url { get; set; }
            public string IconPath { get; set; }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Upper-casing the name makes the match case-insensitive, so "getNavs" and "GETNAVS" both
        /// reach GetNavigations. A null or unrecognized name leaves result null, and Json.NET
        /// writes the text "null". Response.End stops the request, so any page output after this
        /// call does not run.
        /// </summary>
        protected void ProcessRequest(string methodName)
        {
            object result = null;
            if (methodName != null)
            {
                switch (methodName.ToUpper())
                {
                    case "GETNAVS":
                        result = GetNavigations();
                        break;
                }
            }

            string str = Newtonsoft.Json.JsonConvert.SerializeObject(result);
            Response.Write(str);
            Response.End();
        }

        #endregion 

        #region Private Methods

        /// <summary>
        /// Works only by removal, starting from the full list. Because every filter can only take
        /// items away, the license checks and the permission checks could run in either order and
        /// give the same result. Each removal looks the item up first. List.Remove with null simply
        /// returns false, so removing an ID that an earlier step already dropped does nothing.
        /// </summary>
        private MaintenanceNavigateItem[] GetNavigations()
        {
            List<MaintenanceNavigateItem> list = GetNavigateItems();
            LicenseInfo li = SystemParams.GetLicense();
            // With no license, or a license with no items, this whole block is skipped and every
            // item survives to the user-type checks. Inside it, a feature key that is absent
            // counts the same as one whose value fails Helper.IsTrue.
            if (li != null && li.Items.Count > 0)
            {
                // The WorkOrder feature controls both the work order page and the work order
                // history page.
                LicenseItem lics = li.Items.FirstOrDefault((m) => m.Key == "WorkOrder");
                if (lics == null || !Helper.IsTrue(lics.Value))
                {
                    MaintenanceNavigateItem item = list.FirstOrDefault(m => m.ID == "nav_workorder");
                    list.Remove(item);
                    item = list.FirstOrDefault(m => m.ID == "nav_workorderhis");
                    list.Remove(item);
                }

                lics = li.Items.FirstOrDefault((m) => m.Key == "AlertsManagement");
                if (lics == null || !Helper.IsTrue(lics.Value))
                {
                    MaintenanceNavigateItem item = list.FirstOrDefault(m => m.ID == "nav_alertsmanagement");
                    list.Remove(item);
                    item = list.FirstOrDefault(m => m.ID == "nav_alertsmappings");
                    list.Remove(item);
                    item = list.FirstOrDefault(m => m.ID == "nav_alertsmappings");
                    list.Remove(item);
                }

                lics = li.Items.FirstOrDefault((m) => m.Key == "FuelRecords");
                if (lics == null || !Helper.IsTrue(lics.Value))
                {
                    MaintenanceNavigateItem item = list.FirstOrDefault(m => m.ID == "nav_fuelrecord");
                    list.Remove(item);
                }

                // CustomerRecord controls the customer record link and the four survey links
                // together.
                lics = li.Items.FirstOrDefault((m) => m.Key == "CustomerRecord");
                if (lics == null || !Helper.IsTrue(lics.Value))
                {
                    MaintenanceNavigateItem item = list.FirstOrDefault(m => m.ID == "nav_customerrecord");
                    list.Remove(item);
                    item = list.FirstOrDefault(m => m.ID == "nav_customersatisfactionsurveys");
                    list.Remove(item);
                    item = list.FirstOrDefault(m => m.ID == "nav_surveymanagementresult");
                    list.Remove(item);
                    item = list.FirstOrDefault(m => m.ID == "nav_wosurveytemplate");
                    list.Remove(item);
                    item = list.FirstOrDefault(m => m.ID == "nav_wosurveytemplatereport");
                    list.Remove(item);
                }
                
                lics = li.Items.FirstOrDefault((m) => m.Key == "PreventativeMaintenance");
                if (lics == null || !Helper.IsTrue(lics.Value))
                {
                    MaintenanceNavigateItem item = list.FirstOrDefault(m => m.ID == "nav_maintenanceschedule");
                    list.Remove(item);
                }

                lics = li.Items.FirstOrDefault((m) => m.Key == "MaintenanceRecord");
                if (lics == null || !Helper.IsTrue(lics.Value))
                {
                    MaintenanceNavigateItem item = list.FirstOrDefault(m => m.ID == "nav_record");
                    list.Remove(item);
                }
            }

            var user = this.GetCurrentUser();

            // Every user type except ForesightUsers loses Alert Mappings, whatever the license
            // allows. The null check is needed because the license block may already have removed
            // it.
            if (user.UserType != UserTypes.ForesightUsers)
            {
                var workOrderMapping = list.FirstOrDefault(m => m.ID == "nav_alertsmappings");
                if (workOrderMapping != null)
                    list.Remove(workOrderMapping);
            }

            // Only company users are filtered by permissions. Other types except contractors keep
            // whatever the license checks left.
            if (user.UserType == UserTypes.CompanyUsers)
            {
                var client = CreateClient<Zenlanix.Fleet.Services.User.PermissionProvider>(null);
                // The permission list is fetched from the service for this company and user. An
                // empty result skips all permission filtering, so the user keeps every licensed
                // item rather than losing them all.
                var results = client.GetUserPermissions(SystemParams.CompanyID, user.IID);

                if (results.Length > 0)
                {
                    // Each permission id is checked against Item1.Id, and a missing id removes the
                    // links it gates. For example, a user whose only permissions are 210 and 220
                    // keeps Work Order, Maintenance Schedules and Maintenance Record. That user
                    // loses Work Order History (no 250), both alert links (no 200), Fuel Records
                    // (no 230), Customer Record (no 235) and the survey links.
                    var workOrder = results.FirstOrDefault(m => m.Item1.Id == 210);
                    if (workOrder == null)
                    {
                        MaintenanceNavigateItem item = list.FirstOrDefault(m => m.ID == "nav_workorder");
                        list.Remove(item);
                    }

                    var spendHistory = results.FirstOrDefault(m => m.Item1.Id == 250);
                    if (spendHistory == null)
                    {
                        MaintenanceNavigateItem item = list.FirstOrDefault(m => m.ID == "nav_workorderhis");
                        list.Remove(item);
                    }

                    var alertManagement = results.FirstOrDefault(m => m.Item1.Id == 200);
                    if (alertManagement == null)
                    {
                        MaintenanceNavigateItem item = list.FirstOrDefault(m => m.ID == "nav_alertsmanagement");
                        list.Remove(item);
                        item = list.FirstOrDefault(m => m.ID == "nav_alertsmappings");
                        list.Remove(item);
                        MaintenanceNavigateItem agiItem = list.FirstOrDefault(m => m.ID == "nav_alertsmappings");
                        list.Remove(agiItem);
                    }

                    // Permission 220 gates both Maintenance Schedules and Maintenance Record. The
                    // license checks treat these two separately, under PreventativeMaintenance and
                    // MaintenanceRecord.
                    var maintenanceSchedule = results.FirstOrDefault(m => m.Item1.Id == 220);
                    if (maintenanceSchedule == null)
                    {
                        MaintenanceNavigateItem item = list.FirstOrDefault(m => m.ID == "nav_maintenanceschedule");
                        list.Remove(item);
                        item = list.FirstOrDefault(m => m.ID == "nav_record");
                        list.Remove(item);
                    }

                    var fuelManagement = results.FirstOrDefault(m => m.Item1.Id == 230);
                    if (fuelManagement == null)
                    {
                        MaintenanceNavigateItem item = list.FirstOrDefault(m => m.ID == "nav_fuelrecord");
                        list.Remove(item);
                    }

                    var customerRecordResult = results.FirstOrDefault(m => m.Item1.Id == 235);
                    if (customerRecordResult == null)
                    {
                        MaintenanceNavigateItem item = list.FirstOrDefault(m => m.ID == "nav_customerrecord");
                        list.Remove(item);
                    }

                    // The survey links need both 235 and 248. A user with 248 but not 235 still
                    // loses them, and also loses Customer Record through the check above.
                    var surveyResult = results.FirstOrDefault(m => m.Item1.Id == 248);
                    if (customerRecordResult == null || surveyResult == null)
                    {
                        MaintenanceNavigateItem item = list.FirstOrDefault(m => m.ID == "nav_customersatisfactionsurveys");
                        list.Remove(item);
                        item = list.FirstOrDefault(m => m.ID == "nav_surveymanagementresult");
                        list.Remove(item);
                        item = list.FirstOrDefault(m => m.ID == "nav_wosurveytemplate");
                        list.Remove(item);
                        item = list.FirstOrDefault(m => m.ID == "nav_wosurveytemplatereport");
                        list.Remove(item);
                    }
                }
            }
            else if (user.UserType == UserTypes.ContractorUsers)
            {
                // Contractor users get no maintenance links at all, so the JSON they receive is an
                // empty array.
                list.Clear();
            }

            return list.ToArray();
        }

        /// <summary>
        /// Builds a new list on each call, so removals in GetNavigations never affect a later
        /// request. The order added here is the order the client receives. The survey entries leave
        /// some properties unset: nav_customersatisfactionsurveys has no Url, and the last three
        /// have no IconPath. Those properties are serialized as null.
        /// </summary>
        private static List<MaintenanceNavigateItem> GetNavigateItems()
        {
            List<MaintenanceNavigateItem> list = new List<MaintenanceNavigateItem>();
            MaintenanceNavigateItem navWO = new MaintenanceNavigateItem();
            navWO.ID = "nav_workorder";
            navWO.Title = "Work Order";
            navWO.Url = "WorkOrderMaintenance.aspx";
            navWO.IconPath = "img/workorder.png";
            list.Add(navWO);

            MaintenanceNavigateItem navWOHis = new MaintenanceNavigateItem();
            navWOHis.ID = "nav_workorderhis";
            navWOHis.Title = "Work Order History";
            navWOHis.Url = "WorkOrderHistory.aspx";
            navWOHis.IconPath = "img/workorder.png";
            list.Add(navWOHis);

            MaintenanceNavigateItem nav = new MaintenanceNavigateItem();
            nav.ID = "nav_alertsmanagement";
            nav.Title = "Alerts Management";
            nav.Url = "AlertsManagement.aspx";
            nav.IconPath = "img/alert.png";
            list.Add(nav);

            MaintenanceNavigateItem nav2 = new MaintenanceNavigateItem();
            nav2.ID = "nav_alertsmappings";
            nav2.Title = "Alert Mappings";
            nav2.Url = "AlertMappingManagement.aspx";
            nav2.IconPath = "img/alert.png";
            list.Add(nav2);

            MaintenanceNavigateItem nav3 = new MaintenanceNavigateItem();
            nav3.ID = "nav_maintenanceschedule";
            nav3.Title = "Maintenance Schedules";
            nav3.Url = "MaintenanceSchedulesManagement.aspx";
            nav3.IconPath = "img/preventative.png";
            list.Add(nav3);

            MaintenanceNavigateItem nav4 = new MaintenanceNavigateItem();
            nav4.ID = "nav_record";
            nav4.Title = "Maintenance Record";
            nav4.Url = "MaintanceRecordsManagement.aspx";
            nav4.IconPath = "img/record.png";
            list.Add(nav4);

            MaintenanceNavigateItem nav5 = new MaintenanceNavigateItem();
            nav5.ID = "nav_fuelrecord";
            nav5.Title = "Fuel Records";
            nav5.Url = "FuelRecordManagement.aspx";
            nav5.IconPath = "img/fuelrecord.png";
            list.Add(nav5);

            MaintenanceNavigateItem nav6 = new MaintenanceNavigateItem();
            nav6.ID = "nav_customerrecord";
            nav6.Title = "Customer Record";
            nav6.Url = "CustomerRecordManagement.aspx";
            nav6.IconPath = "img/customerrecord.png";
            list.Add(nav6);

            MaintenanceNavigateItem nav7 = new MaintenanceNavigateItem();
            nav7.ID = "nav_customersatisfactionsurveys";
            nav7.Title = "Customer Satisfaction Surveys";
            nav7.IconPath = "img/customerrecord.png";
            list.Add(nav7);

            MaintenanceNavigateItem nav8 = new MaintenanceNavigateItem();
            nav8.ID = "nav_surveymanagementresult";
            nav8.Title = "Survey Management/Result";
            nav8.Url = "SurveyManagement.aspx";
            list.Add(nav8);

            MaintenanceNavigateItem nav9 = new MaintenanceNavigateItem();
            nav9.ID = "nav_wosurveytemplate";
            nav9.Title = "Templates";
            nav9.Url = "SurveyTemplateManagement.aspx";
            list.Add(nav9);

            MaintenanceNavigateItem nav10 = new MaintenanceNavigateItem();
            nav10.ID = "nav_wosurveytemplatereport";
            nav10.Title = "Reports";
            nav10.Url = "SurveyTemplateReport.aspx";
            list.Add(nav10);
            return list;
        }

        #endregion 
    }
}

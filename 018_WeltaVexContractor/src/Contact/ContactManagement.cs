/*
 * Stores contacts in the CONTACT table and links them to machines and jobsites through rows in the
 * RELATIONSHIP table. Reads run one SQL query and turn each row into an item through a
 * row-conversion helper. For contacts, user display names come from one user list fetched per call
 * and searched in memory. Saving links works in two steps: every active link of that type for the
 * contact is first flagged as removed, then each passed id is revived or inserted, so the passed
 * array becomes the whole active set. Each method opens its own connection from SystemParams,
 * except GetContacts, which can reuse one passed in.
 */
using Zenlanix.Data;
using Zenlanix.Fleet.Services.User;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WeltaVex.Contractor.Contact
{
    public class ContactManagement
    {
        /// <summary>
        /// get all contacts
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public static ContactInfo[] GetContacts(string sessionid, FISqlConnection db = null)
        {
            List<ContactInfo> result = new List<ContactInfo>();
            // A caller that already holds a connection can pass it in; otherwise a new instance is
            // taken from SystemParams.
            if (db == null)
                db = SystemParams.GetDbInstance();
            var dtConts = db.GetDataTableBySQL(@"select CONTACTID,CONTACTNAME,USERIID,NOTES,CONTACTTYPE,EMAILADDRESS,TEXTADDRESS from CONTACT");
            // The user list is fetched only when at least one contact exists, and only once for
            // all rows, instead of once per contact.
            if (dtConts.Rows.Count > 0)
            {
                var users = Users.UserManagement.GetUsers(null, null);

                foreach (DataRow dr in dtConts.Rows)
                {
                    ContactInfo ci = ConvertToContactInfo(dr);
                    // Contacts with no linked user, or whose linked id is not in the fetched user
                    // list, keep UserName unset.
                    if (!string.IsNullOrWhiteSpace(ci.UserIID))
                    {
                        var user = users.FirstOrDefault(m => m.IID == ci.UserIID);
                        if (user != null)
                            ci.UserName = user.DisplayName;
                    }
                    result.Add(ci);
                }
            }

            // An empty CONTACT table yields an empty array rather than null.
            return result.ToArray();
        }

        public static void SaveContact(ContactInfo ci, string useriid)
        {
            FISqlConnection db = SystemParams.GetDbInstance();
            // The check skips the contact's own row, so re-saving a contact under its current name
            // passes. For example, if row A is named "Crew", saving A as "Crew" counts 0, but
            // saving B as "Crew" counts 1 and throws.
            var rc = db.GetRC1BySQL("select COUNT(1) from CONTACT where CONTACTID!={0} and CONTACTNAME={1}", ci.ContactID, ci.ContactName);
            if (Convert.ToInt32(rc) > 0)
            {
                // The exception is raised before any write, so a duplicate name changes nothing.
                throw new Exception("The contact name must be unique.");
            }
            // One statement does update-or-insert keyed by the caller-supplied ContactID. An
            // update raises RECVER by one, treating NULL as 0, and stamps LASTUPDATEDBY and
            // LASTUPDATEDON. An insert writes useriid ({4}) as both ADDEDBY and LASTUPDATEDBY and
            // starts RECVER at 1.
            db.ExecSQL(@"if exists(select 1 from CONTACT where CONTACTID={0}) update CONTACT set CONTACTNAME={1},USERIID={2},NOTES={3},LASTUPDATEDBY={4},
                LASTUPDATEDON = GETUTCDATE(),RECVER = ISNULL(RECVER,0) + 1,CONTACTTYPE={5},EMAILADDRESS={6},TEXTADDRESS={7} where CONTACTID={0} else insert CONTACT(CONTACTID,CONTACTNAME,USERIID, NOTES, ADDEDBY, 
                ADDEDON,LASTUPDATEDBY,LASTUPDATEDON,RECVER,CONTACTTYPE,EMAILADDRESS,TEXTADDRESS) values({0},{1},{2},{3},{4},GETUTCDATE(),{4},GETUTCDATE(),1,{5},{6},{7})",
                ci.ContactID, ci.ContactName, ci.UserIID, ci.Notes, useriid, ci.ContactType, ci.EmailAddress, ci.TextAddress);
        }

        public static void DeleteContact(string contactid)
        {
            FISqlConnection db = SystemParams.GetDbInstance();
            // Both link types where the contact is PRIMARYID are hard-deleted here, including
            // links already flagged as removed, unlike the save methods, which only flag rows.
            db.ExecSQL(@"delete from CONTACT where CONTACTID={0}
                    delete from RELATIONSHIP where PRIMARYID = {0} and (RELATIONSHIPTYPEID='MachineContact' or RELATIONSHIPTYPEID='ContactJobsite') ",
                contactid);
        }

        public static Maintenance.MaintenanceMachineInfo[] GetContactMachinesByID(string contactid)
        {
            var db = SystemParams.GetDbInstance();

            // Only links not flagged as removed are read. NULL engine hours and odometer become 0,
            // and a missing odometer unit becomes 'Mile'.
            var dt = db.GetDataTableBySQL(@"select a.RELATEDID as MACHINEID,b.MACHINENAME,b.MACHINENAME2,b.VIN,b.MAKEID,b.MODELID,b.TYPEID,b.HIDE,ISNULL(b.ENGINEHOURS,0) as ENGINEHOURS,
                    ISNULL(b.ODOMETER,0) as ODOMETER,ISNULL(b.ODOMETERUOM,'Mile') AS ODOMETERUOM from RELATIONSHIP a,MACHINES b 
                    where a.RELATEDID=b.MACHINEID and a.RELATIONSHIPTYPEID='MachineContact' and a.REMOVED<>1 and a.PRIMARYID={0}", contactid);

            if (dt.Rows.Count == 0)
            {
                // With no linked machines, this returns before the base-data refresh and lookups
                // below, which then cost nothing.
                return new Maintenance.MaintenanceMachineInfo[0];
            }
            else
            {
                // Base data is refreshed before the make, model and type lists are read, and those
                // lists are then shared by the conversion of every row.
                Machines.MachineManagement.RefreshBaseData();
                Zenlanix.Fleet.Services.Asset.AssetMake[] makers = Machines.MachineManagement.GetMachineMakes();
                Zenlanix.Fleet.Services.Asset.AssetModel[] models = Machines.MachineManagement.GetMachineModels();
                Zenlanix.Fleet.Services.Asset.AssetType[] types = Machines.MachineManagement.GetMachineTypes();
                List<Maintenance.MaintenanceMachineInfo> resultsForDateRange = new List<Maintenance.MaintenanceMachineInfo>();
                foreach (DataRow dr in dt.Rows)
                {
                    var machine = Maintenance.MaintenanceManagement.ConvertToMaintenanceMachineInfo(dr, makers, models, types);
                    resultsForDateRange.Add(machine);
                }
                return resultsForDateRange.ToArray();
            }
        }

        public static void SaveContactMachines(string contactid, string contractorid, string[] machineids)
        {
            var db = SystemParams.GetDbInstance();
            // This flags every active machine link of the contact as removed. If machineids is
            // empty, the contact ends with no active machine links.
            db.ExecSQL("update RELATIONSHIP set REMOVEDON=GETUTCDATE(),REMOVED=1 where RELATIONSHIPTYPEID='MachineContact' and REMOVED<>1 and PRIMARYID={0}", contactid);
            foreach (string m in machineids)
            {
                // An existing link, whether removed or not, is revived by clearing REMOVED and
                // REMOVEDON; otherwise a row is inserted with a new GUID as its id. contractorid
                // is used only on insert. A duplicate id in the array finds the row inserted on
                // its first pass and just updates it again.
                db.ExecSQL(@"if exists(select 1 from RELATIONSHIP where RELATIONSHIPTYPEID='MachineContact' and PRIMARYID={0} and RELATEDID={1}) update RELATIONSHIP
 set REMOVEDON=null,REMOVED=0 where RELATIONSHIPTYPEID='MachineContact' and PRIMARYID={0} and RELATEDID={1} else insert into RELATIONSHIP
 (RELATIONSHIPID,RELATIONSHIPTYPEID,CONTRACTORID,PRIMARYID,RELATEDID,ADDEDON) values({3},'MachineContact',{2},{0},{1},GETUTCDATE())"
                    , contactid, m, contractorid, Guid.NewGuid().ToString());
            }
        }

        /// <summary>
        /// Convert DataRow to ContactInfo
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private static ContactInfo ConvertToContactInfo(DataRow dr)
        {
            ContactInfo ci = new ContactInfo();
            // NULL columns become empty strings, which is why callers test UserIID with
            // IsNullOrWhiteSpace rather than for null.
            ci.ContactID = FIDbAccess.GetFieldString(dr["CONTACTID"], String.Empty);
            ci.ContactName = FIDbAccess.GetFieldString(dr["CONTACTNAME"], String.Empty);
            ci.UserIID = FIDbAccess.GetFieldString(dr["USERIID"], String.Empty);
            ci.Notes = FIDbAccess.GetFieldString(dr["NOTES"], String.Empty);
            ci.ContactType = FIDbAccess.GetFieldString(dr["CONTACTTYPE"], String.Empty);
            ci.EmailAddress = FIDbAccess.GetFieldString(dr["EMAILADDRESS"], String.Empty);
            ci.TextAddress = FIDbAccess.GetFieldString(dr["TEXTADDRESS"], String.Empty);


            return ci;
        }

        /// <summary>
        /// Get contact related jobsites by contact id
        /// </summary>
        /// <param name="contactid"></param>
        /// <returns></returns>
        public static MapView.JobSiteViewItem[] GetContactJobsitesByID(string contactid)
        {
            var db = SystemParams.GetDbInstance();

            // As with machines, only ContactJobsite links not flagged as removed are read, joined
            // to their jobsite rows.
            var dt = db.GetDataTableBySQL(@"select a.RELATEDID as JOBSITEID,JOBSITENAME,LATITUDE,LONGITUDE,RADIUS,RADUIS_UOM,b.CONTRACTORID,COLOR,NOTES,STARTDATE,ENDDATE,POLYGON,BASEONMACHINEID from RELATIONSHIP a,JOBSITES b 
                    where a.RELATIONSHIPTYPEID='ContactJobsite' and a.REMOVED<>1 and a.RELATEDID=b.JOBSITEID and a.PRIMARYID={0}", contactid);

            if (dt.Rows.Count == 0)
            {
                return new MapView.JobSiteViewItem[0];
            }
            else
            {
                List<MapView.JobSiteViewItem> result = new List<MapView.JobSiteViewItem>();
                foreach (DataRow dr in dt.Rows)
                {
                    var jobsite = ConvertToJobSiteViewItem(dr);
                    result.Add(jobsite);
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// Save contact related jobsites
        /// </summary>
        /// <param name="contactid"></param>
        /// <param name="jobsiteids"></param>
        public static void SaveContactJobsites(string contactid, string contractorid, string[] jobsiteids)
        {
            var db = SystemParams.GetDbInstance();
            // This flags every active jobsite link as removed before the loop revives or inserts
            // the ids passed in. An empty array clears them all.
            db.ExecSQL("update RELATIONSHIP set REMOVEDON=GETUTCDATE(),REMOVED=1 where RELATIONSHIPTYPEID='ContactJobsite' and REMOVED<>1 and PRIMARYID={0}", contactid);
            foreach (string m in jobsiteids)
            {
                db.ExecSQL(@"if exists(select 1 from RELATIONSHIP where RELATIONSHIPTYPEID='ContactJobsite' and PRIMARYID={0} and RELATEDID={1}) update RELATIONSHIP
 set REMOVEDON=null,REMOVED=0 where RELATIONSHIPTYPEID='ContactJobsite' and PRIMARYID={0} and RELATEDID={1} else insert into RELATIONSHIP
 (RELATIONSHIPID,RELATIONSHIPTYPEID,CONTRACTORID,PRIMARYID,RELATEDID,ADDEDON) values({3},'ContactJobsite',{2},{0},{1},GETUTCDATE())"
                    , contactid, m, contractorid, Guid.NewGuid().ToString());
            }
        }

        /// <summary>
        /// Convert datarow to JobSiteViewItem
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private static MapView.JobSiteViewItem ConvertToJobSiteViewItem(DataRow dr)
        {
            MapView.JobSiteViewItem js = new MapView.JobSiteViewItem();

            // NULL numeric columns become 0, and NULL dates become DateTime.MinValue.
            js.ID = FIDbAccess.GetFieldInt(dr["JOBSITEID"], 0);
            js.Name = FIDbAccess.GetFieldString(dr["JOBSITENAME"], String.Empty);
            js.Latitude = FIDbAccess.GetFieldDouble(dr["LATITUDE"], 0);
            js.Longitude = FIDbAccess.GetFieldDouble(dr["LONGITUDE"], 0);
            js.Radius = FIDbAccess.GetFieldDouble(dr["RADIUS"], 0);
            // The unit is read from the column spelled RADUIS_UOM. A blank or NULL unit falls back
            // to "Mile" on the next lines.
            js.Radius_UOM = FIDbAccess.GetFieldString(dr["RADUIS_UOM"], String.Empty);
            if (String.IsNullOrWhiteSpace(js.Radius_UOM))
                js.Radius_UOM = "Mile";
            js.ContractorID = FIDbAccess.GetFieldString(dr["CONTRACTORID"], String.Empty);
            js.Notes = FIDbAccess.GetFieldString(dr["NOTES"], String.Empty);
            js.StartDate = FIDbAccess.GetFieldDateTime(dr["STARTDATE"], DateTime.MinValue);
            js.EndDate = FIDbAccess.GetFieldDateTime(dr["ENDDATE"], DateTime.MinValue);
            js.BaseOnMachineID = FIDbAccess.GetFieldInt(dr["BASEONMACHINEID"], 0);


            return js;
        }
    }
}

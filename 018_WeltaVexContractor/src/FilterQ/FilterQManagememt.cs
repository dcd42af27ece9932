/*
 * Copies machine service tasks from two database views into the MACHINETASKS table, reads them
 * back as MachineTasksNotificationInfo objects and saves user edits. GetTasksNotofications runs
 * ChangeViewToTable before selecting, so each read first adds new view rows and refreshes rows not
 * yet loaded from the view. SaveMachineTasks picks a save path from the current customer's
 * IsContractor flag. Both save paths give each task its own transaction, which copies the row into
 * MACHINETASKS_HISTORY through SaveTaskHistory and then updates it. The methods share no fields:
 * each call reads the connection string and SystemParams.CustomerDetail again.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using Zenlanix;
using Zenlanix.Data;
using Zenlanix.Fleet.Services.Customer;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Text;

namespace WeltaVex.Contractor.FilterQ
{
    public class FilterQManagememt
    {
        /// <summary>
        /// Prefix for the log source names in the catch blocks, which read as this full type name
        /// followed by ".SaveByDealer" or ".SaveByContractor".
        /// </summary>
        static readonly string CLASSNAME = typeof(FilterQManagememt).FullName;
        /// <summary>
        /// Read from appSettings on each access. A missing key yields null, and every connection
        /// and transaction below is built from that value.
        /// </summary>
        static string WeltaVexDbString { get { return ConfigurationManager.AppSettings["JRE_WeltaVexDb"]; } }

        /// <summary>
        /// Runs two separate statements on a plain connection with no transaction. If the update
        /// fails, the rows already inserted by the first statement stay in place.
        /// </summary>
        private static void ChangeViewToTable()
        {
            FISqlConnection conn = new FISqlConnection(WeltaVexDbString);

            // Takes MACHINETASKTYPEID from vwMACHINETASKS and every other column from the
            // notification view, joined on TaskId. The NOT IN filter makes this insert-only, so a
            // TaskId already in MACHINETASKS is never inserted again, however often the method
            // runs.
            conn.ExecSQL(@"insert into MACHINETASKS(TaskId,MACHINEID,TASKDESCRIPTION,TASKCOMPLETE,CUSTOMERPO,PRIORITY,SHIPNOTES,CURRENT_JOB,JOBCONTACT,JOBCONTACTNUMBER,
                JOBMAILSHIPADDRESS1,JOBMAILSHIPADDRESS2,JOBMAILSHIPADDRESSCITY,JOBMAILSHIPADDRESSSTATE,JOBMAILSHIPADDRESSZIP,ORGANIZATIONMACHINECODE,MANUFACTURERMAKE,
                MODEL,SN,CUMULATIVE_HOURS,MACHINETASKHOURCHECK,DIFFTOSERVICE,ESTSERVICENEEDEDBY,ESTSHIPDATE,ORGID,ORGANIZATIONNAME,MACHINETASKTYPEID)
                select v.TaskId,v.MACHINEID,v.TASKDESCRIPTION,v.TASKCOMPLETE,v.CUSTOMERPO,v.PRIORITY,v.ShipNotes,v.CURRENT_JOB,v.JOBCONTACT,
                v.JobContactNumber,v.JobMailShipAddress1,v.JobMailShipAddress2,v.JobMailShipAddressCity,v.JobMailShipAddressState,v.JobMailShipAddressZip,
                v.ORGANIZATIONMACHINECODE,v.MANUFACTURERMAKE,v.MODEL,v.SN,v.Cumulative_Hours,v.MachineTaskHourCheck,v.DIFFTOSERVICE,v.ESTSERVICENEEDEDBY,
                v.ESTSHIPDATE,v.ORGID,v.ORGANIZATIONNAME,m.MACHINETASKTYPEID from vwMACHINETASKSNOTIFICATION as v, vwMACHINETASKS as m  
                where v.taskid=m.TaskId and v.TaskId not in(select TaskId from MACHINETASKS)");

            // Refreshes only the job, machine, hour and organization columns, so fields users edit
            // (PRIORITY, CUSTOMERPO, SHIPNOTES, alternate address, approval) are kept. A row whose
            // DATALOADEDFROMVIEW is NULL goes through isnull to 0, is updated and flagged 1, and
            // later calls skip it. The insert above leaves DATALOADEDFROMVIEW out, so new rows are
            // refreshed in the same call unless the column has a non-zero default.
            conn.ExecSQL(@"update a set MACHINEID=b.MACHINEID,CURRENT_JOB=b.CURRENT_JOB,JOBCONTACT=b.JOBCONTACT,JOBCONTACTNUMBER=b.JOBCONTACTNUMBER,JOBMAILSHIPADDRESS1=b.JOBMAILSHIPADDRESS1,
                JOBMAILSHIPADDRESS2=b.JOBMAILSHIPADDRESS2,JOBMAILSHIPADDRESSCITY=b.JOBMAILSHIPADDRESSCITY,JOBMAILSHIPADDRESSSTATE=b.JOBMAILSHIPADDRESSSTATE,JOBMAILSHIPADDRESSZIP=b.JOBMAILSHIPADDRESSZIP,
                ORGANIZATIONMACHINECODE=b.ORGANIZATIONMACHINECODE,MANUFACTURERMAKE=b.MANUFACTURERMAKE,MODEL=b.MODEL,SN=b.SN,CUMULATIVE_HOURS=b.CUMULATIVE_HOURS,
                MACHINETASKHOURCHECK=b.MACHINETASKHOURCHECK,DIFFTOSERVICE=b.DIFFTOSERVICE,ESTSERVICENEEDEDBY=b.ESTSERVICENEEDEDBY,ESTSHIPDATE=b.ESTSHIPDATE,
                ORGID=b.ORGID,ORGANIZATIONNAME=b.ORGANIZATIONNAME,DATALOADEDFROMVIEW=1
                from MACHINETASKS a,vwMACHINETASKSNOTIFICATION b where a.TaskId = b.TaskId and isnull(a.DATALOADEDFROMVIEW,0)=0");
        }

        /// <summary>
        /// Returns only tasks with a non-null ESTSHIPDATE, ordered by CURRENT_JOB and then
        /// JOBCONTACT. When no rows match, the result is an empty array, not null.
        /// </summary>
        public static MachineTasksNotificationInfo[] GetTasksNotofications()
        {
            ChangeViewToTable();

            CustomerDetail customerDetail = SystemParams.CustomerDetail;
            FISqlConnection conn = new FISqlConnection(WeltaVexDbString);
            DataTable table = null;

            // Dealers see every task. Any other customer sees only tasks whose ORGID belongs to an
            // organization whose CONTRACTORSITEID equals the customer's ID. SaveByContractor uses
            // the same filter to decide ownership.
            if (customerDetail.IsDealer)
            {
                table = conn.GetDataTableBySQL(@"select TASKID,MACHINEID,CURRENT_JOB,JOBCONTACT,JOBCONTACTNUMBER,JOBMAILSHIPADDRESS1,JOBMAILSHIPADDRESS2,JOBMAILSHIPADDRESSCITY,JOBMAILSHIPADDRESSSTATE,JOBMAILSHIPADDRESSZIP,
                ORGANIZATIONMACHINECODE,MANUFACTURERMAKE,MODEL,SN,CUMULATIVE_HOURS,MACHINETASKHOURCHECK,DIFFTOSERVICE,ESTSERVICENEEDEDBY,ESTSHIPDATE,UPSTRACKINGNUMBER,REQUESTJRETOSERVICE,
                APPROVEDBY,PRIORITY,CUSTOMERPO,CUSTOMERWO,ALTERNATEMAILSHIPADDRESS1,ALTERNATEMAILSHIPADDRESS2,ALTERNATEMAILSHIPADDRESSCITY,ALTERNATEMAILSHIPADDRESSSTATE,ALTERNATEMAILSHIPADDRESSZIP,
                SHIPNOTES,ORGANIZATIONNAME,TASKCOMPLETE, TASKCOMPLETEDHOURS,ALTJOB,ALTJOBSITECONTACT from MACHINETASKS where ESTSHIPDATE is not null order by CURRENT_JOB,JOBCONTACT");
            }
            else
            {
                // Both selects must return the same column list, because the loop below reads
                // every column by name from whichever table was returned. A column missing from
                // one query makes row[...] throw for that kind of customer.
                table = conn.GetDataTableBySQL(@"select TASKID,MACHINEID,CURRENT_JOB,JOBCONTACT,JOBCONTACTNUMBER,JOBMAILSHIPADDRESS1,JOBMAILSHIPADDRESS2,JOBMAILSHIPADDRESSCITY,JOBMAILSHIPADDRESSSTATE,JOBMAILSHIPADDRESSZIP,
                ORGANIZATIONMACHINECODE,MANUFACTURERMAKE,MODEL,SN,CUMULATIVE_HOURS,MACHINETASKHOURCHECK,DIFFTOSERVICE,ESTSERVICENEEDEDBY,ESTSHIPDATE,UPSTRACKINGNUMBER,REQUESTJRETOSERVICE,
                APPROVEDBY,PRIORITY,CUSTOMERPO,CUSTOMERWO,ALTERNATEMAILSHIPADDRESS1,ALTERNATEMAILSHIPADDRESS2,ALTERNATEMAILSHIPADDRESSCITY,ALTERNATEMAILSHIPADDRESSSTATE,ALTERNATEMAILSHIPADDRESSZIP,
                SHIPNOTES,ORGANIZATIONNAME,TASKCOMPLETE, TASKCOMPLETEDHOURS,ALTJOB,ALTJOBSITECONTACT from MACHINETASKS where ESTSHIPDATE is not null and ORGID in(select ORGID from ORGANIZATION o where o.CONTRACTORSITEID={0}) order by CURRENT_JOB,JOBCONTACT", customerDetail.ID);
            }

            List<MachineTasksNotificationInfo> tasks = new List<MachineTasksNotificationInfo>();
            // Each GetField call supplies its own default for database NULL: an empty string, 0 or
            // DateTime.MinValue.
            foreach (DataRow row in table.Rows)
            {
                MachineTasksNotificationInfo task = new MachineTasksNotificationInfo();
                task.TaskID = FIDbAccess.GetFieldString(row["TASKID"], string.Empty);
                task.MachineID = FIDbAccess.GetFieldString(row["MACHINEID"], string.Empty);
                task.CurrentJob = FIDbAccess.GetFieldString(row["CURRENT_JOB"], string.Empty);
                task.JobContact = FIDbAccess.GetFieldString(row["JOBCONTACT"], string.Empty);
                task.JobContactNumber = FIDbAccess.GetFieldString(row["JOBCONTACTNUMBER"], string.Empty);
                task.JobAddress1 = FIDbAccess.GetFieldString(row["JOBMAILSHIPADDRESS1"], string.Empty);
                task.JobAddress2 = FIDbAccess.GetFieldString(row["JOBMAILSHIPADDRESS2"], string.Empty);
                task.JobAddressCity = FIDbAccess.GetFieldString(row["JOBMAILSHIPADDRESSCITY"], string.Empty);
                task.JobAddressState = FIDbAccess.GetFieldString(row["JOBMAILSHIPADDRESSSTATE"], string.Empty);
                task.JobAddressZip = FIDbAccess.GetFieldString(row["JOBMAILSHIPADDRESSZIP"], string.Empty);
                task.OrgMachineCode = FIDbAccess.GetFieldString(row["ORGANIZATIONMACHINECODE"], string.Empty);
                task.ManufactuerMake = FIDbAccess.GetFieldString(row["MANUFACTURERMAKE"], string.Empty);
                task.Model = FIDbAccess.GetFieldString(row["MODEL"], string.Empty);
                task.SN = FIDbAccess.GetFieldString(row["SN"], string.Empty);
                task.CumulativeHours = FIDbAccess.GetFieldDouble(row["CUMULATIVE_HOURS"], 0);
                task.MachineTaskHourCheck = FIDbAccess.GetFieldInt(row["MACHINETASKHOURCHECK"], 0);
                task.DiffToService = FIDbAccess.GetFieldDouble(row["DIFFTOSERVICE"], 0);
                // Null dates come back as DateTime.MinValue. SaveByDealer writes a MinValue
                // service-needed date back as NULL.
                task.ESTServiceNeededBy = FIDbAccess.GetFieldDateTime(row["ESTSERVICENEEDEDBY"], DateTime.MinValue);
                // The ESTShopDate property is filled from ESTSHIPDATE. The query excludes NULL
                // ship dates, so the MinValue default is not reached for rows read here.
                task.ESTShopDate = FIDbAccess.GetFieldDateTime(row["ESTSHIPDATE"], DateTime.MinValue);
                task.UPSTrackingNumber = FIDbAccess.GetFieldString(row["UPSTRACKINGNUMBER"], string.Empty);
                // The flag is true only when the stored value is exactly 1. A NULL maps to 0, and
                // any other number such as 2 also reads as false. TASKCOMPLETE below follows the
                // same rule.
                task.RequestJREToService = FIDbAccess.GetFieldInt(row["REQUESTJRETOSERVICE"], 0) == 1;
                string approvedby = FIDbAccess.GetFieldString(row["APPROVEDBY"], string.Empty);
                // Approved is true only when APPROVEDBY holds something other than blanks or the
                // text of Guid.Empty. SaveByDealer stores the Guid.Empty text and SaveByContractor
                // stores NULL to mean "not approved", so both round-trip to false here.
                task.Approved = (!(string.IsNullOrWhiteSpace(approvedby) || approvedby == Guid.Empty.ToString()));
                task.Priority = FIDbAccess.GetFieldString(row["PRIORITY"], string.Empty);
                task.CustomerPO = FIDbAccess.GetFieldString(row["CUSTOMERPO"], string.Empty);
                task.CustomerWO = FIDbAccess.GetFieldString(row["CUSTOMERWO"], string.Empty);
                task.AlternateAddress1 = FIDbAccess.GetFieldString(row["ALTERNATEMAILSHIPADDRESS1"], string.Empty);
                task.AlternateAddress2 = FIDbAccess.GetFieldString(row["ALTERNATEMAILSHIPADDRESS2"], string.Empty);
                task.AlternateAddressCity = FIDbAccess.GetFieldString(row["ALTERNATEMAILSHIPADDRESSCITY"], string.Empty);
                task.AlternateAddressState = FIDbAccess.GetFieldString(row["ALTERNATEMAILSHIPADDRESSSTATE"], string.Empty);
                task.AlternateAddressZip = FIDbAccess.GetFieldString(row["ALTERNATEMAILSHIPADDRESSZIP"], string.Empty);
                task.ShipNotes = FIDbAccess.GetFieldString(row["SHIPNOTES"], string.Empty);
                task.OrganizationName = FIDbAccess.GetFieldString(row["ORGANIZATIONNAME"], string.Empty);
                task.TaskComplete = FIDbAccess.GetFieldInt(row["TASKCOMPLETE"], 0) == 1;
                task.TaskCompletedHours = FIDbAccess.GetFieldDouble(row["TASKCOMPLETEDHOURS"], 0);
                task.AltJob = FIDbAccess.GetFieldString(row["ALTJOB"], string.Empty);
                task.AltJobSiteContact = FIDbAccess.GetFieldString(row["ALTJOBSITECONTACT"], string.Empty);
                tasks.Add(task);
            }

            return tasks.ToArray();
        }

        /// <summary>
        /// Only the IsContractor flag is checked. A customer that is not a contractor, including
        /// one that is not a dealer either, goes through SaveByDealer. useriid is written to
        /// LASTUPDATEDBY and, when approving, to APPROVEDBY.
        /// </summary>
        public static void SaveMachineTasks(MachineTasksNotificationInfo[] tasks, string useriid)
        {
            CustomerDetail customerDetail = SystemParams.CustomerDetail;
            if (customerDetail.IsContractor)
            {
                SaveByContractor(tasks, useriid);
            }
            else
            {
                SaveByDealer(tasks, useriid);
            }
        }

        /// <summary>
        /// Copies the row as it stands before the caller's update, with INSERTDATE set to the
        /// current UTC time. It runs on the caller's transaction, so the history row and the update
        /// commit or roll back together. A TaskId with no row inserts nothing.
        /// </summary>
        static void SaveTaskHistory(FIDbTransaction tran, string taskid)
        {
            tran.ExecSQL(@"insert into MACHINETASKS_HISTORY(TaskId,MACHINEID,MACHINETASKTYPEID,TASKDESCRIPTION,TASKDATE,TASKCOMPLETE,NOTIFICATIONSENT,TASKCOMPLETEDATE
                              ,LASTUPDATEDATE,CUSTOMERPO,PRIORITY,SHIPDATE,SHIPNOTES,ALTERNATIVESHIPCONTACT,OVERRIDEJOBID,ALTERNATEMAILSHIPADDRESS1
                              ,ALTERNATEMAILSHIPADDRESS2 ,ALTERNATEMAILSHIPADDRESSSTATE,ALTERNATEMAILSHIPADDRESSZIP,ALTERNATEMAILSHIPADDRESSCITY,APPROVEDBY
                              ,CUSTOMERWO ,ALTERNATESHIPCONTACTNUMBER ,REQUESTDEALERTOSERVICE ,SHIPTRACKINGNO,SHIPTRACKINGSTATUS,UPSTRACKINGNUMBER ,REQUESTJRETOSERVICE
                              ,CURRENT_JOB ,JOBCONTACT,JOBCONTACTNUMBER,JOBMAILSHIPADDRESS1 ,JOBMAILSHIPADDRESS2,JOBMAILSHIPADDRESSCITY,JOBMAILSHIPADDRESSSTATE
                              ,JOBMAILSHIPADDRESSZIP,ORGANIZATIONMACHINECODE  ,MANUFACTURERMAKE,MODEL,SN,CUMULATIVE_HOURS ,MACHINETASKHOURCHECK ,DIFFTOSERVICE
                              ,ESTSERVICENEEDEDBY,ESTSHIPDATE,LASTUPDATEDON ,LASTUPDATEDBY,RECVER,APPROVEDDATETIME,INSERTDATE,TASKCOMPLETEDHOURS,ORGID,ORGANIZATIONNAME,DATALOADEDFROMVIEW
                              ,ALTJOB,ALTJOBSITECONTACT) 
	                          select TaskId,MACHINEID,MACHINETASKTYPEID,TASKDESCRIPTION,TASKDATE,TASKCOMPLETE,NOTIFICATIONSENT,TASKCOMPLETEDATE
                              ,LASTUPDATEDATE,CUSTOMERPO,PRIORITY,SHIPDATE,SHIPNOTES,ALTERNATIVESHIPCONTACT,OVERRIDEJOBID,ALTERNATEMAILSHIPADDRESS1
                              ,ALTERNATEMAILSHIPADDRESS2 ,ALTERNATEMAILSHIPADDRESSSTATE,ALTERNATEMAILSHIPADDRESSZIP,ALTERNATEMAILSHIPADDRESSCITY,APPROVEDBY
                              ,CUSTOMERWO ,ALTERNATESHIPCONTACTNUMBER ,REQUESTDEALERTOSERVICE ,SHIPTRACKINGNO,SHIPTRACKINGSTATUS,UPSTRACKINGNUMBER ,REQUESTJRETOSERVICE
                              ,CURRENT_JOB ,JOBCONTACT,JOBCONTACTNUMBER,JOBMAILSHIPADDRESS1 ,JOBMAILSHIPADDRESS2,JOBMAILSHIPADDRESSCITY,JOBMAILSHIPADDRESSSTATE
                              ,JOBMAILSHIPADDRESSZIP,ORGANIZATIONMACHINECODE  ,MANUFACTURERMAKE,MODEL,SN,CUMULATIVE_HOURS ,MACHINETASKHOURCHECK ,DIFFTOSERVICE
                              ,ESTSERVICENEEDEDBY,ESTSHIPDATE,LASTUPDATEDON ,LASTUPDATEDBY,RECVER,APPROVEDDATETIME,GETUTCDATE(),TASKCOMPLETEDHOURS,ORGID,ORGANIZATIONNAME,DATALOADEDFROMVIEW
                              ,ALTJOB,ALTJOBSITECONTACT 
                              from MACHINETASKS where TaskId={0}", taskid);
        }

        /// <summary>
        /// Writes nearly every column the read returns, including job address, machine data and
        /// estimate dates. A failure logs and rethrows, so tasks earlier in the array stay
        /// committed and later ones are not attempted.
        /// </summary>
        private static void SaveByDealer(MachineTasksNotificationInfo[] tasks, string useriid)
        {
            foreach (MachineTasksNotificationInfo task in tasks)
            {
                try
                {
                    // A new transaction per task keeps each task's history insert and update
                    // atomic without tying tasks to one another.
                    using (FISqlTransaction tran = new FISqlTransaction(WeltaVexDbString))
                    {
                        SaveTaskHistory(tran, task.TaskID);
                        // The placeholders are not in argument order: {30} is TaskID, and {31} to
                        // {33} come after it. A new column needs its index and its argument added
                        // at matching positions. RECVER goes up by one each save, with NULL
                        // counted as 0. APPROVEDBY becomes the saving user when Approved is true
                        // and the Guid.Empty text otherwise, so a dealer re-save replaces the
                        // stored approver.
                        tran.ExecSQL(@"update MACHINETASKS set REQUESTJRETOSERVICE={0},LASTUPDATEDBY={1},PRIORITY={2},CUSTOMERPO={3},CUSTOMERWO={4},ALTERNATEMAILSHIPADDRESS1={5},
                ALTERNATEMAILSHIPADDRESS2 ={6},ALTERNATEMAILSHIPADDRESSCITY ={7},ALTERNATEMAILSHIPADDRESSSTATE ={8},ALTERNATEMAILSHIPADDRESSZIP ={9},SHIPNOTES ={10}, LASTUPDATEDON = GETUTCDATE(), 
                RECVER = isnull(RECVER, 0) + 1,UPSTRACKINGNUMBER ={11},TASKCOMPLETE ={12},TASKCOMPLETEDHOURS ={13},JOBMAILSHIPADDRESS1 ={14},JOBMAILSHIPADDRESS2 ={15},
                JOBMAILSHIPADDRESSCITY ={16},JOBMAILSHIPADDRESSSTATE ={17},JOBMAILSHIPADDRESSZIP ={18},ORGANIZATIONMACHINECODE ={19},MANUFACTURERMAKE ={20},MODEL ={21},
                CUMULATIVE_HOURS ={22},MACHINETASKHOURCHECK ={23},DIFFTOSERVICE ={24},ESTSERVICENEEDEDBY ={25},ESTSHIPDATE ={26},JOBCONTACTNUMBER ={27},JOBCONTACT={28},ORGANIZATIONNAME={29},
                ALTJOB={31},ALTJOBSITECONTACT={32},APPROVEDBY={33} where TaskId = {30}",
                task.RequestJREToService, useriid, task.Priority, task.CustomerPO, task.CustomerWO, task.AlternateAddress1, task.AlternateAddress2,
                task.AlternateAddressCity, task.AlternateAddressState, task.AlternateAddressZip, task.ShipNotes, task.UPSTrackingNumber,
                task.TaskComplete, task.TaskCompletedHours, task.JobAddress1, task.JobAddress2, task.JobAddressCity, task.JobAddressState,
                task.JobAddressZip, task.OrgMachineCode, task.ManufactuerMake, task.Model, task.CumulativeHours, task.MachineTaskHourCheck, task.DiffToService,
                (task.ESTServiceNeededBy == DateTime.MinValue ? (object)DBNull.Value : task.ESTServiceNeededBy), task.ESTShopDate, task.JobContactNumber, task.JobContact, task.OrganizationName, task.TaskID, task.AltJob,
                task.AltJobSiteContact, (task.Approved ? useriid : Guid.Empty.ToString()));

                        // Commit is the last step in the using block, so an exception from the
                        // history insert or the update skips it.
                        tran.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // The log detail holds the task's ToString output, a blank line and the full
                    // exception text. The bare throw keeps the original stack trace for the
                    // caller.
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(task.ToString());
                    sb.AppendLine();
                    sb.AppendLine(ex.ToString());
                    SystemParams.WriteLog("Error", CLASSNAME + ".SaveByDealer", ex.Message, sb.ToString());
                    throw;
                }
            }
        }

        /// <summary>
        /// Contractors may change only request, shipping, approval, alternate job and
        /// completed-hours fields. Job address, machine data and estimates are not written here.
        /// Tasks outside the contractor's organizations are skipped without error.
        /// </summary>
        private static void SaveByContractor(MachineTasksNotificationInfo[] tasks, string useriid)
        {
            CustomerDetail customerDetail = SystemParams.CustomerDetail;
            // Connection used only for the ownership and approval lookups, outside the per-task
            // transaction.
            FISqlConnection conn = new FISqlConnection(WeltaVexDbString);
            foreach (MachineTasksNotificationInfo task in tasks)
            {
                try
                {
                    // Uses the same organization filter as the read query. When the TaskId is not
                    // owned or does not exist, the lookup falls back to the empty-string default
                    // and the task is skipped with continue.
                    string ownedTaskId = FIDbAccess.GetFieldString(conn.GetRC1BySQL("select TaskId from MACHINETASKS where TaskId={0} and ORGID in(select ORGID from ORGANIZATION o where o.CONTRACTORSITEID={1})", task.TaskID, customerDetail.ID), string.Empty);
                    if (string.IsNullOrEmpty(ownedTaskId))
                    {
                        continue;
                    }
                    string approvedby = FIDbAccess.GetFieldString(conn.GetRC1BySQL("select APPROVEDBY from MACHINETASKS where TaskId={0}", task.TaskID), string.Empty);
                    using (FISqlTransaction tran = new FISqlTransaction(WeltaVexDbString))
                    {
                        SaveTaskHistory(tran, task.TaskID);
                        if (task.Approved)
                        {
                            // The stored approval is read before the transaction starts. Only a
                            // task with no approver yet gets APPROVEDBY and APPROVEDDATETIME set,
                            // so re-saving an approved task keeps the first approver and
                            // timestamp. A stored Guid.Empty string counts as no approver here,
                            // matching the read side.
                            if (string.IsNullOrWhiteSpace(approvedby) || approvedby == Guid.Empty.ToString())
                            {
                                // APPROVEDBY reuses placeholder {1}, so the saving user becomes
                                // both LASTUPDATEDBY and the approver. TaskID is {11}, in the
                                // middle of the argument list.
                                tran.ExecSQL(@"update MACHINETASKS set REQUESTJRETOSERVICE={0},LASTUPDATEDBY={1},PRIORITY={2},CUSTOMERPO={3},CUSTOMERWO={4},ALTERNATEMAILSHIPADDRESS1={5},ALTERNATEMAILSHIPADDRESS2={6},
                ALTERNATEMAILSHIPADDRESSCITY={7},ALTERNATEMAILSHIPADDRESSSTATE={8},ALTERNATEMAILSHIPADDRESSZIP={9},SHIPNOTES={10}, LASTUPDATEDON=GETUTCDATE(), RECVER=isnull(RECVER,0)+1,APPROVEDBY={1},
                APPROVEDDATETIME=GETUTCDATE() ,ALTJOB={12},ALTJOBSITECONTACT={13},TASKCOMPLETEDHOURS={14} where TaskId={11}",
                task.RequestJREToService, useriid, task.Priority, task.CustomerPO, task.CustomerWO, task.AlternateAddress1, task.AlternateAddress2,
                task.AlternateAddressCity, task.AlternateAddressState, task.AlternateAddressZip, task.ShipNotes, task.TaskID, task.AltJob, task.AltJobSiteContact,
                task.TaskCompletedHours);
                            }
                            else
                            {
                                // Same update as above but without APPROVEDBY and
                                // APPROVEDDATETIME, so the existing approver and time stay as they
                                // are.
                                tran.ExecSQL(@"update MACHINETASKS set REQUESTJRETOSERVICE={0},LASTUPDATEDBY={1},PRIORITY={2},CUSTOMERPO={3},CUSTOMERWO={4},ALTERNATEMAILSHIPADDRESS1={5},
                ALTERNATEMAILSHIPADDRESS2={6},ALTERNATEMAILSHIPADDRESSCITY={7},ALTERNATEMAILSHIPADDRESSSTATE={8},ALTERNATEMAILSHIPADDRESSZIP={9},SHIPNOTES={10}, LASTUPDATEDON=GETUTCDATE(), 
                RECVER=isnull(RECVER,0)+1,ALTJOB={12},ALTJOBSITECONTACT={13},TASKCOMPLETEDHOURS={14} where TaskId={11}",
                task.RequestJREToService, useriid, task.Priority, task.CustomerPO, task.CustomerWO, task.AlternateAddress1, task.AlternateAddress2,
                task.AlternateAddressCity, task.AlternateAddressState, task.AlternateAddressZip, task.ShipNotes, task.TaskID, task.AltJob, task.AltJobSiteContact,
                task.TaskCompletedHours);
                            }
                        }
                        else
                        {
                            // Unchecking approval clears both APPROVEDBY and APPROVEDDATETIME to
                            // NULL, which GetTasksNotofications reads back as not approved.
                            // Approving again later records a new approver and timestamp.
                            tran.ExecSQL(@"update MACHINETASKS set REQUESTJRETOSERVICE ={0},LASTUPDATEDBY ={1},PRIORITY ={2},CUSTOMERPO={3},CUSTOMERWO={4},ALTERNATEMAILSHIPADDRESS1={5},
                ALTERNATEMAILSHIPADDRESS2={6},ALTERNATEMAILSHIPADDRESSCITY={7},ALTERNATEMAILSHIPADDRESSSTATE ={8}, ALTERNATEMAILSHIPADDRESSZIP ={9},SHIPNOTES ={10},LASTUPDATEDON=GETUTCDATE(),
                RECVER=isnull(RECVER,0)+1,APPROVEDBY=NULL,APPROVEDDATETIME=NULL,ALTJOB={12},ALTJOBSITECONTACT={13},TASKCOMPLETEDHOURS={14} where TaskId={11}",
                task.RequestJREToService, useriid, task.Priority, task.CustomerPO, task.CustomerWO, task.AlternateAddress1, task.AlternateAddress2,
                task.AlternateAddressCity, task.AlternateAddressState, task.AlternateAddressZip, task.ShipNotes, task.TaskID, task.AltJob, task.AltJobSiteContact,
                task.TaskCompletedHours);
                        }
                        // Reached only after one of the three updates succeeds. An exception skips
                        // it and goes to the logging catch.
                        tran.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // Same logging as SaveByDealer, under this method's name. The rethrow stops
                    // the loop, so tasks already committed stay saved.
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(task.ToString());
                    sb.AppendLine();
                    sb.AppendLine(ex.ToString());
                    SystemParams.WriteLog("Error", CLASSNAME + ".SaveByContractor", ex.Message, sb.ToString());
                    throw;
                }
            }
        }
    }
}

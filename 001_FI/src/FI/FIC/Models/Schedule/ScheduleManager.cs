/*
 * Reads, saves and resends email subscription schedules kept in EmailSchedule. The read queries
 * join UserEmail, Chart and ChartClass and pull the chart's ChartTitle property. GetScheduleItem
 * turns each row into an EmailScheduleItem and converts stored UTC times to customer time;
 * SaveEmailScheduleItems converts them back to UTC and rewrites the rows in one transaction.
 * EmailScheduleRealTime queues schedule IIDs: ReSendEmailSchedules fills it with failed schedules
 * and waits until it is empty, GetAllRealTimeEmailScheduleItems reads the queued schedules, and
 * DeleteRealTimeEmailSchedule truncates it.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Models.Schedule;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FI.FIC.Models.Schedule
{
    public class ScheduleManager : ManagerBase
    {
        #region 邮件订阅调度

        /// <summary>
        /// Returns every active schedule that has schedule XML, across all users, in OrderIndex
        /// order; the chart name is the copy stored on the schedule row.
        /// </summary>
        public static EmailScheduleItem[] GetAllEmailScheduleItems()
        {
            // Left joins keep schedules whose email, chart or chart class row is absent, and
            // isnull yields an empty ChartTitle when the chart has no such property.
            string sql = @"select a.IID,UserIID,a.ChartIID,a.ChartName,
isnull((select cp.StringValue from ChartPropertyValue cp where cp.ChartIID=c.IID and cp.PropertyName='ChartTitle'),'') as ChartTitle,
cc.ChartClassName,Active,Subject,ScheduleXMLData,PivotXMLData,b.Email,a.UserEmailID 
 from EmailSchedule a left join UserEmail b on a.UserEmailID=b.IID
 left join Chart c on c.IID=a.ChartIID left join ChartClass cc on cc.IID=c.ChartClassIID
 where Active=1 and ScheduleXMLData is not null order by a.OrderIndex";

            DataTable table = FICDbAccess.GetDataTableBySQL(sql);
            List<EmailScheduleItem> schedules = new List<EmailScheduleItem>();

            foreach (DataRow row in table.Rows)
            {
                var schedule = GetScheduleItem(row);
                schedules.Add(schedule);
            }

            return schedules.ToArray();
        }

        /// <summary>
        /// 删除实时订阅记录
        /// </summary>
        public static void DeleteRealTimeEmailSchedule()
        {
            // Truncate empties the whole queue at once, whichever schedules the IIDs belong to.
            string sql = @"truncate table EmailScheduleRealTime";
            FICDbAccess.ExecSQL(sql);
        }

        /// <summary>
        /// 找出实时需要执行的计划实体项
        /// </summary>
        /// <returns></returns>
        public static EmailScheduleItem[] GetAllRealTimeEmailScheduleItems()
        {
            // Same filter as GetAllEmailScheduleItems, narrowed to schedules whose IID is queued
            // in EmailScheduleRealTime; each is returned once, however many times it is queued.
            string sql = @"select a.IID,UserIID,a.ChartIID,a.ChartName,
isnull((select cp.StringValue from ChartPropertyValue cp where cp.ChartIID=c.IID and cp.PropertyName='ChartTitle'),'') as ChartTitle,
cc.ChartClassName,Active,Subject,ScheduleXMLData,PivotXMLData,b.Email,a.UserEmailID 
 from EmailSchedule a left join UserEmail b on a.UserEmailID=b.IID
 left join Chart c on c.IID=a.ChartIID left join ChartClass cc on cc.IID=c.ChartClassIID
 where Active=1 and ScheduleXMLData is not null and a.IID in (select distinct ScheduleIID from EmailScheduleRealTime) order by a.OrderIndex";

            DataTable table = FICDbAccess.GetDataTableBySQL(sql);
            List<EmailScheduleItem> schedules = new List<EmailScheduleItem>();

            foreach (DataRow row in table.Rows)
            {
                var schedule = GetScheduleItem(row);
                schedules.Add(schedule);
            }

            return schedules.ToArray();
        }

        /// <summary>
        /// Shared row mapper for all four schedule reads; each column is read with a fallback
        /// value, and Active becomes true only when the stored value is 1.
        /// </summary>
        private static EmailScheduleItem GetScheduleItem(DataRow row)
        {
            EmailScheduleItem item = new EmailScheduleItem()
            {
                IID = FIDbAccess.GetFieldString(row["IID"], string.Empty),
                UserIID = FIDbAccess.GetFieldString(row["UserIID"], string.Empty),
                ChartIID = FIDbAccess.GetFieldString(row["ChartIID"], string.Empty),
                ChartName = FIDbAccess.GetFieldString(row["ChartName"], string.Empty),
                ChartTitle = FIDbAccess.GetFieldString(row["ChartTitle"], string.Empty),
                ChartType = FIDbAccess.GetFieldString(row["ChartClassName"], string.Empty),
                Active = FIDbAccess.GetFieldInt(row["Active"], 0) == 1,
                Subject = FIDbAccess.GetFieldString(row["Subject"], string.Empty),
                UserEmail = FIDbAccess.GetFieldString(row["Email"], string.Empty),
                UserEmailIID = FIDbAccess.GetFieldString(row["UserEmailID"], string.Empty),
            };

            // Null or empty XML skips this block and leaves item.Schedule unset.
            string scheduleXmlData = FIDbAccess.GetFieldString(row["ScheduleXMLData"], null);
            if (!string.IsNullOrEmpty(scheduleXmlData))
            {
                ScheduleItem schedule = new ScheduleItem();
                schedule.FillFromXml(scheduleXmlData);

                //UTC时间转换为指定时区时间
                schedule.Daily.OcurrsOnceAt = FICHostEnvironment.UtcToCustomerTime(schedule.Daily.OcurrsOnceAt);
                schedule.Daily.StartingAt = FICHostEnvironment.UtcToCustomerTime(schedule.Daily.StartingAt);
                schedule.Daily.EndingAt = FICHostEnvironment.UtcToCustomerTime(schedule.Daily.EndingAt);
                // Adds 23:59:59 to EndDate, so an end date stored at midnight reaches the last
                // second of that day and the end day counts in full.
                schedule.EndDate = schedule.EndDate + new TimeSpan(23, 59, 59);

                item.Schedule = schedule;
            }

            // Pivot settings are parsed only when present; otherwise item.Pivots keeps its
            // default.
            string pivotXmlData = FIDbAccess.GetFieldString(row["PivotXMLData"], null);
            if (!string.IsNullOrEmpty(pivotXmlData))
            {
                item.Pivots = SchedulePivotItem.GetListFromXml(pivotXmlData);
            }

            return item;
        }

        /// <summary>
        /// Returns all of one user's schedules, active or not and with or without schedule XML;
        /// unlike the all-user reads, ChartName here comes from the Chart table.
        /// </summary>
        public static EmailScheduleItem[] GetEmailScheduleItems(string userIid, string lgid)
        {
            string sql = @"select a.IID,UserIID,a.ChartIID,c.ChartName,
isnull((select cp.StringValue from ChartPropertyValue cp where cp.ChartIID=c.IID and cp.PropertyName='ChartTitle'),'') as ChartTitle,
cc.ChartClassName,Active,Subject,ScheduleXMLData,PivotXMLData,b.Email,a.UserEmailID 
 from EmailSchedule a left join UserEmail b on a.UserEmailID=b.IID
 left join Chart c on c.IID=a.ChartIID left join ChartClass cc on cc.IID=c.ChartClassIID 
 where UserIID={0} order by a.OrderIndex";

            DataTable table = FICDbAccess.GetDataTableBySQL(sql, userIid);
            List<EmailScheduleItem> schedules = new List<EmailScheduleItem>();

            foreach (DataRow row in table.Rows)
            {
                var schedule = GetScheduleItem(row);
                schedules.Add(schedule);
            }

            return schedules.ToArray();
        }

        public static void DeleteEmailScheduleItem(string[] iids)
        {
            // An empty array returns early, since it would produce the invalid SQL "in ()".
            if (iids != null && iids.Length == 0)
            {
                return;
            }
            // Builds one numbered placeholder per IID: three IIDs give "in ({0},{1},{2})", and the
            // array supplies the values in the same order.
            string sql = "delete from EmailSchedule where IID in (" + string.Join(",", iids.Select((iid, i) => "{" + i + "}")) + ")";
            FICDbAccess.ExecSQL(sql, iids);
        }

        /// <summary>
        /// Same as GetEmailScheduleItems, limited further to a single chart.
        /// </summary>
        public static EmailScheduleItem[] GetEmailScheduleItemsForChart(string userIid, string chartIid, string lgid)
        {
            string sql = @"select a.IID,UserIID,a.ChartIID,c.ChartName,
isnull((select cp.StringValue from ChartPropertyValue cp where cp.ChartIID=c.IID and cp.PropertyName='ChartTitle'),'') as ChartTitle,
cc.ChartClassName,Active,Subject,ScheduleXMLData,PivotXMLData,b.Email,a.UserEmailID 
 from EmailSchedule a left join UserEmail b on a.UserEmailID=b.IID
 left join Chart c on c.IID=a.ChartIID left join ChartClass cc on cc.IID=c.ChartClassIID 
 where UserIID={0} and a.ChartIID={1} order by a.OrderIndex";

            DataTable table = FICDbAccess.GetDataTableBySQL(sql, userIid, chartIid);
            List<EmailScheduleItem> schedules = new List<EmailScheduleItem>();

            foreach (DataRow row in table.Rows)
            {
                var schedule = GetScheduleItem(row);
                schedules.Add(schedule);
            }

            return schedules.ToArray();
        }

        /// <summary>
        /// Replaces rather than merges: the user's rows are deleted, or only those for chartIid
        /// when given, and the supplied items are inserted in their place.
        /// </summary>
        public static void SaveEmailScheduleItems(string userIid, EmailSchedule schedule, string lgid, string chartIid = null)
        {
            FISqlTransaction tran = BeginFICDbTransaction();
            try
            {
                // A null chartIid clears every schedule of the user, so the items passed must then
                // cover all of that user's charts.
                if (chartIid != null)
                {
                    tran.ExecSQL("delete from EmailSchedule where UserIID={0} and ChartIID={1}", userIid, chartIid);
                }
                else
                {
                    tran.ExecSQL("delete from EmailSchedule where UserIID={0}", userIid);
                }

                // A null or empty ScheduleItems array skips insertion, leaving the delete above as
                // the only effect.
                if ((schedule.ScheduleItems?.Length ?? 0) > 0)
                {
                    int count = 0;
                    foreach (var item in schedule.ScheduleItems)
                    {
                        // The address is resolved to this user's UserEmail row within the
                        // transaction, and a row with a new GUID IID is created when none matches;
                        // an empty address stores a null UserEmailID.
                        object userEmailId = null;
                        if (!string.IsNullOrEmpty(item.UserEmail))
                        {
                            userEmailId = tran.GetRC1BySQL("select IID from UserEmail where UserID={0} and Email={1}", userIid, item.UserEmail);
                            if (userEmailId == null)
                            {
                                userEmailId = Guid.NewGuid().ToString();
                                tran.ExecSQL("insert into UserEmail(IID,UserID,Email) values({0},{1},{2})", userEmailId, userIid, item.UserEmail);
                            }
                        }

                        string xml = null;
                        // These assignments overwrite the caller's schedule objects, which hold
                        // UTC times afterwards.
                        if (item.Schedule != null)
                        {
                            //时区转换
                            item.Schedule.Daily.OcurrsOnceAt = FICHostEnvironment.CustomerToUtcTime(item.Schedule.Daily.OcurrsOnceAt);
                            item.Schedule.Daily.StartingAt = FICHostEnvironment.CustomerToUtcTime(item.Schedule.Daily.StartingAt);
                            item.Schedule.Daily.EndingAt = FICHostEnvironment.CustomerToUtcTime(item.Schedule.Daily.EndingAt);
                            xml = item.Schedule.ToString();
                        }

                        string pivotXml = SchedulePivotItem.ToListString(item.Pivots);

                        // count++ passes the current value, so OrderIndex runs 0, 1, 2 in array
                        // order, which the read queries sort by.
                        tran.ExecSQL(@"insert into EmailSchedule(OrderIndex,IID,UserIID,ChartIID,ChartName,Active,Subject,ScheduleXMLData,PivotXMLData,UserEmailID)
 values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9})", count++, item.IID, userIid, item.ChartIID, item.ChartName, item.Active, item.Subject, xml, pivotXml, userEmailId);
                    }
                }

                tran.Commit();
            }
            catch (Exception ex)
            {
                // Any failure rolls back both the delete and the inserts and is written to the
                // log; the exception is not rethrown, so the caller gets no signal.
                tran.Rollback();
                ManagerBase.WriteLog("ERROR", "SchedueManager.SaveEmailScheduleItems",
                    ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// 获得指定时间的定时任务（需要订阅成功了的）中是否存在发送失败的
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static List<ReSendEmailSchedule> GetReSendEmailSchedules(DateTime time, string CurrentUserIID)
        {
             var schedulesendtime= FICHostEnvironment.UtcToCustomerTime(DateTime.UtcNow);//这个时区虽然放在消息中也可以，但是并不影响数据库中的数据，所以没有放在消息中
            // Only the date part of time is kept, so the queries look at log entries from midnight
            // of that day onward.
            DateTime date = new DateTime(time.Year, time.Month, time.Day, 0, 0, 0);

            #region 查询当天计划执行日志，存在发送失败且发送失败的记录的下一条是成功的则不提示 
            // A schedule qualifies when it has a failed log entry since that midnight and no
            // successful entry since then, in whatever order. ErrorMessage is its latest failure
            // message and ExecuteTime its latest failure time.
            string sql = @"select a.IID,a.ChartName,UserIID,[Subject],(select top 1 ErrorMsg from EmailScheduleLog e where e.ScheduleID=a.IID and e.Succeed=0 order by ExecuteTime desc) as ErrorMessage,
            (select max(ExecuteTime) from EmailScheduleLog e where e.ScheduleID=a.IID and e.Succeed=0) AS ExecuteTime
             from EmailSchedule a left join UserEmail b on a.UserEmailID=b.IID
             left join Chart c on c.IID=a.ChartIID left join ChartClass cc on cc.IID=c.ChartClassIID
             where Active=1 and ScheduleXMLData is not null and a.IID IN (
            SELECT distinct ScheduleID FROM EmailScheduleLog WHERE Succeed=0 and ExecuteTime>={0}  and 
ScheduleID not in (SELECT distinct ScheduleID FROM EmailScheduleLog WHERE Succeed=1 and ExecuteTime>={0}) GROUP BY ScheduleID) order by a.OrderIndex";//根据计划执行时间
            #endregion

            DataTable table = FICDbAccess.GetDataTableBySQL(sql, date);
            List<ReSendEmailSchedule> reSendEmailSchedules = new List<ReSendEmailSchedule>();
            // OrderIndex on the results is 1-based and follows the query's row order.
            int count = 1;
            //添加上用户信息
            List<UserItem> userList = UserManager.GetUsers();
            // Times are shown in the time zone of the user making the request, not that of each
            // schedule's owner.
            string timezone = FICUtility.GetUserTimeZone(FICHostEnvironment.GetUserByIID(CurrentUserIID).UserTimeZone);
            foreach (DataRow row in table.Rows)
            {
                string userIID = FIDbAccess.GetFieldString(row["UserIID"], string.Empty);
                // Owners are matched by IID ignoring case; an owner not found among
                // UserManager.GetUsers() gets an empty name.
                UserItem user = userList.Find(t => t.IID.Equals(userIID, StringComparison.OrdinalIgnoreCase));
                string userName = "";
                if (user != null)
                {
                    userName = user.UserName;
                }
                ReSendEmailSchedule reSendEmailSchedule = GetReSendEmailScheduleItem(row, count, userName, timezone);//此处的时区转换是为了展示在客户端显示
                count++;
                reSendEmailSchedules.Add(reSendEmailSchedule);
            }

            return reSendEmailSchedules;
        }

        private static ReSendEmailSchedule GetReSendEmailScheduleItem(DataRow row, int index, string userName, string timezone)
        {
            // A null ExecuteTime falls back to DateTime.Now before conversion. The format gives
            // month and day without padding and a 12-hour clock with the culture's AM/PM
            // designator.
            ReSendEmailSchedule c = new ReSendEmailSchedule
            {
                OrderIndex = index,
                IID =  FIDbAccess.GetFieldString(row["IID"], string.Empty),
                UserName = userName,
                ChartName = FIDbAccess.GetFieldString(row["ChartName"], string.Empty),
                Subject = FIDbAccess.GetFieldString(row["Subject"], string.Empty),
                ErrorMessage = FIDbAccess.GetFieldString(row["ErrorMessage"], string.Empty),
                ExecuteTime = FICUtility.GetUserDisplayDateTime(timezone, FIDbAccess.GetFieldDateTime(row["ExecuteTime"], DateTime.Now), false).ToString("M/d/yyyy h:mm:ss tt")
            };
            return c;
        }

        /// <summary>
        /// 重新发送当前时段内失败的邮件
        /// </summary>
        /// <returns></returns>
        public static  bool  ReSendEmailSchedules(DateTime time)
        {
            var schedulesendtime = FICHostEnvironment.UtcToCustomerTime(DateTime.UtcNow);//这个时区虽然放在消息中也可以，但是相同原因，所以没有放在消息中
            DateTime date = new DateTime(time.Year, time.Month, time.Day, 0, 0, 0);
            // Queues each qualifying schedule IID once, using the same failed-without-success
            // filter as GetReSendEmailSchedules.
            string sql = @"insert into EmailScheduleRealTime select a.IID from EmailSchedule a
             where Active=1 and ScheduleXMLData is not null and a.IID IN (
            SELECT distinct ScheduleID FROM EmailScheduleLog WHERE Succeed=0 and ExecuteTime>={0} 
            and ScheduleID not in (SELECT distinct ScheduleID FROM EmailScheduleLog WHERE Succeed=1 and ExecuteTime>={0}) GROUP BY ScheduleID) order by a.OrderIndex";
             FICDbAccess.ExecSQL(sql, date);

            //循环等待，直到实时订阅记录全部执行完毕
            while (GetRealTimeCount() > 0)
            {
                System.Threading.Thread.Sleep(5000);
            }
            return true;
        }

        private static int GetRealTimeCount()
        {
            // The scalar is unboxed straight to int, so a result of any other type throws
            // InvalidCastException.
            var result = FICDbAccess.GetRC1BySQL("select count(1) from EmailScheduleRealTime");
            return (int)result;
        }
        #endregion
    }
}

/*
 * Runs a background service that renders scheduled charts and e-mails them to users. StartSend
 * queues two loops on the thread pool and starts one DoWork thread per processor. DoStart checks
 * each stored schedule with CheckIt against its last successful send time and queues the ones that
 * are due. DoStartRealTime runs immediate requests straight away, and the DoWork threads take
 * queued items and call DoLoadData with retries. DoLoadData queries the chart, builds an HTML body
 * with the matching renderer, adds any attachment, sends the mail and writes an EmailScheduleLog
 * row. The static _Queries and _Queues, the shared lastExecuteTimes map and runningFlag tie the
 * loops together, and EndSend stops them by clearing the flag.
 */
using Zenlanix.Chart.Drawer;
using Zenlanix.Chart.Drawer.Contracts;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.DataProviders;
using FI.FIC.Export;
using FI.FIC.Models;
using FI.FIC.Models.Schedule;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using DataTableProvider = FI.FIC.DataProviders.DataTableProvider;
using ChartClassDefines = FI.FIC.Contracts.DataObjects.ChartClassDefines;
using FigureType = FI.FIC.Contracts.DataObjects.Chart.FigureType;
using FreeChartCell = FI.FIC.Contracts.DataObjects.Chart.FreeChartCell;
using FreeChartColumn = FI.FIC.Contracts.DataObjects.Chart.FreeChartColumn;
using FreeChartRow = FI.FIC.Contracts.DataObjects.Chart.FreeChartRow;

namespace FI.FIC.Email
{

	/// <summary>
	/// One shared instance, reached through Provider, holds the connection, the running flag and
	/// the last-send map. The worker threads, the scheduler loop and the real-time loop all call
	/// into it, so its fields are shared across threads.
	/// </summary>
	public class ChartProvider
	{
		/// <summary>
		/// Lock taken only around the lastExecuteTimes write at the end of DoLoadData. Every other
		/// read and write of that map relies on it being a ConcurrentDictionary.
		/// </summary>
		private object syncObject = new object();
		/// <summary>
		/// Maps a schedule IID to its last successful send time, in customer time. DoStart seeds it
		/// from EmailScheduleLog, and DoLoadData updates it after each send. A missing key reads as
		/// DateTime.MinValue in DoStart, which CheckIt treats as never sent.
		/// </summary>
		private ConcurrentDictionary<string, DateTime> lastExecuteTimes = new ConcurrentDictionary<string, DateTime>();

		/// <summary>
		/// Creates the instance on first access and returns the same object afterwards. StartSend,
		/// DoWork and EndSend all go through it, so they see one runningFlag.
		/// </summary>
		public static ChartProvider Provider
		{
			get
			{
				if (_provider == null)
				{
					_provider = new ChartProvider();
				}

				return _provider;
			}
		}

		/// <summary>
		/// Builds a new ChartDataProvider for the language on every call and fills the remaining
		/// arguments with an empty string, two nulls, false and true. DoLoadData calls it
		/// repeatedly while the result asks for a second fetch. It is virtual, so a subclass can
		/// supply the data instead.
		/// </summary>
		public virtual ChartQueryResult GetChartData(ChartQueryParam queryparam, string userIid, string languageCode)
		{
			ChartQueryResult o = new ChartDataProvider(languageCode).GetChartQueryResult(queryparam, languageCode, userIid, "", null, null, false, true);

			return o;
		}

		#region Constants
		/// <summary>
		/// Sixty seconds in milliseconds. It is the scheduler's poll period and also the wait
		/// before DoStart retries a failed preparation.
		/// </summary>
		private const int INTERVAL = 60 * 1000;
		/// <summary>
		/// CheckIt accepts a once-a-day schedule from its set time up to 2 × this value minutes
		/// later. That two-minute window is longer than the one-minute poll, so one poll lands
		/// inside it.
		/// </summary>
		private const double OFFSET_MINUTES = 1.0;

		#endregion

		#region Members
		/// <summary>
		/// Created by whichever of DoStart or DoStartRealTime reaches it first, then reused by
		/// DoLoadData for every EmailScheduleLog insert.
		/// </summary>
		private Zenlanix.Data.FIDbAccess dbAccess;
		/// <summary>
		/// Every loop polls this flag. StartSend sets it to true (DoStart sets it again) and
		/// EndSend clears it. A loop notices the change only at its next check, so work already
		/// under way finishes first.
		/// </summary>
		private bool runningFlag = false;
		private static ChartProvider _provider = null;
		/// <summary>
		/// Set of schedule IIDs that are queued or being processed, with keys compared
		/// case-insensitively. DoStart queues an item only when its IID is absent, and DoWork
		/// removes the IID after processing, so a slow send is not queued twice.
		/// </summary>
		private static ConcurrentDictionary<string, string> _Queries = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Work queue filled by DoStart and drained by the DoWork threads.
		/// </summary>
		private static ConcurrentQueue<EmailScheduleItem> _Queues = new ConcurrentQueue<EmailScheduleItem>();
		#endregion

		/// <summary>
		/// Applies divisibility tests in turn and returns at the first one that decides. Examples:
		/// 2023 → false (not a multiple of 4), 2024 → true, 1900 → false (a multiple of 100 but not
		/// of 400), 2000 → true (a multiple of 400 but not of 3200). Used only to find the last day
		/// of February.
		/// </summary>
		private bool isLeapYear(int year)
		{
			if (year % 4 != 0)
				return false;
			if (year % 100 != 0)
				return true;
			if (year % 400 != 0)
				return false;
			if (year % 3200 != 0)
				return true;
			if (year % 172800 != 0)
				return false;
			return true;
		}

		/// <summary>
		/// Decides whether a schedule is due at now, given its last successful send. It rejects
		/// dates outside StartDate–EndDate, then applies the day filter for monthly, yearly or
		/// weekly frequencies; other frequencies pass on every day. Finally it applies the
		/// time-of-day rule: either one fixed time with a short window, or a start–end window with
		/// a minimum gap since last.
		/// </summary>
		private bool CheckIt(ScheduleItem item, DateTime last, DateTime now)
		{
			if (now < item.StartDate || now > item.EndDate)
			{
				// out of date
				return false;
			}

			// check initial day if the frequency is weekly, monthly or yearly.
			if (item.Frequency == ScheduleFrequencies.Monthly) // monthly
			{
				// DayOfMonth below 1 stands for the month's last day and is replaced by 31, 30, 29
				// or 28 for the current month. Example: DayOfMonth 0 in February 2024 gives 29, so
				// only 29 February matches.
				int val = item.DayOfMonth;
				if (val < 1) // u can send it on last day of each month
				{
					switch (now.Month)
					{
						case 1:
						case 3:
						case 5:
						case 7:
						case 8:
						case 10:
						case 12:
							val = 31;
							break;
						case 4:
						case 6:
						case 9:
						case 11:
							val = 30;
							break;
						default:
							if (isLeapYear(now.Year))
								val = 29;
							else
								val = 28;
							break;
					}
				}

				// A fixed day that the month lacks, such as 31 in April, never equals now.Day, so
				// the schedule sends nothing in that month.
				if (val != now.Day)
				{
					return false;
				}
			}
			else if (item.Frequency == ScheduleFrequencies.Yearly) // yearly
			{
				DateTime dt = now;
				// A yearly schedule must match both the month and the day.
				if (item.MonthOfYear != dt.Month)
					return false;

				// DayOfYear -1 means the last day of the month. It is found as the first of the
				// month, plus one month, minus one day. Example: 1 Feb 2023 → 1 Mar 2023 → 28 Feb
				// 2023.
				if (item.DayOfYear == -1)
				{
					DateTime sDt = new DateTime(dt.Year, dt.Month, 1);
					DateTime eDt = sDt.AddMonths(1);
					eDt = eDt.AddDays(-1.0);
					if (eDt.Day != dt.Day)
						return false;
				}
				else if (item.DayOfYear != dt.Day)
				{
					return false;
				}
			}
			else if (item.Frequency == ScheduleFrequencies.Weekly)// weekly
			{
				// Rejects today when its weekday flag is off. Each DayOfWeek value appears once,
				// so at most one clause can match.
				if ((now.DayOfWeek == DayOfWeek.Monday && !item.Monday)
					|| (now.DayOfWeek == DayOfWeek.Tuesday && !item.Tuesday)
					|| (now.DayOfWeek == DayOfWeek.Wednesday && !item.Wednesday)
					|| (now.DayOfWeek == DayOfWeek.Thursday && !item.Thursday)
					|| (now.DayOfWeek == DayOfWeek.Friday && !item.Friday)
					|| (now.DayOfWeek == DayOfWeek.Saturday && !item.Saturday)
					|| (now.DayOfWeek == DayOfWeek.Sunday && !item.Sunday))
				{
					return false;
				}

			}

			// With a once-a-day time T, the schedule is due only while now's time of day lies from
			// T to T plus two minutes and no send is recorded at or after today's T. Example: T =
			// 08:00, now = 08:01, last = yesterday 08:00 → due. At the 08:02 tick, last ≥ today
			// 08:00 blocks a repeat.
			if (item.Daily.OcurrsOnce)
			{
				DateTime dt = item.Daily.OcurrsOnceAt;
				TimeSpan interval = now.TimeOfDay - dt.TimeOfDay;
				if (interval.TotalMinutes < 0 || interval.TotalMinutes > 2 * OFFSET_MINUTES || last >= now.Date + dt.TimeOfDay)
				{
					return false;
				}
			}
			else
			{
				// Otherwise the schedule repeats inside the daily StartingAt–EndingAt window once
				// at least OcurrsInterval minutes have passed since last. Example: window
				// 09:00–17:00, interval 30, last 09:10 → not due at 09:35 (25 minutes), due at
				// 09:41. A last of DateTime.MinValue makes the first check inside the window due.
				TimeSpan stime = item.Daily.StartingAt.TimeOfDay;
				TimeSpan etime = item.Daily.EndingAt.TimeOfDay;
				TimeSpan ntime = now.TimeOfDay;
				if (ntime < stime || ntime > etime)
				{
					return false;
				}

				TimeSpan interval = now - last;
				if (interval.TotalMinutes < item.Daily.OcurrsInterval)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Appends a line of the form local time|title|message to a per-day file under
		/// EmailSubscribeLogs in the application base directory. Both the directory creation and
		/// the write swallow every exception, so logging never stops the scheduler.
		/// </summary>
		private void WriteLogToFile(string title, string errmsg)
		{
			try
			{
				Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "EmailSubscribeLogs");
			}
			catch (Exception) { }

			// Uses the machine's local date (DateTime.Today) rather than customer time, so the
			// file name changes at local midnight, e.g. 20240305.log.
			string fname = DateTime.Today.ToString("yyyyMMdd") + ".log";

			fname = AppDomain.CurrentDomain.BaseDirectory + "EmailSubscribeLogs\\" + fname;
			try
			{
				using (StreamWriter sw = File.AppendText(fname))
				{
					sw.WriteLine(DateTime.Now.ToString() + "|" + title + "|" + errmsg);
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Loop for immediate sends. Phase one retries opening the database connection every 10
		/// seconds until it succeeds or runningFlag is cleared. Phase two polls the real-time list
		/// every 10 seconds and runs DoLoadData inline for each item, without CheckIt, the work
		/// queue or any retry.
		/// </summary>
		private void DoStartRealTime(object o)
		{
			while (runningFlag)
			{
				try
				{
					if (this.dbAccess == null)
					{
						// o is the connection string passed to StartSend; when it is null, the
						// host's configured string is used. The null check means that whichever
						// loop starts first creates the shared connection.
						this.dbAccess = new Zenlanix.Data.FISqlConnection((string)o ?? FICHostEnvironment.FICDbConnectionString);
					}
				}
				catch (Exception ex)
				{
					FICHostEnvironment.WriteLog("ERROR", "", "FICEmailSubscribe.DoStartRealTimePrepare", ex.Message, ex.ToString());

					Thread.Sleep(10000);
					continue;
				}

				// Leaves the setup loop once the connection exists.
				break;
			}

			while (runningFlag)
			{
				IEnumerable<EmailScheduleItem> list = null;
				try
				{
					list = ScheduleManager.GetAllRealTimeEmailScheduleItems();
					if (list != null)
					{
						// Reloads global variables before each batch, so the chart queries in this
						// pass see current values.
						DataTableProvider.DTGlobalVariable.ReLoadGlobalVariable();
						foreach (EmailScheduleItem item in list)
						{
							// Items with no address or an inactive user are skipped, but the
							// delete below still removes them.
							if (!string.IsNullOrEmpty(item.UserEmail) && CheckUserActive(item.UserIID))
							{
								DateTime now = FICHostEnvironment.UtcToCustomerTime(DateTime.UtcNow);

								// The time set here is written to EmailScheduleLog rows and, on
								// success, to lastExecuteTimes.
								item.LastExecuteTime = now;
								// The result is ignored, so an item that fails here is not retried
								// by this loop.
								DoLoadData(item);
							}
						}
						// Clears the real-time requests after the whole batch, including skipped
						// and failed items, so each request is attempted once. If an exception
						// leaves the foreach, this line is not reached and the same list is read
						// again on the next poll.
						ScheduleManager.DeleteRealTimeEmailSchedule();
					}
				}
				catch (Exception ex)
				{
					FICHostEnvironment.WriteLog("ERROR", "", "FICEmailSubscribe.RealTimeDoStart", ex.Message, ex.ToString());
				}
				// Waits 10 seconds between polls, whether or not the batch succeeded.
				Thread.Sleep(10000);
			}
		}

		/// <summary>
		/// Scheduler loop. Phase one opens the connection and seeds lastExecuteTimes from the
		/// latest successful ExecuteTime per ScheduleID, retrying every INTERVAL on failure. Phase
		/// two runs every INTERVAL: it checks every schedule with CheckIt and queues the due ones
		/// for the DoWork threads.
		/// </summary>
		private void DoStart(object o)
		{
			this.runningFlag = true;
			while (runningFlag)
			{
				try
				{
					if (this.dbAccess == null)
					{
						this.dbAccess = new Zenlanix.Data.FISqlConnection((string)o ?? FICHostEnvironment.FICDbConnectionString);
					}
					// Counts only rows with Succeed=1, so failed attempts do not hold back
					// CheckIt's next decision.
					var dt = dbAccess.GetDataTableBySQL("select ScheduleID,max(ExecuteTime) as max_time from EmailScheduleLog where Succeed=1 group by ScheduleID order by ScheduleID");
					foreach (DataRow row in dt.Rows)
					{
						var iid = Zenlanix.Data.FIDbAccess.GetFieldString(row["ScheduleID"]);
						if (iid != null)
						{
							// A null max_time maps to DateTime.MinValue, which CheckIt treats as
							// never sent.
							this.lastExecuteTimes[iid] = Zenlanix.Data.FIDbAccess.GetFieldDateTime(row["max_time"], DateTime.MinValue);
						}
					}
				}
				catch (Exception ex)
				{
					FICHostEnvironment.WriteLog("ERROR", "", "FICEmailSubscribe.DoStartPrepare", ex.Message, ex.ToString());

					Thread.Sleep(INTERVAL);
					continue;
				}

				break;
			}

			while (runningFlag)
			{
				IEnumerable<EmailScheduleItem> list = null;
				try
				{
					list = ScheduleManager.GetAllEmailScheduleItems();
					if (list != null)
					{
						DataTableProvider.DTGlobalVariable.ReLoadGlobalVariable();
						// Takes one customer-time now per pass and uses it for every schedule, so
						// all items in a pass are judged against the same instant.
						var now = FICHostEnvironment.UtcToCustomerTime(DateTime.UtcNow);

						// Writes the number of schedules read in each pass to the daily log file.
						WriteLogToFile("Email-SendEmail", "ScheduleCount:" + list.Count().ToString());

						foreach (EmailScheduleItem item in list)
						{
							DateTime lastExcTime;
							// When the schedule has no recorded success, TryGetValue leaves
							// lastExcTime at DateTime.MinValue.
							this.lastExecuteTimes.TryGetValue(item.IID, out lastExcTime);
							if (!string.IsNullOrEmpty(item.UserEmail) && CheckUserActive(item.UserIID)
								&& CheckIt(item.Schedule, lastExcTime, now))
							{
								// LastExecuteTime is set when the item is queued. DoWork resets it
								// before each retry, and DoLoadData writes it to the log and to
								// lastExecuteTimes.
								DateTime previous = FICHostEnvironment.UtcToCustomerTime(DateTime.UtcNow);
								item.LastExecuteTime = previous;
								// Skips schedules whose IID is still in _Queries from an earlier
								// pass. Only this loop adds keys, and DoWork removes them after
								// processing.
								if (!_Queries.ContainsKey(item.IID))
								{
									_Queries[item.IID] = item.IID;
									_Queues.Enqueue(item);
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					FICHostEnvironment.WriteLog("ERROR", "", "FICEmailSubscribe.DoStart", ex.Message, ex.ToString());
				}
				Thread.Sleep(INTERVAL); // long-short interval;
			}
		}

		/// <summary>
		/// Called for every schedule that has an address, on every pass, and before CheckIt in
		/// DoStart.
		/// </summary>
		private bool CheckUserActive(string userIID)
		{
			return UserManager.GetUserActiveFromFicByIID(userIID);
		}

		/// <summary>
		/// Passes the company logo through MakeThumbnail with the arguments 0, 60 and "H" and wraps
		/// the bytes in a new stream. The caller disposes that stream after sending; it becomes the
		/// cid:logo image in the header.
		/// </summary>
		private Stream GetLogoStream()
		{
			return new MemoryStream(ResManager.MakeThumbnail(FICHostEnvironment.GetCompanyLogo(), 0, 60, "H"));
		}

		/// <summary>
		/// Searches the pivot item tree depth-first for the first item whose Value equals val and
		/// returns its Text. Children are searched before later siblings. An empty result from a
		/// subtree counts as not found, so the search goes on. Returns an empty string when nothing
		/// matches.
		/// </summary>
		private string GetSelectedLabel(PivotItem[] list, string val)
		{
			foreach (PivotItem p in list)
			{
				if (p.Value == val)
					return p.Text;
				if (p.Children != null && p.Children.Length > 0)
				{
					string str = GetSelectedLabel(p.Children, val);
					if (!string.IsNullOrEmpty(str))
					{
						return str;
					}
				}
			}

			return "";
		}

		/// <summary>
		/// Processes one schedule from query to log row. It returns true when the mail was sent, or
		/// when it was skipped on purpose because the chart has no data. It returns false on
		/// failures, which DoWork retries. Steps: build query pivots, fetch the data (polling while
		/// the server asks for a second fetch), log failures for null or error results, build the
		/// header and pivot captions, render the body and attachment by chart kind, send with
		/// inline images, log success and record the send time.
		/// </summary>
		private bool DoLoadData(object o)
		{
			bool result;
			EmailScheduleItem item = (EmailScheduleItem)o;

			#region Prepare query params
			// now prepare the query params
			ChartQueryParam qparam = null;
			try
			{
				qparam = new ChartQueryParam
				{
					ChartIID = item.ChartIID,
				};
				// Replays the pivot choices stored with the schedule, so the mailed chart uses the
				// same filters. PivotOrSelectedYChanged tells the query to apply them.
				if (item.Pivots != null)
				{
					qparam.PivotOrSelectedYChanged = true;
					qparam.Pivots = item.Pivots.Select(p =>
					{
						string val = p.SelectedValue;
						var qp = new ChartQueryPivot
						{
							IID = p.IID,
							PivotType = p.PivotType,
						};
						// Fifrs_Level values have the form level;value. Example: "2;ACC100" →
						// SelectedChildrenLeave 2 and Values ["ACC100"]. With no semicolon after
						// position 0, the level is -1 and the whole string is the value.
						if (p.PivotType == PivotType.Fifrs_Level)
						{
							int pos = val.IndexOf(';');
							if (pos > 0)
							{
								qp.SelectedChildrenLeave = int.Parse(val.Substring(0, pos));
								qp.Values = new string[] { val.Substring(pos + 1) };
							}
							else
							{
								qp.SelectedChildrenLeave = -1;
								qp.Values = new string[] { val };
							}
						}
						else
						{
							// Other pivot types store a comma-separated list, e.g. "A,B" →
							// ["A","B"]. A null SelectedValue throws here and lands in the catch
							// below.
							qp.Values = val.Split(',');
						}

						return qp;
					}).ToArray();
				}
				else
				{
					// Passes an empty array rather than null when the schedule has no pivots.
					qparam.Pivots = new ChartQueryPivot[0];
				}
			}
			catch (Exception ex)
			{
				// Returns false without writing an EmailScheduleLog row, so DoWork retries the
				// item.
				FICHostEnvironment.WriteLog("ERROR", "Email Sending", "DoLoadData.PreparePivots", ex.Message, ex.ToString());
				// if we got error here, this schedule should be disabled or reschedule
				return false;
			}
			#endregion

			// get the user's tz and language
			ChartQueryResult chartData = null;
			// The user's time zone and language drive the as-of time and every localized string.
			// This lookup sits outside any try, so its exceptions reach the caller: DoWork stops
			// retrying the item, and DoStartRealTime skips the rest of that batch.
			FICUserInfo user = UserManager.GetHostUserByIID(item.UserIID);
			var tz = FICUtility.GetUserTimeZone(user.UserTimeZone);
			// The export permission decides whether any attachment is built. Without it the mail
			// still goes out, just without a file.
			bool canExportFile = FICHostEnvironment.CanExportToFile(item.UserIID);
			if (string.IsNullOrEmpty(user.UserLanguage))
			{
				user.UserLanguage = FICHostEnvironment.DefaultLanguageId;
			}

			#region GetChartData
			try
			{
				bool qFlag = false;
				ChartQueryParam q = qparam;
				// The data service can answer with a SecondGetIdentitifer, meaning the result is
				// still being computed. The identifier is then sent back with the next query,
				// every 5 seconds, until a final result arrives. "@NoCalc@" ends the attempt with
				// false and writes no log row.
				while (!qFlag)
				{
					chartData = GetChartData(q, item.UserIID, user.UserLanguage);

					if (chartData != null && chartData.Data != null)
					{
						var adv = chartData.Data as ChartResult;
						if (adv != null && !string.IsNullOrEmpty(adv.SecondGetIdentitifer))
						{
							if (adv.SecondGetIdentitifer == "@NoCalc@")
							{
								return false;
							}
							else
							{
								q.SecondGetIdentitifer = adv.SecondGetIdentitifer;
								Thread.Sleep(5000);
							}
						}
						else
						{
							// Clears the identifier once a final or empty result arrives, then
							// leaves the loop.
							q.SecondGetIdentitifer = "";
							qFlag = true;
							break;
						}
					}
					else
					{
						q.SecondGetIdentitifer = "";
						qFlag = true;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				FICHostEnvironment.WriteLog("ERROR", "Email Sending", "DoLoadData.GetChartData", ex.Message, ex.ToString());
				// if we got error here, this schedule should be disabled or reschedule
				return false;
			}
			#endregion

			#region check error And SendMail
			// Each failure check below writes a Succeed=0 row with a reason and returns false,
			// which makes DoWork retry. These rows do not affect the times that DoStart seeds,
			// because it reads only Succeed=1 rows.
			if (chartData == null)
			{
				dbAccess.ExecSQL("insert into EmailScheduleLog(ScheduleID,ScheduleName,ExecuteTime,Succeed,ErrorMsg,UserIID,UserEmailIID,ChartIID) values({0},{1},{2},0,{3},{4},{5},{6})",
					item.IID, item.Subject, item.LastExecuteTime, "The data is null.", item.UserIID, item.UserEmailIID, item.ChartIID);
				return false;
			}
			// got error from server.
			if (chartData.ErrorCode != 0)
			{
				dbAccess.ExecSQL("insert into EmailScheduleLog(ScheduleID,ScheduleName,ExecuteTime,Succeed,ErrorMsg,UserIID,UserEmailIID,ChartIID) values({0},{1},{2},0,{3},{4},{5},{6})",
					item.IID, item.Subject, item.LastExecuteTime, chartData.ErrorMessage, item.UserIID, item.UserEmailIID, item.ChartIID);
				return false;
			}
			if (chartData.Data == null)
			{
				dbAccess.ExecSQL("insert into EmailScheduleLog(ScheduleID,ScheduleName,ExecuteTime,Succeed,ErrorMsg,UserIID,UserEmailIID,ChartIID) values({0},{1},{2},0,{3},{4},{5},{6})",
					item.IID, item.Subject, item.LastExecuteTime, "There is no data in the result.", item.UserIID, item.UserEmailIID, item.ChartIID);
				return false;
			}
			// Rendering needs a ChartResultBase; any other data type is logged as an error.
			ChartResultBase chart = chartData.Data as ChartResultBase;

			if (chart == null)
			{
				dbAccess.ExecSQL("insert into EmailScheduleLog(ScheduleID,ScheduleName,ExecuteTime,Succeed,ErrorMsg,UserIID,UserEmailIID,ChartIID) values({0},{1},{2},0,{3},{4},{5},{6})",
					item.IID, item.Subject, item.LastExecuteTime, "ChartResultBase error.", item.UserIID, item.UserEmailIID, item.ChartIID);
				return false;
			}
			// AsofTime holds UTC ticks. They are converted to the user's time zone for the header
			// line and the attachment stamps.
			var asofTime = TimeZoneInfo.ConvertTimeFromUtc(new DateTime(chart.AsofTime), TimeZoneInfo.FindSystemTimeZoneById(tz));
			// A chart without a class id cannot be routed to a renderer. This failure goes to the
			// host log only, not to EmailScheduleLog.
			if (string.IsNullOrEmpty(chart.ClassIID))
			{
				FICHostEnvironment.WriteLog("ERROR", "Email Sending", chart.Name, "Chart Class IID is null or empty", "");
				return false;
			}
			var html = new StringBuilder();

			// isFifrs chooses the Selected Report label and the financial report renderer.
			bool isFifrs = chart is FrptChartDataResult;
			ChartPersonal personal = null;
			//No Data Not Send Mail:
			//============
			if (item.Schedule.HasDataSent)
			{
				// When HasDataSent is set, an empty chart returns true here and counts as done: no
				// mail, no log row, and lastExecuteTimes is unchanged. Map views and web forms
				// always return here. If a cast gives null, the switch falls through and the mail
				// is built as usual.
				switch (chart.ClassIID.ToUpper())
				{
					case ChartClassDefines.GaugeIID:
						var gchart = chart as GaugeResult;
						if (gchart != null && !gchart.HasData)
						{
							return true;
						}
						break;
					case ChartClassDefines.FreeChartIID:
						var schart = chart as ScorecardResult;
						if (schart != null && !schart.HasData)
						{
							return true;
						}
						break;
					case ChartClassDefines.ListIID:
					case ChartClassDefines.Grid3DIID:
					case ChartClassDefines.Grid2DIID:
					case ChartClassDefines.AlertIID:
						var gridchart = chart as GridResult;
						if (gridchart != null && !gridchart.HasData)
						{
							return true;
						}
						break;
					case ChartClassDefines.ScatterPlotIID:
						var scatterchart = chart as ScatterplotResult;
						if (scatterchart != null && !scatterchart.HasData)
						{
							return true;
						}
						break;
					case ChartClassDefines.FRPTIID: // FrptChartDataResult
						var fifrschart = chart as FrptChartDataResult;
						if (fifrschart != null && !fifrschart.HasData)
						{
							return true;
						}
						break;
					case ChartClassDefines.MapViewIID: // Geomap
					case ChartClassDefines.WebFormIID: // Heat Map
						return true;
					default:
						var cchart = chart as ChartResult;
						if (cchart != null && !cchart.HasData)
						{
							return true;
						}
						break;
				}
			}
			//============
			bool useCustom = item.Schedule.Custom.Enabled;
			// Uses the schedule's custom JSON when Custom is enabled, otherwise the user's saved
			// personalization for the chart. A parse or lookup failure is swallowed and leaves
			// personal null, so the code below uses chart defaults.
			try
			{
				if (useCustom)
				{
					personal = JsonConvert.DeserializeObject<ChartPersonal>(item.Schedule.Custom.Personal);
				}
				else
				{
					personal = JsonConvert.DeserializeObject<ChartPersonal>(OtherManager.GetChartPersonal(item.UserIID, item.ChartIID));
				}
			}
			catch
			{
			}
			try
			{
				// A named ColorScheme replaces the drawing library's static Definitions.COLORS,
				// and no scheme resets it to DEFAULT_COLORS. A scheme id that matches nothing
				// leaves the previous colors in place. The static value is shared by all worker
				// threads.
				if (!string.IsNullOrEmpty(chart.ColorScheme))
				{
					var colorScheme = ColorSchemeManager.GetChartColorSchemes()
						.FirstOrDefault(c => string.Equals(chart.ColorScheme
							, c.SchemeIID, StringComparison.OrdinalIgnoreCase));
					if (colorScheme != null)
					{
						Definitions.COLORS = colorScheme.Colors.Select(c =>
						{
							// Parses each color after dropping its first character. Three digits
							// are read as one hex digit per channel, e.g. "#F80" → (15, 8, 0).
							// Eight digits drop a leading alpha pair, e.g. "#FF336699" → (0x33,
							// 0x66, 0x99). Otherwise the first six digits are used. Null or
							// one-character entries become the empty Color.
							if (c == null || c.Length <= 1)
								return default(Color);
							// *RRGGBB
							c = c.Substring(1);
							if (c.Length == 3)
							{
								// #RGB
								return Color.FromArgb(
									int.Parse(c.Substring(0, 1), System.Globalization.NumberStyles.HexNumber),
									int.Parse(c.Substring(1, 1), System.Globalization.NumberStyles.HexNumber),
									int.Parse(c.Substring(2, 1), System.Globalization.NumberStyles.HexNumber));
							}
							else
							{
								if (c.Length == 8)
									c = c.Substring(2);
								return Color.FromArgb(
									int.Parse(c.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
									int.Parse(c.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
									int.Parse(c.Substring(4, 2), System.Globalization.NumberStyles.HexNumber));
							}
						}).ToArray();
					}
				}
				else
				{
					Definitions.COLORS = Definitions.DEFAULT_COLORS;
				}

				// Starts the body with the style block and the header table. cid:logo refers to
				// the linked resource with id logo added at send time.
				html.Append(@"<html><head><style type=""text/css"">
body { font-family: Verdana; font-size: 12px; }
table { font-size: 12px; }
.grid, .scorecard { border: 0; margin: 0; border-collapse: collapse; border-spacing: 0; }
.scorecard td { padding: 0; }
.grid td, .grid th { padding: 2px; border: 1px solid #000; line-height: 24px; height: 24px; }
.val { text-decoration: underline; }
</style></head><body><div style=""border-bottom:1px solid #ccc""><table><tr><td><img src=""cid:logo"" style=""height: 60px""/></td>");

				// company info
				var cfg = FICHostEnvironment.GetCompanyInfo();
				html.AppendFormat("<td>{0}</td></tr></table></div><br/>", HttpUtility.HtmlEncode(cfg.Name));

				// chart info
				html.Append("<table class=\"scorecard\" style=\"width:100%;background-color:#eee;font-size:13px\"><tr style=\"height:30px\"><td><b>");
				// Uses the personalized caption when the chart or the schedule enables
				// personalization and a language block was loaded; otherwise it uses the chart's
				// own name.
				if ((chart.UseChartPersonal || useCustom) && personal != null && personal.ClientLanguage != null)
				{
					html.Append(HttpUtility.HtmlEncode(personal.ClientLanguage.ChartCaption));
				}
				else
				{
					html.Append(HttpUtility.HtmlEncode(chart.Name));
				}

				html.Append("</b>&nbsp;&nbsp;&nbsp;<span style=\"font-size:0.8em;\">As of ");
				// timezoneconvert
				html.AppendFormat("{0:M/dd/yyyy, HH:mm:ss}</span></td></tr>", asofTime.ToString("MM/dd/yyyy HH:mm:ss"));
				html.Append("</table><br/>");

				// selected values
				if (!item.Schedule.OnlySendAttachment)
				{
					// For these class ids the Y pivot is listed as "Selected Y", or as "Selected
					// Report" for the financial report. Other pivots appear here only when they
					// are Fifrs_Level or at position 1. All-type pivots at other positions are
					// listed below the chart later.
					bool isSelectY = ChartClassDefines.Bar3DIID.Equals(chart.ClassIID, StringComparison.OrdinalIgnoreCase)
						|| ChartClassDefines.Column3DIID.Equals(chart.ClassIID, StringComparison.OrdinalIgnoreCase) // Spider chart
						|| ChartClassDefines.Grid3DIID.Equals(chart.ClassIID, StringComparison.OrdinalIgnoreCase) // Data table
						|| ChartClassDefines.Line3DIID.Equals(chart.ClassIID, StringComparison.OrdinalIgnoreCase) // Line chart
						|| ChartClassDefines.PieIID.Equals(chart.ClassIID, StringComparison.OrdinalIgnoreCase) // Pie chart
						|| ChartClassDefines.FRPTIID.Equals(chart.ClassIID, StringComparison.OrdinalIgnoreCase); // FIFRS

					html.Append("<p>");
					if (chart.Pivots != null)
					{
						string allstring = ResManager.GetLanguage(user.UserLanguage, "VALRITRA_FIC_CHARTS_COMMONCHART_A007");
						foreach (Pivot p in chart.Pivots)
						{
							// def marks pivots with DataType 4 and no custom format;
							// GetWrappedFormat rewrites their values as dates.
							bool def = p.DataType == 4 &&
								(string.IsNullOrEmpty(p.Format) || p.Format == "{0}");

							string show;
							// Uses the stored display values unless the pivot has none or uses a
							// data source. In that case each selected value is mapped to its label
							// through the item tree, and the labels are written back to
							// SelectedDisplayValues.
							if (p.SelectedDisplayValues != null && !p.UseDataSource)
							{
								show = string.Join(", ", GetWrappedFormat(p.SelectedDisplayValues, def));
							}
							else
							{
								var v1 = p.SelectedValues.Select(v => GetSelectedLabel(p.PivotItemList, v));
								show = string.Join(", ", GetWrappedFormat(v1, def));
								p.SelectedDisplayValues = v1.ToArray();
							}
							// GetWrappedPivot turns null, empty and all-markers into readable text
							// before HTML encoding.
							show = HttpUtility.HtmlEncode(GetWrappedPivot(show, allstring));

							if (isSelectY && p.Type == PivotType.Y_Pivot)
							{
								string selectionLabel = isFifrs ? "Selected Report" : "Selected Y";
								html.Append(string.Format(@"<b>{0}</b>: <span class=""val""> {1} </span>&nbsp;&nbsp;", selectionLabel, show));
							}
							else if (p.Type == PivotType.Fifrs_Level)
							{
								string r;
								int l;
								// A numeric level of 0 or below is shown as Detail, e.g. "-1" →
								// Detail and "2" → 2. Non-numeric levels are shown as given.
								if (int.TryParse(p.SelectedLevel, out l) && l <= 0)
								{
									r = "Detail";
								}
								else
								{
									r = p.SelectedLevel;
								}
								html.Append(string.Format("<b>{0}</b>: <span class=\"val\"> {1}, Level: {2} </span>&nbsp;&nbsp;", HttpUtility.HtmlEncode(p.Caption), show, HttpUtility.HtmlEncode(r)));
							}
							else if (p.Position == 1)
							{
								html.Append(string.Format(@"<b>{0}</b>: <span class=""val""> {1} </span>&nbsp;&nbsp;", HttpUtility.HtmlEncode(p.Caption), show));
							}
						}
					}
					html.Append("</p>");
				}
			}
			catch (Exception ex)
			{
				// Any failure in the header and pivot section writes the exception text to the log
				// and returns false.
				dbAccess.ExecSQL("insert into EmailScheduleLog(ScheduleID,ScheduleName,ExecuteTime,Succeed,ErrorMsg,UserIID,UserEmailIID,ChartIID) values({0},{1},{2},0,{3},{4},{5},{6})",
					item.IID, item.Subject, item.LastExecuteTime, "Errors when prepare pivots: " + ex.Message + "\n" + ex.ToString(), item.UserIID, item.UserEmailIID, item.ChartIID);
				return false;
			}

			// Localized captions keyed by English labels. They go to WeltaRelor for exports and to
			// SendGrid for the alert grid headers.
			var keyValLang = new System.Collections.Generic.Dictionary<string, string>();
			keyValLang.Add("Level", ResManager.GetLanguage(user.UserLanguage, "VALRITRA_FIC_CLIENT_MODULES_DATATABLEWIZARD_A097"));
			keyValLang.Add("Pin", ResManager.GetLanguage(user.UserLanguage, "VALRITRA_FIC_CHARTS_ALERT_PIN"));
			keyValLang.Add("Create Time", ResManager.GetLanguage(user.UserLanguage, "VALRITRA_FIC_CHARTS_ALERT_CREATETIME"));
			keyValLang.Add("Message Content", ResManager.GetLanguage(user.UserLanguage, "VALRITRA_FIC_CHARTS_ALERT_CONTENT"));

			try
			{
				MemoryStream stream = null;
				byte[] attachment = null;

				#region resolve image
				// title takes the chart's title first and is replaced by the personalized title
				// when one is loaded. Renaming chart.Name here also changes the attachment file
				// name used later.
				string title = chart.Title;
				if (chart != null && (chart.UseChartPersonal || useCustom) && personal != null && personal.ClientLanguage != null)
				{
					chart.Name = personal.ClientLanguage.ChartCaption;
					chart.Title = personal.ClientLanguage.ChartTitle;
					title = chart.Title;
				}
				#endregion

				// Grids first build an ordered list of ScheduleColumn entries in one of three
				// ways: custom schedule widths keyed by IID or caption, personal widths keyed by
				// caption, or the chart's own column order. A regular column's Key is its index in
				// Columns, which indexes the row's Values. An extra column's Key is Columns.Length
				// plus its index in EColumns.
				if (chart is GridResult)
				{
					var gridChart = (GridResult)chart;
					var cols = new List<ScheduleColumn>();

					ChartGridColumnLanguage[] langs;
					if ((gridChart.UseChartPersonal || useCustom) && personal != null && personal.ClientLanguage != null && personal.ClientLanguage.ColumnLanguage != null)
					{
						langs = personal.ClientLanguage.ColumnLanguage;
					}
					else
					{
						langs = new ChartGridColumnLanguage[0];
					}
					// Saved width entries come first, in their saved order. Any chart column or
					// extra column missing from them is then appended with its own sort, width and
					// visibility. Example: saved [B, A] with columns A, B, C gives the order B, A,
					// C. Matching uses IID when present, else the caption.
					if (item.Schedule.Custom.Enabled && personal != null && personal.GridWidths != null)
					{
						List<ChartGridWidth> gws = new List<ChartGridWidth>(personal.GridWidths);
						foreach (var col in gridChart.Columns)
						{
							if (gws.FirstOrDefault(c => c.ColumnKey == (col.IID ?? col.Caption)) == null)
								gws.Add(new ChartGridWidth { ColumnKey = col.IID ?? col.Caption, OrderIndex = gws.Count, Sort = col.Sort, Width = col.Width, Visible = col.Visible == true ? 1 : 0 });
						}

						if (gridChart.EColumns != null)
						{
							foreach (var ext in gridChart.EColumns)
							{
								if (gws.FirstOrDefault(c => c.ColumnKey == ext.IID) == null)
									gws.Add(new ChartGridWidth { ColumnKey = ext.IID, OrderIndex = gws.Count, Sort = 0, Width = ext.Width, Visible = 1 });
							}
						}

						// Skips entries whose key matches neither a column nor an extra column, so
						// saved keys that no longer exist drop out.
						for (int i = 0; i < gws.Count; i++)
						{
							var wt = gws[i];
							ChartGridColumn column = gridChart.Columns?.FirstOrDefault(c => (c.IID ?? c.Caption) == wt.ColumnKey);
							ScheduleColumn sc = new ScheduleColumn
							{
								Column = column,
								Sort = wt.Sort,
								Width = wt.Width,
								Visible = wt.Visible == 1
							};
							if (column == null)
							{
								var ecol = gridChart.EColumns?.FirstOrDefault(c => c.IID == wt.ColumnKey);
								if (ecol == null)
									continue;
								sc.EColumn = ecol;
								sc.Caption = ecol.ColumnHeader;
								var lang = langs.FirstOrDefault(l => l.ColumnKey == ecol.IID);
								if (lang != null)
								{
									sc.Caption = lang.Caption;
									// Overwrites the column's IID in place with the translated
									// caption, or with the plain header or caption when there is
									// no translation.
									ecol.IID = lang.Caption;
								}
								else
								{
									ecol.IID = ecol.ColumnHeader;
								}
								sc.Key = gridChart.Columns.Length + Array.IndexOf(gridChart.EColumns, ecol);
							}
							else
							{
								// A column hidden in the chart stays hidden even when its saved
								// entry marks it visible.
								if (!column.Visible)
								{
									sc.Visible = false;
								}
								sc.Key = Array.IndexOf(gridChart.Columns, column);
								sc.Caption = column.Caption;
								var lang = langs.FirstOrDefault(l => l.ColumnKey == (column.IID ?? column.Caption));
								if (lang != null)
								{
									sc.Caption = lang.Caption;
									column.IID = lang.Caption;
								}
								else
								{
									column.IID = column.Caption;
								}
							}
							cols.Add(sc);
						}
					}
					else if (gridChart.UseChartPersonal && personal != null && personal.GridWidths != null)
					{
						// Personal widths from the user's saved layout work the same way but
						// always match on captions (Caption for columns, ColumnHeader for extras),
						// never on IIDs.
						List<ChartGridWidth> gws = new List<ChartGridWidth>(personal.GridWidths);
						foreach (var col in gridChart.Columns)
						{
							if (gws.FirstOrDefault(c => c.ColumnKey == col.Caption) == null)
								gws.Add(new ChartGridWidth { ColumnKey = col.Caption, OrderIndex = gws.Count, Sort = col.Sort, Width = col.Width, Visible = col.Visible == true ? 1 : 0 });
						}

						if (gridChart.EColumns != null)
						{
							foreach (var ext in gridChart.EColumns)
							{
								if (gws.FirstOrDefault(c => c.ColumnKey == ext.ColumnHeader) == null)
									gws.Add(new ChartGridWidth { ColumnKey = ext.ColumnHeader, OrderIndex = gws.Count, Sort = 0, Width = ext.Width, Visible = 1 });
							}
						}

						for (int i = 0; i < gws.Count; i++)
						{
							var wt = gws[i];
							ChartGridColumn column = gridChart.Columns?.FirstOrDefault(c => c.Caption == wt.ColumnKey);
							ScheduleColumn sc = new ScheduleColumn
							{
								Column = column,
								Sort = wt.Sort,
								Width = wt.Width,
								Visible = wt.Visible == 1
							};
							if (column == null)
							{
								var ecol = gridChart.EColumns?.FirstOrDefault(c => c.ColumnHeader == wt.ColumnKey);
								if (ecol == null)
									continue;
								sc.EColumn = ecol;
								sc.Caption = ecol.ColumnHeader;
								// Sets the IID to the header first; a translation, when one
								// exists, replaces it.
								ecol.IID = ecol.ColumnHeader;
								sc.Key = gridChart.Columns.Length + Array.IndexOf(gridChart.EColumns, ecol);
								var lang = langs.FirstOrDefault(l => l.ColumnKey == ecol.ColumnHeader);
								if (lang != null)
								{
									sc.Caption = lang.Caption;
									ecol.IID = lang.Caption;
								}
							}
							else
							{
								if (!column.Visible)
								{
									sc.Visible = false;
								}

								sc.Key = Array.IndexOf(gridChart.Columns, column);
								sc.Caption = column.Caption;
								column.IID = column.Caption;
								var lang = langs.FirstOrDefault(l => l.ColumnKey == column.Caption);
								if (lang != null)
								{
									sc.Caption = lang.Caption;
									column.IID = lang.Caption;
								}
							}
							cols.Add(sc);
						}
					}
					else
					{
						// Without saved widths, columns keep the chart's order, and Key counts
						// across Columns and then EColumns. Example: 3 columns and 2 extras give
						// keys 0 to 4. Captions come from the language list by caption or header,
						// or fall back to the original text.
						int key = 0;
						cols.AddRange(gridChart.Columns.Select(c =>
						{
							ScheduleColumn col = new ScheduleColumn();
							col.Key = key++;
							col.Caption = langs.FirstOrDefault(l => l.ColumnKey == c.Caption)?.Caption ?? c.Caption;
							col.Sort = c.Sort;
							col.Width = c.Width;
							col.Column = c;
							col.Visible = c.Visible;

							return col;
						}));

						if (gridChart.EColumns != null)
						{
							cols.AddRange(gridChart.EColumns.Select(ec =>
							{
								ScheduleColumn col = new ScheduleColumn();
								col.Key = key++;
								col.Caption = langs.FirstOrDefault(l => l.ColumnKey == ec.ColumnHeader)?.Caption ?? ec.ColumnHeader;
								col.Sort = 0;
								col.Width = ec.Width;
								col.EColumn = ec;
								col.Visible = true;
								return col;
							}));
						}
					}

					if (!item.Schedule.OnlySendAttachment)
					{
						// Alert grids use the localized pin, message content and create-time
						// headers and no title.
						if (gridChart.ClassName == "Alert") // special grid for Alert-manager
						{
							SendGrid(item, html, gridChart, cols.ToArray(), "", keyValLang["Pin"], keyValLang["Message Content"], keyValLang["Create Time"]);
						}
						else
						{
							SendGrid(item, html, gridChart, cols.ToArray(), title);
						}
					}

					var keys = new List<string>();
					var headers = new List<string>();
					// Alert exports use the keys lock, an optional CreateTime and Content.
					// Matching columns get fixed widths of 70, 200 and 250, and lock and Content
					// also get their FieldName set.
					if (gridChart.ClassName == "Alert")
					{
						keys.Add("lock");
						if (gridChart.DisplayCreateTime != 0)
						{
							keys.Add("CreateTime");
						}

						keys.Add("Content");
						foreach (ChartGridColumn column in gridChart.Columns)
						{
							if ("lock".Equals(column.Caption, StringComparison.OrdinalIgnoreCase))
							{
								column.Width = 70;
								column.FieldName = "lock";
							}
							else if ("CreateTime".Equals(column.Caption, StringComparison.OrdinalIgnoreCase))
							{
								column.Width = 200;
							}
							else if ("Content".Equals(column.Caption, StringComparison.OrdinalIgnoreCase))
							{
								column.Width = 250;
								column.FieldName = "Content";
							}
						}
					}
					else
					{
						// prepare the column captions
						foreach (ScheduleColumn w in cols)
						{
							// Other grids export the visible columns in cols order. Each is keyed
							// by the original caption or header and headed by the possibly
							// translated caption.
							if (!w.Visible)
								continue;
							string key;
							if (w.Column != null)
								key = w.Column.Caption;
							else if (w.EColumn != null)
								key = w.EColumn.ColumnHeader;
							else
								continue;
							keys.Add(key);
							headers.Add(w.Caption);
						}

						if (gridChart.TotalRow != null)
						{
							// Sets the total row height to "18" before the export is built.
							gridChart.TotalRow.RowHeight = "18";
						}
					}


					// Only grid exports turn on ShowRefreshTime; the other chart kinds create
					// WeltaRelor without it.
					var weltaRel = new WeltaRelor(keyValLang, keys.ToArray(), headers.ToArray());

					weltaRel.ShowRefreshTime = true;


					// Attachment codes: 1 is XPS and 2 is PDF, both built by ResolveAtachment; 4
					// is an Excel workbook, built only for grids. Code 3 passes this range check,
					// but ResolveAtachment builds no bytes for it, so no file is attached.
					if (item.Schedule.Attachments > 0 && item.Schedule.Attachments < 4)
					{
						attachment = ResolveAtachment(item.Schedule.Attachments, gridChart, weltaRel, null, canExportFile, asofTime);
					}
					else if (item.Schedule.Attachments == 4)
					{
						if (canExportFile)
						{
							// TempValue carries the as-of time, as
							// asofTime.ToLocalTime().ToString(), into the Excel conversion.
							gridChart.TempValue = asofTime.ToLocalTime().ToString();
							attachment = weltaRel.ConvertToExcel(gridChart);
						}
						else
						{
							attachment = null;
						}
					}
				}
				else if (chart is ScorecardResult)
				{
					// Scorecards render as an HTML table in the body and can carry an XPS or PDF
					// attachment; they have no Excel option.
					if (!item.Schedule.OnlySendAttachment)
					{
						SendScorecard(item, html, (ScorecardResult)chart);
					}
					if (item.Schedule.Attachments > 0 && item.Schedule.Attachments < 4)
					{
						var weltaRel = new WeltaRelor(keyValLang, null, null);
						attachment = ResolveAtachment(item.Schedule.Attachments, chart, weltaRel, null, canExportFile, asofTime);
					}
				}
				else if (isFifrs)
				{
					if (!item.Schedule.OnlySendAttachment)
					{
						SendFifrsChart(item, html, (FrptChartDataResult)chart);
					}

					if (item.Schedule.Attachments > 0 && item.Schedule.Attachments < 4)
					{
						var weltaRel = new WeltaRelor(keyValLang, null, null);
						attachment = ResolveAtachment(item.Schedule.Attachments, chart, weltaRel, null, canExportFile, asofTime);
					}
				}
				else
				{
					// All other chart kinds are drawn to a bitmap by the drawer that
					// GetChartDrawer returns. A kind it cannot build is logged as "not implement".
					var drawer = GetChartDrawer(chart);
					if (drawer == null)
					{
						dbAccess.ExecSQL("insert into EmailScheduleLog(ScheduleID,ScheduleName,ExecuteTime,Succeed,ErrorMsg,UserIID,UserEmailIID,ChartIID) values({0},{1},{2},0,{3},{4},{5},{6})",
							item.IID, item.Subject, item.LastExecuteTime, "not implement", item.UserIID, item.UserEmailIID, item.ChartIID);
						return false;
					}

					// The img001 tag is written only when the body is sent; attachment-only mails
					// carry just the file.
					if (!item.Schedule.OnlySendAttachment)
					{
						// img source form chart and fix the bug of the image not displayed for ie10
						html.Append("<p><img src=\"cid:img001\"/></p>");
					}

					bool exceed = false;
					// 004's result is true when the chart was fully drawn (false when a pie left labels out), so !exceed adds the note.
					var image = drawer.DrawChart(out exceed, 0, 0);

					if (!item.Schedule.OnlySendAttachment && !exceed)
					{
						string memo = ResManager.GetLanguage(user.UserLanguage, "VALRITRA_FIC_CLIENT_MODULES_RSUBSCRIBE_A017");
						html.AppendFormat("<p><b>{0}</b></p>", memo);
					}
					// Saves the image as JPEG and rewinds the stream to position 0. The stream is
					// then read as the img001 inline image and later stored, as base64, in the log
					// row.
					stream = new MemoryStream();
					image.Save(stream, ImageFormat.Jpeg);

					stream.Flush();
					stream.Seek(0, SeekOrigin.Begin);

					var weltaRel = new WeltaRelor(keyValLang, null, null);
					string memo2 = null;
					// memo2 passes the same partial-drawing note into the XPS or PDF attachment.
					if (!exceed)
					{
						memo2 = ResManager.GetLanguage(user.UserLanguage, "VALRITRA_FIC_CLIENT_MODULES_RSUBSCRIBE_A017");
					}
					else
					{
						memo2 = null;
					}

					if (item.Schedule.Attachments > 0 && item.Schedule.Attachments < 4)
					{
						// The attachment gets its own PNG encoding of the same image, passed as a
						// byte array.
						using (MemoryStream s = new MemoryStream())
						{
							image.Save(s, ImageFormat.Png);
							attachment = ResolveAtachment(item.Schedule.Attachments, chart, weltaRel, s.ToArray(), canExportFile, asofTime, memo2);
						}
					}
				}
				// pivots
				bool mailSent = false;
				try
				{
					// Below the chart, lists All-type pivots that are not at position 1. Pivots at
					// position 1 were already listed in the header section.
					if (!item.Schedule.OnlySendAttachment)
					{
						html.Append("<br/><p>");
						string allstring = ResManager.GetLanguage(user.UserLanguage, "VALRITRA_FIC_CHARTS_COMMONCHART_A007");
						foreach (Pivot p in chart.Pivots ?? Enumerable.Empty<Pivot>())
						{
							if (p.Type != PivotType.All)
								continue;

							// only lock the pivot position
							if (p.Position != 1)
							{
								bool def = p.DataType == 4 &&
									(string.IsNullOrEmpty(p.Format) || p.Format == "{0}");

								string show;
								if (p.SelectedDisplayValues != null && !p.UseDataSource)
								{
									show = string.Join(", ", GetWrappedFormat(p.SelectedDisplayValues, def));
								}
								else
								{
									var v1 = p.SelectedValues.Select(v => GetSelectedLabel(p.PivotItemList, v));
									show = string.Join(", ", GetWrappedFormat(v1, def));
								}
								show = HttpUtility.HtmlEncode(GetWrappedPivot(show, allstring));
								html.Append(string.Format(@"<b>{0}</b>: <span class=""val""> {1} </span>&nbsp;&nbsp;", HttpUtility.HtmlEncode(p.Caption), show));
							}
						}
						html.Append("</p>");

						// and logo image
						AppendBottom(html);
					}

					// The logo and powered-by streams stay open until the using block ends, after
					// SendMail has read them.
					using (Stream logo = GetLogoStream())
					using (var poweredImageStream = new MemoryStream(Properties.Resources.powered))
					{
						// send it!
						MailMessage message = new MailMessage();

						// Falls back to the chart title when the schedule has no subject.
						if (string.IsNullOrEmpty(item.Subject))
						{
							message.Subject = chart.Title;
						}
						else
						{
							message.Subject = item.Subject;
						}

						message.To.Add(item.UserEmail);
						message.Body = html.ToString();
						message.IsBodyHtml = true;

						// Wraps the same HTML in an alternate view, so the images can be linked
						// resources whose ContentIds match the cid: references in the markup. The
						// platform's default encoding is used.
						AlternateView view = AlternateView.CreateAlternateViewFromString(message.Body, Encoding.Default, "text/html");

						AppendImage(view, logo, "logo", "image/jpeg");
						// Embeds the chart image only when the body contains its img tag.
						if (stream != null && !item.Schedule.OnlySendAttachment)
						{
							AppendImage(view, stream, "img001", "image/jpeg");
						}
						AppendImage(view, poweredImageStream, "powered", "image/png");

						message.AlternateViews.Add(view);

						// The file name is the chart name plus an extension chosen by the
						// attachment code, and the MIME type is application plus a subtype.
						// Example: code 2 → Name.pdf with application/pdf.
						if (attachment != null)
						{
							MemoryStream attstream = new MemoryStream(attachment);
							string fileName = chart.Name;
							string fileExt = "application";
							if (item.Schedule.Attachments == 1)
							{
								fileName += ".xps";
								fileExt += "/xps";
							}
							else if (item.Schedule.Attachments == 2)
							{
								fileName += ".pdf";
								fileExt += "/pdf";
							}
							else if (item.Schedule.Attachments == 4)
							{
								fileName += ".xlsx";
								fileExt += "/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
							}
							Attachment att = new Attachment(attstream, fileName, fileExt);
							message.Attachments.Add(att);
						}

						// mailSent is set right after SendMail, before the success log is written.
						FICHostEnvironment.SendMail(message);
						mailSent = true;

						// record it
						using (stream)
						{
							// Disposes the chart image stream after logging. The success row
							// stores the body and the JPEG as base64, or null for chart kinds
							// without an image.
							string b64 = stream == null ? null : System.Convert.ToBase64String(stream.ToArray());
							dbAccess.ExecSQL("insert into EmailScheduleLog(ScheduleID,ScheduleName,ExecuteTime,Succeed,Content,Image,UserIID,UserEmailIID,ChartIID) values({0},{1},{2},1,{3},{4},{5},{6},{7})",
								item.IID, item.Subject, item.LastExecuteTime, message.Body, b64, item.UserIID, item.UserEmailIID, item.ChartIID);
						}
					}
				}
				catch (Exception ex)
				{
					FICHostEnvironment.WriteLog("ERROR", "Email Sending", "DoLoadData.SendMail", ex.Message, ex.ToString());
					// Once the mail is out, a failed success log must not make the caller send it again.
					if (!mailSent)
						throw;
				}

				// Recording the send time lets CheckIt block repeats. This runs after a full
				// success and also when only the success log failed.
				lock (syncObject)
				{
					lastExecuteTimes[item.IID] = item.LastExecuteTime;
				}

				result = true;
			}
			catch (Exception ex)
			{
				// Outer catch: a rendering or sending error is logged as a failed row with the
				// full exception, and false is returned so the item is retried.
				dbAccess.ExecSQL("insert into EmailScheduleLog(ScheduleID,ScheduleName,ExecuteTime,Succeed,ErrorMsg,UserIID,UserEmailIID,ChartIID) values({0},{1},{2},0,{3},{4},{5},{6})",
						item.IID, item.Subject, item.LastExecuteTime, ex.ToString(), item.UserIID, item.UserEmailIID, item.ChartIID);
				result = false;
			}
			#endregion

			return result;
		}

		/// <summary>
		/// Builds XPS (attach 1) or PDF (attach 2) bytes with WeltaRelor. It returns null when
		/// export is not allowed or for any other code. The conversion runs on a new
		/// single-threaded-apartment thread while the caller polls a counter every 50 ms, so the
		/// call blocks until that thread ends. A conversion error is logged and leaves null.
		/// </summary>
		private byte[] ResolveAtachment(int attach,
			ChartResultBase chart,
			WeltaRelor weltaRel,
			byte[] imageData,
			bool canExportFile,
			DateTime asOfTime,
			string memo = null)
		{
			int wait;
			byte[] attachment = null;
			if (!canExportFile)
			{
				return attachment;
			}
			if (attach > 0 && attach < 4)
			{
				// chart.TempValue carries the as-of time string to the converter.
				chart.TempValue = asOfTime.ToString("MM/dd/yyyy HH:mm:ss");
				wait = 0;
				var thread = new Thread(new ParameterizedThreadStart((obj) =>
				{
					int at = (int)obj;
					try
					{

						if (at == 1)
						{
							// imageData, when given, is passed to the converter as base64.
							attachment = weltaRel.ConvertToXps(chart, imageData == null ? null : Convert.ToBase64String(imageData), true, memo);
						}
						else if (at == 2)
						{
							attachment = weltaRel.ConvertChartToPdf(chart, imageData == null ? null : Convert.ToBase64String(imageData), true, memo);
						}
					}
					catch (Exception ex)
					{
						var e = ex;
						var msg = string.Empty;
						// Walks down to the innermost exception and joins the text of every level,
						// so the log detail holds the whole chain.
						while (e.InnerException != null)
						{
							msg += e.ToString() + Environment.NewLine;
							e = e.InnerException;
						}
						msg += e.ToString();
						FICHostEnvironment.WriteLog("ERROR",
							"Email Sending",
							"ResolveAtachment - " + (at == 1 ? "XPS" : "PDF"),
							ex.Message,
							msg);
					}
					// Runs after the try/catch, so the counter reaches zero whether or not the
					// conversion threw, and the wait loop is released.
					Interlocked.Decrement(ref wait); return;
				}
				));
				thread.SetApartmentState(ApartmentState.STA);
				// The counter is raised before Start, so the wait loop cannot see zero before the
				// thread has run.
				Interlocked.Increment(ref wait);
				thread.Start(attach);
				while (wait > 0)
				{
					Thread.Sleep(50);
				}
			}
			return attachment;
		}

		private string GetWrappedPivot(string val, string allString)
		{
			if (val == null)
				return "( Null )";
			if (val.Length == 0)
				return "( Blank )";
			if (val == "@all" || string.Equals("VALRITRA_FIC_CHARTS_COMMONCHART_A007", val, StringComparison.OrdinalIgnoreCase))
				return allString;
			return val;
		}

		/// <summary>
		/// When def is set, each value that DateTime.TryParse accepts is rewritten as M/dd/yyyy,
		/// e.g. "2024-03-05" → 3/05/2024; other values pass through. Without def, the input
		/// sequence is returned as is.
		/// </summary>
		private IEnumerable<string> GetWrappedFormat(IEnumerable<string> vs, bool def)
		{
			if (!def)
				return vs;
			List<string> ret = new List<string>();
			foreach (var v in vs)
			{
				DateTime dt;
				if (DateTime.TryParse(v, out dt))
				{
					ret.Add(dt.ToString("M/dd/yyyy"));
				}
				else
				{
					ret.Add(v);
				}
			}
			return ret;
		}


		/// <summary>
		/// Appends the grid as an HTML table. Alert grids get three fixed columns (pin star, create
		/// time, message) found by field name. Other grids get a header and a cell for each visible
		/// regular column, are optionally sorted by the column marked with Sort, and end with a
		/// grey total row.
		/// </summary>
		private void SendGrid(EmailScheduleItem item, StringBuilder html, GridResult grid, ScheduleColumn[] cols, string title,
			string pincolumn = "", string contentcolumn = "", string createcolumn = "")
		{
			int sortIndex;
			bool isMessage = ChartClassDefines.AlertIID.Equals(grid.ClassIID, StringComparison.OrdinalIgnoreCase);

			// prepare an html table
			if (!string.IsNullOrEmpty(title))
			{
				html.AppendFormat("<p><div style='text-align: center;'>{0}</div>", HttpUtility.HtmlEncode(title));
				html.Append("<table class=\"grid\"><thead><tr style=\"background-color: #eee\">");
			}
			else
			{
				html.Append("<p><br/><table class=\"grid\"><thead><tr style=\"background-color: #eee\">");
			}
			// Default indices of the create-time, content and show-state cells. Each is replaced
			// by the index of the column whose FieldName matches.
			int ctime = 3;
			int ihtml = 2;
			int show = 6;
			if (isMessage)
			{
				html.AppendFormat("<th style=\"width:80px; text-align:center\">{0}</th>", pincolumn);
				html.AppendFormat("<th>{0}</th><th style=\"min-width:260px;\">{1}</th>", createcolumn, contentcolumn);

				foreach (var column in grid.Columns)
				{
					if ("MessageContent".Equals(column.FieldName, StringComparison.OrdinalIgnoreCase))
					{
						// Records the column's position in grid.Columns, which is also its index
						// in each row's Values.
						ihtml = Array.IndexOf(grid.Columns, column);
						continue;
					}
					if ("CreateTime".Equals(column.FieldName, StringComparison.OrdinalIgnoreCase))
					{
						ctime = Array.IndexOf(grid.Columns, column);
						continue;
					}
					if ("ShowState".Equals(column.FieldName, StringComparison.OrdinalIgnoreCase))
					{
						show = Array.IndexOf(grid.Columns, column);
						continue;
					}
				}
			}
			else
			{
				#region Normal Table
				// The last visible column with Sort > 0 decides the order: Sort 2 sorts
				// descending, any other positive value ascending. sortIndex is a position in cols,
				// and that entry's Key selects the cell to compare.
				sortIndex = -1;
				int ss = 0;
				int k = 0;
				foreach (ScheduleColumn w in cols)
				{
					if (w.Visible && w.EColumn == null)
					{
						if (w.Sort > 0)
						{
							sortIndex = Array.IndexOf(cols, w);
							ss = w.Sort;
						}
						k++;
						html.AppendFormat("<th style=\"width: {0}px;", w.Width);
						if (w.Column != null)
						{
							if (w.Column.Alignment == ColumnHorizontalAlignment.Center)
							{
								html.Append("text-align: center");
							}
							else if (w.Column.Alignment == ColumnHorizontalAlignment.Right)
							{
								html.Append("text-align: right");
							}
						}
						html.AppendFormat("\">{0}</th>", HttpUtility.HtmlEncode(w.Caption));
					}
				}

				if (sortIndex >= 0)
				{

					if (ss == 2)
					{
						try
						{
							// Converts values by the column's DBDataType, so numbers and dates
							// order by value rather than text. If the comparison throws, the error
							// is logged and the rows keep their original order.
							grid.Rows = grid.Rows
								.OrderByDescending(o => ConvertValue(o.Values[cols[sortIndex].Key].Value, cols[sortIndex].Column.DBDataType))
								.ToArray();
						}
						catch (Exception ex)
						{
							FICHostEnvironment.WriteLogAsyc("Error", "FIC", "GridSortDesc", ex.Message, ex.ToString());
						}
					}
					else
					{
						try
						{
							grid.Rows = grid.Rows
								.OrderBy(o => ConvertValue(o.Values[cols[sortIndex].Key].Value, cols[sortIndex].Column.DBDataType))
								.ToArray();
						}
						catch (Exception ex)
						{
							FICHostEnvironment.WriteLogAsyc("Error", "FIC", "GridSortAsc", ex.Message, ex.ToString());
						}
					}
				}
				#endregion
			}

			html.Append("</thead><tbody>");
			foreach (ChartGridRow row in grid.Rows)
			{
				html.Append("<tr>");
				if (isMessage)
				{
					// Shows a star when the show-state cell's display value is "1". The content
					// cell is written without encoding, so its markup is rendered as HTML.
					html.AppendFormat("<td style=\"text-align:center\">{0}</td>",
						row.Values[show]?.DisplayValue == "1" ? "★" : "");
					html.AppendFormat("<td>{0}</td>", HttpUtility.HtmlEncode(row.Values[ctime]?.DisplayValue));
					html.AppendFormat("<td>{0}</td>", row.Values[ihtml]?.DisplayValue);
				}
				else
				{
					// Each visible regular column becomes a cell. Its style comes from alignment,
					// a grey background for total columns or else the column back color, and the
					// cell's own text color.
					foreach (ScheduleColumn w in cols)
					{
						if (w.Visible && w.EColumn == null)
						{
							html.Append("<td");
							string style = "";

							if (w.Column != null)
							{
								if (w.Column.Alignment == ColumnHorizontalAlignment.Center)
								{
									style += "text-align: center;";
								}
								else if (w.Column.Alignment == ColumnHorizontalAlignment.Right)
								{
									style += "text-align: right;";
								}

								if (w.Column.TotalColumn)
								{
									style += "background-color: #eee;";
								}
								else if (!string.IsNullOrWhiteSpace(w.Column.ColumnBackColor))
								{
									style += "background-color: " + HttpUtility.HtmlAttributeEncode(w.Column.ColumnBackColor) + ";";
								}

								var cell = row.Values[w.Key];
								if (cell != null && !string.IsNullOrEmpty(cell.Color))
								{
									style += "color: " + HttpUtility.HtmlAttributeEncode(cell.Color);
								}

								if (!string.IsNullOrEmpty(style))
								{
									html.AppendFormat(" style=\"{0}\"", style);
								}

								html.AppendFormat(">{0}</td>", cell == null ? string.Empty : HttpUtility.HtmlEncode(cell.DisplayValue));
							}
							else if (w.EColumn != null)
							{
								style += "color: gray; text-decoration: underline";

								html.AppendFormat(" style=\"{0}\"", style);
								html.AppendFormat(">{0}</td>", HttpUtility.HtmlEncode(w.EColumn.ColumnTitle));
							}
							else
							{
								html.Append("></td>");
							}
						}
					}
				}
				html.Append("</tr>");
			}

			// The total row gives every visible entry a cell; entries without a Column object get
			// an empty one.
			if (grid.TotalRow != null)
			{
				html.Append("<tr style=\"background-color: #eee\">");
				var t = grid.TotalRow;
				foreach (ScheduleColumn w in cols)
				{
					if (w.Visible)
					{
						html.Append("<td");
						string style = "";

						if (w.Column != null)
						{
							if (w.Column.Alignment == ColumnHorizontalAlignment.Center)
							{
								style += "text-align: center;";
							}
							else if (w.Column.Alignment == ColumnHorizontalAlignment.Right)
							{
								style += "text-align: right;";
							}

							var cell = t.Values[w.Key];
							if (cell != null && !string.IsNullOrEmpty(cell.Color))
							{
								style += " color: " + HttpUtility.HtmlAttributeEncode(cell.Color);
							}

							if (!string.IsNullOrEmpty(style))
							{
								html.AppendFormat(" style=\"{0}\"", style);
							}
							html.AppendFormat(">{0}</td>", cell == null ? string.Empty : HttpUtility.HtmlEncode(cell.DisplayValue));
						}
						else
						{
							html.Append("></td>");
						}
					}
				}
				html.Append("</tr>");
			}
			html.Append("</tbody></table></p>");
		}

		/// <summary>
		/// Turns a raw cell value into a comparable object for sorting. For None, String and any
		/// other type, null becomes an empty string, so ordering does not meet nulls there.
		/// </summary>
		private object ConvertValue(object o, DBDataType dataType)
		{
			switch (dataType)
			{
				case DBDataType.Boolean:
					return FICUtility.ConvertToBoolean(o);
				case DBDataType.DateTime:
					return FICUtility.ConvertToDateTime(o);
				case DBDataType.Double:
					return FICUtility.ConvertToDouble(o);
				case DBDataType.None:
					return o ?? "";
				case DBDataType.Integer:
					return FICUtility.ConvertToInt(o);
				case DBDataType.String:
					return o ?? "";
				default:
					return o ?? "";
			}
		}

		/// <summary>
		/// Adds the stream as a linked resource whose ContentId matches a cid: reference in the
		/// HTML. The stream is read when the mail is sent, so the caller keeps it open until then.
		/// </summary>
		private void AppendImage(AlternateView view, Stream stream, string id, string mediaType = "image/jpeg")
		{
			LinkedResource img1 = new LinkedResource(stream, mediaType);
			img1.ContentId = id;
			view.LinkedResources.Add(img1);
		}

		/// <summary>
		/// Adds the footer with the cid:powered image and closes the body and html tags. It is
		/// appended only when the body is sent.
		/// </summary>
		private void AppendBottom(StringBuilder html)
		{
			html.Append(@"<br/><table class=""scorecard"" style=""width:100%;background-color:#ccc;font-size:0.8em""><tr style=""height:30px""><td>&nbsp;</td>");
			html.Append(@"<td style=""width:100px;text-align:right;vertical-align:middle""><span class=""powered"">Powered By</span></td>");
			html.Append(@"<td style=""width:160px;vertical-align:middle""><img class=""logo"" src=""cid:powered"" /></td>");
			html.Append(@"</tr></table></body></html>");
		}

		#region Scorecard implements
		/// <summary>
		/// Converts stored colors into CSS. Empty → defaultColor; strings containing rgba pass
		/// unchanged; anything not starting with # → defaultColor. #AARRGGBB becomes rgba with
		/// alpha/255 rounded to two decimals, e.g. #80FF0000 → rgba(255,0,0,0.5). Other # forms are
		/// returned as they are.
		/// </summary>
		private string GetColorFromString(string color, string defaultColor = null)
		{
			if (string.IsNullOrEmpty(color))
				return defaultColor;
			if (color.ToLower().IndexOf("rgba") >= 0)
				return color;
			else
			{
				if (color.Length == 0 || color[0] != '#')
					return defaultColor;
				color = color.Substring(1);
				if (color.Length == 8)
				{
					double alpha = (double)int.Parse(color.Substring(0, 2), System.Globalization.NumberStyles.HexNumber) / 255;
					int red = int.Parse(color.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
					int green = int.Parse(color.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
					int blue = int.Parse(color.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
					return "rgba(" + red.ToString() + "," + green.ToString() + "," + blue.ToString() + "," + alpha.ToString("0.##") + ")";
				}

				return "#" + color;
			}
		}

		/// <summary>
		/// Parses a comma list into left (X), top (Y), right (Width) and bottom (Height). Four
		/// values map in order. Two values are horizontal then vertical, e.g. "1,2" → left 1, top
		/// 2, right 1, bottom 2. Any other count applies the first value to all sides. Values that
		/// do not parse leave zeros, meaning no border.
		/// </summary>
		private RectangleF GetBorderWidth(string border)
		{
			RectangleF ret = new RectangleF();
			if (!string.IsNullOrEmpty(border))
			{
				var ps = border.Split(',');
				if (ps.Length == 4)
				{
					float l, t, r, b;
					if (float.TryParse(ps[0], out l) && float.TryParse(ps[1], out t) && float.TryParse(ps[2], out r) && float.TryParse(ps[3], out b))
					{
						ret.X = l;
						ret.Y = t;
						ret.Width = r;
						ret.Height = b;
					}
				}
				else if (ps.Length == 2)
				{
					float h, v;
					if (float.TryParse(ps[0], out h) && float.TryParse(ps[1], out v))
					{
						ret.X = ret.Width = h;
						ret.Y = ret.Height = v;
					}
				}
				else
				{
					float t;
					if (float.TryParse(ps[0], out t))
					{
						ret.Width = ret.Height = ret.X = ret.Y = t;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Renders a free-form scorecard as a fixed-size table. A first pass sums visible column
		/// widths and row heights and converts the colors of visible rows' cells in place. A second
		/// pass writes each visible cell as a td holding two nested divs: one for the style, one
		/// for the underline and vertical alignment.
		/// </summary>
		private void SendScorecard(EmailScheduleItem item, StringBuilder html, ScorecardResult score)
		{
			int tcol = 0;
			int trow = 0;
			if (score.Columns != null)
			{
				for (int i = 0; i < score.Columns.Length; i++)
				{
					FreeChartColumn col = score.Columns[i];
					// Hidden columns (Visible 0) add no width to the table.
					int w = (col.Visible == 0 ? 0 : col.ColumnWidth);
					tcol += w;
				}
			}
			if (score.Rows != null)
			{
				for (int i = 0; i < score.Rows.Length; i++)
				{
					FreeChartRow row = score.Rows[i];
					int h = row.Visible != 0 ? row.RowHeight : 0;
					trow += h;

					if (row.Visible != 0)
					{
						// adjust data for html
						foreach (FreeChartCell cell in row.FCells)
						{
							cell.BackColor = GetColorFromString(cell.BackColor);
							cell.FontColor = GetColorFromString(cell.FontColor);
							cell.BorderColor = GetColorFromString(cell.BorderColor, "#000");
						}
					}
				}
			}
			html.Append("<p><br/><table class=\"scorecard\" style=\"width:" + tcol.ToString() + "px;height:" + trow.ToString() + "px\"><tbody>");
			for (int i = 0; i < score.Rows.Length; i++)
			{
				FreeChartRow row = score.Rows[i];
				if (row.Visible == 1)
				{
					string rows = "<tr>";
					for (int j = 0; j < score.Columns.Length; j++)
					{
						FreeChartColumn col = score.Columns[j];
						if (col.Visible != 1)
							continue;
						// FCells is indexed by column position, so a hidden column's cell is
						// skipped along with it.
						var cell = row.FCells[j];
						string div = "<td style=\"width:" + col.ColumnWidth.ToString() + "px\"";
						// Writes rowspan and colspan only for positive values.
						if (cell.RowSpan > 0)
						{
							div += " rowspan=\"" + cell.RowSpan + "\"";
						}
						if (cell.ColSpan > 0)
						{
							div += " colspan=\"" + cell.ColSpan + "\"";
						}
						div += ">";
						Dictionary<string, string> style = new Dictionary<string, string>();
						// backcolor
						if (!string.IsNullOrEmpty(cell.BackColor))
						{
							style["background-color"] = cell.BackColor;
						}
						// Each border side adds to hh (left plus right) or vv (top plus bottom).
						// These are subtracted from the row height and column width so the inner
						// div fits inside the borders. Example: row 30, top 1, bottom 2 → height
						// 27px.
						RectangleF border = GetBorderWidth(cell.Border);
						float vv = 0, hh = 0;
						if (border.X > 0)
						{
							style["border-left"] = border.X.ToString() + "px solid " + cell.BorderColor;
							hh += border.X;
						}
						if (border.Y > 0)
						{
							style["border-top"] = border.Y.ToString() + "px solid " + cell.BorderColor;
							vv += border.Y;
						}
						if (border.Width > 0)
						{
							style["border-right"] = border.Width.ToString() + "px solid " + cell.BorderColor;
							hh += border.Width;
						}
						if (border.Height > 0)
						{
							style["border-bottom"] = border.Height.ToString() + "px solid " + cell.BorderColor;
							vv += border.Height;
						}
						style["height"] = (row.RowHeight - vv).ToString() + "px";

						// indent
						if (cell.Indent > 0)
						{
							// Indent is four pixels per level, e.g. Indent 3 → 12px.
							style["text-indent"] = (cell.Indent * 4).ToString() + "px";
						}

						string innerDiv = "<div style=\"";
						string content = null;
						string vAlign = null;
						// Top and baseline alignment need no style. Bottom gives bottom, and every
						// other value gives middle, applied through the table-cell line div.
						if (cell.VAlign != VAlignment.TopAlign && cell.VAlign != VAlignment.BaseLine)
						{
							if (cell.VAlign == VAlignment.BottomAlign)
								vAlign = "bottom";
							else
								vAlign = "middle";
						}
						if (cell.HAlign != HAlignment.LeftAlign && cell.HAlign != HAlignment.General)
						{
							style["text-align"] = (cell.HAlign == HAlignment.RightAlign ? "right" : "center");
						}

						// bold / italic / text-color
						if (cell.Bold == 1)
						{
							style["font-weight"] = "bold";
						}

						if (cell.Italic == 1)
						{
							style["font-style"] = "italic";
						}

						if (!string.IsNullOrEmpty(cell.FontColor))
						{
							style["color"] = cell.FontColor;
						}

						if (cell.FontSize > 0)
						{
							style["font-size"] = cell.FontSize.ToString() + "px";
						}

						if (cell.Data != null)
						{
							if (!string.IsNullOrEmpty(cell.Data.Text))
							{
								// Replaces spaces with &nbsp; after encoding, so runs of spaces
								// keep their width.
								content = HttpUtility.HtmlEncode(cell.Data.Text).Replace(" ", "&nbsp;");
							}
						}

						// Attribute-encodes each style value before it goes into the style
						// attribute.
						foreach (var kv in style)
						{
							innerDiv += kv.Key + ":" + HttpUtility.HtmlAttributeEncode(kv.Value) + ";";
						}
						innerDiv += "\">";
						string lineDiv = "<div style=\"";
						// UnderLine 2 draws a 3px double bottom border and makes the line div 5px
						// shorter. Other positive values draw a 1px border and make it 3px
						// shorter. 0 keeps the full inner height.
						if (cell.UnderLine > 0)
						{
							if (cell.UnderLine == 2)
							{
								lineDiv += "border-bottom:3px double rgba(0,0,0,0.5);height:" + (row.RowHeight - vv - 5).ToString() + "px;";
							}
							else
							{
								lineDiv += "border-bottom:1px solid rgba(0,0,0,0.5);height:" + (row.RowHeight - vv - 3).ToString() + "px;";
							}
						}
						else
						{
							lineDiv += "height:" + (row.RowHeight - vv).ToString() + "px;";
						}
						// Vertical alignment needs the line div to act as a table cell with an
						// explicit width: the column width minus the left and right borders.
						if (vAlign != null)
						{
							lineDiv += "width:" + (col.ColumnWidth - hh).ToString() + "px;display:table-cell;vertical-align:" + vAlign;
						}
						// An empty cell gets &nbsp;, so the div still has content inside its set
						// height.
						if (string.IsNullOrEmpty(content))
							content = "&nbsp;";
						lineDiv += "\">" + content + "</div>";
						innerDiv += lineDiv + "</div>";
						div += innerDiv + "</td>";
						rows += div;
					}
					rows += "</tr>";
					html.Append(rows);
				}
			}
			html.Append("</tbody></table></p>");
		}
		#endregion

		/// <summary>
		/// Builds one financial report cell. Normal cells show the value's text. Numeric cells use
		/// optional thousands separators and Digits decimals, multiply percentages by 100 and show
		/// negatives in parentheses. With a Currency, the value cell is nested in a table after the
		/// currency text, and the underline goes on the outer cell.
		/// </summary>
		private HtmlTableCell GetCell(ECellDisplayData cell)
		{
			var ret = new HtmlTableCell();
			var subRet = new HtmlTableCell();

			ret.Style["word-wrap"] = "break-word";
			ret.Style["word-break"] = "keep-all";
			if (cell.Alignment == ECellAlignment.Center)
			{
				ret.Style["text-align"] = "center";
			}
			else if (cell.Alignment == ECellAlignment.Right)
			{
				ret.Style["text-align"] = "right";
				ret.Style["margin-right"] = "4px";
			}

			if (cell.DisplayType == ECellDisplayType.Normal)
			{
				ret.InnerText = cell.Value?.ToString();
			}
			else
			{
				// Examples: Thousands with Digits 2 gives #,##0.00, so -1234.5 → (1,234.50). A
				// percentage 0.125 with Digits 1 and no thousands → 12.5%.
				string format;
				if (cell.Thousands)
				{
					format = "#,##0";
				}
				else
				{
					format = "0";
				}
				if (cell.Digits > 0)
				{
					format += "." + new string('0', cell.Digits);
				}
				try
				{
					// Only float and decimal values convert. Any other type throws on the unboxing
					// cast, and the catch leaves the cell text empty.
					decimal d = cell.Value is float ? (decimal)(float)cell.Value : (decimal)cell.Value;
					if (cell.DisplayType == ECellDisplayType.Percentage)
					{
						d = d * 100;
					}
					string val;
					if (d < 0)
					{
						val = (-d).ToString(format);
					}
					else
					{
						val = d.ToString(format);
					}
					if (cell.DisplayType == ECellDisplayType.Percentage)
					{
						val += "%";
					}
					if (d < 0)
					{
						val = "(" + val + ")";
					}
					else
					{
						// Non-negative values get 1px of right padding; negatives get the closing
						// parenthesis instead.
						ret.Style["padding-right"] = "1px";
					}
					if (string.IsNullOrEmpty(val))
					{
						val = " ";
					}
					ret.InnerText = val;
				}
				catch
				{
				}
			}

			//Bold:
			if (cell.Bold)
			{
				ret.Style["font-weight"] = "bold";
			}

			//ForeColor:
			if (cell.DisplayAsRed)
			{
				ret.Style["color"] = "red";
			}
			else if (cell.FontColor != "#000000")
			{
				// A font color other than exactly #000000 is applied as given.
				ret.Style["color"] = cell.FontColor;
			}

			//UnderLine:
			if (cell.UnderLine == ECellUnderLine.CellUnderLine)
			{
				// A currency cell puts the underline on the outer cell, so it spans both the
				// symbol and the value.
				if (!string.IsNullOrEmpty(cell.Currency))
				{
					subRet.Style["border-bottom"] = "1px solid black";
				}
				else
				{
					ret.Style["border-bottom"] = "1px solid black";
				}
			}
			else if (cell.UnderLine == ECellUnderLine.TotalUnderLine)
			{
				if (!string.IsNullOrEmpty(cell.Currency))
				{
					subRet.Style["border-bottom"] = "3px double black";
				}
				else
				{
					ret.Style["border-bottom"] = "3px double black";
				}
			}

			//Indent:
			if (cell.Indent > 0)
			{
				ret.Style["padding-left"] = (cell.Indent * 4).ToString() + "px";
			}

			//Currency:
			if (!string.IsNullOrEmpty(cell.Currency))
			{
				var curTable = new HtmlTable();
				curTable.Style["width"] = "100%";
				curTable.Style["border-spacing"] = "0px";
				var curTr = new HtmlTableRow();

				//currency cell
				var curTd = new HtmlTableCell();
				curTd.InnerText = cell.Currency;
				curTr.Cells.Add(curTd);

				//value cell
				curTr.Cells.Add(ret);

				curTable.Rows.Add(curTr);
				subRet.Controls.Add(curTable);

				return subRet;
			}
			else
			{
				return ret;
			}
		}

		/// <summary>
		/// Renders a financial report result into the body through HTML server controls. A report
		/// with an error message shows only that message. Otherwise there is a title block, a table
		/// whose hidden first row sets minimum column widths, the data rows and an optional footer.
		/// The control tree is rendered to a string and appended.
		/// </summary>
		private void SendFifrsChart(EmailScheduleItem item, StringBuilder html, FrptChartDataResult fifrs)
		{
			html.Append("<p><br/>");
			if (fifrs.FrptData != null && fifrs.FrptData.FIFRSData != null)
			{
				var report = (EReportDisplayData)fifrs.FrptData.FIFRSData;
				if (!string.IsNullOrEmpty(report.ErrorMessage))
				{
					html.AppendFormat("<div style=\"color:red;margin-top:25px\">{0}</div>", HttpUtility.HtmlEncode(report.ErrorMessage));
				}
				else
				{

					var mainTable = new HtmlTable
					{
						CellSpacing = 0,
						CellPadding = 0,
						Border = 0
					};

					//Table width:
					var tableWidth = 0;

					//ColWidth:
					var headerTr = new HtmlTableRow();
					headerTr.Attributes["class"] = "headertr";
					headerTr.Style["display"] = "none";
					if (report.ColWidths != null)
					{
						for (int i = 0; i < report.ColWidths.Length; i++)
						{
							var cw = report.ColWidths[i];
							// Widths below 20 are raised to 20, and each column adds 5px to the
							// table width. Example: widths 10 and 100 → 25 + 105 = 130px.
							if (cw < 20) cw = 20;
							tableWidth += (cw + 5);

							var headerTd = new HtmlTableCell();
							headerTd.Style["min-width"] = cw.ToString() + "px";
							headerTr.Cells.Add(headerTd);
						}
					}
					mainTable.Style["width"] = tableWidth.ToString() + "px";
					mainTable.Rows.Add(headerTr);

					var titleWrapper = new HtmlGenericControl("div");
					titleWrapper.Style["padding"] = "0 2px 6px 0";
					titleWrapper.Style["margin-left"] = "-2px";

					// ShowTitleType 1 adds the report title above the date line, and 0 adds the
					// report name below it. Other values show only the date and the optional unit
					// line.
					if (fifrs.ShowTitleType == 1)
					{
						var periodTitle = new HtmlGenericControl("div");
						periodTitle.Style["text-align"] = "center";
						periodTitle.Style["font-weight"] = "bold";
						periodTitle.Style["width"] = tableWidth.ToString() + "px";

						periodTitle.InnerText = report.Title;

						titleWrapper.Controls.Add(periodTitle);
					}
					var dateTitle = new HtmlGenericControl("div");
					dateTitle.Style["text-align"] = "center";
					dateTitle.Style["width"] = tableWidth.ToString() + "px";

					dateTitle.InnerText = report.DateText;
					titleWrapper.Controls.Add(dateTitle);

					if (fifrs.ShowTitleType == 0)
					{
						var reportNameTitle = new HtmlGenericControl("div");
						reportNameTitle.Style["text-align"] = "center";
						reportNameTitle.Style["width"] = tableWidth.ToString() + "px";

						reportNameTitle.InnerText = report.Name;
						titleWrapper.Controls.Add(reportNameTitle);
					}

					if (!string.IsNullOrEmpty(report.UnitText))
					{
						var unitTitle = new HtmlGenericControl("div");
						unitTitle.Style["text-align"] = "center";
						unitTitle.Style["width"] = tableWidth.ToString() + "px";

						unitTitle.InnerText = report.UnitText;

						titleWrapper.Controls.Add(unitTitle);
					}

					if (report.DisplayRows != null)
					{
						List<ERowDisplayData> list = report.DisplayRows;
						for (int i = 0; i < list.Count; i++)
						{
							var mainTr = new HtmlTableRow();

							bool hasData = false;

							var row = list[i];
							// Page-breaker rows produce no table row at all.
							if (!row.PageBreaker)
							{
								// In combination rows, neighbouring cells with the same value text
								// merge into one centered cell that spans them. Example: A, A, B →
								// one cell with colspan 2, then B. The merged cell takes only the
								// first column's width.
								if (row.Combination)
								{
									if (row.DisplayCells.Count > 0)
									{
										hasData = true;
									}
									// combination row, do not use rect.
									for (int j = 0; j < row.DisplayCells.Count; j++)
									{
										var curCell = row.DisplayCells[j];
										int endIndex = j;
										string value = curCell.Value?.ToString();
										for (int k = j + 1; k < row.DisplayCells.Count; k++)
										{
											var itCell = row.DisplayCells[k];
											if (value != itCell.Value?.ToString())
												break;
											endIndex = k;
										}
										int newColSpan = endIndex + 1 - j;

										var cell = GetCell(curCell);
										if (report.ColWidths != null)
										{
											cell.Width = (report.ColWidths[j] + 5).ToString() + "px";
										}
										//Merge Col:
										if (newColSpan > 1)
										{
											cell.Style["text-align"] = "center";
											cell.ColSpan = newColSpan;
										}
										mainTr.Cells.Add(cell);
										j = endIndex;
									}
								}
								else
								{
									bool showRow = true;
									// When ShowAllZeroData is off, numeric and percentage cells
									// from the second cell on are scanned. A non-zero float or a
									// non-zero decimal stops the scan and keeps the row; every
									// other numeric cell sets allZero. A row is hidden only when
									// it has at least one numeric cell and the scan ends with
									// allZero set.
									if (!fifrs.ShowAllZeroData)
									{
										bool allZero = false;
										for (int j = 1; j < row.DisplayCells.Count; j++)
										{
											var curCell = row.DisplayCells[j];
											if (curCell.DisplayType == ECellDisplayType.Number
												|| curCell.DisplayType == ECellDisplayType.Percentage)
											{
												if (curCell.Value is float)
												{
													if ((float)curCell.Value == 0f)
													{
														allZero = true;
														continue;
													}
													allZero = false;
													break;
												}
												if (curCell.Value is decimal && (decimal)curCell.Value != 0m)
												{
													allZero = false;
													break;
												}
												allZero = true;
											}
										}
										if (allZero)
										{
											showRow = false;
										}
									}

									if (showRow)
									{
										if (row.PageBreaker)
											continue;
										if (row.DisplayCells.Count > 0)
										{
											hasData = true;
										}
										for (int j = 0; j < row.DisplayCells.Count; j++)
										{
											var curCell = row.DisplayCells[j];
											var cell = GetCell(curCell);
											if (report.ColWidths != null)
											{
												cell.Width = (report.ColWidths[j] + 5).ToString() + "px";
											}

											mainTr.Cells.Add(cell);
										}
									}
								}

								// Rows with cells get a fixed 25px height; rows without cells are
								// still added, just without it.
								if (hasData)
								{
									mainTr.Height = "25px";
								}

								mainTable.Rows.Add(mainTr);
							}
						}
					}

					var mainDiv = new HtmlGenericControl("div");
					mainDiv.Style["border-top"] = "1px solid";
					mainDiv.Style["margin"] = "0 3px";

					var contentWrapper = new HtmlGenericControl("div");
					contentWrapper.Style["padding"] = "0 6px 6px 6px";


					contentWrapper.Controls.Add(titleWrapper);
					contentWrapper.Controls.Add(mainTable);

					mainDiv.Controls.Add(contentWrapper);

					if (!string.IsNullOrEmpty(report.BottomText))
					{
						var footerText = report.BottomText;
						// A footer ending in "As of" gets the report's last refresh date appended,
						// read from ticks and formatted as MM/dd/yyyy, with no space added.
						if (footerText.EndsWith("As of"))
						{
							footerText += new DateTime(report.LastRefreshDataDatetime).ToString("MM/dd/yyyy");
						}

						var bottomText = new HtmlGenericControl("div");
						bottomText.Style["padding"] = "6px";
						bottomText.InnerText = footerText;

						mainDiv.Controls.Add(bottomText);
					}
					// Renders the control tree to markup and appends it to the body.
					var srw = new StringWriter();
					mainDiv.RenderControl(new HtmlTextWriter(srw));
					html.Append(srw.ToString());
				}
			}
			html.Append("</p>");
		}

		/// <summary>
		/// Maps a gauge result onto the drawing library's gauge data. GaugeColor comes from its RGB
		/// components or is the empty Color; band colors are parsed from strings; labels come from
		/// display values; segment, minimum and maximum values become doubles. Value.Value is
		/// unboxed as a decimal.
		/// </summary>
		private Zenlanix.Chart.Drawer.GraphChartDrawer GetGaugeDrawer(GaugeResult data)
		{
			Color gColor;
			if (data.GaugeColor != null)
			{
				gColor = Color.FromArgb((int)data.GaugeColor.Red, (int)data.GaugeColor.Green, (int)data.GaugeColor.Blue);
			}
			else
			{
				gColor = new Color();
			}
			Color[] gColors = new Color[data.Colors.Length];
			for (int i = 0; i < gColors.Length; i++)
			{
				// Each band color drops its first character and reads three hex pairs, e.g.
				// "#3366CC" → (51, 102, 204).
				string str = data.Colors[i].Substring(1);
				gColors[i] = Color.FromArgb(int.Parse(str.Substring(0, 2), System.Globalization.NumberStyles.HexNumber), int.Parse(str.Substring(2, 2), System.Globalization.NumberStyles.HexNumber), int.Parse(str.Substring(4, 2), System.Globalization.NumberStyles.HexNumber));
			}

			var drawer = new GaugeChartDrawer();

			var chartData = new GaugeChartData
			{
				Title = data.Title,
				UnitLabel = data.UnitLabel,
				Value = (double)(decimal)data.Value.Value,
				DisplayValue = data.Value.DisplayValue,
				GaugeColor = gColor,
				Colors = gColors,
				Labels = data.Labels.Select(d => d.DisplayValue).ToArray(),
				SegmentValue = data.SegmentValue.Select(d => (double)d).ToArray(),
				MinValue = (double)data.MinValue,
				MaxValue = (double)data.MaxValue
			};

			drawer.Data = chartData;

			return drawer;
		}

		/// <summary>
		/// Groups points into series by SeriesValue. A DataSeries with name, color and shape is
		/// created the first time a value appears, and points keep their input order within their
		/// series. The point lists are attached to their series after the chart data is assembled.
		/// </summary>
		private Zenlanix.Chart.Drawer.GraphChartDrawer GetScatterplotDrawer(ScatterplotResult data)
		{
			var series = new Dictionary<object, DataSeries>();
			var seriesPoints = new Dictionary<DataSeries, List<DataPoint>>();

			for (int i = 0; i < data.Data.Length; i++)
			{
				var cd = data.Data[i];
				DataSeries ds;
				if (!series.TryGetValue(cd.SeriesValue, out ds))
				{

					string color = cd.Color;
					if (!string.IsNullOrEmpty(color)) color = color.Substring(1);
					ds = new DataSeries
					{
						Name = cd.SeriesText,
						Color = string.IsNullOrEmpty(color) ? new Color() :
							Color.FromArgb(int.Parse(color.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
							int.Parse(color.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
							int.Parse(color.Substring(4, 2), System.Globalization.NumberStyles.HexNumber)),
						SeriesShape = (SeriesShape)cd.Shape
					};
					series.Add(cd.SeriesValue, ds);
				}
				List<DataPoint> points;
				if (!seriesPoints.TryGetValue(ds, out points))
				{
					points = new List<DataPoint>();
					seriesPoints.Add(ds, points);
				}
				points.Add(new DataPoint
				{
					X = (double)cd.XValue.Value,
					Name = cd.XValue.DisplayValue,
					Y = (double)cd.YValue.Value,
					DisplayValue = cd.YValue.DisplayValue
				});
			}

			// Each target becomes an axis line with caption, axis type, color, value, dash style
			// and visibility. The color string has its first character dropped and is read as
			// three hex pairs.
			var targets = new DataTarget[data.Target.Length];
			for (int i = 0; i < data.Target.Length; i++)
			{
				var p = data.Target[i];
				string color = p.Color;
				if (!string.IsNullOrEmpty(color)) color = color.Substring(1);
				targets[i] = new DataTarget
				{
					Caption = p.Caption,
					AxisType = (AxisType)p.TargetType,
					Color = string.IsNullOrEmpty(color) ? new Color() :
						Color.FromArgb(int.Parse(color.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
						int.Parse(color.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
						int.Parse(color.Substring(4, 2), System.Globalization.NumberStyles.HexNumber)),
					Value = (double)p.Value,
					DisplayValue = p.DisplayValue,
					DashStyle = (System.Drawing.Drawing2D.DashStyle)p.LineStyle,
					Visible = p.Visible
				};
			}

			var chartData = new ScatterChartData
			{
				Title = data.Title,
				Series = series.Values.ToArray(),
				XAxisFormat = data.XAxisFormat,
				YAxisFormat = data.YAxisFormat,
				YLabel = data.YCaption,
				XLabel = data.XCaption,
				XInclinedValue = (float)data.DisplayXWithInclinedValue,
				Targets = targets,
				LabelInclinedValue = 6
			};

			foreach (var ds in chartData.Series)
			{
				List<DataPoint> points;
				if (seriesPoints.TryGetValue(ds, out points))
				{
					ds.DataPoints = points.ToArray();
				}
			}

			var drawer = new ScatterChartDrawer();
			drawer.Data = chartData;

			return drawer;
		}

		/// <summary>
		/// Chooses a drawer by class id. Gauge and scatter have their own builders. Other
		/// ChartResult kinds become generic series data and go to the line, bar, pie, column-line
		/// or plain column drawer. Any other result type returns null, which DoLoadData logs as not
		/// implemented.
		/// </summary>
		private Zenlanix.Chart.Drawer.GraphChartDrawer GetChartDrawer(ChartResultBase dt)
		{
			var ClassIID = dt.ClassIID.ToUpper();
			if (ClassIID == ChartClassDefines.GaugeIID)
			{
				return GetGaugeDrawer((GaugeResult)dt);
			}
			else if (ClassIID == ChartClassDefines.ScatterPlotIID)
			{
				return GetScatterplotDrawer((ScatterplotResult)dt);
			}
			else if (dt is ChartResult)
			{
				ChartResult cr = (ChartResult)dt;

				// Each series gets its caption and a color read as three hex pairs from the start
				// of its color string. Its type comes from ColumnOrLine (stacked column, column,
				// stacked line, else line), and YAxisType sets the right-axis flag.
				DataSeries[] series = new DataSeries[cr.Series.Length];
				for (int i = 0; i < series.Length; i++)
				{
					string str = cr.Series[i].Color;
					series[i] = new DataSeries
					{
						Name = cr.Series[i].Caption,
						Color = str == null ? new Color() : Color.FromArgb(
							int.Parse(str.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
							int.Parse(str.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
							int.Parse(str.Substring(4, 2), System.Globalization.NumberStyles.HexNumber)),
						SeriesType = cr.Series[i].ColumnOrLine == FigureType.StackedColumn ? SeriesType.StackedColumn :
						(cr.Series[i].ColumnOrLine == FigureType.Column ? SeriesType.Column :
						cr.Series[i].ColumnOrLine == FigureType.StackedLine ? SeriesType.StackedLine : SeriesType.Line),
						IsSecondAxis = ((YAxis)cr.Series[i].YAxisType == YAxis.RightYAxis),
					};
					series[i].DataPoints = new DataPoint[cr.Series[i].Values.Length];

					for (int j = 0; j < series[i].DataPoints.Length; j++)
					{
						double? y;
						object gval = cr.Series[i].Values[j].Value;
						// Takes int, decimal and double values directly and parses anything else
						// as text. Null, DBNull or text that does not parse give a null Y.
						if (gval == null || gval == System.DBNull.Value)
							y = null;
						else if (gval is int)
							y = (int)gval;
						else if (gval is decimal)
							y = (double)(decimal)gval;
						else if (gval is double)
							y = (double)gval;
						else
						{
							double d;
							if (double.TryParse(gval.ToString(), out d))
							{
								y = d;
							}
							else
							{
								y = null;
							}
						}

						// Point names come from the first X value set, so every series lines up
						// with it by index.
						series[i].DataPoints[j] = new DataPoint
						{
							Name = cr.XValues[0].Values[j].DisplayValue,
							Y = y,
							DisplayValue = cr.Series[i].Values[j].DisplayValue,
							Color = ParseColorFromString(cr.Series[i].Values[j].Color),
						};
					}
				}

				// X axis values use int data, or decimal data truncated to int, or else the
				// position. Example: a text label at position 3 gets the value 3.
				XValue[] xValues = new XValue[cr.XValues[0].Values.Length];
				for (int i = 0; i < xValues.Length; i++)
				{
					DisplayData chartGridRow = cr.XValues[0].Values[i];

					int? axisValue;
					if (chartGridRow.Value is int)
						axisValue = (int)chartGridRow.Value;
					else
					{
						if (chartGridRow.Value is decimal)
							axisValue = (int)(decimal)chartGridRow.Value;
						else
							axisValue = i;
					}
					xValues[i] = new XValue
					{
						Value = axisValue,
						Label = chartGridRow.DisplayValue
					};
				}

				string yAxis = null;
				// The last Y pivot's selected caption becomes the Y label. For 2D bar and line
				// charts without one, the first series caption is used; otherwise the chart's Y
				// axis label.
				for (int i = 0; i < dt.Pivots.Length; i++)
				{
					if (dt.Pivots[i].Type == PivotType.Y_Pivot)
					{
						yAxis = dt.Pivots[i].SelectCaption;
					}
				}

				if (yAxis == null && (ClassIID == ChartClassDefines.Bar2DIID || ClassIID == ChartClassDefines.Line2DIID))
				{
					yAxis = cr.Series[0].Caption;
				}

				var data = new Zenlanix.Chart.Drawer.Contracts.ChartData
				{
					Title = dt.Title,
					Series = series,
					Doughnut = dt.Doughnut ? 1 : 0,
					YAxisFormat = cr.YAxisFormat,
					SecondYAxisFormat = cr.SecondYAxisFormat,
					YLabel = yAxis ?? dt.YAxisLable,
					SecondYLabel = dt.SecondYAxisLable,
					ShowLegend = true,
					XLabel = cr.XValues[0].Caption,
					XInclinedValue = (float)dt.DisplayXWithInclinedValue,
					XAxis = xValues,
					DisplayDataPoints = dt.DisplayDataPoints,
					DisplayIndividualValues = dt.DisplayIndividualValues,
				};

				switch (ClassIID)
				{
					case ChartClassDefines.Line2DIID:
					case ChartClassDefines.Line3DIID:
						return new Zenlanix.Chart.Drawer.LineChartDrawer { Data = data };
					case ChartClassDefines.Bar2DIID:
					case ChartClassDefines.Bar3DIID:
						return new Zenlanix.Chart.Drawer.BarChartDrawer { Data = data };
					case ChartClassDefines.PieIID:
						return new Zenlanix.Chart.Drawer.PieChartDrawer { Data = data };
					case ChartClassDefines.ScatterPlotIID:
						return new Zenlanix.Chart.Drawer.ScatterChartDrawer { Data = data };
					case ChartClassDefines.ColumnLineIID:
						return new Zenlanix.Chart.Drawer.ColumnChartDrawer { Data = data, IsColumnLine = true };
					default:
						return new Zenlanix.Chart.Drawer.ColumnChartDrawer { Data = data };
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Accepts only #RRGGBB strings that are not known color names, e.g. "#FF8000" → (255, 128,
		/// 0). Known names such as "Red" and any other form return the empty Color.
		/// </summary>
		private Color ParseColorFromString(string color)
		{
			if (string.IsNullOrEmpty(color))
				return new Color();
			var c = System.Drawing.Color.FromName(color);
			int r, g, b;
			if (!c.IsKnownColor
				&& color != null && color.Length == 7 && color[0] == '#'
				&& int.TryParse(color.Substring(1, 2), System.Globalization.NumberStyles.HexNumber, null, out r)
				&& int.TryParse(color.Substring(3, 2), System.Globalization.NumberStyles.HexNumber, null, out g)
				&& int.TryParse(color.Substring(5, 2), System.Globalization.NumberStyles.HexNumber, null, out b)
				&& r >= 0 && r <= 255 && g >= 0 && g <= 255 && b >= 0 && b <= 255)
			{
				return System.Drawing.Color.FromArgb(r, g, b);
			}

			return new Color();
		}

		#region Provider static

		/// <summary>
		/// Does nothing unless the license enables e-mail subscription. It sets runningFlag before
		/// queuing the scheduler and real-time loops on the thread pool, then starts one DoWork
		/// thread per processor. Each call adds another full set of loops and workers.
		/// </summary>
		public static void StartSend(string connString = null)
		{
			if (FICLicense.EmailSubscribe)
			{
				try
				{
					Provider.runningFlag = true;
					ThreadPool.QueueUserWorkItem(new WaitCallback(Provider.DoStart), connString);
					ThreadPool.QueueUserWorkItem(new WaitCallback(Provider.DoStartRealTime), connString);

					// Run Parallel Threads
					int tCount = Environment.ProcessorCount; // get Processor Count;

					for (int i = 0; i < tCount; i++)
					{
						// These are foreground threads, the Thread default, so they keep running
						// until runningFlag is cleared.
						Thread thread = new Thread(() => DoWork());
						thread.Start();
					}
				}
				catch (Exception ex)
				{
					FICHostEnvironment.WriteLogAsyc("Error", "FIC", "Send EmailSubscribe", ex.Message, ex.ToString());
				}
			}
		}

		/// <summary>
		/// Worker loop. It takes one queued schedule and runs DoLoadData up to three times,
		/// resetting LastExecuteTime before each retry. It then removes the IID from _Queries so
		/// DoStart can queue the schedule again. An exception ends the retries silently. It sleeps
		/// one second after every iteration, whether or not an item was found.
		/// </summary>
		private static void DoWork()
		{
			while (Provider.runningFlag)
			{
				EmailScheduleItem emailItem = null;
				if (_Queues.TryDequeue(out emailItem))
				{
					int trys = 3;
					string val;
					try
					{
						while (!Provider.DoLoadData(emailItem))
						{
							if (trys <= 1)
							{
								break;
							}
							var time = FICHostEnvironment.UtcToCustomerTime(DateTime.UtcNow);
							// do retry.
							emailItem.LastExecuteTime = time;
							trys--;
						}
					}
					catch
					{
					}
					// The IID is removed after success, after the last failed try or after an
					// exception, so the schedule is never left blocked in _Queries.
					val = null;
					_Queries.TryRemove(emailItem.IID, out val);
				}
				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Only clears the flag. Loops stop after their current step and sleep, and items not yet
		/// taken from _Queues stay there.
		/// </summary>
		public static void EndSend()
		{
			Provider.runningFlag = false;
		}
		#endregion
	}
}

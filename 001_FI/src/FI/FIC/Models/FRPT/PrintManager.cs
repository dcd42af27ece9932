/*
 * Imports custom print DLLs and uses them to render reports. On import, the uploaded bytes are
 * loaded as an assembly. Its title and file version are read, and each instantiable type
 * implementing ICustomizedReportPrint becomes a module row. The file and module rows are saved in
 * one transaction. ReportPrintRelation links each report to one module. At print time the report's
 * DLL bytes and class name are looked up, the assembly is loaded once per distinct content, and
 * converted display data is passed to Print. BatchPrintHelper expands department and location
 * selections into "dep@loc" combinations, and GetBatchPrintHtml pairs them by position with
 * caller-supplied calc IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.FRS;
using System.Data;
using FI.FRS.Print;
using System.Web.UI.HtmlControls;
using System.Web;
using System.Linq.Expressions;
using System.Security.Cryptography;


namespace FI.FIC.Models.FRPT
{
	public class PrintManager : ManagerBase
	{
		public string SaveImportPrintDll(Contracts.DataObjects.FRS.PrintModuleInfo importDll, bool overwrite)
		{
			if (importDll == null)
				throw new ArgumentNullException();

			using (FIDbTransaction tran = FrsCalculator.FRPTService.BeginDbTransaction())
			{
				try
				{
					// Must run before SavePrintModuleInfo, because it strips the extension from
					// FileName (the key used by every later query) and fills Modules.
					FillDLLModules(importDll);

					string msg = SavePrintModuleInfo(importDll, tran, overwrite);

					// A message such as "@Overwrite@" is rethrown so the catch rolls the
					// transaction back and returns that same text.
					if (!string.IsNullOrEmpty(msg))
						throw new Exception(msg);

					tran.Commit();
					return null;
				}
				catch (Exception exp)
				{
					tran.Rollback();
					return exp.Message;
				}
				finally
				{
					// The connection is closed after either commit or rollback.
					tran.Connection.Close();
				}
			}
		}

		/// <summary>
		/// Mutates importDll in place, setting Extension, FileName, Description, Version and
		/// Modules from the loaded assembly.
		/// </summary>
		private void FillDLLModules(Contracts.DataObjects.FRS.PrintModuleInfo importDll)
		{
			Assembly reflectionDLL = AppDomain.CurrentDomain.Load(importDll.FileContent);
			
			// Requiring pos > 0 keeps names with no dot or a leading dot whole. For example,
			// "Acme.Print.dll" gives FileName "Acme.Print" and Extension ".dll".
			int pos = importDll.FileName.LastIndexOf('.');
			if (pos > 0)
			{
				importDll.Extension = importDll.FileName.Substring(pos);
				importDll.FileName = importDll.FileName.Substring(0, pos);
			}

			AssemblyTitleAttribute titleAttr = reflectionDLL.GetCustomAttribute<AssemblyTitleAttribute>();
			if (titleAttr != null)
				importDll.Description = titleAttr.Title;

			AssemblyFileVersionAttribute versionAttr = reflectionDLL.GetCustomAttribute<AssemblyFileVersionAttribute>();
			if (versionAttr != null)
				importDll.Version = versionAttr.Version;

			Type[] expTypes = reflectionDLL.GetTypes();
			var modules = new List<Contracts.DataObjects.FRS.PrintModule>();
			foreach (Type type in expTypes)
			{
				// Skips types that CreateInstance cannot build without arguments: interfaces,
				// abstract types, open generics and reference types lacking a public parameterless
				// constructor. Value types always have a default constructor.
				if (type.IsInterface || type.IsAbstract || type.ContainsGenericParameters || (!type.IsValueType && type.GetConstructor(Type.EmptyTypes) == null))
					continue;
				// Each candidate is instantiated once just to read its Description. Types not
				// implementing the interface yield null from the cast and are ignored.
				FI.FRS.Print.ICustomizedReportPrint myObj =
						reflectionDLL.CreateInstance(type.FullName) as FI.FRS.Print.ICustomizedReportPrint;
				if (myObj != null)
				{
					var dataObj = new Contracts.DataObjects.FRS.PrintModule
					{
						RunDLLClassFullName = type.FullName,
						RunDLL = type.Name,
						Description = myObj.Description,
						FileName = importDll.FileName,
						ModuleName = type.Name
					};

					modules.Add(dataObj);
				}

			}

			// An assembly without a single qualifying type is rejected, which rolls back the
			// import in the caller.
			if (modules.Count == 0)
				throw new Exception("@NoModules@");

			importDll.Modules = modules;
		}

		/// <summary>
		/// 保存报表和个性化打印模块的对应关系
		/// </summary>
		/// <param name="list"></param>
		public void SaveReportRealtion(List<Contracts.DataObjects.FRS.ReportPrintRelation> list, string fileName, string moduleName)
		{
			if (list == null)
				throw new ArgumentNullException();

			using (FIDbTransaction trans = FrsCalculator.FRPTService.BeginDbTransaction())
			{
				try
				{
					//删除不要
					FrsCalculator.FRPTService.ExecSQL("delete from ReportPrintRelation where FileName={0} and ModuleName={1}", trans, fileName, moduleName);
					foreach (Contracts.DataObjects.FRS.ReportPrintRelation r in list)
					{
						//删除其它打印模块中的key
						FrsCalculator.FRPTService.ExecSQL("delete from ReportPrintRelation where RptInnerID={0}", trans, r.RptInnerID);
						// Values are inserted by column position in the order RptInnerID,
						// FileName, ModuleName.
						FrsCalculator.FRPTService.ExecSQL("insert into ReportPrintRelation values ({0},{1},{2})", trans, r.RptInnerID, fileName, moduleName);
					}

					trans.Commit();
				}
				catch
				{
					trans.Rollback();
					throw;
				}
				finally
				{
					trans.Connection.Close();
				}
			}
		}
		/// <summary>
		/// 只会执行Insert和delete
		/// </summary>
		/// <param name="list"></param>
		/// <param name="tran"></param>
		private void SavePrintModule(IEnumerable<Contracts.DataObjects.FRS.PrintModule> list, string fileName, FIDbTransaction tran)
		{
			FrsCalculator.FRPTService.ExecSQL("delete from PrintModule where FileName={0}", tran, fileName);

			//未选择任何Module的时候，执行删除
			if (list != null)
			{
				foreach (Contracts.DataObjects.FRS.PrintModule mod in list)
				{
					FrsCalculator.FRPTService.ExecSQL(@"insert into PrintModule(ModuleName,FileName,Description,RunDLL,RunDLLClassFullName) 
                    values({0},{1},{2},{3},{4})", tran, mod.ModuleName, fileName,
							mod.Description, mod.RunDLL, mod.RunDLLClassFullName);
				}
			}

			//需要删除不存在关系
			FrsCalculator.FRPTService.ExecSQL(@"delete from ReportPrintRelation where FileName={0} 
                    and not exists 
                    (select ModuleName from PrintModule 
                    where PrintModule.ModuleName=ReportPrintRelation.ModuleName and PrintModule.FileName={0})", tran, fileName);
		}

		private string SavePrintModuleInfo(Contracts.DataObjects.FRS.PrintModuleInfo importDll, FIDbTransaction tran, bool overwrite)
		{
			if (FrsCalculator.FRPTService.GetRC1Int("select count(*) from PrintModuleInfo where FileName={0}", tran, importDll.FileName) > 0)
			{
				if (!overwrite)
					return "@Overwrite@";

				// UpdateTime comes from the database's UTC clock, not the application server's.
				FrsCalculator.FRPTService.ExecSQL("update PrintModuleInfo set Version={0},Description={1},UpdateTime=getutcdate(),FileContent={2} where FileName={3}", 
					tran, importDll.Version, importDll.Description, importDll.FileContent, importDll.FileName);
			}
			else
			{
				FrsCalculator.FRPTService.ExecSQL(@"insert into PrintModuleInfo (FileName,Extension,Version,Description,UpdateTime,FileContent) 
                        values({0},{1},{2},{3},getutcdate(),{4})", tran, importDll.FileName, importDll.Extension,
						importDll.Version, importDll.Description, importDll.FileContent);
			}
			SavePrintModule(importDll.Modules, importDll.FileName, tran);

			return null;
		}

		/// <summary>
		/// 查询PrintModuleInfo和PrintModule
		/// </summary>
		/// <returns></returns>
		public List<Contracts.DataObjects.FRS.PrintModuleInfo> GetPrintModuleInfoList(string languageCode)
		{
			// FileContent is cleared on every entry so the list carries no DLL bytes. Modules are
			// queried once per file and relations once per module.
			string sql = "select * from PrintModuleInfo";
			var list = FRSDbAccess.GetObjectsBySQL<Contracts.DataObjects.FRS.PrintModuleInfo>(sql).ToList();
			if (list.Count > 0)
			{
				foreach (Contracts.DataObjects.FRS.PrintModuleInfo info in list)
				{
					info.FileContent = null;
					sql = "select * from PrintModule where FileName={0}";
					info.Modules = FRSDbAccess.GetObjectsBySQL<Contracts.DataObjects.FRS.PrintModule>(sql, info.FileName).ToList();
					if (info.Modules != null)
					{
						foreach (var module in info.Modules)
						{
							module.Relations = GetReportPrintRelationList(info.FileName, module.ModuleName, languageCode);
						}
					}
				}
			}

			return list.ToList();
		}

		/// <summary>
		/// 根据DLL和Module查询报表列表
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="moduleName"></param>
		/// <returns></returns>
		private List<Contracts.DataObjects.FRS.ReportPrintRelation> GetReportPrintRelationList(string fileName, 
			string moduleName, string languageCode)
		{
			// The report name falls back in turn from the requested language's resource, to the
			// en-us resource, to the base Tables name. Parameters map as {0} languageCode, {1}
			// fileName, {2} moduleName.
			string sql = @"select r.*,isnull(t1.TableName,isnull(t.TableName, tt.TableName)) as RptName
                            from ReportPrintRelation r 
                            left join Tables tt on tt.InnerID = r.RptInnerID
                            left join Tables_LGRes t on r.RptInnerID = t.RptInnerID and t.LGID='en-us'
                            left join Tables_LGRes t1 on r.RptInnerID = t1.RptInnerID and t1.LGID={0}
                            where r.FileName={1} and r.ModuleName={2} order by RptName";
			return FRSDbAccess.GetObjectsBySQL<Contracts.DataObjects.FRS.ReportPrintRelation>
				(sql, languageCode, fileName, moduleName).ToList();
		}

		/// <summary>
		/// Non-zero when the report has a link to a custom print module. A null ID is queried as an
		/// empty string.
		/// </summary>
		public int GetReportCustomPrintTag(string rptInnerID)
		{
			string sql = "select count(*) from ReportPrintRelation where RptInnerID={0}";

			return FrsCalculator.FRPTService.GetRC1Int(sql, rptInnerID ?? string.Empty);
		}

		/// <summary>
		/// Renders the single report for calcID and hands it to the report's linked print module as
		/// a one-element array. Returns "" when CustomizedReportPrint yields null.
		/// </summary>
		public string GetReportPrintClass(string calcID, int timezoneoffset, string languageCode)
		{
			FrsCalculator.ReportRender reportRender = FrsCalculator.ReportRender.CreateInstance(calcID, languageCode);
			reportRender.TimeZoneOffset = timezoneoffset;
			FI.FRS.Print.ICustomizedReportPrint print = this.CustomizedReportPrint(reportRender.Report.InnerID.ToString());

			// Departments and locations are joined with commas for CreateReportDisplayData, e.g.
			// ["D1","D2"] becomes "D1,D2".
			string deps = GetString(reportRender.Departments);
			string locs = GetString(reportRender.Locations);
			Contracts.DataObjects.FRS.EReportDisplayData _rData = reportRender.CreateReportDisplayData(deps, locs, false);
			var reportPrintData = ConvertToReportPrintData(_rData, reportRender.Report.Footer);

			List<ReportPrintData> list = new List<ReportPrintData>();
			list.Add(reportPrintData);

			string s = "";
			if (print != null)
			{
				s = print.Print(list.ToArray());
			}

			return s;
		}

		/// <summary>
		/// Performs two lookups through the report's relation row: the DLL bytes via its FileName,
		/// and the class name via its ModuleName. Returns null when that class does not implement
		/// ICustomizedReportPrint.
		/// </summary>
		private ICustomizedReportPrint CustomizedReportPrint(string rptID)
		{
			// Single quotes in the ID are doubled because the value is formatted directly into a
			// quoted SQL literal rather than passed as a parameter.
			string sql = string.Format(@"select p.FileContent from PrintModuleInfo p where p.FileName = (
                            select r.FileName from ReportPrintRelation r where r.RptInnerID='{0}')", (rptID ?? string.Empty).Replace("'", "''"));
			byte[] buffer = FrsCalculator.FRPTService.GetRC1Bytes(sql);
			
			sql = @"select p.RunDLLClassFullName from PrintModule p where p.ModuleName = (
                            select r.ModuleName from ReportPrintRelation r where r.RptInnerID={0})";
			string runDLLClassFullName = FrsCalculator.FRPTService.GetRC1String(sql, rptID ?? string.Empty);

			var dll = LoadPrintAssembly(buffer);
			var myObj = dll.CreateInstance(runDLLClassFullName) as FI.FRS.Print.ICustomizedReportPrint;

			return myObj; ;
		}

		/// <summary>
		/// Cache of loaded print assemblies keyed by the Base64 SHA-256 of their bytes. Identical
		/// content is loaded once per process, while a re-uploaded, changed DLL gets a new key and
		/// a fresh load. The cache is static and shared by all PrintManager instances.
		/// </summary>
		private static readonly Dictionary<string, Assembly> loadedPrintAssemblies = new Dictionary<string, Assembly>();

		private static Assembly LoadPrintAssembly(byte[] buffer)
		{
			string key;
			using (SHA256 sha = SHA256.Create())
				key = Convert.ToBase64String(sha.ComputeHash(buffer));
			// Holding the lock across lookup and insert keeps two threads with the same bytes from
			// both loading the assembly.
			lock (loadedPrintAssemblies)
			{
				Assembly asm;
				if (!loadedPrintAssemblies.TryGetValue(key, out asm))
				{
					asm = AppDomain.CurrentDomain.Load(buffer);
					loadedPrintAssemblies[key] = asm;
				}
				return asm;
			}
		}

		/// <summary>
		/// 删除自定义打印对象的DLL
		/// </summary>
		/// <param name="fileName"></param>
		public void DeletePrintModuleInfo(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				throw new ArgumentNullException();

			using (FIDbTransaction trans = FrsCalculator.FRPTService.BeginDbTransaction())
			{
				try
				{
					FrsCalculator.FRPTService.ExecSQL(@"delete from PrintModuleInfo where FileName={0};
                                    delete from PrintModule where FileName={0};
                                    delete from ReportPrintRelation where FileName={0};", trans, fileName);
					trans.Commit();
				}
				catch
				{
					trans.Rollback();
					throw;
				}
				finally
				{
					trans.Connection.Close();
				}
			}
		}

		/// <summary>
		/// Joins with commas by appending "x," per item and trimming the final comma. For example,
		/// ["A","B"] gives "A,B", and an empty list gives "".
		/// </summary>
		private string GetString(List<string> list)
		{
			string s = "";
			if (list.Count > 0)
			{
				foreach (string str in list)
				{
					s = s + string.Format("{0},", str);
				}
				return s.Substring(0, s.Length - 1);
			}
			return s;
		}

		/// <summary>
		/// LastRefreshDataDatetime is treated as a tick count by the DateTime(long) constructor.
		/// </summary>
		private ReportPrintData ConvertToReportPrintData(global::FI.FIC.Contracts.DataObjects.FRS.EReportDisplayData edata, string footer)
		{
			return new ReportPrintData()
			{
				BottomText = edata.BottomText,
				ColWidths = edata.ColWidths,
				DateText = edata.DateText,
				ErrorMessage = edata.ErrorMessage,
				Footer = footer,
				LastRefreshDataDatetime = new DateTime(edata.LastRefreshDataDatetime),
				Name = edata.Name,
				Title = edata.Title,
				UnitText = edata.UnitText,
				DisplayRows = ConvertToRowPrintData(edata.DisplayRows)
			};
		}
		/// <summary>
		/// Rows and their cells are mapped one to one, preserving order.
		/// </summary>
		private List<RowPrintData> ConvertToRowPrintData(List<global::FI.FIC.Contracts.DataObjects.FRS.ERowDisplayData> edata)
		{
			List<RowPrintData> list = new List<RowPrintData>();
			foreach (var e in edata)
			{
				var rpdata =
					new RowPrintData() { Combination = e.Combination, DisplayCells = ConvertToCellPrintData(e.DisplayCells) };
				list.Add(rpdata);
			}
			return list;
		}
		private List<CellPrintData> ConvertToCellPrintData(List<global::FI.FIC.Contracts.DataObjects.FRS.ECellDisplayData> edata)
		{
			List<CellPrintData> list = new List<CellPrintData>();

			foreach (var e in edata)
			{
				var cpdata = new CellPrintData()
				{
					Alignment = this.ConvertToCellAlignment(e.Alignment),
					Bold = e.Bold,
					COL_ADL_Department = e.COL_ADL_Department,
					COL_ADL_DepartmentName = e.COL_ADL_DepartmentName,
					COL_ADL_DepartmentType = e.COL_ADL_DepartmentType,
					COL_ADL_Location = e.COL_ADL_Location,
					COL_ADL_LocationName = e.COL_ADL_LocationName,
					Currency = e.Currency,
					Digits = e.Digits,
					DisplayType = ConvertToCellPrintType(e.DisplayType),
					Indent = e.Indent,
					ROW_ADL_Department = e.ROW_ADL_Department,
					ROW_ADL_DepartmentName = e.ROW_ADL_DepartmentName,
					ROW_ADL_DepartmentType = e.ROW_ADL_DepartmentType,
					ROW_ADL_Location = e.ROW_ADL_Location,
					ROW_ADL_LocationName = e.ROW_ADL_LocationName,
					Thousands = e.Thousands,
					UnderLine = this.ConvertToCellUnderLine(e.UnderLine),
					Value = e.Value
				};
				list.Add(cpdata);
			}
			return list;
		}
		/// <summary>
		/// Unrecognized alignments fall back to Left.
		/// </summary>
		private CellAlignment ConvertToCellAlignment(global::FI.FIC.Contracts.DataObjects.FRS.ECellAlignment e)
		{
			CellAlignment result;
			switch (e)
			{
				case global::FI.FIC.Contracts.DataObjects.FRS.ECellAlignment.Left:
					result = CellAlignment.Left;
					break;
				case global::FI.FIC.Contracts.DataObjects.FRS.ECellAlignment.Right:
					result = CellAlignment.Right;
					break;
				case global::FI.FIC.Contracts.DataObjects.FRS.ECellAlignment.Center:
					result = CellAlignment.Center;
					break;
				default:
					result = CellAlignment.Left;
					break;
			}
			return result;
		}
		/// <summary>
		/// Only Number maps to Number. String, Map and any other type print as Description.
		/// </summary>
		private CellPrintType ConvertToCellPrintType(global::FI.FIC.Contracts.DataObjects.FRS.ECellDisplayType t)
		{
			CellPrintType result;
			switch (t)
			{
				case global::FI.FIC.Contracts.DataObjects.FRS.ECellDisplayType.String:
					result = CellPrintType.Description;
					break;
				case global::FI.FIC.Contracts.DataObjects.FRS.ECellDisplayType.Number:
					result = CellPrintType.Number;
					break;
				case global::FI.FIC.Contracts.DataObjects.FRS.ECellDisplayType.Map:
					result = CellPrintType.Description;
					break;
				default:
					result = CellPrintType.Description;
					break;
			}
			return result;
		}
		/// <summary>
		/// UpLine maps to Single and DoubleLine to Double. Any other value gives None.
		/// </summary>
		private CellUnderLine ConvertToCellUnderLine(global::FI.FIC.Contracts.DataObjects.FRS.ECellUnderLine e)
		{
			CellUnderLine result;
			switch (e)
			{
				case global::FI.FIC.Contracts.DataObjects.FRS.ECellUnderLine.None:
					result = CellUnderLine.None;
					break;
				case global::FI.FIC.Contracts.DataObjects.FRS.ECellUnderLine.UpLine:
					result = CellUnderLine.Single;
					break;
				case global::FI.FIC.Contracts.DataObjects.FRS.ECellUnderLine.DoubleLine:
					result = CellUnderLine.Double;
					break;
				default:
					result = CellUnderLine.None;
					break;
			}
			return result;
		}

		/// <summary>
		/// Returns one "deps@locs" string per combination, the requested one first. The array
		/// length is the number of reports a batch print will produce.
		/// </summary>
		public string[] GetPrintCount(int batchType, string deps, string locs, string userID, string rptId)
		{
			BatchPrintHelper helper = new BatchPrintHelper(batchType);
			helper.CreateBatchPrintPath(userID, deps, locs, rptId);
			List<string> files = new List<string>();
			foreach (KeyValuePair<string, string> kv in helper.Dic)
			{
				files.Add(kv.Value);
			}
			return files.ToArray();
		}

		/// <summary>
		/// Pairs the i-th entry of helper.Dic with listCalcID[i]. Callers must therefore pass IDs
		/// built from the same user, report, selection and batchType in the same order, e.g. from
		/// GetPrintCount. Fewer IDs than combinations throws.
		/// </summary>
		public string GetBatchPrintHtml(List<string> listCalcID, CellParamData param, int timezoneoffset, int batchType, string languageCode)
		{
			string str = "";
			List<ReportPrintData> list = new List<ReportPrintData>();

			BatchPrintHelper helper = new BatchPrintHelper(batchType);
			helper.CreateBatchPrintPath(param.UserID, param.Department, param.Location, param.RptID.ToString());
			int i = 0;
			string emptyGuid = Guid.Empty.ToString();
			foreach (KeyValuePair<string, string> kv in helper.Dic)
			{
				string val = listCalcID[i++];
				// An empty-Guid calc ID marks a combination to skip, so it contributes no page.
				if (val != emptyGuid)
				{
					FrsCalculator.ReportRender reportRender = FrsCalculator.ReportRender.CreateInstance(val, languageCode);
					reportRender.TimeZoneOffset = timezoneoffset;
					// Each value has the form "deps@locs". For example, "D1,D2@L1" gives
					// Departments [D1,D2] and Locations [L1], replacing what the render held.
					string[] arr = kv.Value.Split(new char[] { '@' });
					reportRender.Departments.Clear();
					reportRender.Locations.Clear();
					string[] strs = arr[0].Split(new char[] { ',' });
					reportRender.Departments.AddRange(strs);
					strs = arr[1].Split(new char[] { ',' });
					reportRender.Locations.AddRange(strs);

					var _rData = reportRender.CreateReportDisplayData(arr[0], arr[1], false);
					FI.FRS.Print.ReportPrintData reportData = ConvertToReportPrintData(_rData, reportRender.Report.Footer);
					list.Add(reportData);
				}
			}

			// All collected reports go to the module linked to param.RptID in a single Print call.
			ICustomizedReportPrint print = CustomizedReportPrint(param.RptID);
			if (print != null)
			{
				str = print.Print(list.ToArray());
			}

			return str;
		}

		/// <summary>
		/// Renders the report's table for the requested period and filters. The string s is a
		/// per-row visibility mask applied to the resulting rows.
		/// </summary>
		public List<HtmlTable> GetDefaultBatchPrintTable(CellParamData param, int timezoneoffset, int batchType, string languageCode, string s)
		{
			var list = new List<HtmlTable>();

			FICUserInfo userInfo = UserManager.GetHostUserByID(param.UserID);
			FrsCalculator.ReportRender reportRender = FrsCalculator.ReportRender.CreateInstance(param.RptID, userInfo, languageCode, true);
			// A null render is reported with the localized "VP020" resource text.
			if (reportRender == null)
				throw new ArgumentException(FrsCalculator.FRPTLanguage.GetResource(languageCode, "VP020"));
			reportRender.FromYear = param.FromYear;
			reportRender.FromMonth = param.FromMonth;
			reportRender.ToYear = param.ToYear;
			reportRender.ToMonth = param.ToMonth;
			reportRender.TimeZoneOffset = timezoneoffset;
			reportRender.IsDisplayPermissions = param.IsDisplayPermissions;

			reportRender.Departments.Clear();
			reportRender.Locations.Clear();
			if (!string.IsNullOrEmpty(param.Department))
			{
				string[] strs = param.Department.Split(new char[] { ',' });
				reportRender.Departments.AddRange(strs);
			}
			if (!string.IsNullOrEmpty(param.Location))
			{
				string[] strs = param.Location.Split(new char[] { ',' });
				reportRender.Locations.AddRange(strs);
			}
			reportRender.CalcReport();
			var htmlTable = reportRender.CreateTableStructure(false);
			// The mask applies only when its length equals the row count. Each iteration drops the
			// first character, so s[0] is always the current row's flag, and '0' hides that row.
			// For example, s="101" with three rows hides the second row.
			int len = s == null ? 0 : s.Length;
			int len2 = htmlTable.Rows.Count;
			bool consistent = len == len2;
			foreach (HtmlTableRow row in htmlTable.Rows)
			{
				if (consistent && !string.IsNullOrEmpty(s) && s[0] == '0')
				{
					row.Style.Add("visibility", "hidden");
					row.Style.Add("display", "none");
				}
				// The first cell of any row carrying an "LV" attribute is hidden, whether or not a
				// mask is given.
				if (row.Cells.Count > 0 && row.Cells[0].Attributes["LV"] != null)
				{
					row.Cells[0].Style.Add("visibility", "hidden");
					row.Cells[0].Style.Add("display", "none");
				}
				if (s != null && s != string.Empty)
				{
					s = s.Substring(1);
				}
			}
			list.Add(htmlTable);
			 
			return list;
		}
	}

	/// <summary>
	/// Expands a department and location selection into the distinct combinations a batch print
	/// will render, according to the batch type.
	/// </summary>
	public class BatchPrintHelper
	{

		/// <summary>
		/// Tree tables and expanded ID lists filled by GetDepartments and GetLocations. They are
		/// valid only after those run inside CreateBatchPrintPath.
		/// </summary>
		DataTable dtDep, dtLoc;

		List<string> listDep;
		List<string> listLoc;
		readonly BatchPrintType bpType;
		/// <summary>
		/// The empty string stands for "all". It is also the first item of an expanded "all" list.
		/// </summary>
		const string ALL = "";
		/// <summary>
		/// Key and value are the same "dep@loc" string. Insertion order defines the positions
		/// GetBatchPrintHtml relies on.
		/// </summary>
		public Dictionary<string, string> Dic { get; set; }

		public BatchPrintHelper(int type)
		{
			this.bpType = (BatchPrintType)type;
		}

		public void CreateBatchPrintPath(string userID, string deps, string locs, string rptId)
		{
			//返回ID合集
			FI.FIC.FrsCalculator.FrsACL acl = new FI.FIC.FrsCalculator.FrsACL(userID, rptId);
			//最少需要这两个参数
			string key = string.Format("{0}@{1}", deps, locs);
			// Dic is reset on every call so one helper can be reused.
			if (this.Dic == null)
				this.Dic = new Dictionary<string, string>();
			else
				this.Dic.Clear();

			// The requested combination is always the first entry, even when the batch type adds
			// nothing.
			Dic.Add(key, key);
			// ALL gives the cross product of expanded departments and locations. DEPARTMENT pairs
			// each expanded department with the original locs, and LOCATION pairs each expanded
			// location with the original deps. Any other type yields only the requested key.
			switch (this.bpType)
			{
				case BatchPrintType.ALL:
					GetDepartments(deps, acl, rptId);
					GetLocations(locs, acl, rptId);

					foreach (string dep in listDep)
					{
						foreach (string loc in listLoc)
						{
							key = string.Format("{0}@{1}", dep, loc);
							// ContainsKey prevents a duplicate-key exception when an expansion
							// repeats an existing combination, such as the requested one.
							if (!Dic.ContainsKey(key))
								Dic.Add(key, key);
						}
					}

					break;
				case BatchPrintType.DEPARTMENT:
					GetDepartments(deps, acl, rptId);
					foreach (string dep in listDep)
					{
						key = string.Format("{0}@{1}", dep, locs);
						if (!Dic.ContainsKey(key))
							Dic.Add(key, key);
					}
					break;
				case BatchPrintType.LOCATION:
					GetLocations(locs, acl, rptId);
					foreach (string loc in listLoc)
					{
						key = string.Format("{0}@{1}", deps, loc);
						if (!Dic.ContainsKey(key))
							Dic.Add(key, key);
					}
					break;
			}
		}
		/// <summary>
		/// With null or "" it selects "" plus every ID in the location tree. Otherwise it starts
		/// from the listed IDs and appends children found by PID. Because locs2 grows during the
		/// loop, descendants at every depth are reached breadth-first.
		/// </summary>
		void GetLocations(string locs, FI.FIC.FrsCalculator.FrsACL acl, string rptId)
		{
			dtLoc = acl.GetLocationsTreeData(ALL, rptId);
			listLoc = new List<string>();
			if (locs == null || locs.Equals(ALL, StringComparison.OrdinalIgnoreCase))
			{
				listLoc.Add(ALL);
				foreach (DataRow dr in dtLoc.Rows)
				{
					listLoc.Add(dr["ID"].ToString());
				}
			}
			else
			{
				string[] arr = locs.Split(new char[] { ',' });
				List<string> locs2 = new List<string>();
				locs2.AddRange(arr);
				for (int i = 0; i < locs2.Count; i++)
				{
					string s = locs2[i];
					if (!listLoc.Exists(t => t.Equals(s, StringComparison.OrdinalIgnoreCase)))
					{
						listLoc.Add(s);
					}
					// Quotes are doubled to fit the DataTable filter expression syntax.
					DataRow[] drs = dtLoc.Select(string.Format("PID='{0}'", s.Replace("'", "''")));
					if (drs.Length > 0)
					{
						foreach (DataRow dr1 in drs)
						{
							s = dr1["ID"].ToString();
							locs2.Add(s);
							// Child IDs are appended without a duplicate check.
							// CreateBatchPrintPath's ContainsKey removes any repeats later.
							listLoc.Add(s);
						}
					}
				}
			}
		}
		/// <summary>
		/// Same expansion as GetLocations, applied to the department tree.
		/// </summary>
		void GetDepartments(string deps, FI.FIC.FrsCalculator.FrsACL acl, string rptId)
		{
			dtDep = acl.GetDepartmentsTreeData(ALL, rptId);
			listDep = new List<string>();
			if (deps == null || deps.Equals(ALL, StringComparison.OrdinalIgnoreCase))
			{
				listDep.Add(ALL);
				foreach (DataRow dr in dtDep.Rows)
				{
					listDep.Add(dr["ID"].ToString());
				}
			}
			else
			{
				string[] arr = deps.Split(new char[] { ',' });
				List<string> deps2 = new List<string>();
				deps2.AddRange(arr);
				for (int i = 0; i < deps2.Count; i++)
				{
					string s = deps2[i];
					if (!listDep.Exists(t => t.Equals(s, StringComparison.OrdinalIgnoreCase)))
					{
						listDep.Add(s);
					}
					DataRow[] drs = dtDep.Select(string.Format("PID='{0}'", s.Replace("'", "''")));
					if (drs.Length > 0)
					{
						foreach (DataRow dr1 in drs)
						{
							s = dr1["ID"].ToString();
							deps2.Add(s);
							listDep.Add(s);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Column-level department and location lookups that ignore the column and use the row's
	/// filter. The result is "" when the row is missing or the filter equals SpecialNodeID.
	/// </summary>
	public class RegularReportInfo : Report
	{
		public override string GetDepartmentColumnDepartmentID(int rowid, int colid)
		{
			ReportRow rowinfo = this.GetRow(rowid);
			if (rowinfo == null)
				return "";

			if (rowinfo.DepartmentFilter == SpecialNodeID)
				return "";

			return rowinfo.DepartmentFilter;
		}

		public override string GetLocationColumnLocationID(int rowid, int colid)
		{
			ReportRow rowinfo = this.GetRow(rowid);
			if (rowinfo == null)
				return "";

			if (rowinfo.BranchFilter == SpecialNodeID)
				return "";

			return rowinfo.BranchFilter;
		}
	}

	/// <summary>
	/// Serializable holder for one language's report texts, keyed by LGID.
	/// </summary>
	[Serializable]
	public class ReportRes
	{
		public string LGID
		{
			get;
			set;
		}
		public string TableName
		{
			get;
			set;
		}
		public string Title
		{
			get;
			set;
		}
		public string SubTitle
		{
			get;
			set;
		}
		public string Comments
		{
			get;
			set;
		}
		public string Footer
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Serializable property bag describing a row or column extension. It has no behavior of its
	/// own.
	/// </summary>
	[Serializable]
	public class RowColExtension
	{
		public Guid InnerID { get; set; }
		public string Name { get; set; }
		public int Mode { get; set; }
		public int Type { get; set; }
		public string Item { get; set; }
		public int Level { get; set; }
		public List<string> Exclude { get; set; }
		public int Sort { get; set; }
		public bool ShowTotal { get; set; }
		public string TotalDescr { get; set; }
		public string TotalLoc { get; set; }
		public bool Additional { get; set; }
	}

}

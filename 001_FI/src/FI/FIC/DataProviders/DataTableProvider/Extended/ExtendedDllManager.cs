using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using FI.FIC.Extention;
using System.Threading;
using System.Xml.Linq;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Zenlanix;
using FI.FIC.Models;

namespace FI.FIC.DataProviders.DataTableProvider.Extended
{
    /// <summary>
    /// Encapsulates the operations on database's data table through a external dll, which provider is located in other project.
    /// </summary>
    public class ExtendedDllManager : ManagerBase
    {
        /// <summary>
        /// The thread which refreshes the loaded dlls.
        /// </summary>
        private static Thread _RefThread;

        /// <summary>
        /// Reference interval, default 3600000 ms 60 minute. 
        /// </summary>
        private const int REF_INTERVAL = 3600000;

        /// <summary>
        /// The table contains all data type providers.
        /// </summary>
        private static readonly List<ExtendedDll> _Dlls =
            new List<ExtendedDll>();

        /// <summary>
        /// A synchronize object.
        /// </summary>
        private static readonly object _Sycobj = new object();

        /// <summary>
        ///  A synchronizing object for the Ref thread
        /// </summary>
        private static readonly object _Sycthread = new object();


        #region private methods


        /// <summary>
        /// Get the installed Dll by the ID from the cursor.
        /// </summary>
        /// <param name="dllid">The ID of the dll.</param>
        /// <returns>An instance of installed dll.</returns>
        private static ExtendedDll GetDll(Guid dllid)
        {
            // Linear scan over the cached list; it returns null when no entry's ID matches, which
            // CreateInstance takes as the signal to construct and cache a new ExtendedDll. Callers
            // hold _Sycobj because RefreshList changes the same list from its own thread.
            return _Dlls.FirstOrDefault(dll => dll.ID.Equals(dllid));
        }

        /// <summary>
        /// Get the installed Dll by the file name from the cursor.
        /// </summary>
        /// <param name="filename">The file name of the dll.</param>
        /// <returns>An instance of installed dll.</returns>
        private static ExtendedDll GetDll(string filename)
        {
            // DllName is matched ignoring case, so "Report.dll" and "report.DLL" find the same
            // entry. A null filename matches nothing and returns null, so CreateInstance then
            // tries to construct an ExtendedDll from it.
            return _Dlls.FirstOrDefault(dll =>
                filename != null && string.Compare(dll.DllName, filename, StringComparison.OrdinalIgnoreCase)
                == 0);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Create an instance from the specified DLL.
        /// [Run in client side]
        /// </summary>
        /// <param name="dllid">The ID of the dll.</param>
        /// <param name="typename">The type name of the class which inherit the IExternalDataProvider.</param>
        /// <returns>An instance of the external dll.</returns>
        public static IExternalDataTable CreateInstance(Guid dllid, string typename)
        {
            //start Reference
            StartRefreshThread();

            ExtendedDll target;

            // The refresh thread is started before the lock, so the hourly version check runs
            // whichever overload is called first. Lookup and insertion happen inside one lock on
            // _Sycobj, so two callers asking for the same ID cannot both add an entry, and
            // RefreshList cannot remove entries while a lookup runs.
            lock (_Sycobj)
            {
                // there are cross-thread risks here
                target = GetDll(dllid);
                if (target == null)
                {
                    try
                    {
                        // Each ID is constructed once and then reused. If the constructor throws,
                        // nothing is added to the cache, the error is logged and rethrown, and the
                        // next call tries to load it again.
                        target = new ExtendedDll(dllid);
                        _Dlls.Add(target);
                    }
                    catch (Exception ex)
                    {
                        //log here
                        WriteLog("Error", typeof(ExtendedDllManager).FullName + ".CreateInstance(Guid dllid, string typename)", ex.Message, ex.ToString());
                        throw;
                    }
                }
            }

            // The instance is created outside the lock, so constructing the provider type does not
            // hold up lookups by other threads.
            return target.CreateInstance(typename);
        }

        /// <summary>
        /// Create an instance from the specified DLL.
        /// [Run in client side]
        /// </summary>
        /// <param name="filename">The loaded assembly substructure</param>
        /// <param name="typename">The type name of the class which inherit the IExternalDataProvider.</param>
        /// <returns>An instance of the external dll.</returns>
        public static IExternalDataTable CreateInstance(string filename, string typename)
        {
            //start Reference
            StartRefreshThread();

            ExtendedDll target;

            lock (_Sycobj)
            {
                // there are cross-thread risks here
                target = GetDll(filename);
                if (target == null)
                {
                    try
                    {
                        // Same lookup-or-load logic as the ID overload, but keyed by file name, so
                        // a DLL requested by name gets its own cache entry found through DllName.
                        target = new ExtendedDll(filename);
                        _Dlls.Add(target);
                    }
                    catch (Exception ex)
                    {
                        //log here
                        WriteLog("Error", typeof(ExtendedDllManager).FullName + ".CreateInstance(string filename, string typename)", ex.Message, ex.ToString());
                        throw;
                    }
                }
            }

            return target.CreateInstance(typename);
        }

        /// <summary>
        /// Shares the file-name cache entries with CreateInstance(string, string) and differs only
        /// in asking the ExtendedDll for an IExtDataTable through CreateInstanceNew.
        /// </summary>
        public static IExtDataTable CreateInstanceNew(string filename, string typename)
        {
            //start Reference
            StartRefreshThread();

            ExtendedDll target;

            lock (_Sycobj)
            {
                // there are cross-thread risks here
                target = GetDll(filename);
                if (target == null)
                {
                    try
                    {
                        target = new ExtendedDll(filename);
                        _Dlls.Add(target);
                    }
                    catch (Exception ex)
                    {
                        //log here
                        WriteLog("Error", typeof(ExtendedDllManager).FullName + ".CreateInstance(string filename, string typename)", ex.Message, ex.ToString());
                        throw;
                    }
                }
            }

            return target.CreateInstanceNew(typename);
        }

        /// <summary>
        /// Runs without end on the background thread started by StartRefreshThread. Each pass first
        /// sleeps REF_INTERVAL (3,600,000 ms, one hour), so the first version check happens an hour
        /// after the first CreateInstance call.
        /// </summary>
        private static void RefreshList()
        {
            while (true)
            {
                Thread.Sleep(REF_INTERVAL);
                try
                {
                    // Reads KEY and Version for every module file named as RunDLL by an extended
                    // data connection or an extended data table. A null Version comes back as an
                    // empty string, so the comparison below always gets text.
                    var _table = FICDbAccess.GetDataTableBySQL(
                        "select [KEY],isnull(Version,'') as Version from ModulesInfoFiles where Filename in (select RunDLL from EmbedExtendedDataConnection union select RunDll from EmbedExtendedDataTable)");
                    // The query runs outside the lock, so the database round trip does not block
                    // CreateInstance callers; only the scan and removal hold _Sycobj.
                    lock (_Sycobj)
                    {
                        foreach (DataRow dr in _table.Rows)
                        {
                            // KEY must parse as a Guid. A malformed value throws, which ends this
                            // pass and goes to the catch below, leaving the remaining rows
                            // unchecked until the next hour.
                            var _dll = GetDll(new Guid(dr["KEY"].ToString()));
                            // Rows with no cached entry are skipped. A cached entry whose Version
                            // differs, ignoring case, is unloaded and removed, so the next
                            // CreateInstance builds a fresh ExtendedDll. Example: cached "1.0.0"
                            // against database "1.0.1" triggers removal, while "1.0.A" against
                            // "1.0.a" does not.
                            if (_dll != null)
                                if (string.Compare(_dll.Version, dr["Version"].ToString(), StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    //remove the old
                                    _dll.UnLoad();
                                    _Dlls.Remove(_dll);
                                }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed so the loop keeps going; an exception
                    // escaping here would end the background thread and stop every later refresh.
                    WriteLog("Error", typeof(ExtendedDllManager).FullName + ".RefreshList()", ex.Message, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Double-checked start: the outer null test avoids taking _Sycthread on every call, and
        /// the inner test stops two first callers from each starting a thread. Once set, _RefThread
        /// is never cleared, so the thread is started at most once.
        /// </summary>
        private static void StartRefreshThread()
        {
            if (_RefThread == null)
                lock (_Sycthread)
                    if (_RefThread == null)
                    {
                        _RefThread = new Thread(RefreshList);
                        // The thread is started as a background thread, so it does not keep the
                        // process alive.
                        _RefThread.IsBackground = true;
                        _RefThread.Start();
                    }
        }

        /// <summary>
        /// Any failure while resolving the DLL information, including a null dtStructure or
        /// dcStructure, surfaces as ERR_EXTENDED_FILENOTFOUND with the original exception attached.
        /// This also wraps the error thrown by the inner overload.
        /// </summary>
        public static ReflectionDLLInformation GetDLLInformation(DataTableStructure dtStructure, DataConnectionStructure dcStructure)
        {
            try
            {
                return GetDLLInformation(dtStructure.EmbedDataTable, dcStructure.EmbedExtended);
            }
            catch (Exception ex)
            {
                throw FIError.Exception(EMFIC.ERR_EXTENDED_FILENOTFOUND, ex);
            }
        }

        public static ReflectionDLLInformation GetDLLInformation(EmbedExtendedDataTable dtTypeStructure,
            EmbedExtendedDataConnection dcTypeStructure)
        {
            ReflectionDLLInformation dllInfo = new ReflectionDLLInformation();

            // The data table's own RunDLL and class name are used only when both are filled in. If
            // either is empty, or there is no table entry, both values come from the connection,
            // so a file name from one source is never paired with a class name from the other.
            // Example: table RunDLL "a.dll" with an empty class name takes the connection's pair.
            if (dtTypeStructure != null)
            {
                if (string.IsNullOrEmpty(dtTypeStructure.RunDLL) || string.IsNullOrEmpty(dtTypeStructure.RunDLLClassFullName))
                {
                    dllInfo.DLLFileName = dcTypeStructure.RunDLL;
                    dllInfo.ClassFullName = dcTypeStructure.RunDLLClassFullName;
                }
                else
                {
                    dllInfo.DLLFileName = dtTypeStructure.RunDLL;
                    dllInfo.ClassFullName = dtTypeStructure.RunDLLClassFullName;
                }
            }
            else
            {
                // On this path dcTypeStructure is read without a null check, so callers must
                // supply it whenever the table entry is missing or incomplete.
                dllInfo.DLLFileName = dcTypeStructure.RunDLL;
                dllInfo.ClassFullName = dcTypeStructure.RunDLLClassFullName;
            }

            // The chosen pair must have both parts. Missing either one raises
            // ERR_EXTENDED_FILENOTFOUND, so a returned object always has both a file name and a
            // class name.
            if (string.IsNullOrEmpty(dllInfo.DLLFileName) || string.IsNullOrEmpty(dllInfo.ClassFullName))
            {
                throw FIError.Exception(EMFIC.ERR_EXTENDED_FILENOTFOUND);
            }
            return dllInfo;
        }
        #endregion
    }

    /// <summary>
    /// Pairs the assembly file name to load with the full name of the class to instantiate from it,
    /// as chosen by GetDLLInformation.
    /// </summary>
    public class ReflectionDLLInformation
    {
        public string DLLFileName { get; set; }

        public string ClassFullName { get; set; }
    }

    #region For ChartPageSqlPluginFilterValue
    /// <summary>
    /// Loads the field metadata for one data table once, in the constructor, and converts every
    /// filter against that snapshot; field changes made afterwards are not seen by an existing
    /// instance.
    /// </summary>
    class ChartFilterConvertor
    {
        private readonly TableField[] _tableFields;
        /// <summary>
        /// get  tablefields
        /// </summary>
        private const string get_TableField = @"select * from TableField where DataTableID={0}";


        public ChartFilterConvertor(string dtTableIID)
        {
            // dtTableIID is passed to GetObjectsBySQL together with the query's {0} placeholder.
            // The resulting array is shared by all lookups in this instance.
            _tableFields = ManagerBase.FICDbAccess.GetObjectsBySQL<TableField>(get_TableField, dtTableIID).ToArray();
        }

        /// <summary>
        /// The data type and data source are both looked up from the field whose name matches the
        /// column, and OrderIndex is carried into FilterType.
        /// </summary>
        internal ExtendFilter ConvertSingle(ChartFilter ORMChartFilter, bool IsConvert)
        {
            var filter = new ExtendFilter { ColumnName = ORMChartFilter.ColumnName };
            try
            {
                // When IsConvert is true the value goes through DatabaseProcessor against the
                // field metadata. If that throws, the error is discarded and FilterValue keeps its
                // default, while the remaining properties are still filled in.
                filter.FilterValue = IsConvert ? DatabaseProcessor.AnalyseFilterFieldValue(_tableFields, ORMChartFilter) : ORMChartFilter.FilterValue;
            }
            catch //Execute not success
            {
            }
            filter.OperatorString = ORMChartFilter.OperationString;
            filter.DataType = GetColumnSystemType(ORMChartFilter.ColumnName);
            filter.FilterType = ORMChartFilter.OrderIndex;
            filter.DataSourceIID = GetDataSourceIID(ORMChartFilter.ColumnName);
            return filter;
        }


        /// <summary>
        /// Department columns (departmentname, departmenttype, departmenttypeid,
        /// departmenttypename) are looked up under the field named "department", and locationname
        /// under "location"; any other name is looked up as itself. Example: "DepartmentName"
        /// returns the PluginIID of the "department" field.
        /// </summary>
        private Guid GetDataSourceIID(string fieldName)
        {
            var result = Guid.Empty;
            var tblName = fieldName;
            if (string.Equals(fieldName, "departmentname", StringComparison.OrdinalIgnoreCase))
            {
                tblName = "department";
            }
            if (string.Equals(fieldName, "departmenttype", StringComparison.OrdinalIgnoreCase))
            {
                tblName = "department";
            }
            if (string.Equals(fieldName, "departmenttypeid", StringComparison.OrdinalIgnoreCase))
            {
                tblName = "department";
            }
            if (string.Equals(fieldName, "departmenttypename", StringComparison.OrdinalIgnoreCase))
            {
                tblName = "department";
            }
            if (string.Equals(fieldName, "locationname", StringComparison.OrdinalIgnoreCase))
            {
                tblName = "location";
            }
         
            foreach (var item in _tableFields)
            {
                if (string.Equals(item.FieldName, tblName, StringComparison.OrdinalIgnoreCase))
                {
                    // The first matching field wins. An empty PluginIID gives Guid.Empty, as does
                    // having no matching field at all, while a non-empty value must parse as a
                    // Guid or this throws.
                    result = string.IsNullOrEmpty(item.PluginIID) ? Guid.Empty : new Guid(item.PluginIID);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// A null array gives an empty array rather than null, and the output keeps the input
        /// order.
        /// </summary>
        internal ExtendFilter[] ConvertArry(ChartFilter[] chartfilters, bool IsConvert)
        {
            var result = new List<ExtendFilter>();
            if (chartfilters != null)
            {
                result.AddRange(chartfilters.Select(onefilter => ConvertSingle(onefilter, IsConvert)));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Bool, DateTime, Decimal and Int map to their CLR types; every other DBDataType, and any
        /// column not found (which GetColumnDataType reports as String), becomes string.
        /// </summary>
        private Type GetColumnSystemType(string columnName)
        {
            var columnDataType = GetColumnDataType(_tableFields, columnName);
            switch (columnDataType)
            {
                case DBDataType.Bool:
                    return typeof(bool);
                case DBDataType.DateTime:
                    return typeof(DateTime);
                case DBDataType.Decimal:
                    return typeof(Decimal);
                case DBDataType.Int:
                    return typeof(Int32);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// GetColumnDataType
        /// </summary>
        /// <param name="dcs"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private DBDataType GetColumnDataType(IEnumerable<TableField> dcs, string columnName)
        {
            foreach (var field in dcs)
            {
                // Names are compared ignoring case, and the first match is returned.
                if (field.FieldName.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                {
                    
                    return field.FieldDataType;
                }
            }
            return DBDataType.String;
        }
    }

    #endregion

    #region for extend

    /// <summary>
    /// Provides methods to use operation database data table.
    /// </summary>
    internal sealed class ExtendedDTProxy : MarshalByRefObject, IExternalDataTable, IExtDataTable
    {
        /// <summary>
        /// _ExternalApp is set only by Init and serves GetExpectResult, GetExternalDataTable,
        /// GetExternalDataTableSchema and SetValue. _ExternalAppNew is set only by InitNew and
        /// serves GetSchemaTable, GetData and Init(FICContext). Calling a member whose side was not
        /// initialised dereferences null.
        /// </summary>
        private IExternalDataTable _ExternalApp;
        private IExtDataTable _ExternalAppNew;

        /// <summary>
        /// Get the ID of the DC DLL, it should be as same as assembly name. (Unsupported)
        /// </summary>
        public string ID
        {
            // The descriptive interface members (ID, Name, Description, Version,
            // AvailableParameters) are not forwarded; reading any of them always throws
            // NotSupportedException.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Get the name of the DC DLL, it should be as same as assembly name.(Unsupported)
        /// </summary>
        public string Name
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Get the description of the DC DLL.(Unsupported)
        /// </summary>
        public string Description
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Get the version of the DC DLL.(Unsupported)
        /// </summary>
        public string Version
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// returns the parameters and defaults (Unsupported)
        /// </summary>
        public ExtDataTableParameter[] AvailableParameters => throw new NotSupportedException();

        /// <summary>
        /// Keeps the proxy alive for as long as its application domain lives.
        /// </summary>
        /// <returns>null, meaning an infinite lease</returns>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Init the proxy to get the instance of the dll.
        /// </summary>
        /// <param name="filename">The path of the DLL file</param>
        /// <param name="typename">The full name of the type which be used to as the supplier of the external type system. Include 
        /// namespace, class name,and assembly name.</param>
        public void Init(string filename, string typename)
        {
            // The file name is resolved against the current AppDomain's base directory, not the
            // working directory. A rooted filename is used as it is, because Path.Combine returns
            // the second path when it is absolute.
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename));
            // Assembly.CreateInstance returns null when the type is not found, and the as-cast
            // gives null when the type does not implement IExternalDataTable; both cases end in
            // the exception below.
            _ExternalApp = assembly.CreateInstance(typename) as IExternalDataTable;
            if (_ExternalApp == null)
                throw new Exception("Cannot create the instance of type " + typename);
            // A provider that also implements IDataServiceProvider gets a new EmbedDataService
            // assigned before first use; other providers are left as created.
            var embedApp = _ExternalApp as IDataServiceProvider;
            if (embedApp != null)
            {
                embedApp.IDataService = new EmbedDataService();
            }
        }
        public void InitNew(string filename, string typename)
        {
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename));
            // Loads the same way as Init but targets IExtDataTable and injects no data service.
            // ExtendedDTWrapper.GetData calls Init(FICContext) on the instance before calling
            // GetData.
            _ExternalAppNew = assembly.CreateInstance(typename) as IExtDataTable;
            if (_ExternalAppNew == null)
                throw new Exception("Cannot create the instance of type " + typename);

        }

        public string GetExpectResult(RelationParameters parameters, string cmdType)
        {
            return _ExternalApp.GetExpectResult(parameters, cmdType);
        }

        public DataTable GetExternalDataTable(EmbedExtendParamter ExtendParamter, RelationParameters parameters)
        {
            return _ExternalApp.GetExternalDataTable(ExtendParamter, parameters);
        }

        public DataTable GetExternalDataTableSchema(RelationParameters parameters)
        {
            return _ExternalApp.GetExternalDataTableSchema(parameters);
        }

        /// <summary>
        /// Execute invoke in Ext Datatable project 
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="externalClassFullName"></param>
        /// <param name="methodName"></param>
        /// <param name="args"></param>
        public object Invoke(string filename, string externalClassFullName, string methodName, object[] args)
        {
            try
            {
                // Works independently of _ExternalApp and _ExternalAppNew. It loads the assembly
                // by file name, creates a new object of the named class through its parameterless
                // constructor, and calls the public method by name. A missing type or method
                // returns null instead of throwing.
                Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename));
                if (assembly == null)
                    return null;
                Type t = assembly.GetType(externalClassFullName);
                if (t == null)
                    return null;
                // GetMethod by name alone throws AmbiguousMatchException when the class has
                // overloads of that name; the catch below wraps it like any other failure.
                MethodInfo m = t.GetMethod(methodName);
                if (m == null)
                    return null;
                object obj = Activator.CreateInstance(t);
                return m.Invoke(obj, args);
            }
            catch (Exception ex)
            {
                // Errors thrown by the invoked method arrive wrapped by reflection in
                // TargetInvocationException. Every failure goes through
                // ExtendException.CreateInstance, which returns an FIException unchanged and turns
                // anything else into an ExtendException holding the original text and stack trace
                // as strings.
                throw ExtendException.CreateInstance(ex);
            }
        }

        public void SetValue(RelationParameters parameters, EMSetValue type)
        {
            _ExternalApp.SetValue(parameters, type);
        }

        public DataTable GetSchemaTable()
        {
            return _ExternalAppNew.GetSchemaTable();
        }

        public DataTable GetData(int maxrows, KeyValuePair<string, object>[] parameters)
        {
            return _ExternalAppNew.GetData(maxrows, parameters);
        }


        public void Init(FICContext context)
        {
            _ExternalAppNew.Init(context);
        }
    }

    /// <summary>
    /// Encapsulates the operations on database's data table through a external dll, which provider isn't located in current project.
    /// </summary>
    public class ExtendedDTWrapper
    {
        /// <summary>
        /// Here instance creation sits inside the try, so a failure while loading the DLL is also
        /// reported as ERR_EXTENDED_CEATEINSTANCEERROR unless it is already an FIException; the
        /// original exception is not attached in this method.
        /// </summary>
        public static string GetExpectResult(string externalFileName, string externalClassFullName, RelationParameters parameters, string cmdType)
        {
            try
            {
                IExternalDataTable _external = ExtendedDllManager.CreateInstance(externalFileName, externalClassFullName);

                return _external.GetExpectResult(parameters, cmdType);
            }
            catch (FIException)
            {
                throw;
            }
            catch (Exception)
            {
                throw FIError.Exception(EMFIC.ERR_EXTENDED_CEATEINSTANCEERROR);
            }
        }
        /// <summary>
        /// Get the data table.
        /// </summary>
        /// <param name="externalFileName">Embed DataTable FileName.</param>
        /// <param name="externalClassFullName">Embed DataTable ClassFullName.</param>
        /// <param name="ExtendParamter"></param>
        /// <param name="para"></param>
        /// <returns>Returns the data table. </returns>
        public static DataTable GetDataTable(string externalFileName, string externalClassFullName, EmbedExtendParamter ExtendParamter, RelationParameters para)
        {
            DataTable dt;
            // The instance is created before the try, so loading errors reach the caller as they
            // were thrown; only failures of the provider call are mapped.
            IExternalDataTable _external = ExtendedDllManager.CreateInstance(externalFileName, externalClassFullName);
            try
            {
                dt = _external.GetExternalDataTable(ExtendParamter, para);
            }
            catch (FIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw FIError.Exception(EMFIC.ERR_EXTENDED_CEATEINSTANCEERROR, ex);
            }
            
            return dt;
        }

        /// <summary>
        /// Get the schema of the data table.
        /// </summary>
        /// <param name="externalFileName">Embed DataTable FileName.</param>
        /// <param name="externalClassFullName">Embed DataTable ClassFullName.</param>
        /// <param name="para"></param>
        /// <returns>Returns the schema table. </returns>
        public static DataTable GetExternalDataTableSchema(string externalFileName, string externalClassFullName, RelationParameters para)
        {
            DataTable dt;
            // Same pattern as GetDataTable: creation errors pass through, and only schema-call
            // failures other than FIException are wrapped.
            IExternalDataTable _external = ExtendedDllManager.CreateInstance(externalFileName, externalClassFullName);
            try
            {
                dt = _external.GetExternalDataTableSchema(para);
            }
            catch (FIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw FIError.Exception(EMFIC.ERR_EXTENDED_CEATEINSTANCEERROR, ex);
            }

            return dt;
        }


        public static object InvokeMethod(string externalFileName, string externalClassFullName, string methodName, object[] args)
        {
             object o =new object ();
            // The cached instance serves only as a check that it is an ExtendedDTProxy; Invoke
            // then reloads the assembly and creates a separate object. If the cast gives null, the
            // method returns the new plain object created above, not null.
            ExtendedDTProxy _external = ExtendedDllManager.CreateInstance(externalFileName, externalClassFullName) as ExtendedDTProxy;
            try
            {
                if (_external != null)
                    o = _external.Invoke(externalFileName, externalClassFullName, methodName, args);
            }
            catch (FIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw FIError.Exception(EMFIC.ERR_EXTENDED_CEATEINSTANCEERROR, ex);
            }
            
            return o;
        }

        public static void SetValue(string externalFileName, string externalClassFullName, RelationParameters parameters, EMSetValue type)
        {
            // Creation errors propagate unwrapped; only a non-FIException thrown by the provider's
            // SetValue is mapped to ERR_EXTENDED_CEATEINSTANCEERROR.
            IExternalDataTable _external = ExtendedDllManager.CreateInstance(externalFileName, externalClassFullName);
            try
            {
                _external.SetValue(parameters, type);
            }
            catch (FIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw FIError.Exception(EMFIC.ERR_EXTENDED_CEATEINSTANCEERROR, ex);
            }
            
        }

        /// <summary>
        /// Excel extended tables return at once. Otherwise the method works on a clone of the
        /// structure, decrypts the table and connection as needed, resolves the connection
        /// structure and builds RelationParameters. It then sends the call to the first matching
        /// built-in handler, or else to the DLL named by the table or connection.
        /// </summary>
        public static void SetValue(DataTableStructure dtStructure, DataTableManager dtManager, bool dtDecrypt, string dcParameters, string cmdString, EMSetValue type)
        {
            if (FICUtility.IsExcelExtendDataTable(dtStructure.DTTypeIID))
            {
                return;
            }
            FDataConnection dc = DataConnectionManager.GetDataConnection(dtStructure.ConnectionIID.ToString(), null);
            if (dc != null)
            {
                // The connection and table names are recorded in FIError.Properties under DCName
                // and DTName before the decryption and checks that follow.
                FIError.Properties[FICProperty.DCName] = dc.ConnectionName;
            }
            DataTableStructure dt = new DataTableStructure();
            // Decryption and the DataConnection and EmbedDataTable assignments below change only
            // dt, while the type-ID checks keep reading dtStructure.
            dtStructure.ShadowClone(dt);
            if (dt.DataTableName != null)
            {
                FIError.Properties[FICProperty.DTName] = dt.DataTableName;
            }
            if (dtDecrypt)
            {
                DataTableSecurity.DecryptDataTable(dt);
            }
            if (dc != null)
            {
                DataTableSecurity.DecryptDataConnection(dc);
                dt.DataConnection = dc;
                DataConnectionProperty m = DataTableSecurity.AnalysisConnectionString(dc.ConnectionType, dc.ConnectionString);
                // The IP limit check runs on the parsed connection properties before any provider
                // is reached.
                DataConnectionManager.CheckIPLimit(dc.ConnectionType, m);
            }
            if (FICUtility.IsExtendDataTableExceptExcel(dtStructure.DTTypeIID))
            {
                dt.EmbedDataTable = DataConnectionManager.GetEmbedExtendedDataTable(dtStructure.DTTypeIID);
            }

            DataConnectionStructure dcs;
            // This test reads dtStructure.EmbedDataTable, not the value just assigned to dt. For
            // the one fixed connection-type ID, the connection structure is decrypted, its string
            // parsed as an Internal connection, and its EmbedExtended loaded by that ID. Any other
            // case keeps the structure as returned.
            if (dtStructure.EmbedDataTable != null && dtStructure.EmbedDataTable.DcTypeIID.ToString() == "00000000-0000-0000-0000-000000000002")
            {

                dcs = DataConnectionManager.GetDataConnecionStructrue(dtStructure.ConnectionIID,
                    false);
                if (dcs != null)
                {
                    DataTableSecurity.DecryptDataConnection(dcs);
                    dcs.DetailProperties = DataTableSecurity.AnalysisConnectionString(
                        DataConnectionType.Internal, dcs.ConnectionString);
                    dcs.EmbedExtended =
                        DataConnectionManager.GetEmbedExtendedDataConnection(dtStructure.EmbedDataTable.DcTypeIID.ToString());

                }
            }
            else
            {
                dcs = DataConnectionManager.GetDataConnecionStructrue(dtStructure.ConnectionIID,
                    false);
            }

            // Replaces the FDataConnection assigned earlier, so GetDLLInformation below reads the
            // DataConnectionStructure.
            dt.DataConnection = dcs;

            // Without a connection structure, or without its embedded extended entry, nothing is
            // set and the method returns silently.
            if (dcs is null || dcs.EmbedExtended is null)
            {
                return;
            }

            if (string.IsNullOrEmpty(dcParameters))
            {
                // An empty dcParameters falls back to the server name parsed from the connection's
                // DetailProperties.
                dcParameters = dcs.DetailProperties.ServerName;
            }

            var para = new RelationParameters
            {
                DCParameters = dcParameters,
                DTParameters = dt.DataTableSQL,
                CmdParameters = cmdString,
                LicenseID = FICHostEnvironment.GetCompanyInfo().ID
            };

            // The built-in handlers are checked in the order FRS, FIFRS, daily sales. The first
            // match handles the call and returns, so no external DLL is loaded for these types.
            if (FICUtility.IsFRSExtendDataTable(dtStructure.DTTypeIID))
            {
                new FRPTDataBase().SetValue(para, type);
                return;
            }

            if (FICUtility.IsFIFRSExtendDataTable(dtStructure.DTTypeIID))
            {
                new FIRSData().SetValue(para, type);
                return;
            }

            #region FIFT
            if (FICUtility.IsDailySalesExtendDataTable(dtStructure.DTTypeIID))
            {
                new FRPTAccount.FRPTAccount().SetValue(para, type);
                return;
            }

            #endregion

            //using reflection to get cached file which dll path is confirmed
            ReflectionDLLInformation reflectionDLLInfo = ExtendedDllManager.GetDLLInformation(dt, dcs);

            // For every other type, the file and class chosen by GetDLLInformation go to the
            // file-name SetValue overload, which gets the provider through the shared cache.
            SetValue(reflectionDLLInfo.DLLFileName, reflectionDLLInfo.ClassFullName, para, type);
        }


        public static DataTable GetData(string externalFileName, string externalClassFullName, int maxRows, KeyValuePair<string, object>[] parameters, string userIID)
        {
            DataTable dt;
            // Uses the IExtDataTable path. The context passed to Init carries only UserIID, and
            // Init runs before GetData within the same try, so failures from either call are
            // mapped alike.
            var _external = ExtendedDllManager.CreateInstanceNew(externalFileName, externalClassFullName);
            var context = new FICContext();
            context.UserIID = userIID;

            try
            {
                _external.Init(context);
                dt = _external.GetData(maxRows, parameters);
            }
            catch (FIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw FIError.Exception(EMFIC.ERR_EXTENDED_CEATEINSTANCEERROR, ex);
            }

            return dt;
        }
        public static DataTable GetExtDataTableSchema(string externalFileName, string externalClassFullName)
        {
            DataTable dt;
            // Unlike GetData, the schema is read without calling Init(context) first.
            var _external = ExtendedDllManager.CreateInstanceNew(externalFileName, externalClassFullName);

            try
            {
                dt = _external.GetSchemaTable();
            }
            catch (FIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw FIError.Exception(EMFIC.ERR_EXTENDED_CEATEINSTANCEERROR, ex);
            }

            return dt;
        }
    }
    #endregion

    #region "Other"
    /// <summary>
    /// Parameters which will be send to extended database
    /// </summary>
    [Serializable]
    public class RelationParameters
    {
        /// <summary>
        /// SetValue fills DCParameters, DTParameters, CmdParameters and LicenseID; LoginUserID,
        /// DTName, DCName and LanguageCode are left unset there.
        /// </summary>
        private string _DCParameters;//connection string
        private string _DTParameters;//datatable sql
        private string _CmdParameters;//cmd argument
        private string _LoginUserID;//user IID

        public string DCParameters
        {
            get
            {
                return _DCParameters;
            }
            set
            {
                _DCParameters = value;
            }
        }

        public string DTParameters
        {
            get
            {
                return _DTParameters;
            }
            set
            {
                _DTParameters = value;
            }
        }

        public string CmdParameters
        {
            get
            {
                return _CmdParameters;
            }
            set
            {
                _CmdParameters = value;
            }
        }

        public string LoginUserID
        {
            get
            {
                return _LoginUserID;
            }
            set
            {
                _LoginUserID = value;
            }
        }

        public string LicenseID { get; set; }

        public string DTName { get; set; }

        public string DCName { get; set; }

        /// <summary>
        /// "EN"/"ZH-TW"/"ZH-CN" and so on
        /// </summary>
        public string LanguageCode { get; set; }
    }

    /// <summary>
    /// Holds the full text (_info) and stack trace (_tack) of another exception as strings, and
    /// returns them from ToString and StackTrace in place of its own.
    /// </summary>
    [Serializable]
    public class ExtendException : Exception
    {
        private string _info;
        private string _tack;

        private ExtendException(string message)
            : base(message)
        {

        }

        protected ExtendException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // Reads back the same "_info" and "_tack" keys that GetObjectData writes, so both
            // strings survive serialization; renaming a key on one side only would lose the value.
            _info = info.GetValue("_info", typeof(string)) as string;
            _tack = info.GetValue("_tack", typeof(string)) as string;
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_info", _info);
            info.AddValue("_tack", _tack);
        }

        public override string ToString()
        {
            return _info;
        }

        public override string StackTrace
        {
            get
            {
                return _tack;
            }
        }


        /// <summary>
        /// A null input returns null, and an FIException is returned unchanged. Any other exception
        /// becomes an ExtendException carrying its message, Source, ToString text and stack trace.
        /// </summary>
        public static Exception CreateInstance(Exception e)
        {
            if (e == null)
                return null;

            if (e is FIException)
                return e;

            ExtendException ex = new ExtendException(e.Message);
            ex.Source = e.Source;
            ex._info = e.ToString();
            ex._tack = e.StackTrace;
            return ex;
        }
    }

    #endregion



}

/*
 * Loads rows for a data table backed by an external assembly. The request arguments in OtherArgs
 * are turned into an EmbedExtendParamter holding filters, pivots, used fields and grouping fields,
 * and the connection is resolved into RelationParameters. ExtendedDTWrapper then runs the
 * configured RunDLL class with both. OtherArgs must be set before loading, or LoadDataTable yields
 * null. The returned rows are copied into a fresh table, capped by MaxRecordsToLoad and, for some
 * table types, screened by IsValid, while GetSchemaTable and GetDataTable ask the same class for
 * its schema instead of rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.DataProviders.DataTableProvider.Extended;
using FI.FIC.Models;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.DataProviders.DataTableProvider
{
    public class ExtendedDataTableProvider : FDataTableProvider
    {
        protected internal ExtendedDataTableProvider(DataTableStructure dt, Guid userid)
            : base(dt, userid)
        {
            // Decryption failures are swallowed so that the provider is still built, and the
            // structures keep whatever state decryption left them in.
            try
            {
                DataTableSecurity.DecryptDataConnection(dt.DataConnection);
            }
            catch
            { }
            try
            {
                DataTableSecurity.DecryptDataTable(DTStructure);
            }
            catch
            { }
        }

        /// <summary>
        /// Must be assigned before LoadDataTable runs, since it carries the filters, pivots, fields
        /// and login user for the request.
        /// </summary>
        public LoadDataOtherArgs OtherArgs { get; set; }


        protected override DataTable LoadDataTable(bool forceRefresh, bool preview)
        {
            // Without arguments there is nothing to build the request from, so null is returned
            // and the external class is never called.
            if (OtherArgs == null)
            {
                return null;
            }

            // For non-preview loads, the user's table and global filter replaces any DTFilter
            // passed in, but only when the analysis returns parameters.
            if (!OtherArgs.IsPreviewDT)
            {
                FiltersHelper helper = new FiltersHelper(this.UserID, this.DTStructure);
                var helperParams = helper.AnalyzeDTAndGlobalFilter();
                if (helperParams != null)
                {
                    OtherArgs.DTFilter = helper.UserDTAndGlobalFilter;
                }
            }


            ChartFilterConvertor fc = new ChartFilterConvertor(DTStructure.IID.ToString());

            EmbedExtendParamter embedPara = new EmbedExtendParamter();
            // Either filter list may be null, and null is then passed on to ConvertArry. Any
            // conversion failure is rethrown as an FIError with its fixed code.
            try
            {
                embedPara.Filters = fc.ConvertArry(OtherArgs.FixedFilter != null ? OtherArgs.FixedFilter.ToArray() : null, true);
                embedPara.TableFilter = fc.ConvertArry(OtherArgs.DTFilter != null ? OtherArgs.DTFilter.ToArray() : null, true);
            }
            catch (Exception e){
                throw FIError.Exception(1694646293, e);
            }
            if (OtherArgs.Pivots != null)
            {
                embedPara.Pivots = new List<ExtentPiovt>();

                foreach (ChartPivotStructure pivot in OtherArgs.Pivots)
                {
                    //拆分区块由界面或其它程序控制，这儿总是不再处理
                    if (pivot.PivotCustomDatas.Any(str=>str.ToLower().Contains("@first")||str.ToLower().Contains("@last")))
                    {
                        continue;
                    }
                    ExtentPiovt ep = new ExtentPiovt
                    {
                        PivotName = pivot.FieldName,
                        PivotValue = pivot.PivotCustomDatas
                    };
                    // Only discontinuous pivots get a data source id, which GetDataSourceIID looks
                    // up from the table's plugin fields.
                    if (pivot.OptionMode == EOptionMode.Discontinuous)
                    {
                        ep.DataSourceIID = GetDataSourceIID(ep.PivotName);
                    }
                    embedPara.Pivots.Add(ep);
                }
            }


            embedPara.UsingFields = OtherArgs.UsedFields;

            if (OtherArgs.ChartXs != null)
            {
                embedPara.GroupFields = new List<string>();

                // Each chart X axis field becomes a grouping field, in the order given by ChartXs.
                foreach (ChartX chartX in OtherArgs.ChartXs)
                {
                    embedPara.GroupFields.Add(chartX.FieldName);
                }
            }
            embedPara.DataSourceFilters = OtherArgs.DataSourceFilters;


            // Connection details are resolved on this separate instance, so the EmbedExtended and
            // DetailProperties assignments below land on dcs and not on the object held by
            // DTStructure.
            DataConnectionStructure dcs = new DataConnectionStructure();


            ObjectAssistance.ShadowClone(DTStructure.DataConnection, dcs);

            if (dcs.ConnectionType == DataConnectionType.EmbedExternal)
            {

                string str = dcs.EmbedExtendedIID;
                Guid o = Guid.Empty;
                // Resolution runs only when an embedded extended connection id is set, meaning it
                // differs from the text form of Guid.Empty, and only while EmbedExtended is still
                // null.
                if (!str.Equals(o.ToString()))
                {
                    if (dcs.EmbedExtended == null)
                    {
                        dcs.EmbedExtended =
                          DataConnectionManager.GetEmbedExtendedDataConnection(dcs.EmbedExtendedIID);
                        //数据解密
                        try
                        {
                            DataTableSecurity.DecryptDataConnection(dcs);//解密DataConnection
                        }
                        catch
                        {
                        }
                        // The connection string is parsed after decryption to fill
                        // DetailProperties, whose ServerName is passed to the external class.
                        dcs.DetailProperties =
                            DataTableSecurity.AnalysisConnectionString(DataConnectionType.EmbedExternal,
                                dcs.ConnectionString);
                    }
                }
            }



            // Besides the connection and SQL, this request carries the login user and the
            // connection and table names, which the schema calls below leave out.
            RelationParameters rel = new RelationParameters()
            {
                DCParameters = dcs.DetailProperties.ServerName,
                DTParameters = DTStructure.DataTableSQL,
                LicenseID = FICHostEnvironment.GetCompanyInfo().ID,
                LoginUserID = OtherArgs.LoginUserID,
                DCName = dcs.ConnectionName,
                DTName = DTStructure.DataTableName
            };

            DataTable dt = ExtendedDTWrapper.GetDataTable(DTStructure.EmbedDataTable.RunDLL, this.DTStructure.EmbedDataTable.RunDLLClassFullName, embedPara, rel);

            // A null result falls back to GetDataTable, which returns what the external class
            // gives for its schema.
            if (dt == null)
            {
                return GetDataTable();
            }
            else
            {
                // An empty result is returned as it is, since there is nothing to cap or screen.
                if (dt.Rows.Count == 0)
                {
                    return dt;
                }

                // A zero or negative MaxRecordsToLoad means no cap. With a cap of 100 and 250
                // returned rows, copying stops after the 100th kept row, and rows rejected by
                // IsValid do not count toward the cap.
                int maxRecords = ((MaxRecordsToLoad <= 0) ? int.MaxValue : MaxRecordsToLoad);
                int count = 0;
                // Row screening applies only to Excel extended tables and to tables whose
                // DcTypeIID matches the fixed id below, compared without regard to case.
                bool exceldc = DTStructure.EmbedDataTable != null && FICUtility.IsExcelExtendDataTable(DTStructure.EmbedDataTable.IID);
                bool novedc = DTStructure.EmbedDataTable!=null && DTStructure.EmbedDataTable.DcTypeIID.Equals("A2C89AE8-20C8-4053-86A5-A0389C093913", StringComparison.OrdinalIgnoreCase);

                // Clone copies the columns and constraints but no rows. Values are added through
                // ItemArray because a DataRow cannot belong to two tables.
                DataTable dtFiltered = dt.Clone();

                // BeginLoadData suspends notifications, index upkeep and constraint checks during
                // the copy. EndLoadData turns them back on and can throw if a constraint is then
                // broken.
                dtFiltered.BeginLoadData();
                foreach (DataRow row in dt.Rows)
                {
                    if ((exceldc || novedc) && !IsValid(row))
                        continue;
                    dtFiltered.Rows.Add(row.ItemArray);
                    if (++count >= maxRecords)
                    {
                        break;
                    }
                }

                dtFiltered.EndLoadData();

                return dtFiltered;
            }

        }

        /// <summary>
        /// Maps a pivot field name to the PluginIID of the matching table field, and returns
        /// Guid.Empty when no field matches or the id is empty. The department name and type
        /// aliases map to the department field and locationname maps to location, so
        /// DepartmentTypeName finds the field named department. A non-empty id that is not a valid
        /// Guid makes new Guid throw FormatException.
        /// </summary>
        private Guid GetDataSourceIID(string fieldName)
        {
            Guid dataSourceId = Guid.Empty;
            string pluginName = fieldName;
            if (String.Equals(fieldName, "departmentname", StringComparison.OrdinalIgnoreCase))
            {
                pluginName = "department";
            }
            if (String.Equals(fieldName, "departmenttype", StringComparison.OrdinalIgnoreCase))
            {
                pluginName = "department";
            }
            if (String.Equals(fieldName, "departmenttypeid", StringComparison.OrdinalIgnoreCase))
            {
                pluginName = "department";
            }
            if (String.Equals(fieldName, "departmenttypename", StringComparison.OrdinalIgnoreCase))
            {
                pluginName = "department";
            }
            if (String.Equals(fieldName, "locationname", StringComparison.OrdinalIgnoreCase))
            {
                pluginName = "location";
            }
            // The first field whose name matches, ignoring case, wins.
            foreach (TableField tableField in DTStructure.Fields)
            {
                if (String.Equals(tableField.FieldName, pluginName, StringComparison.OrdinalIgnoreCase))
                {
                    dataSourceId = String.IsNullOrEmpty(tableField.PluginIID)
                        ? Guid.Empty
                        : new Guid(tableField.PluginIID);
                    break;
                }
            }
            return dataSourceId;
        }
        /// <summary>
        /// Returns the external class's schema as FICDataColumn entries. Unlike LoadDataTable, it
        /// works on DTStructure.DataConnection directly, with no ShadowClone or decryption step,
        /// and its request carries no login user or names.
        /// </summary>
        public override List<FICDataColumn> GetSchemaTable()
        {
            DataConnectionStructure dcs = (DataConnectionStructure)DTStructure.DataConnection;


            string str = dcs.EmbedExtendedIID;
            Guid o = Guid.Empty;
            if (str != o.ToString())
            {
                if (dcs.EmbedExtended == null)
                {
                    dcs.EmbedExtended =
                      DataConnectionManager.GetEmbedExtendedDataConnection(dcs.EmbedExtendedIID);

                    dcs.DetailProperties =
                        DataTableSecurity.AnalysisConnectionString(DataConnectionType.EmbedExternal,
                            dcs.ConnectionString);
                }
            }



            RelationParameters rel = new RelationParameters()
            {
                DCParameters = dcs.DetailProperties.ServerName,
                DTParameters = DTStructure.DataTableSQL,
                LicenseID = FICHostEnvironment.GetCompanyInfo().ID
            };

            return FICUtility.ColumnsConvertToFICDataColumns(ExtendedDllManager.CreateInstance(DTStructure.EmbedDataTable.RunDLL, this.DTStructure.EmbedDataTable.RunDLLClassFullName).GetExternalDataTableSchema(rel));

        }
        /// <summary>
        /// Handles the connection the same way as GetSchemaTable but returns the schema DataTable
        /// from the external class unconverted. LoadDataTable uses it as its fallback when the
        /// external call yields null.
        /// </summary>
        public DataTable GetDataTable()
        {
            DataConnectionStructure dcs = (DataConnectionStructure)DTStructure.DataConnection;


            string str = dcs.EmbedExtendedIID;
            Guid o = Guid.Empty;
            if (str != o.ToString())
            {
                if (dcs.EmbedExtended == null)
                {
                    dcs.EmbedExtended =
                        DataConnectionManager.GetEmbedExtendedDataConnection(dcs.EmbedExtendedIID);

                    dcs.DetailProperties =
                        DataTableSecurity.AnalysisConnectionString(DataConnectionType.EmbedExternal,
                            dcs.ConnectionString);
                }
            }



            RelationParameters rel = new RelationParameters()
            {
                DCParameters = dcs.DetailProperties.ServerName,
                DTParameters = DTStructure.DataTableSQL,
                LicenseID = FICHostEnvironment.GetCompanyInfo().ID
            };

            return ExtendedDllManager.CreateInstance(DTStructure.EmbedDataTable.RunDLL, this.DTStructure.EmbedDataTable.RunDLLClassFullName).GetExternalDataTableSchema(rel);
        }
    }
}

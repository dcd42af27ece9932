/*
 * Rewrites and fills in tables of a package DataSet in place, and queries the database for the
 * objects that data tables, SQL queries and messages refer to. The remapping helpers share one
 * pattern: decode a row's DataTableSQL with DataTableSecurity.GetDTTableSQLInfo, swap old IIDs for
 * new ones using a mapping table with oldobjectiid and newobjectiid columns, then encode it back
 * with SetDTTableSQL. ProcessPackageLanguage adds per-language tables (WorkSpace, Board, Chart and
 * their pivots, axes and aggregates) under FICUtility.DefaultLanguageCode whenever a package lacks
 * them. The save helpers write through a caller-supplied FISqlTransaction. The Find* methods build
 * IN lists whose literals first pass through EscapeSqlLiterals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.DataProviders.DataTableProvider.Extended;

namespace FI.FIC.Models.Package
{
    public static partial class ExtendedPackage
    {
        /// <summary>
        /// Resolves a filter column reference to the matching ChartPivot or ChartXYZ entry of one
        /// chart, matched by ChartIID. Forms differ by branch: the "-pivot" and "-y" branches
        /// return the IID with a suffix and no brackets, while the plain-name branch returns
        /// bracketed forms. Example: a plain name that matches a ChartXYZ row with XYZFlag 1 and
        /// IID abc gives "[abc-Y]" for a non-list chart. If no table or row matches, the expression
        /// is returned unchanged.
        /// </summary>
        private static string ProcessFilterExpression(DataSet dataSet, string expression, string chartIID, bool isListChart)
        {
            string result = expression;
            string columnName = StringProcessor.DataColumnNameRemoveWrapper(expression);
            DataRow[] rows = null;
            // The "-pivot" test runs before "-y" and both are case-insensitive substring tests, so
            // a name containing both goes to the pivot branch.
            if (expression.IndexOf("-pivot", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                DataTable chartPivotTable = dataSet.Tables["ChartPivot"];
                if (chartPivotTable != null)
                {
                    // Only the "-pivot" and "-Pivot" casings are stripped before the lookup; the
                    // pivot row may match on either Caption or FieldName.
                    string pivotName = columnName.Replace("-pivot", "").Replace("-Pivot", "");
                    rows = chartPivotTable.Select("[ChartIID]='" + chartIID + "' AND ([Caption]='" + pivotName + "' OR [FieldName]='" + pivotName + "')");
                    if (rows.Length > 0)
                    {
                        result = Convert.ToString(rows[0]["IID"]) + "-Pivot";
                        return result;
                    }
                }
            }
            else if (expression.IndexOf("-y", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                DataTable chartXYZTable = dataSet.Tables["ChartXYZ"];
                if (chartXYZTable != null)
                {
                    rows = chartXYZTable.Select("[ChartIID]='" + chartIID + "' AND [FieldName]='" + columnName.Replace("-y", "").Replace("-Y", "") + "' AND [XYZFlag]=1");
                    if (rows.Length > 0)
                    {
                        // List charts keep the original expression once a Y-axis row exists; other
                        // charts get the row IID plus "-Y".
                        result = isListChart ? expression : Convert.ToString(rows[0]["IID"]) + "-Y";
                        return result;
                    }
                }
            }
            else
            {
                // Plain names are tried in a fixed order and the first hit wins: Y axis (XYZFlag
                // 1), then pivot by caption or field name, then X axis (XYZFlag 0), then Z axis
                // (XYZFlag 2).
                DataTable chartXYZTable = dataSet.Tables["ChartXYZ"];
                if (chartXYZTable != null)
                {
                    rows = chartXYZTable.Select("[ChartIID]='" + chartIID + "' AND [FieldName]='" + columnName + "' AND [XYZFlag]=1");
                    if (rows.Length > 0)
                    {
                        result = isListChart ? expression : "[" + Convert.ToString(rows[0]["IID"]) + "-Y]";
                        return result;
                    }
                }
                DataTable chartPivotTable = dataSet.Tables["ChartPivot"];
                if (chartPivotTable != null)
                {
                    rows = chartPivotTable.Select("[ChartIID]='" + chartIID + "' AND ([Caption]='" + columnName + "' OR [FieldName]='" + columnName + "')");
                    if (rows.Length > 0)
                    {
                        result = "[" + Convert.ToString(rows[0]["IID"]) + "-Pivot]";
                        return result;
                    }
                }
                if (chartXYZTable != null)
                {
                    rows = chartXYZTable.Select("[ChartIID]='" + chartIID + "' AND [FieldName]='" + columnName + "' AND [XYZFlag]=0");
                    if (rows.Length > 0)
                    {
                        // The X and Z forms reuse the row's FieldName rather than its IID, unlike
                        // the Y and pivot forms.
                        result = "[" + Convert.ToString(rows[0]["FieldName"]) + "-X]";
                        return result;
                    }
                    rows = chartXYZTable.Select("[ChartIID]='" + chartIID + "' AND [FieldName]='" + columnName + "' AND [XYZFlag]=2");
                    if (rows.Length > 0)
                    {
                        result = "[" + Convert.ToString(rows[0]["FieldName"]) + "-Z]";
                        return result;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// replace dataset's object iid
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="epi"></param>
        /// <returns></returns>
        public static void ReplaceCompositionDataTable(DataSet dataSet,
            PackageInfo epi, DataTable constructObject)
        {
            string dataTableTableName = "DataTable";
            if (dataSet.Tables.Contains(dataTableTableName))
            {
                DataTable dt = dataSet.Tables[dataTableTableName];
                DataTable constructDataTable = constructObject;

                // Only composite rows are rewritten in place, and none are removed, so the
                // backward walk does not change which rows are visited.
                for (int i = dt.Rows.Count - 1; i >= 0; i--)
                {
                    DataRow dr = dt.Rows[i];
                    // A DBNull Type skips the row; a non-numeric Type makes Convert.ToInt32 throw
                    // and ends the whole method.
                    if (dr["Type"] != DBNull.Value &&
                        Convert.ToInt32(dr["Type"]) == (int)DataTableTypeEnum.Composite)
                    {
                        DTTableSQL dtTableSQL =
                            DataTableSecurity.GetDTTableSQLInfo(Convert.ToString(dr["DataTableSQL"]));

                        List<string> dtReferenceIids = new List<string>();
                        // AnalyseSQL fills dtReferenceIids with the data table IIDs that the
                        // composite SQL refers to.
                        AnalyseSQL(dtReferenceIids, dtTableSQL.DataTableSQL);

                        foreach (string dataTableIid in dtReferenceIids)
                        {
                            // Each referenced IID found in the mapping gets every bracketed
                            // occurrence swapped, e.g. "[old]" becomes "[new]" when a row has
                            // oldobjectiid old and newobjectiid new; IIDs with no mapping row are
                            // left as they are.
                            DataRow[] rows = constructDataTable.Select("oldobjectiid='" + dataTableIid + "'");
                            if (rows.Length > 0)
                                dtTableSQL.DataTableSQL = dtTableSQL.DataTableSQL.Replace("[" + dataTableIid + "]",
                                    "[" + Convert.ToString(rows[0]["newobjectiid"]) + "]");
                        }


                        // The SQL info is stamped with the target package's ID before it is
                        // encoded back into the row.
                        dtTableSQL.PackageID = epi.PackageID.ToString();

                        dr["DataTableSQL"] = DataTableSecurity.SetDTTableSQL(dtTableSQL);
                    }
                }
            }
        }

        //每日銷售擴充資料表的EQPConnection需轉換為新的物件IID
        private static void ConvertEQPDC(DataSet dataSet, DataTable constructorObject)
        {
            // For data table rows that are Extend type and pass
            // FICUtility.IsDailySalesExtendDataTable, the EQPConnection element inside the decoded
            // XML is swapped for its new IID from constructorObject.
            int index = dataSet.Tables.IndexOf("DataTable");
            if (index >= 0)
            {
                DataTable dataTable = dataSet.Tables[index];
                DTTableSQL dtTableSql = null;
                int type = 0;
                DataRow[] drArray = null;
                foreach (DataRow dr in dataTable.Rows)
                {
                    // type lives outside the loop, so a row whose Type cannot be converted is
                    // tested with the previous row's type (0 for the first row).
                    try { type = Convert.ToInt32(dr["Type"]); } catch { }
                    if (type == (int)DataTableTypeEnum.Extend
                        && FICUtility.IsDailySalesExtendDataTable(dr["dttypeiid"].ToString()))
                    {
                        dtTableSql = DataTableSecurity.GetDTTableSQLInfo(Convert.ToString(dr["DataTableSQL"]));
                        // The decoded DataTableSQL must be XML here; XElement.Parse throws on
                        // malformed text, and that ends the method.
                        XElement element = XElement.Parse(dtTableSql.DataTableSQL);
                        if (element != null)
                        {
                            XElement cElement = element.Element("EQPConnection");
                            if (cElement != null)
                            {
                                // The connection value is lower-cased before it is used as the
                                // oldobjectiid key.
                                var connValue = cElement.Value.ToLower();
                                drArray = constructorObject.Select("oldobjectiid='" + connValue + "'");
                                if (drArray.Length > 0)
                                {
                                    // Only the element's value changes; the whole XML is
                                    // reserialized and re-encoded into the row so the stored SQL
                                    // carries the new IID.
                                    cElement.Value = drArray[0]["NewObjectIID"].ToString();
                                    dtTableSql.DataTableSQL = element.ToString();
                                    dr["DataTableSQL"] = DataTableSecurity.SetDTTableSQL(dtTableSql);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extend-type data table rows whose DTTypeIID matches, ignoring case, the IID of any
        /// EmbedExtendedDataTable row of the queried DcTypeIID have their ConnectionID set to a
        /// fixed GUID. If the query returns no rows, nothing changes.
        /// </summary>
        private static void SetFIFRSDTConnectionIDToSpecialID(DataSet dataSet, FISqlTransaction tran)
        {
            int index = dataSet.Tables.IndexOf("DataTable");
            if (index >= 0)
            {
                string sql = "select * from EmbedExtendedDataTable where DcTypeIID='76640D29-9ED7-4750-9A63-16CCFA89A0D9'";
                DataTable dtTmp = GetDataTable(tran, sql);
                if (dtTmp != null && dtTmp.Rows.Count > 0)
                {
                    DataTable dataTable = dataSet.Tables[index];
                    int type = 0;
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        // As in ConvertEQPDC, a Type that fails conversion keeps the previous
                        // row's value.
                        try { type = Convert.ToInt32(dr["Type"]); } catch { }
                        if (type == (int)DataTableTypeEnum.Extend)
                        {
                            bool need = false;
                            // Linear scan of the lookup rows per data table row; the first
                            // case-insensitive match is enough.
                            foreach (var item in dtTmp.Rows)
                            {
                                if (string.Equals(((DataRow)item)["IID"].ToString(), dr["DTTypeIID"].ToString(), StringComparison.OrdinalIgnoreCase))
                                {
                                    need = true;
                                    break;
                                }
                            }
                            if (need)
                            {
                                dr["ConnectionID"] = new Guid("00000000-0000-0000-0000-000000000003");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For every chart whose ChartClassIID passes FICUtility.IsFifrsChart, all of its
        /// ChartPivot rows are marked to use the data source. Those rows whose field is one of the
        /// period columns also get Flags cleared. Both Chart and ChartPivot tables must exist, or
        /// nothing happens.
        /// </summary>
        private static void SetFIFRSChartPivot(DataSet dataSet)
        {
            int index = dataSet.Tables.IndexOf("Chart");
            if (index >= 0)
            {
                DataTable charTable = dataSet.Tables[index];

                index = dataSet.Tables.IndexOf("ChartPivot");
                if (index >= 0)
                {
                    DataTable charPivotTable = dataSet.Tables[index];
                    foreach (DataRow drChart in charTable.Rows)
                    {
                        // new Guid throws on a ChartClassIID that is not a valid GUID, such as
                        // DBNull, and the exception leaves the method.
                        if (FICUtility.IsFifrsChart(new Guid(drChart["ChartClassIID"].ToString())))
                        {
                            foreach (DataRow drChartPivot in charPivotTable.Select("ChartIID='" + drChart["IID"].ToString() + "'"))
                            {
                                drChartPivot["UseDataSource"] = (int)EUseDataSourceType.YES;
                                if (IsTheFIFRSSpecialField(drChartPivot["FieldName"].ToString()))
                                {
                                    drChartPivot["Flags"] = 0;
                                }
                            }
                        }
                    }
                }
            }
        }

        private static bool IsTheFIFRSSpecialField(string column)
        {
            // column 只要用來定義 X、Y 軸用的欄位
            bool r = false;
            if (string.IsNullOrEmpty(column)) return r;
            // Matching ignores case and surrounding spaces, so " FiscalYear " counts; null or
            // empty returns false before this point.
            string c = column.Trim().ToLower();
            if (c == "year" || c == "fiscalyear" || c == "month" || c == "fiscalmonth" || c == "period" || c == "fiscalperiod")
            {
                r = true;
            }
            return r;
        }

        /// <summary>
        /// Each language table is built only if it is absent and its source table exists, so a
        /// second call adds nothing. Pivot, axis and aggregate language tables are built only
        /// inside the Board and Chart steps, so they are skipped whenever BoardLanguage or
        /// ChartLanguage already exists.
        /// </summary>
        private static void ProcessPackageLanguage(ref DataSet dataSet)
        {
            if (!dataSet.Tables.Contains("WorkSpaceLanguage"))
            {
                if (dataSet.Tables.Contains("WorkSpace"))
                {
                    ProcessWorkSpaceLanguage(ref dataSet);
                }
            }
            if (!dataSet.Tables.Contains("BoardLanguage"))
            {
                if (dataSet.Tables.Contains("Board"))
                {
                    ProcessBoardLanguage(ref dataSet);
                }
            }
            if (!dataSet.Tables.Contains("ChartLanguage"))
            {
                if (dataSet.Tables.Contains("Chart"))
                {
                    ProcessChartLanguage(ref dataSet);
                }
            }
        }

        /// <summary>
        /// Creates one WorkSpaceLanguage row per WorkSpace row, with a fresh IID, under the default
        /// language code, copying WSPName and WSPDescription.
        /// </summary>
        private static void ProcessWorkSpaceLanguage(ref DataSet dataSet)
        {
            DataTable table = new DataTable();
            table.TableName = "WorkSpaceLanguage";
            table.Columns.Add("IID", typeof(Guid));
            table.Columns.Add("WorkSpaceIID", typeof(Guid));
            table.Columns.Add("LanguageCode", typeof(string));
            table.Columns.Add("WorkSpaceName", typeof(string));
            table.Columns.Add("WorkSpaceDescription", typeof(string));

            DataTable workSpaceTable = dataSet.Tables["WorkSpace"];
            if (workSpaceTable != null)
            {
                foreach (DataRow dr in workSpaceTable.Rows)
                {
                    DataRow newDr = table.NewRow();
                    newDr["IID"] = Guid.NewGuid();
                    newDr["WorkSpaceIID"] = dr["IID"];
                    newDr["LanguageCode"] = FICUtility.DefaultLanguageCode;
                    newDr["WorkSpaceName"] = dr["WSPName"];
                    newDr["WorkSpaceDescription"] = dr["WSPDescription"];
                    table.Rows.Add(newDr);
                }
                // The new table is attached only when the WorkSpace table exists; otherwise it is
                // discarded.
                dataSet.Tables.Add(table);
            }
        }

        /// <summary>
        /// Builds BoardLanguage from Board, then BoardPivotLanguage from BoardPivot when present.
        /// Each row gets a new IID and the default language code.
        /// </summary>
        private static void ProcessBoardLanguage(ref DataSet dataSet)
        {
            DataTable table = new DataTable();
            table.TableName = "BoardLanguage";
            table.Columns.Add("IID", typeof(Guid));
            table.Columns.Add("BoardIID", typeof(Guid));
            table.Columns.Add("LanguageCode", typeof(string));
            table.Columns.Add("BoardName", typeof(string));
            table.Columns.Add("BoardDescription", typeof(string));

            DataTable boardTable = dataSet.Tables["Board"];
            if (boardTable != null)
            {
                foreach (DataRow dr in boardTable.Rows)
                {
                    DataRow newDr = table.NewRow();
                    newDr["IID"] = Guid.NewGuid();
                    newDr["BoardIID"] = dr["IID"];
                    newDr["LanguageCode"] = FICUtility.DefaultLanguageCode;
                    newDr["BoardName"] = dr["BoardName"];
                    newDr["BoardDescription"] = dr["BoardDescription"];
                    table.Rows.Add(newDr);
                }
                dataSet.Tables.Add(table);
            }

            if (dataSet.Tables.Contains("BoardPivot"))
            {
                DataTable pivotTable = new DataTable();
                pivotTable.TableName = "BoardPivotLanguage";
                pivotTable.Columns.Add("IID", typeof(Guid));
                pivotTable.Columns.Add("BoardPivotIID", typeof(Guid));
                pivotTable.Columns.Add("LanguageCode", typeof(string));
                pivotTable.Columns.Add("BoardPivotCaption", typeof(string));
                pivotTable.Columns.Add("BoardIID", typeof(Guid));

                DataTable boardPivotTable = dataSet.Tables["BoardPivot"];

                if (boardPivotTable != null)
                {
                    foreach (DataRow dr in boardPivotTable.Rows)
                    {
                        DataRow newDr = pivotTable.NewRow();
                        newDr["IID"] = Guid.NewGuid();
                        newDr["BoardPivotIID"] = dr["IID"];
                        newDr["LanguageCode"] = FICUtility.DefaultLanguageCode;
                        newDr["BoardPivotCaption"] = dr["Caption"];
                        // BoardIID is copied from the pivot row so the language entry keeps its
                        // link to the owning board.
                        newDr["BoardIID"] = dr["BoardIID"];
                        pivotTable.Rows.Add(newDr);
                    }
                    dataSet.Tables.Add(pivotTable);
                }
            }
        }

        /// <summary>
        /// Builds ChartLanguage from Chart and then the dependent chart language tables. The title
        /// comes from the ChartPropertyValue table rather than from the Chart row, and both Y
        /// labels start as empty strings.
        /// </summary>
        private static void ProcessChartLanguage(ref DataSet dataSet)
        {
            DataTable table = new DataTable();
            table.TableName = "ChartLanguage";
            table.Columns.Add("IID", typeof(Guid));
            table.Columns.Add("ChartIID", typeof(Guid));
            table.Columns.Add("LanguageCode", typeof(string));
            table.Columns.Add("ChartName", typeof(string));
            table.Columns.Add("ChartDescription", typeof(string));
            table.Columns.Add("ChartTitle", typeof(string));
            table.Columns.Add("ChartNote", typeof(string));
            table.Columns.Add("ChartInternalNote", typeof(string));
            table.Columns.Add("ChartYLable", typeof(string));
            table.Columns.Add("ChartSecondYLable", typeof(string));

            DataTable chartTable = dataSet.Tables["Chart"];
            if (chartTable != null)
            {
                foreach (DataRow dr in chartTable.Rows)
                {
                    DataRow newDr = table.NewRow();
                    newDr["IID"] = Guid.NewGuid();
                    newDr["ChartIID"] = dr["IID"];
                    newDr["LanguageCode"] = FICUtility.DefaultLanguageCode;
                    newDr["ChartName"] = dr["ChartName"];
                    newDr["ChartDescription"] = dr["ChartDescription"];
                    newDr["ChartTitle"] = GetChartTitle(dataSet, dr["IID"].ToString());
                    // The source columns are plural (ChartNotes, ChartInternalNotes) while the
                    // language columns are singular.
                    newDr["ChartNote"] = dr["ChartNotes"];
                    newDr["ChartInternalNote"] = dr["ChartInternalNotes"];
                    newDr["ChartYLable"] = "";
                    newDr["ChartSecondYLable"] = "";
                    table.Rows.Add(newDr);
                }
                dataSet.Tables.Add(table);

                // The pivot, axis and aggregate language tables are built only after ChartLanguage
                // is added, and only when a Chart table exists.
                ProcessChartOtherLanguage(ref dataSet);
            }
        }

        /// <summary>
        /// Adds up to three tables, each only when its source exists: ChartPivotLanguage from
        /// ChartPivot, ChartXYLanguage from ChartXYZ, and ChartAggregateLanguage from
        /// ChartTotalRowColumnObject. Each row gets a new IID, the default language code and its
        /// ChartIID.
        /// </summary>
        private static void ProcessChartOtherLanguage(ref DataSet dataSet)
        {
            if (dataSet.Tables.Contains("ChartPivot"))
            {
                DataTable table = new DataTable();
                table.TableName = "ChartPivotLanguage";
                table.Columns.Add("IID", typeof(Guid));
                table.Columns.Add("ChartPivotIID", typeof(Guid));
                table.Columns.Add("LanguageCode", typeof(string));
                table.Columns.Add("ChartPivotCaption", typeof(string));
                table.Columns.Add("ChartPivotDescription", typeof(string));
                table.Columns.Add("ChartIID", typeof(Guid));

                DataTable chartTable = dataSet.Tables["ChartPivot"];
                if (chartTable != null)
                {
                    foreach (DataRow dr in chartTable.Rows)
                    {
                        DataRow newDr = table.NewRow();
                        newDr["IID"] = Guid.NewGuid();
                        newDr["ChartPivotIID"] = dr["IID"];
                        newDr["LanguageCode"] = FICUtility.DefaultLanguageCode;
                        newDr["ChartPivotCaption"] = dr["Caption"];
                        newDr["ChartPivotDescription"] = dr["Description"];
                        newDr["ChartIID"] = dr["ChartIID"];
                        table.Rows.Add(newDr);
                    }
                    dataSet.Tables.Add(table);
                }
            }

            if (dataSet.Tables.Contains("ChartXYZ"))
            {
                DataTable table = new DataTable();
                // The table is named ChartXYLanguage even though its source is ChartXYZ, so rows
                // for every XYZFlag value are included.
                table.TableName = "ChartXYLanguage";
                table.Columns.Add("IID", typeof(Guid));
                table.Columns.Add("ChartXYIID", typeof(Guid));
                table.Columns.Add("LanguageCode", typeof(string));
                table.Columns.Add("ChartXYCaption", typeof(string));
                table.Columns.Add("ChartXYDescription", typeof(string));
                table.Columns.Add("ChartIID", typeof(Guid));

                DataTable chartTable = dataSet.Tables["ChartXYZ"];
                if (chartTable != null)
                {
                    foreach (DataRow dr in chartTable.Rows)
                    {
                        DataRow newDr = table.NewRow();
                        newDr["IID"] = Guid.NewGuid();
                        newDr["ChartXYIID"] = dr["IID"];
                        newDr["LanguageCode"] = FICUtility.DefaultLanguageCode;
                        newDr["ChartXYCaption"] = dr["Caption"];
                        newDr["ChartXYDescription"] = dr["Description"];
                        newDr["ChartIID"] = dr["ChartIID"];
                        table.Rows.Add(newDr);
                    }
                    dataSet.Tables.Add(table);
                }
            }

            if (dataSet.Tables.Contains("ChartTotalRowColumnObject"))
            {
                DataTable table = new DataTable();
                table.TableName = "ChartAggregateLanguage";
                table.Columns.Add("IID", typeof(Guid));
                table.Columns.Add("ChartAggregateIID", typeof(Guid));
                table.Columns.Add("LanguageCode", typeof(string));
                table.Columns.Add("ChartAggregateName", typeof(string));
                table.Columns.Add("ChartIID", typeof(Guid));

                DataTable chartTable = dataSet.Tables["ChartTotalRowColumnObject"];
                if (chartTable != null)
                {
                    foreach (DataRow dr in chartTable.Rows)
                    {
                        DataRow newDr = table.NewRow();
                        newDr["IID"] = Guid.NewGuid();
                        newDr["ChartAggregateIID"] = dr["IID"];
                        newDr["LanguageCode"] = FICUtility.DefaultLanguageCode;
                        // The aggregate's display name is taken from the source row's FixValue
                        // column.
                        newDr["ChartAggregateName"] = dr["FixValue"];
                        newDr["ChartIID"] = dr["ChartIID"];
                        table.Rows.Add(newDr);
                    }
                    dataSet.Tables.Add(table);
                }
            }
        }

        /// <summary>
        /// Returns the StringValue of the first ChartPropertyValue row whose PropertyName is
        /// ChartTitle for the chart, or an empty string when the table or row is missing.
        /// </summary>
        private static string GetChartTitle(DataSet dataSet, string chartIID)
        {
            string r = string.Empty;

            if (dataSet.Tables.Contains("ChartPropertyValue"))
            {
                DataTable chartPropertyValueTable = dataSet.Tables["ChartPropertyValue"];
                if (chartPropertyValueTable != null)
                {
                    DataRow[] rows = chartPropertyValueTable.Select(string.Format("PropertyName='ChartTitle' and ChartIID='{0}'", chartIID));
                    if (rows != null && rows.Length > 0)
                    {
                        r = rows[0]["StringValue"].ToString();
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Lists the data connections marked virtual in OriginalObjects and rewrites each one's
        /// ConnectionString as an encoded blank string that carries the package ID and publish and
        /// secret flags. Rows that are not virtual are left unchanged. Both DataConnection and
        /// OriginalObjects tables must exist, or an empty list is returned.
        /// </summary>
        public static List<VirtualDC> GetVirtualDC(DataSet dataSet, PackageInfo package)
        {
            List<VirtualDC> vdList = new List<VirtualDC>();
            if (dataSet.Tables.Contains("DataConnection")
                && dataSet.Tables.Contains("OriginalObjects"))
            {
                // A single DCConnectionString is reused across rows; each virtual row sets both
                // PublishType and SecretType before encoding, so no flag carries over from one row
                // to the next.
                DCConnectionString dcCS = new DCConnectionString();
                dcCS.ConnectionString = "";
                dcCS.PackageID = package.PackageID.ToString();

                foreach (DataRow dr in dataSet.Tables["DataConnection"].Rows)
                {
                    // The filter is set on the shared DefaultView and is still in place on
                    // OriginalObjects after the method returns.
                    dataSet.Tables["OriginalObjects"].DefaultView.RowFilter =
                        "ObjectType=" + ((int)OriginalObjectType.DataConnection).ToString() +
                        " and ObjectId='" + dr["IID"].ToString() + "'";

                    // Only exactly one matching OriginalObjects row counts; zero or several
                    // matches skip the connection. Flags are compared as lower-cased text against
                    // "true".
                    if (dataSet.Tables["OriginalObjects"].DefaultView.Count == 1 &&
                        dataSet.Tables["OriginalObjects"].DefaultView[0]["IsVirtual"].ToString().ToLower() == "true")
                    {
                        VirtualDC vd = new VirtualDC();
                        vd.IID = dr["IID"].ToString();
                        vd.DataConntionIID = vd.IID;
                        vd.VirtualDCName = dr["ConnectionName"].ToString();

                        if (dataSet.Tables["OriginalObjects"].DefaultView[0]["IsUserCanPublish"].ToString().ToLower() == "true")
                        {
                            dcCS.PublishType = 1;
                        }
                        else
                        {
                            dcCS.PublishType = 0;
                        }
                        // The secret flag is the inverse of IsProtect: protected gives SecretType
                        // 0, otherwise 1.
                        if (dataSet.Tables["OriginalObjects"].DefaultView[0]["IsProtect"].ToString().ToLower() == "true")
                        {
                            dcCS.SecretType = 0;
                        }
                        else
                        {
                            dcCS.SecretType = 1;
                        }

                        dr["ConnectionString"] = DataTableSecurity.SetDCConnectionString(dcCS);

                        vdList.Add(vd);
                    }
                }
            }

            return vdList;
        }

        /// <summary>
        /// Replaces the package's PackageList entries of one object type for the given IIDs:
        /// deletes any existing rows, then inserts one new row per IID. An empty list does nothing.
        /// An IID listed twice gets two rows.
        /// </summary>
        private static void SavePackageListObject(string packageID, BusinessObjectType type,
            List<string> iids, FISqlTransaction tran)
        {
            if (iids.Count > 0)
            {
                // Package ID and type go through the {0}/{1} arguments of ExecSQL, while the IID
                // list is inlined with quotes doubled by EscapeSqlLiterals.
                tran.ExecSQL("delete from PackageList where PackageIID={0} and ObjectType={1} and ObjectIID in ('" +
                    string.Join("', '", EscapeSqlLiterals(iids)) + "')", new object[] { packageID, (int)type });

                PackageList pl;
                foreach (string iid in iids)
                {
                    pl = new PackageList();
                    pl.IID = Guid.NewGuid().ToString();
                    pl.PackageIID = packageID;
                    pl.ObjectIID = iid;
                    pl.ObjectType = (int)type;
                    Add<PackageList>(tran, "PackageList", pl);
                }
            }
        }

        /// <summary>
        /// Saves a DataSet table through SaveDataTable, and retries once after adding any columns
        /// the database table has but the DataTable lacks. Example: a first failure reads the
        /// schema with a query that returns no rows; if a column is found missing, it is added with
        /// its database type and the save runs again. If the second attempt fails, if no column was
        /// missing, or if the schema query throws, the original error is rethrown wrapped with the
        /// same message.
        /// </summary>
        private static void SaveDataTableByAdd(DataSet dataSet, string tableName, FISqlTransaction tran, params string[] ignores)
        {
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dt = dataSet.Tables[tableName];
                bool tryToAdd = false;
                while (true)
                {
                    try
                    {
                        SaveDataTable(tran, dt, ignores);
                    }
                    catch (Exception ex)
                    {
                        if (!tryToAdd)
                        {
                            try
                            {
                                bool added = false;
                                // "where 1=2" returns no rows but still gives the full column list
                                // and types.
                                string testSql = "select * from " + tableName + " where 1=2";
                                DataTable columnTest = tran.GetDataTableBySQL(testSql);
                                foreach (DataColumn column in columnTest.Columns)
                                {
                                    if (!dt.Columns.Contains(column.ColumnName))
                                    {
                                        dt.Columns.Add(column.ColumnName, column.DataType);
                                        added = true;
                                    }
                                }
                                if (added)
                                {
                                    tryToAdd = true;
                                    continue;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        throw new Exception(ex.Message, ex);
                    }
                    // Reached only after a successful save, ending the retry loop.
                    break;
                }
            }
        }

        /// <summary>
        /// Loads each listed data table and, for extend types other than Excel, passes a decrypted
        /// copy's DataTableSQL to ExtendedDTWrapper.SetValue in Modify mode.
        /// </summary>
        private static void ExtendedDTReg(List<string> dtList, FISqlTransaction tran)
        {
            DataTableStructure dt;
            for (int i = 0; i < dtList.Count; i++)
            {
                dt = GetObject<DataTableStructure>(tran, "DataTable", dtList[i]);
                if (FICUtility.IsExtendDataTableExceptExcel(dt.DTTypeIID))
                {
                    DataTableStructure newDt = DataTableSecurity.DecryptDataTableCopy(dt);
                    ExtendedDTWrapper.SetValue(dt, null, true, null, newDt.DataTableSQL, EMSetValue.Modify);
                }
            }

        }
        #region ForDataTable
        /// <summary>
        /// Turns a value into a Guid: null gives Guid.Empty, a boxed Guid is returned as it is,
        /// anything else is parsed from its text. Any parse failure, e.g. DBNull or "abc", also
        /// yields Guid.Empty instead of throwing.
        /// </summary>
        private static Guid ToGuid(object v)
        {
            try
            {
                if (v == null)
                    return Guid.Empty;

                if (v is Guid)
                    return (Guid)v;

                return new Guid(v.ToString());
            }
            catch
            {
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Returns the DataTableSql of the first row whose IID matches ignoring case; an empty
        /// string when the table is null or no row matches.
        /// </summary>
        private static string GetCompositeSql(string iid, DataTable dtList)
        {
            string retsql = "";
            if (dtList == null)
                return retsql;
            foreach (DataRow dr in dtList.Rows)
            {
                if (string.Equals(dr["IID"].ToString(), iid, StringComparison.OrdinalIgnoreCase))
                {
                    retsql = dr["DataTableSql"].ToString();
                    break;
                }
            }
            return retsql;
        }

        /// <summary>
        /// Appends each item of tmp not already in result, ignoring case; because result grows as
        /// it goes, duplicates inside tmp are also added only once. Cost is proportional to the
        /// product of the list sizes.
        /// </summary>
        private static void CustomAddRange(List<string> result, List<string> tmp)
        {
            bool has;
            foreach (string refern in tmp)
            {
                has = false;
                foreach (string has1 in result)
                {
                    if (string.Equals(refern, has1, StringComparison.OrdinalIgnoreCase))
                    {
                        has = true;
                        break;
                    }
                }
                if (!has)
                {
                    result.Add(refern);
                }
            }
        }

        /// <summary>
        /// Makes values usable inside single-quoted SQL literals: null becomes empty and each quote
        /// is doubled, e.g. a'b becomes a''b.
        /// </summary>
        private static string[] EscapeSqlLiterals(List<string> values)
        {
            return values.Select(v => (v ?? string.Empty).Replace("'", "''")).ToArray();
        }

        /// <summary>
        /// Returns the given data table IIDs together with every table reachable from them through
        /// TableRelation and TransformationTable links. It then adds the GUID references found in
        /// the SQL of any given IID that appears in the datatable Type=1 rows. The result keeps the
        /// order of first discovery, and duplicates are removed ignoring case only in the composite
        /// step.
        /// </summary>
        public static List<string> FindDataTableReferenceDataTable(List<string> dtIIDs)
        {
            string sql = "select MasterTableIID as tid,RelationTableIID as rid from TableRelation \r\n" +
                "union \r\n" +
                "select ContactIID as tid,SelectedDataTableIID as rid from TransformationTable";

            DataTable dtTmp = FICDbAccess.GetDataTableBySQL(sql);
            // Groups the union rows into a map from tid to all its rid values, so each table's
            // links are found with one lookup.
            Dictionary<string, List<string>> mapRTID = dtTmp.Rows.Cast<DataRow>()
                .GroupBy(r => Convert.ToString(r[0]))
                .ToDictionary(g => g.Key, g => g.Select(r => Convert.ToString(r[1])).ToList());

            Dictionary<string, int> mapTID = new Dictionary<string, int>();

            Action<IEnumerable<string>> InsertTID = null;
            // Entries already visited are skipped, so a cycle in TableRelation or
            // TransformationTable is walked only once.
            InsertTID = (lst) =>
            {
                foreach (var v in lst)
                {
                    // mapTID is the visited set; entries equal to Guid.Empty's text are dropped.
                    // Key matching here is case-sensitive.
                    if (!string.Equals(v, Guid.Empty.ToString(), StringComparison.OrdinalIgnoreCase)
                        && !mapTID.ContainsKey(v))
                    {
                        mapTID[v] = 1;

                        List<string> refTids;
                        if (mapRTID.TryGetValue(v, out refTids))
                        {
                            // Recursion depth grows with the length of the longest reference
                            // chain.
                            InsertTID(refTids);
                        }
                    }
                }
            };
            InsertTID(dtIIDs);

            List<string> result = mapTID.Keys.ToList();

            // 檢查
            // 需求：根據參照 Table 檢查是否有參照到 Composite Table
            DTTableSQL provider = null;
            DataTable tablerelationTable = FICDbAccess.GetDataTableBySQL("select IID, DataTableSql from datatable where Type=1");
            string cSql = "";
            // Only the IIDs passed in are checked for composite SQL; tables reached through
            // relations are not.
            foreach (string dataTableIID in dtIIDs)
            {
                try
                {
                    cSql = GetCompositeSql(dataTableIID, tablerelationTable);
                    if (!string.IsNullOrEmpty(cSql))
                    {
                        provider = DataTableSecurity.GetDTTableSQLInfo(cSql);
                        List<string> listStr = new List<string>();
                        AnalyseSQL(listStr, provider.DataTableSQL);
                        // Walks backwards so RemoveAt does not shift entries not yet checked;
                        // anything new Guid cannot parse is discarded.
                        for (int i = listStr.Count - 1; i >= 0; i--)
                        {
                            try
                            {
                                new Guid(listStr[i]);
                            }
                            catch
                            {
                                listStr.RemoveAt(i);
                            }
                        }
                        CustomAddRange(result, listStr);
                    }
                }
                catch
                {
                }
            }

            return result;
        }

        /// <summary> 檢查DataTable有無參照到DataConnection</summary>
        public static List<string> FindDataTableReferenceDataConnection(List<string> dtIIDs)
        {
            // Returns the distinct ConnectionID of the given data tables; a null or empty list
            // returns an empty result without querying.
            var result = new List<string>();
            if (dtIIDs == null || dtIIDs.Count == 0) return result;

            var sql = "select distinct ConnectionID from DataTable where IID in ('" + string.Join("','", EscapeSqlLiterals(dtIIDs)) + "')";
            var schedules = FICDbAccess.GetDataTableBySQL(sql);

            foreach (DataRow row in schedules.Rows)
                result.Add(row["ConnectionID"].ToString());

            return result;
        }

        /// <summary>檢查DataTable裡有無參照到AsOfSource</summary>
        public static List<string> FindDataTableReferenceSqlQuery(List<string> dtIIDs)
        {
            // Returns the distinct non-empty AsOfSource values of the given data tables; empty and
            // null values are filtered in the SQL itself.
            var result = new List<string>();
            if (dtIIDs == null || dtIIDs.Count == 0) return result;

            var sql = "select distinct AsOfSource from DataTable where IID in ('" + string.Join("','", EscapeSqlLiterals(dtIIDs)) + "') and AsOfSource <> '' and AsOfSource is not null";
            var schedules = FICDbAccess.GetDataTableBySQL(sql);

            foreach (DataRow row in schedules.Rows)
                result.Add(row["AsOfSource"].ToString());

            return result;
        }

        /// <summary>檢查SQLQuery裡有無參照到DataConnection</summary>
        public static List<string> FindSqlQueryReferenceDataConnection(List<string> iids)
        {
            // Reads ConnectionIID from the DataTableCacheSchedule rows whose IID is in the list,
            // one entry per distinct value.
            var result = new List<string>();
            if (iids == null || iids.Count == 0) return result;

            var sql = "select distinct ConnectionIID from DataTableCacheSchedule where IID in ('" + string.Join("','", EscapeSqlLiterals(iids)) + "')";
            var tids = FICDbAccess.GetDataTableBySQL(sql);

            foreach (DataRow row in tids.Rows)
                result.Add(row["ConnectionIID"].ToString());

            return result;
        }

        /// <summary>檢查Message有無參照到Plugins</summary>
        public static List<string> FindMessageReferencePlugins(List<string> iids)
        {
            // Returns the distinct PluginIID values of the given messages' filters; empty values,
            // including DBNull, which converts to an empty string, are dropped in code.
            var result = new List<string>();
            if (iids == null || iids.Count == 0) return result;

            var sql = "select distinct PluginIID from MessageFilter where MessageIID in ('" + string.Join("','", EscapeSqlLiterals(iids)) + "')";
            var plugins = FICDbAccess.GetDataTableBySQL(sql);

            foreach (DataRow row in plugins.Rows)
            {
                string piid = row["PluginIID"].ToString();
                if (!string.IsNullOrEmpty(piid))
                    result.Add(piid);
            }

            return result;
        }
        #endregion ForDataTable
    }
}

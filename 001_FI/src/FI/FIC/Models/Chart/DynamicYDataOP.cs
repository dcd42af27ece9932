/*
 * Stores and reloads a chart's dynamic Y-axis setup and its cached chart data, using SQL run
 * through FIDbTransaction and ManagerBase.FICDbAccess. The proportion setup has three linked
 * tables: one composition row with the match-field string, proportion rows, and colour rows keyed
 * to a proportion's IID; GetTargetY rebuilds the same tree from them. Data rows are flattened into
 * one database row per source row and Y field, with the X values serialized as a JSON key/value
 * list; GetDynamicYData and GetGaugeDynamicData turn them back into a DataTable. Each public
 * writer takes an optional transaction and opens and commits its own when given null.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BLObject;
using Zenlanix.Data;
using System.Data;
using System.Collections;
using Zenlanix;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Models.Chart
{
    /// <summary>
    /// Holds only static members and no state, so every call works directly against the database.
    /// </summary>
    public class DynamicYDataOP
    {
        /// <summary>
        /// 添加动态Y轴数据比例
        /// </summary>
        public static void AddChartDynamicYProportions(FIDbTransaction tran, String chartIID, ChartTargetYStructure targetY)
        {
            // With no caller transaction, the work runs in a private one that commits only if
            // tran_AddChartDynamicYProportions returns without throwing. A caller-supplied
            // transaction is never committed here, so the caller decides when the inserts become
            // permanent.
            if (tran == null)
            {
                using (FIDbTransaction tranc = ManagerBase.BeginFICDbTransaction())
                {
                    tran_AddChartDynamicYProportions(tranc, chartIID, targetY);
                    tranc.Commit();
                }
            }
            else
            {
                tran_AddChartDynamicYProportions(tran, chartIID,targetY);
            }
        }
        /// <summary>
        /// Rows are only inserted; nothing existing for chartIID is removed first, so a repeated
        /// save without DeleteDynamicYData adds a second set of rows. A null targetY writes
        /// nothing.
        /// </summary>
        private static void tran_AddChartDynamicYProportions(FIDbTransaction tran, String chartIID, ChartTargetYStructure targetY)
        {
            if (targetY!=null)
            {
                if (targetY.TargetYProportions != null)
                {
                    // The stored OrderIndex is the proportion's position in the list, overwriting
                    // any value it already had. For example, three proportions are saved as 0, 1
                    // and 2, and GetTargetY reads them back in that order.
                    int i = 0;
                    foreach (ChartDYPStructure temp in targetY.TargetYProportions)
                    {
                        temp.OrderIndex =i;
                        // The public overload is called with the same non-null transaction, so it
                        // does not open a nested one and all proportions commit or fail together.
                        AddChartDynamicYProportion(tran, chartIID, temp);
                        i++;
                    }
                }
                if (targetY.TargetYMatchFields != null)
                {
                    // The composition row is written only when TargetYMatchFields is non-null.
                    // GetTargetY treats a missing or empty XStructure as "no dynamic Y", so it
                    // then returns null even though proportion rows exist.
                    ChartDynamicYDataComposition composition = new ChartDynamicYDataComposition()
                    {
                         IID=Guid.NewGuid().ToString(),
                        ChartIID=chartIID,
                        XStructure= targetY.TargetYMatchFields
                    };
                    tran.ExecSQL("insert into ChartDynamicYDataComposition(IID,ChartIID,XStructure) values({0},{1},{2}) ", composition.IID, composition.ChartIID, composition.XStructure);
                }
            }
        }

        /// <summary>
        /// 添加单个的比例
        /// </summary>
        public static void AddChartDynamicYProportion(FIDbTransaction tran, String chartIID, ChartDYPStructure dyp)
        {
            if (tran == null)
            {
                using (FIDbTransaction tranc = ManagerBase.BeginFICDbTransaction())
                {
                    tran_AddChartDynamicYProportion(tranc, chartIID, dyp);
                    tranc.Commit();
                }
            }
            else
            {
                tran_AddChartDynamicYProportion(tran, chartIID, dyp);
            }
        }
        /// <summary>
        /// Writes one proportion row and its colour rows. The colour rows point back through
        /// ProportionIID, which is why the proportion's own IID must already be set by the caller.
        /// </summary>
        private static void tran_AddChartDynamicYProportion(FIDbTransaction tran, String chartIID, ChartDYPStructure dyp)
        {
            if (dyp != null)
            {
                // ChartIID is stamped onto the caller's object, so the passed structure is changed
                // as a side effect.
                dyp.ChartIID = chartIID;
                tran.ExecSQL("insert into  ChartDynamicYProportion(IID,ChartIID,SourceYCaption,TargetYCaption,Visible,OrderIndex) values({0},{1},{2},{3},{4},{5})",
                    dyp.IID, dyp.ChartIID, dyp.SourceYCaption, dyp.TargetYCaption, dyp.Visible, dyp.OrderIndex);
                if (dyp.ProportionColors != null)
                {
                    // Colours get the same treatment as proportions: each is tied to dyp.IID and
                    // numbered 0, 1, 2… by list position, replacing any OrderIndex it held.
                    int i = 0;
                    foreach (ChartDynamicYColor c in dyp.ProportionColors)
                    {
                        c.ProportionIID = dyp.IID;
                        c.OrderIndex =i;
                        tran.ExecSQL("insert into  ChartDynamicYColor(IID,ProportionIID,MinValue,MaxValue,BackColor,ForeColor,OrderIndex) values({0},{1},{2},{3},{4},{5},{6})",
                            c.IID, c.ProportionIID, c.MinValue, c.MaxValue, c.BackColor, c.ForeColor,c.OrderIndex);
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// 获取动态比例
        /// </summary>
        public static ChartTargetYStructure GetTargetY(String chartIID)
        {
            // Stays null unless a composition row with a non-empty XStructure exists, so callers
            // must handle a null result.
            ChartTargetYStructure targetY=null;
            //获取动态比列的匹配字段
            ChartDynamicYDataComposition dataComposition = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartDynamicYDataComposition>("select * from ChartDynamicYDataComposition where ChartIID={0}", chartIID).FirstOrDefault();
            // Only the first composition row returned is used, if more than one exists for the
            // chart.
            if (dataComposition != null && !string.IsNullOrEmpty(dataComposition.XStructure))
            {
                targetY = new ChartTargetYStructure();
                //获取所有动态比例
                List<ChartDYPStructure> dyps = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartDYPStructure>("select * from ChartDynamicYProportion where ChartIID={0} order by OrderIndex", chartIID).ToList();

                //获取所有颜色
                foreach (ChartDYPStructure dyp in dyps)
                {
                    // One query per proportion fetches its colours. They are ordered by
                    // OrderIndex, with MinValue breaking ties, so colours saved by
                    // tran_AddChartDynamicYProportion come back in list order.
                    dyp.ProportionColors =ManagerBase.FICDbAccess.GetObjectsBySQL<ChartDynamicYColor>("select * from ChartDynamicYColor where ProportionIID={0} order by OrderIndex,MinValue", dyp.IID).ToList();
                }
                targetY.TargetYProportions = dyps;
                targetY.TargetYMatchFields = dataComposition.XStructure;
            }
            return targetY;
        }

        #region 数据查询

        /// <summary>
        /// 添加动态Y轴数据
        /// </summary>
        public static void AddDynamicYData(FIDbTransaction tran, DataTable table, String xStructure, List<string> YFields,string chartIID)
        {
            // Same transaction ownership as the other writers: commit here only when no
            // transaction was passed in.
            if (tran == null)
            {
                using (FIDbTransaction tranc = ManagerBase.BeginFICDbTransaction())
                {
                    tran_AddDynamicYData(tranc, table, xStructure, YFields, chartIID);
                    tranc.Commit();
                }
            }
            else
            {
                tran_AddDynamicYData(tran, table, xStructure, YFields, chartIID);
            }
        }
        /// <summary>
        /// Replaces all cached ChartDynamicYData rows for the chart with the contents of table. A
        /// null table leaves the existing rows untouched, because the delete sits inside the null
        /// check.
        /// </summary>
        private static void tran_AddDynamicYData(FIDbTransaction tran, DataTable table, String xStructure, List<String> YFields, string chartIID)
        {
            if (table != null)
            {
                // The X structure is a '+'-joined list of column names, and empty pieces are
                // dropped. For example, "A+B++C" yields A, B and C.
                String[] fields = xStructure.Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
                //先去掉字段上已有的包装
                for (int i = 0; i < fields.Length; i++)
                {
                    fields[i] = StringProcessor.DataColumnNameRemoveWrapper(fields[i]);
                }
                // Note that this rewrites the caller's YFields list in place, so the caller sees
                // the processed names after the call.
                for (int i = 0; i < YFields.Count; i++)
                {
                    YFields[i] = StringProcessor.DataColumnNameRemoveWrapper(YFields[i]);
                }
                // Every X and Y column must exist in the table before anything is deleted. A
                // missing one throws FIError.Exception with the code shown, and the old data stays
                // as it was.
                foreach (String tempField in fields)
                {
                    if (!table.Columns.Contains(tempField))
                    { throw FIError.Exception(1694654839u); }
                }
                foreach (String tempY in YFields)
                {
                    if (!table.Columns.Contains(tempY))
                    {
                        throw FIError.Exception(1694654839u);
                    }
                }
                System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                // The old rows are removed in the same transaction as the new inserts, so without
                // a commit neither change is kept.
                tran.ExecSQL("delete from ChartDynamicYData where ChartIID={0}",chartIID);
                int rowIndex = 0;
                foreach (DataRow r in table.Rows)
                {
                    // Each row's X values become a list of Key (column name) and Value (cell text)
                    // pairs. JavaScriptSerializer writes it as JSON, for example
                    // [{"Key":"Region","Value":"East"},{"Key":"Year","Value":"2020"}]. The readers
                    // group on this exact string, so equal X values must serialize identically.
                    List<DictionaryEntry> list = fields.Select(tempField =>
                    {
                        return new DictionaryEntry()
                        {
                            Key = tempField,
                            Value = r[tempField].ToString()
                        };
                    }).ToList();
                    String XString = ser.Serialize(list);
                    // Each source row produces one database row per Y field. For example, 2 rows
                    // with YFields Sales and Cost produce 4 rows at (RowIndex, ColIndex) = (0,0),
                    // (0,1), (1,0), (1,1).
                    int colIndex = 0;
                    foreach (String YField in YFields)
                    {
                        // DBNull cells are stored as 0. Any other value goes through
                        // Convert.ToDecimal, which throws for text that is not a number and so
                        // aborts the whole save.
                        ChartDynamicYData data = new ChartDynamicYData()
                        {
                            ChartIID=chartIID,
                            IID=Guid.NewGuid().ToString(),
                            XValue = XString,
                            YField = YField,
                            YValue = r[YField] == DBNull.Value ? 0 : Convert.ToDecimal(r[YField]),
                            RowIndex = rowIndex,
                            ColIndex=colIndex
                        };
                        tran.ExecSQL("insert into  ChartDynamicYData(IID,ChartIID,XValue,YField,YValue,RowIndex,ColIndex) values({0},{1},{2},{3},{4},{5},{6})",
                            data.IID, data.ChartIID, data.XValue, data.YField, data.YValue, data.RowIndex, data.ColIndex);
                        colIndex++;
                    }
                    rowIndex++;
                }
            }
        }

        /// <summary>
        /// 添加单值Y轴数据
        /// </summary>
        public static void AddGaugeDynamicData(FIDbTransaction tran, DataTable table, String xStructure, List<string> YFields, string chartIID,string YIID)
        {
            if (tran == null)
            {
                using (FIDbTransaction tranc = ManagerBase.BeginFICDbTransaction())
                {
                    tran_AddGaugeDynamicData(tranc, table, xStructure, YFields, chartIID, YIID);
                    tranc.Commit();
                }
            }
            else
            {
                tran_AddGaugeDynamicData(tran, table, xStructure, YFields, chartIID, YIID);
            }
        }
        /// <summary>
        /// Gauge counterpart of tran_AddDynamicYData, scoped by both chartIID and YIID. Column
        /// names are used as given, with no wrapper processing, and no ColIndex is stored.
        /// </summary>
        private static void tran_AddGaugeDynamicData(FIDbTransaction tran, DataTable table, String xStructure, List<String> YFields, string chartIID,string YIID)
        {
            if (table != null)
            {
                // As in the dynamic-Y writer, the '+'-split X fields and all Y fields are
                // validated against the table before the delete, so a bad column name leaves the
                // stored data alone.
                String[] fields = xStructure.Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (String tempField in fields)
                {
                    if (!table.Columns.Contains(tempField))
                    { throw FIError.Exception(1694654839u); }
                }
                foreach (String tempY in YFields)
                {
                    if (!table.Columns.Contains(tempY))
                    {
                        throw FIError.Exception(1694654839u);
                    }
                }
                System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                // Only the rows for this chart and this Y item are replaced, so the gauge data of
                // other Y items on the same chart survives.
                tran.ExecSQL("delete from ChartGaugeDynamicData where ChartIID={0} and YIID={1}", chartIID,YIID);
                int rowIndex = 0;
                foreach (DataRow r in table.Rows)
                {
                    List<DictionaryEntry> list = fields.Select(tempField =>
                    {
                        return new DictionaryEntry()
                        {
                            Key = tempField,
                            Value = r[tempField].ToString()
                        };
                    }).ToList();
                    String XString = ser.Serialize(list);
                    // Each source row again produces one database row per Y field. All of them
                    // share the row's RowIndex and its serialized X string, and nulls become 0 as
                    // above.
                    foreach (String YField in YFields)
                    {
                        ChartGaugeDynamicData data = new ChartGaugeDynamicData()
                        {
                            YIID=YIID,
                            ChartIID = chartIID,
                            IID = Guid.NewGuid().ToString(),
                            XValue = XString,
                            YField = YField,
                            YValue = r[YField] == DBNull.Value ? 0 : Convert.ToDecimal(r[YField]),
                            RowIndex = rowIndex,
                        };
                        tran.ExecSQL("insert into  ChartGaugeDynamicData(IID,ChartIID,YIID,XValue,YField,YValue,RowIndex) values({0},{1},{2},{3},{4},{5},{6})",
                            data.IID, data.ChartIID,data.YIID, data.XValue, data.YField, data.YValue, data.RowIndex);
                    }
                    rowIndex++;
                }
            }
        }

        /// <summary>
        /// 返回用以让系统加载动态y的YField
        /// </summary>
        public static List<String> GetDynamicYFields(List<ChartY> ys)
        {
            // Picks the FieldName of every Y whose type is DynamicY, keeping the input order. If
            // none match, an empty list is returned.
            return ys.Where(tempY=>tempY.YType ==ChartYType.DynamicY).Select(tempY=>tempY.FieldName).ToList();
        }
        /// <summary>
        /// Builds a map from display caption to field name. The readers use it to match serialized
        /// X keys that are captions rather than column names. X captions are added with Add, so two
        /// X entries with the same caption throw; pivot and List Y captions are skipped when
        /// already present.
        /// </summary>
        private static Dictionary<String, String> GetCaptionFieldMap(ChartItem chart)
        {
            Dictionary<String, String> captionFieldDic = new Dictionary<string, string>();
            // The type is chosen from the runtime chart class and then read by reflection. A
            // property that is absent or not the expected list type is simply skipped.
            Type t = null;
            if (chart is D2Chart)
            { t = typeof(D2Chart); }
            else if (chart is D3Chart)
            {
                t = typeof(D3Chart);
            }
            if (t != null)
            {
                System.Reflection.PropertyInfo propertyInfo = t.GetProperty("XS");
                if (propertyInfo != null)
                {

                    List<ChartX> XS = propertyInfo.GetValue(chart, null) as List<ChartX>;
                    if (XS != null)
                    {
                        foreach (ChartX x in XS)
                        {
                            captionFieldDic.Add(x.Caption, x.FieldName);
                        }
                    }
                }
            }
            // t is only replaced for a CustomizableChart. For a D2Chart or D3Chart it still holds
            // that type, so the Pivots lookup below also runs when those types expose such a
            // property.
            if (chart is CustomizableChart)
            { t = typeof(CustomizableChart); }
            if (t != null)
            {
                System.Reflection.PropertyInfo propertyInfo = t.GetProperty("Pivots");
                if (propertyInfo != null)
                {
                    List<ChartPivotStructure> pivots = propertyInfo.GetValue(chart, null) as List<ChartPivotStructure>;
                    if (pivots != null)
                    {
                        // Plain field pivots (IsFieldPivot == 0) map to FieldName. Other pivots
                        // map to TargetFieldName, the same key GetParaTypes uses for parameter
                        // types.
                        foreach (ChartPivot pivot in pivots)
                        {
                            if (!captionFieldDic.ContainsKey(pivot.Caption))
                            {
                                captionFieldDic.Add(pivot.Caption, pivot.IsFieldPivot == 0 ? pivot.FieldName : pivot.TargetFieldName);
                            }
                        }
                    }
                }
            }
            if (chart is List)
            {
                t = typeof(List);
                System.Reflection.PropertyInfo propertyInfo = t.GetProperty("YS");
                if (propertyInfo != null)
                {
                    List<ChartY> YS = propertyInfo.GetValue(chart, null) as List<ChartY>;
                    if (YS != null)
                    {
                        foreach (ChartY y in YS)
                        {
                            // Dynamic Y columns are left out. A DataTable-type Y maps to its
                            // FieldName; every other type maps to its CellExpression.
                            if (y.YType != ChartYType.DynamicY)
                            {
                                if (!captionFieldDic.ContainsKey(y.Caption))
                                {
                                    captionFieldDic.Add(y.Caption, y.YType == ChartYType.DataTable ? y.FieldName : y.CellExpression);
                                }
                            }
                        }
                    }
                }
            }
            return captionFieldDic;
        }
        /// <summary>
        /// Rebuilds a table with one row per distinct stored X string for the chart and Y item. X
        /// columns are typed string and Y columns decimal. Column names come straight from the
        /// '+'-split xStructure and YFields, and repeating a name throws when the column is added.
        /// </summary>
        public static DataTable GetGaugeDynamicData(ChartItem chart, Guid YIID, String xStructure, List<string> YFields)
        {
            Dictionary<String, String> captionFieldDic = GetCaptionFieldMap(chart);
            DataTable targetData = new DataTable();

            //创建X字段
            String[] fields = xStructure.Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String tempField in fields)
            {
                targetData.Columns.Add(tempField, typeof(String));
            }
            //创建Y字段
            foreach (String tempY in YFields)
            {
                targetData.Columns.Add(tempY, typeof(decimal));
            }
            // With no Y fields the empty table with only its columns is returned, and the database
            // is not queried.
            if (YFields.Count <= 0)
            { return targetData; }
            System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
            //获取动态数据
            DataTable dt = ManagerBase.FICDbAccess.GetDataTableBySQL("select [IID],[ChartIID],[YIID],[XValue],[YField],[YValue],[RowIndex] from ChartGaugeDynamicData where ChartIID={0} and YIID={1}", chart.IID,YIID);
            // ToTable with distinct = true gives one row per distinct XValue string. Source rows
            // that had identical X values therefore merge into one output row.
            DataTable xTable = dt.DefaultView.ToTable(true, "XValue");
            CustomizableChart cusChart = chart as CustomizableChart;
            Dictionary<String, DBDataType> fieldTypeDic = new Dictionary<string, DBDataType>();
            Dictionary<String, DBDataType> paraTypeDic = new Dictionary<string, DBDataType>();
            // Type information is loaded only for customizable charts. For any other chart both
            // maps stay empty and no null-value replacement happens.
            if (chart is CustomizableChart)
            {
                fieldTypeDic = GetFieldTypes(cusChart.DataTableIID.ToString());
                paraTypeDic = GetParaTypes(cusChart);
            }
            foreach (DataRowView xRow in xTable.DefaultView)
            {
                DataRow newR = targetData.NewRow();
                // A key that is already a column is used directly. Otherwise the caption map is
                // tried, and a mapped field that is not a column is dropped. For example, the key
                // "Area" with the map Area→Region fills the Region column only if Region exists.
                foreach (DictionaryEntry entry in ser.Deserialize<List<DictionaryEntry>>(xRow["XValue"].ToString()))
                {
                    String targetField = "";
                    if (targetData.Columns.Contains(entry.Key.ToString()))
                    {
                        targetField = entry.Key.ToString();
                    }
                    else if (captionFieldDic.ContainsKey(entry.Key.ToString()))
                    {
                        targetField = captionFieldDic[entry.Key.ToString()];
                        if (!targetData.Columns.Contains(targetField))
                        {
                            targetField = "";
                        }
                    }
                    if (!String.IsNullOrEmpty(targetField))
                    { newR[targetField] = entry.Value; }
                    // For customizable charts, a blank or whitespace-only X value is replaced
                    // using the field's type. Table field types are checked before pivot parameter
                    // types.
                    if (chart is CustomizableChart && !String.IsNullOrEmpty(targetField))
                    {
                        if (newR[targetField] == DBNull.Value || newR[targetField] == null ||
                            string.IsNullOrEmpty(newR[targetField].ToString().Trim()))
                        {
                            DBDataType typ;
                            if (fieldTypeDic.TryGetValue(targetField, out typ) || paraTypeDic.TryGetValue(targetField, out typ))
                            {
                                object val = newR[targetField];
                                if (val != null)
                                    newR[targetField] = ProcessNullTargetValues(val.ToString(), typ);
                            }
                        }
                    }
                }
                // Selects the stored Y rows with exactly this XValue string. If several rows share
                // the same Y field, the value visited last stays in the cell; Y fields that are
                // not columns are ignored.
                DataView yView = new DataView(dt, string.Format("XValue='{0}'", xRow["XValue"].ToString()), "", DataViewRowState.CurrentRows);
                foreach (DataRowView yRowView in yView)
                {
                    if (targetData.Columns.Contains(yRowView["YField"].ToString()))
                    {
                        newR[yRowView["YField"].ToString()] = yRowView["YValue"];
                    }
                }
                targetData.Rows.Add(newR);
            }
            return targetData;
        }

        /// <summary>
        /// 获取动态Y轴数据
        /// </summary>
        public static DataTable GetDynamicYData(ChartItem chart, String xStructure, List<string> YFields)
        {
            // Same rebuild as GetGaugeDynamicData, but over ChartDynamicYData for the whole chart.
            // Here the column names go through DataColumnNameRemoveWrapper, matching how
            // tran_AddDynamicYData stored the field names.
            Dictionary<String, String> captionFieldDic = GetCaptionFieldMap(chart);
            DataTable targetData = new DataTable();
            //创建X字段
            String[] fields = xStructure.Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String tempField in fields)
            {
                targetData.Columns.Add(StringProcessor.DataColumnNameRemoveWrapper(tempField), typeof(String));
            }
            //创建Y字段
            foreach (String tempY in YFields)
            {
                targetData.Columns.Add(StringProcessor.DataColumnNameRemoveWrapper(tempY), typeof(decimal));
            }
            // An empty YFields list returns the column-only table without a query.
            if (YFields.Count <= 0)
            { return targetData; }
            System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
            //获取动态数据
            DataTable dt = ManagerBase.FICDbAccess.GetDataTableBySQL("select [IID],[ChartIID],[XValue],[YField],[YValue],[RowIndex],[ColIndex] from ChartDynamicYData where ChartIID={0} order by RowIndex,ColIndex", chart.IID);
            // Rows were read ordered by RowIndex and ColIndex, so the distinct X strings follow
            // the order of their first appearance in the saved source table.
            DataTable xTable = dt.DefaultView.ToTable(true, "XValue");
            CustomizableChart cusChart = chart as CustomizableChart;
            Dictionary<String, DBDataType> fieldTypeDic = new Dictionary<string, DBDataType>();
            Dictionary<String, DBDataType> paraTypeDic = new Dictionary<string, DBDataType>();
            if (chart is CustomizableChart)
            {
                fieldTypeDic = GetFieldTypes(cusChart.DataTableIID.ToString());
                paraTypeDic = GetParaTypes(cusChart);
            }
            foreach (DataRowView xRow in xTable.DefaultView)
            {
                DataRow newR = targetData.NewRow();
                // Each deserialized pair is matched to a column by name first and by caption
                // second. Unmatched keys leave their cell as DBNull.
                foreach (DictionaryEntry entry in ser.Deserialize<List<DictionaryEntry>>(xRow["XValue"].ToString()))
                {
                    String targetField = "";
                    if (targetData.Columns.Contains(entry.Key.ToString()))
                    {
                        targetField = entry.Key.ToString();
                    }
                    else if (captionFieldDic.ContainsKey(entry.Key.ToString()))
                    {
                        targetField = captionFieldDic[entry.Key.ToString()];
                        if (!targetData.Columns.Contains(targetField))
                        {
                            targetField = "";
                        }
                    }
                    if (!String.IsNullOrEmpty(targetField))
                    { newR[targetField] = entry.Value; }
                    // Blank values of numeric fields become the "@null" marker from
                    // ProcessNullTargetValues; blank values of other types keep the blank text.
                    if (chart is CustomizableChart && !String.IsNullOrEmpty(targetField))
                    {
                        if (newR[targetField] == DBNull.Value || newR[targetField] == null ||
                            string.IsNullOrEmpty(newR[targetField].ToString().Trim()))
                        {
                            DBDataType typ;
                            if (fieldTypeDic.TryGetValue(targetField, out typ) || paraTypeDic.TryGetValue(targetField, out typ))
                            {
                                object val = newR[targetField];
                                if (val != null)
                                    newR[targetField] = ProcessNullTargetValues(val.ToString(), typ);
                            }
                        }
                    }
                }
                // Y cells for this X group are filled in ColIndex order. When entries repeat a
                // field, the later one overwrites the earlier.
                DataView yView = new DataView(dt, string.Format("XValue='{0}'", xRow["XValue"].ToString()), "ColIndex",DataViewRowState.CurrentRows);
                foreach (DataRowView yRowView in yView)
                {
                    if (targetData.Columns.Contains(yRowView["YField"].ToString()))
                    {
                        newR[yRowView["YField"].ToString()] = yRowView["YValue"];
                    }
                }
                targetData.Rows.Add(newR);
            }
            return targetData;
        }
        /// <summary>
        /// Maps each field name of the data table structure to its DBDataType. Fields is
        /// null-checked, but dtStructure itself is not, and a repeated FieldName makes Add throw.
        /// </summary>
        private static Dictionary<String, DBDataType> GetFieldTypes(String dtIID)
        {
            Dictionary<String, DBDataType> fieldTypeDic = new Dictionary<string, DBDataType>();
            DataTableStructure dtStructure = new DataTableManager().GetDataTableStructure(dtIID, null);
            if (dtStructure.Fields != null)
            {
                foreach (TableField tf in dtStructure.Fields)
                {
                    // Field names are matched exactly here, so a column name spelled differently
                    // from the TableField name gets no type and keeps its blank value.
                    fieldTypeDic.Add(tf.FieldName, tf.FieldDataType);
                }
            }
            return fieldTypeDic;
        }
        /// <summary>
        /// Types only non-field pivots, keyed by TargetFieldName, which is the key
        /// GetCaptionFieldMap maps those pivots to. ToDictionary throws if two such pivots share a
        /// TargetFieldName, and null Pivots gives an empty map.
        /// </summary>
        private static Dictionary<String, DBDataType> GetParaTypes(CustomizableChart cusChart)
        {
            if (cusChart.Pivots != null)
            {
                // The pivot's numeric DataType is cast straight to DBDataType, so the two
                // numberings must line up.
                return cusChart.Pivots.Cast<ChartPivot>()
                    .Where(cp => cp.IsFieldPivot != 0)
                    .ToDictionary<ChartPivot, String, DBDataType>(cp => cp.TargetFieldName,
                        cp => (DBDataType)cp.DataType);
            }
            return new Dictionary<string, DBDataType>();
        }
        private static String ProcessNullTargetValues(String value, DBDataType typ)
        {
            String tempValue = "";
            switch (typ)
            {
                case DBDataType.SmallInt:
                case DBDataType.Int:
                case DBDataType.BigInt:
                case DBDataType.Decimal:
                case DBDataType.Float:
                    tempValue = "@null";
                    break;
            }
            if (!String.IsNullOrEmpty(tempValue))
                value = tempValue;
            return value;
        }
        /// <summary>
        /// Renames each column whose current name appears as a caption in the map to the mapped
        /// field name. Renaming to a name already used by another column throws
        /// DuplicateNameException.
        /// </summary>
        private static void ReplaceCaptionColumnToField(DataTable targetData, Dictionary<String, String> captionFieldDic)
        {
            foreach (DataColumn col in targetData.Columns)
            {
                String name = col.ColumnName;
                String targetName;
                if (captionFieldDic.TryGetValue(name, out targetName))
                {
                    col.ColumnName = targetName;
                }

            }
        }
        #endregion

        /// <summary>
        /// Removes all dynamic Y setup and cached data for a chart in one batch. Gauge data in
        /// ChartGaugeDynamicData is not touched.
        /// </summary>
        public static void DeleteDynamicYData(FIDbTransaction tran,string chartIID)
        {
            if (tran == null)
            {
                using ( FIDbTransaction tranc = ManagerBase.BeginFICDbTransaction())
                {
                    // Colours must be deleted before proportions, because they are found through a
                    // subquery on ChartDynamicYProportion. Reversing the two statements would
                    // leave the colour rows behind with no proportion to find them by.
                    tranc.ExecSQL(@" delete from ChartDynamicYDataComposition where ChartIID={0};
                delete from ChartDynamicYColor where ProportionIID in (select IID from ChartDynamicYProportion where ChartIID={0});
                delete from ChartDynamicYProportion where ChartIID={0};
                delete from ChartDynamicYData where ChartIID={0}", chartIID);
                    tranc.Commit();
                }
            }
            else
            {
                tran.ExecSQL(@" delete from ChartDynamicYDataComposition where ChartIID={0};
                delete from ChartDynamicYColor where ProportionIID in (select IID from ChartDynamicYProportion where ChartIID={0});
                delete from ChartDynamicYProportion where ChartIID={0};
                delete from ChartDynamicYData where ChartIID={0}", chartIID);
            }
        }
    }
}

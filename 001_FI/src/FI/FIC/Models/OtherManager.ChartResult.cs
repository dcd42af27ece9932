/*
 * Builds a chart's display data from a query result table and the chart's configured structure,
 * and also looks up the import packages and licenses linked to a business object. InitChartResult
 * is the entry point. It sets chart flags from the chart item's type and picks an optional
 * colour-bar target Y. It then fills X values from the X axes, and fills series from Z-marked
 * columns and from the Y definitions. Per-row helpers turn each cell into a DisplayData holding
 * the raw value and its formatted text. Y values first pass through ConvertUnit, which converts
 * numbers between units of one measure category. All output is written into the ChartResult passed
 * in.
 */
using System.Linq;
namespace FI.FIC.Models
{
    public partial class OtherManager : ManagerBase
    {
        /// <summary>
        /// Returns PackageInfo rows for packages whose PackageList contains this object IID and
        /// type, kept only when they are import-direction, business-class and normal-publish. The
        /// data access helper fills the placeholders {0} to {4} from the trailing arguments, in
        /// order.
        /// </summary>
        internal static System.Data.DataTable GetPackageInfoWithImportedObject(string iid, FI.FIC.Contracts.DataObjects.Enumeration.BusinessObjectType type)
        {
            return FICDbAccess.GetDataTableBySQL(" select * from PackageInfo where PackageID in (select PackageIID from PackageList where ObjectIID={0} and ObjectType={1}) and PackageType={2} and PackageClass={3} and PublishType={4}", iid, type, FI.FIC.Contracts.DataObjects.Enumeration.EMPackageDirection.Import, FI.FIC.Contracts.DataObjects.Enumeration.EMPackageType.Business,FI.FIC.Contracts.DataObjects.Enumeration.EMPackageValidateType.Normal);
        }
        /// <summary>
        /// Walks three levels of lookups. PackageList gives the package IDs that contain the
        /// object, and PackageInfo narrows them with the same three filters as above and yields
        /// their IIDs. LicensePackage maps those IIDs to license IIDs, and LicenseInfo returns the
        /// license rows. PackageList.PackageIID is matched against PackageInfo.PackageID, while
        /// LicensePackage is matched against PackageInfo.IID.
        /// </summary>
        internal static System.Data.DataTable GetLicenseInfoWithImportedObject(string iid, FI.FIC.Contracts.DataObjects.Enumeration.BusinessObjectType type)
        {
            return FICDbAccess.GetDataTableBySQL(@"select * from LicenseInfo where IID in 
                               (select LicenseIID from LicensePackage where PackageIID in 
                                    (select IID from PackageInfo where PackageID in 
                                        (select PackageIID from PackageList where ObjectIID={0} and ObjectType={1})
                                        and PackageType={2} and PackageClass={3} and PublishType={4}
                                    )
                                )", iid, type, FI.FIC.Contracts.DataObjects.Enumeration.EMPackageDirection.Import, FI.FIC.Contracts.DataObjects.Enumeration.EMPackageType.Business, FI.FIC.Contracts.DataObjects.Enumeration.EMPackageValidateType.Normal);
        }

        /// <summary>
        /// Fills result.HasData, YAxisFormat, XValues and Series, and reads result.Pivots to find
        /// the selected Y. X values and every series are built row by row from the same table, so
        /// index n in each array refers to table row n.
        /// </summary>
        internal static void InitChartResult(FI.FIC.Contracts.DataObjects.Chart.ChartResult result, FI.FIC.Contracts.DataObjects.BaseObject.ChartItem chartItem, FI.FIC.DataProviders.ChartItems.ChartResultData data, string languageCode, string userIID)
        {
            // Any payload that is not a DataTable stops here with HasData false, leaving XValues
            // and Series as they were.
            System.Data.DataTable table = data.Data as System.Data.DataTable;
            if (table == null)
            {
                result.HasData = false;
                return;
            }
            // An empty table only clears HasData and processing goes on, so axes and series are
            // still produced, each with an empty value array.
            if (table.Rows.Count == 0)
            {
                result.HasData = false;
            }
            // System units are fetched once here and passed to every value conversion, so
            // ConvertUnit does not fetch them again for each cell.
            System.Collections.Generic.Dictionary<Zenlanix.Standard.Units.MeasureCategory, int> sysUnits = GetSystemUnits();
            FI.FIC.Contracts.DataObjects.BLObject.BaseChartStructure chartStructrue = ChartManager.ToBaseChartStructure(chartItem);

            System.Collections.Generic.List<FI.FIC.Contracts.DataObjects.Chart.ChartResultX> xValues = new System.Collections.Generic.List<FI.FIC.Contracts.DataObjects.Chart.ChartResultX>();
            System.Collections.Generic.List<FI.FIC.Contracts.DataObjects.Chart.Series> series = new System.Collections.Generic.List<FI.FIC.Contracts.DataObjects.Chart.Series>();

            // For line chart items, each Y series is mapped later to Column or StackedColumn in
            // ChartY2Chart_Series, and the selected Y decides the figure type of the Z series.
            bool isLine = false;
            if (chartItem is FI.FIC.Contracts.DataObjects.BLObject.Line2D) isLine = true;
            if (chartItem is FI.FIC.Contracts.DataObjects.BLObject.Line3D) isLine = true;
            bool is3D = chartItem is FI.FIC.Contracts.DataObjects.BLObject.D3Chart;
            bool isSingleColumnAsColorBar = chartItem is FI.FIC.Contracts.DataObjects.BLObject.Column2D || chartItem is FI.FIC.Contracts.DataObjects.BLObject.Bar2D;

            // Colour-bar target state is filled only when the checks below pass.
            // maxBatchID4ColorBarTarget keeps "0" until a column scan assigns it.
            bool hasTargetColor = false;
            string fieldNameForColorBarTarget = "";
            string maxBatchID4ColorBarTarget = "0";
            int unitForColorBarTarget = 0;
            // 图形颜色看护值为动态值，并且只有1个数值型Y轴
            if (isSingleColumnAsColorBar && chartStructrue.TargetY != null && chartStructrue.TargetY.TargetYProportions != null
                && chartStructrue.TargetY.TargetYProportions.Count == 1 && chartStructrue.TargetY.TargetYProportions[0].Visible == false)
            {
                // Needs exactly two Ys with exactly one of Value type. For example, [Field, Value]
                // gives YCount 1 and enables the colour target. [Value, Value] gives 2 and leaves
                // it off, although the field name and unit still hold the last Value Y's settings.
                if (chartStructrue.YS != null && chartStructrue.YS.Count == 2)
                {
                    int YCount = 0;
                    foreach (FI.FIC.Contracts.DataObjects.BLObject.ChartY cy in chartStructrue.YS)
                    {
                        if (cy.YType == FI.FIC.Contracts.DataObjects.Enumeration.ChartYType.Value)
                        {
                            YCount++;
                            fieldNameForColorBarTarget = cy.FieldName;
                            unitForColorBarTarget = cy.Unit;
                        }
                    }
                    if (YCount == 1)
                    {
                        hasTargetColor = true;
                        // Sorts the proportion colour list in place by MinValue, so later colour
                        // helpers receive ascending bands. The list belongs to chartStructrue, so
                        // the new order stays on that structure.
                        GetOrderByTargetColor(chartStructrue.TargetY.TargetYProportions[0].ProportionColors);
                    }

                }
            }

            // colIndex tracks the column position because foreach gives no index. tablecaption is
            // filled in column order, so IndexOf on it later yields a column index.
            var colIndex = 0;
            System.Collections.Generic.List<string> tablecaption = new System.Collections.Generic.List<string>();
            foreach (System.Data.DataColumn column in table.Columns)
            {
                tablecaption.Add(column.Caption);
                // Only the first column whose name matches the target field (case-insensitive) is
                // scanned, because the "0" test then fails. Within it, the first row with
                // non-empty text wins. If every row is empty or DBNull the value ends as an empty
                // string, and with no rows it stays "0".
                if ((hasTargetColor == true) && (maxBatchID4ColorBarTarget == "0")
                        && string.Equals(column.ColumnName, fieldNameForColorBarTarget, System.StringComparison.OrdinalIgnoreCase))
                {
                    foreach (System.Data.DataRow dataRow in table.Rows)
                    {
                        maxBatchID4ColorBarTarget = dataRow.ItemArray[colIndex].ToString();
                        if (!string.IsNullOrEmpty(maxBatchID4ColorBarTarget))
                            break;
                    }
                }
                colIndex++;
            }

            string yAxisFormat = string.Empty;

            #region Get Option

            string zAxisFormat = string.Empty;
            string yCaption = string.Empty;
            // The Y-type pivot's first selected value is compared case-insensitively with each Y's
            // IID to choose the Y that supplies the caption and formats.
            FI.FIC.Contracts.DataObjects.Chart.Pivot selectPivotY = result.Pivots.FirstOrDefault(m => m.Type == FI.FIC.Contracts.DataObjects.Chart.PivotType.Y);
            // Z series keep Line unless a line chart's selected Y is set to StackedColumn.
            FI.FIC.Contracts.DataObjects.Chart.FigureType type = FI.FIC.Contracts.DataObjects.Chart.FigureType.Line;
            FI.FIC.Contracts.DataObjects.BLObject.ChartY selectedY = null;
            if (chartStructrue.YS != null && selectPivotY != null)
            {
                FI.FIC.Contracts.DataObjects.BLObject.ChartY Y = chartStructrue.YS.FirstOrDefault(m => m.IID.Equals(selectPivotY.SelectedValues[0], System.StringComparison.OrdinalIgnoreCase));
                if (Y != null)
                {
                    yCaption = Y.Caption;
                    // The raw Format goes to zAxisFormat, which is reused for the Z series and by
                    // GetYFormat for every Y. The axis format is converted separately into the JS
                    // value format string.
                    zAxisFormat = Y.Format;
                    yAxisFormat = ChartManager.GetJSValueFormatString(Y.AxisFormat);
                    if (isLine)
                    {
                        type = (Y.ColumnOrLine == FI.FIC.Contracts.DataObjects.BaseObject.FigureType.StackedColumn) ? FI.FIC.Contracts.DataObjects.Chart.FigureType.StackedColumn : FI.FIC.Contracts.DataObjects.Chart.FigureType.Line;
                    }
                    selectedY = Y;
                }
            }
            #endregion

            #region DataTable Fields

            // Field metadata for the chart's data table decides the data type, and so the format,
            // of each axis value.
            DataTableManager dataTableManager = new DataTableManager();
            FI.FIC.Contracts.DataObjects.BaseObject.TableField[] fields = dataTableManager.GetDataTableFields(chartStructrue.DataTableIID);
            // luX collects target captions whose Y series are skipped later. Only proportions with
            // a caption that are not visible count, and only when ChartTargetVisible returns
            // false.
            System.Collections.Generic.List<string> luX = new System.Collections.Generic.List<string>();
            if ((chartStructrue.TargetY != null) && (chartStructrue.TargetY.TargetYProportions != null))
            {
                bool targetvisible = ChartTargetVisible(chartStructrue);
                string templuX = string.Empty;
                foreach (FI.FIC.Contracts.DataObjects.BLObject.ChartDYPStructure ddp in chartStructrue.TargetY.TargetYProportions)
                {
                    if ((string.IsNullOrEmpty(ddp.TargetYCaption) == false) && (ddp.Visible == false && targetvisible == false))
                    {
                        // For 3D charts, the target paired with the selected Y's caption goes into
                        // templuX instead, so that target is not hidden.
                        if (is3D)
                        {
                            if (ddp.SourceYCaption.Equals(yCaption))
                            {
                                templuX = ddp.TargetYCaption;
                            }
                            else
                            {
                                if (!luX.Contains(ddp.TargetYCaption))
                                    luX.Add(ddp.TargetYCaption);
                            }
                        }
                        else if (!luX.Contains(ddp.TargetYCaption))
                            luX.Add(ddp.TargetYCaption);
                    }
                }
                // Another proportion may also have added that caption to luX, so it is removed
                // here. templuX is never an empty string inside luX, because empty captions are
                // filtered above.
                if (luX.Contains(templuX))
                {
                    luX.Remove(templuX);
                }

            }
            if (chartStructrue.XS != null)
            {
                // Each X axis becomes one ChartResultX with one DisplayData per table row.
                foreach (FI.FIC.Contracts.DataObjects.BLObject.ChartX cx in chartStructrue.XS)
                {
                    int ColumnIndex = GetColumnIndexByColumnName(table, cx.FieldName);
                    FI.FIC.Contracts.DataObjects.Chart.DisplayData[] values = new FI.FIC.Contracts.DataObjects.Chart.DisplayData[0];
                    // In data-source name mode, a column whose caption equals the X caption
                    // supplies the display text and the field column supplies the value. If no
                    // caption matches, both come from the field column.
                    if (cx.UseDataSource == 1 && cx.ShowFlags == FI.FIC.Contracts.DataObjects.BaseObject.EShowFlags.Name)
                    {
                        int ColumnTextIndex = ColumnIndex;
                        if (tablecaption.Contains(cx.Caption))
                        {
                            ColumnTextIndex = tablecaption.IndexOf(cx.Caption);
                        }
                        values = InitNameValues(table, ColumnTextIndex, ColumnIndex);
                    }
                    else
                    {
                        // Other X axes are formatted by field type, using the time zone resolved
                        // for this user and the axis setting.
                        FI.FIC.Contracts.DataObjects.Enumeration.DBDataType type2 = DataFormat.GetFieldType(fields, cx.FieldName);
                        string timezone = FICUtility.GetTimeZone(userIID, cx.UseTimeZone);

                        values = InitXValues(table,
                                                 timezone,
                                                 ColumnIndex,
                                                 DataFormat.GetCommonFormatString(cx, type2), type2, languageCode);
                    }
                    xValues.Add(ChartXYZ2Chart_ChartX(cx, values));
                }

            }
            if (chartStructrue.Z != null)
            {
                FI.FIC.Contracts.DataObjects.Enumeration.DBDataType type5 = DataFormat.GetFieldType(fields, chartStructrue.Z.FieldName);
                // The selected Y's Format wins. Otherwise the Z field's common format is used.
                string zformat = string.IsNullOrEmpty(zAxisFormat) ? DataFormat.GetCommonFormatString(chartStructrue.Z, type5) : zAxisFormat;
                for (int columnIndex = 0; columnIndex < table.Columns.Count; columnIndex++)
                {
                    // Each column carrying a "ZValue" extended property becomes one series,
                    // captioned from that value. Its values are formatted as Double, and unit
                    // conversion applies only when a Y was selected, because InitValues skips
                    // conversion for a null y.
                    if (table.Columns[columnIndex].ExtendedProperties.ContainsKey("ZValue"))
                    {
                        string zvalue = table.Columns[columnIndex].ExtendedProperties["ZValue"].ToString();
                        series.Add(new FI.FIC.Contracts.DataObjects.Chart.Series
                        {
                            Caption = GetZCaption(zvalue, data.ZNotLevel, chartStructrue.Z, type5, languageCode, userIID),//level name
                            Visible = true,
                            Type = FI.FIC.Contracts.DataObjects.Chart.ChartXYZFlag.Z,
                            Values = InitValues(table, columnIndex, zformat, FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Double, selectedY, sysUnits, languageCode),
                            ColumnOrLine = type
                        });
                    }

                }
            }


            FI.FIC.Contracts.DataObjects.BaseObject.TableField[] yFields = dataTableManager.GetDataTableFields(chartStructrue.DataTableIID);

            if (chartStructrue.YS != null)
            {
                foreach (FI.FIC.Contracts.DataObjects.BLObject.ChartY cy in chartStructrue.YS)
                {
                    // For this one chart class, only the Y whose caption equals the selected Y's
                    // caption is used. With no selected Y, yCaption is empty, so only a Y with an
                    // empty caption would pass. Other 3D charts keep only Value-type Ys.
                    if (chartStructrue.ChartClassIID.ToUpper() == "18923B34-9288-4079-B16A-C04ED1E09A63")
                    {
                        if (!yCaption.Equals(cy.Caption))
                            continue;
                    }
                    else if (is3D)
                    {
                        if (cy.YType != FI.FIC.Contracts.DataObjects.Enumeration.ChartYType.Value)
                            continue;
                    }

                    // Value-type Ys whose caption was collected into luX are not turned into
                    // series.
                    if (cy.YType == FI.FIC.Contracts.DataObjects.Enumeration.ChartYType.Value)
                    {
                        if (luX.Contains(cy.Caption))
                            continue;
                    }
                    if (cy.Visible)
                    {
                        FI.FIC.Contracts.DataObjects.Enumeration.DBDataType type3 = DataFormat.GetFieldType(yFields, cy);
                        // GetYFormat receives the selected Y's raw format together with this Y and
                        // its data type.
                        string yformat = GetYFormat(zAxisFormat, cy, type3);
                        if (cy.YType == FI.FIC.Contracts.DataObjects.Enumeration.ChartYType.Field)
                        {
                            // The column is located by field name, and a caption match replaces
                            // it, except when the caption lookup returns 0.
                            int ColumnIndex = GetColumnIndexByColumnName(table, cy.FieldName);
                            int ColumnIndex2 = GetColumnIndexByCaption(table, cy.Caption);
                            if (ColumnIndex2 != 0)
                                ColumnIndex = ColumnIndex2;
                            // When no selected Y supplied an axis format, the first Field Y to
                            // reach this line supplies it.
                            if (string.IsNullOrEmpty(yAxisFormat)) yAxisFormat = ChartManager.GetJSValueFormatString(cy.AxisFormat);
                            if ((!hasTargetColor) || (hasTargetColor && cy.YType != FI.FIC.Contracts.DataObjects.Enumeration.ChartYType.Value))
                            {
                                FI.FIC.Contracts.DataObjects.Chart.DisplayData[] values = new FI.FIC.Contracts.DataObjects.Chart.DisplayData[0];
                                // There are three ways to build values. Name mode (with or without
                                // target colours) uses a caption-matched text column. The
                                // colour-target mode colours values using the target field's first
                                // value, the sorted bands and both units. Otherwise plain values
                                // are used, optionally with per-row colours.
                                if (cy.UseDataSource == 1 && cy.ShowFlags == FI.FIC.Contracts.DataObjects.BaseObject.EShowFlags.Name)
                                {
                                    int ColumnTextIndex = ColumnIndex;
                                    if (tablecaption.Contains(cy.Caption))
                                    {
                                        ColumnTextIndex = tablecaption.IndexOf(cy.Caption);
                                    }

                                    values = (!hasTargetColor) ? InitNameValues(table, ColumnTextIndex, ColumnIndex) : InitNameColorValues(table, ColumnTextIndex, ColumnIndex, maxBatchID4ColorBarTarget, chartStructrue.TargetY.TargetYProportions[0].ProportionColors, cy.Unit, unitForColorBarTarget);
                                }
                                else if (hasTargetColor)
                                {
                                    values = InitColorsValues(table, ColumnIndex, yformat, maxBatchID4ColorBarTarget, chartStructrue.TargetY.TargetYProportions[0].ProportionColors, cy.Unit, unitForColorBarTarget, type3, cy, sysUnits, languageCode);
                                }
                                else
                                {
                                    // The colour scheme names a column. If no column matches, -1
                                    // comes back and InitYValues sets no colours.
                                    var colorColumnIndex = GetColorColumn(chartStructrue.ColorScheme, table);
                                    values = InitYValues(table, ColumnIndex, yformat, type3, cy, sysUnits, languageCode, colorColumnIndex);
                                }
                                series.Add(ChartY2Chart_Series(cy, isLine, values));
                            }

                        }
                        else
                        {
                            // Non-Field Ys, such as Value targets, are located only by their
                            // caption.
                            int ColumnIndex = GetColumnIndexByCaption(table, cy.Caption);
                            FI.FIC.Contracts.DataObjects.Chart.DisplayData[] values = InitYValues(table, ColumnIndex, yformat, type3, cy, sysUnits, languageCode);
                            series.Add(ChartY2Chart_Series(cy, isLine, values));
                        }
                    }

                }
            }
            #endregion

            // A Y axis format already set on the result is kept, and only an empty one is filled.
            if (string.IsNullOrEmpty(result.YAxisFormat) && !string.IsNullOrEmpty(yAxisFormat))
            {
                result.YAxisFormat = yAxisFormat;
            }

            result.XValues = xValues.ToArray();
            // For this one chart class, series are stably ordered on a bool, with false before
            // true, so non-column series come first. For example, [Column A, Line B, StackedColumn
            // C] becomes [Line B, Column A, StackedColumn C].
            result.Series = chartItem.ChartClassIID.ToUpper() == "2254A334-3C12-4F1C-A12C-82FADA556BA4" ?
                (from m in series orderby m.ColumnOrLine == FI.FIC.Contracts.DataObjects.Chart.FigureType.Column || m.ColumnOrLine == FI.FIC.Contracts.DataObjects.Chart.FigureType.StackedColumn ascending select m).ToArray() : series.ToArray();
        }

        /// <summary>
        /// Returns the index of the first column whose name equals name exactly, with
        /// case-sensitive ordinal ==. Returns -1 when there is no match.
        /// </summary>
        private static int GetColorColumn(string name, System.Data.DataTable table)
        {
            for (int i = 0; i < table.Columns.Count; i++)
            {
                if (table.Columns[i].ColumnName == name)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Decides whether target Ys stay visible. When this returns true, the caller collects no
        /// captions into luX, so no target series are skipped.
        /// </summary>
        private static bool ChartTargetVisible(FI.FIC.Contracts.DataObjects.BLObject.BaseChartStructure chartStructrue)
        {
            string classIID = chartStructrue.ChartClassIID.ToUpper();
            if (new string[]
            {
                "2EF390CC-AB7A-402B-8624-6B38ECCC1440",
                "2F9F6C14-FA70-4F31-8BAB-01A32933EFCE",
                "2254A334-3C12-4F1C-A12C-82FADA556BA4",
                "A570F4BD-79A9-488B-8D26-7D3871061718",
                 "04941378-D5B2-462A-8A5F-C92BC344F1F1",
                 "18923B34-9288-4079-B16A-C04ED1E09A63"
            }.Contains(classIID))
            {
                // For the first group of classes, the result is true when there is more than one
                // Value-type Y or more than one other Y. For example, 1 Value plus 1 Field gives
                // false, 2 Value gives true, and 1 Value plus 2 Field gives true. A null YS gives
                // false.
                bool hasNotTarget = false;
                bool hasTarget = false;
                int targetCount = chartStructrue.YS != null ? chartStructrue.YS.Count(m => m.YType == FI.FIC.Contracts.DataObjects.Enumeration.ChartYType.Value) : 0;
                if (targetCount > 1)
                {
                    hasTarget = true;
                }
                if ((chartStructrue.YS != null ? chartStructrue.YS.Count : 0) - targetCount > 1)
                {
                    hasNotTarget = true;
                }
                if (hasTarget || hasNotTarget)
                {
                    return true;
                }
                return false;
            }
            if (new string[]
            {
                "F7233BA2-B13C-4062-9E68-F2AE102B2ED2",
                "228D7392-9BE7-4D22-87A0-61444B48F7D2",
                "9A6CBBEA-9108-4FC1-9A2E-1411139F41CF"
            }.Contains(classIID))
            {
                // The second group always hides targets, and any class in neither group always
                // shows them.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Bubble-sorts the list in place by ascending MinValue. Pass j moves the largest remaining
        /// entry to index Count - j. A pass with no swap ends the sort early. Equal MinValues keep
        /// their order, and lists with 0 or 1 entries are left untouched.
        /// </summary>
        private static void GetOrderByTargetColor(System.Collections.Generic.List<FI.FIC.Contracts.DataObjects.BaseObject.ChartDynamicYColor> list)
        {
            int i, j;
            for (j = 1; j < list.Count; j++)
            {


                bool flag = true;
                for (i = 0; i < list.Count - j; i++)
                {
                    if (list[i].MinValue > list[i + 1].MinValue)
                    {
                        flag = false;
                        FI.FIC.Contracts.DataObjects.BaseObject.ChartDynamicYColor temp = list[i];
                        list[i] = list[i + 1];
                        list[i + 1] = temp;
                    }
                }
                if (flag)
                {
                    break;
                }

            }
        }

        private static string GetZCaption(string zvalue, FI.FIC.DataProviders.ChartItems.OptionInfo optionInfo, FI.FIC.Contracts.DataObjects.BLObject.ChartZ chartZ, FI.FIC.Contracts.DataObjects.Enumeration.DBDataType zDataType, string languageCode, string userIID)
        {
            // In data-source mode without ShowID, the option table is searched for a row whose ID
            // equals zvalue, and its Name becomes the caption. Single quotes are doubled so the
            // DataTable.Select filter expression stays well-formed, for example O'Brien becomes
            // ID='O''Brien'.
            if (chartZ.UseDataSource == 1 && (!chartZ.ShowID) && optionInfo != null && optionInfo.Table != null)
            {
                System.Data.DataRow[] rows = optionInfo.Table.Select(string.Format("ID='{0}'", zvalue?.Replace("'", "''")));
                if (rows.Length > 0)
                {
                    return rows[0]["Name"].ToString();
                }
            }
            // With no lookup match, the raw Z value is formatted with the Z format in the user's
            // time zone.
            string timezone = FICUtility.GetTimeZone(userIID, chartZ.UseTimeZone);
            return DataFormat.FormatSingleValue(chartZ.Format, zvalue, true, languageCode, timezone, zDataType, false);
        }
        /// <summary>
        /// Maps each Y definition to an X result entry with IID, caption, field name and
        /// visibility. A null list gives an empty array.
        /// </summary>
        private static FI.FIC.Contracts.DataObjects.Chart.ChartResultX[] ChartY2Chart_ChartX(System.Collections.Generic.List<FI.FIC.Contracts.DataObjects.BLObject.ChartY> list)
        {
            System.Collections.Generic.List<FI.FIC.Contracts.DataObjects.Chart.ChartResultX> result = new System.Collections.Generic.List<FI.FIC.Contracts.DataObjects.Chart.ChartResultX>();
            if (list == null)
            {
                return result.ToArray();
            }
            result.AddRange(from item in list
                            select new FI.FIC.Contracts.DataObjects.Chart.ChartResultX
                            {
                                IID = item.IID.ToString(),
                                Caption = item.Caption,
                                FieldName = item.FieldName,
                                Visible = item.Visible
                            });
            return result.ToArray();
        }
        /// <summary>
        /// For line charts, the Y figure becomes StackedColumn or Column. Otherwise the contract
        /// FigureType is cast by its underlying value into the chart FigureType. IsTarget is true
        /// only for Value-type Ys.
        /// </summary>
        private static FI.FIC.Contracts.DataObjects.Chart.Series ChartY2Chart_Series(FI.FIC.Contracts.DataObjects.BLObject.ChartY chartY, bool IsLine, FI.FIC.Contracts.DataObjects.Chart.DisplayData[] Values)
        {
            return new FI.FIC.Contracts.DataObjects.Chart.Series
            {
                IID = chartY.IID.ToString(),
                Caption = chartY.CaptionbyLanguage,
                FieldName = chartY.FieldName,
                Visible = chartY.Visible,
                YAxisType = chartY.YAxisType,
                ColumnOrLine = IsLine ? (chartY.ColumnOrLine == FI.FIC.Contracts.DataObjects.BaseObject.FigureType.StackedColumn ? FI.FIC.Contracts.DataObjects.Chart.FigureType.StackedColumn : FI.FIC.Contracts.DataObjects.Chart.FigureType.Column) : (FI.FIC.Contracts.DataObjects.Chart.FigureType)chartY.ColumnOrLine,
                Type = chartY.XYZFlag,
                Values = Values,
                IsTarget = chartY.YType == FI.FIC.Contracts.DataObjects.Enumeration.ChartYType.Value,
                MultipleColors = chartY.MultipleColors
            };
        }
        /// <summary>
        /// Produces one DisplayData per row, in row order, holding the raw cell and its text
        /// formatted with the given format, type, language and time zone.
        /// </summary>
        private static FI.FIC.Contracts.DataObjects.Chart.DisplayData[] InitXValues(System.Data.DataTable table, string timezone, int ColumnIndex, string Format, FI.FIC.Contracts.DataObjects.Enumeration.DBDataType type, string languageCode)
        {
            System.Collections.Generic.List<FI.FIC.Contracts.DataObjects.Chart.DisplayData> result = new System.Collections.Generic.List<FI.FIC.Contracts.DataObjects.Chart.DisplayData>();
            foreach (System.Data.DataRow dr in table.Rows)
            {
                FI.FIC.Contracts.DataObjects.Chart.DisplayData item = new FI.FIC.Contracts.DataObjects.Chart.DisplayData();
                item.Value = dr.ItemArray[ColumnIndex];
                item.DisplayValue = DataFormat.FormatSingleValue(Format, item.Value, false, languageCode, timezone, type);
                result.Add(item);
            }
            return result.ToArray();
        }
        /// <summary>
        /// Unlike InitYValues, y may be null, and then the raw value is only formatted. No time
        /// zone is passed to formatting.
        /// </summary>
        private static FI.FIC.Contracts.DataObjects.Chart.DisplayData[] InitValues(System.Data.DataTable table, int ColumnIndex, string Format, FI.FIC.Contracts.DataObjects.Enumeration.DBDataType dataType, FI.FIC.Contracts.DataObjects.BLObject.ChartY y, System.Collections.Generic.Dictionary<Zenlanix.Standard.Units.MeasureCategory, int> sysUnits, string languageCode)
        {
            System.Collections.Generic.List<FI.FIC.Contracts.DataObjects.Chart.DisplayData> result = new System.Collections.Generic.List<FI.FIC.Contracts.DataObjects.Chart.DisplayData>();
            foreach (System.Data.DataRow dr in table.Rows)
            {
                FI.FIC.Contracts.DataObjects.Chart.DisplayData item = new FI.FIC.Contracts.DataObjects.Chart.DisplayData();
                item.Value = dr.ItemArray[ColumnIndex];
                if (y != null)
                    item.Value = ConvertUnit(item.Value, dataType, sysUnits, y.MeasureCategory, y.OriginalUnit, y.DestinationUnit);
                item.DisplayValue = DataFormat.FormatSingleValue(Format, item.Value, false, languageCode, "", dataType);
                result.Add(item);
            }
            return result.ToArray();
        }
        /// <summary>
        /// Here y is always dereferenced, so callers must pass a Y. When colorColumnIndex is 0 or
        /// more, each row's colour cell is copied as text, and a DBNull cell gives an empty string.
        /// </summary>
        private static FI.FIC.Contracts.DataObjects.Chart.DisplayData[] InitYValues(System.Data.DataTable table, int ColumnIndex, string Format, FI.FIC.Contracts.DataObjects.Enumeration.DBDataType dataType, FI.FIC.Contracts.DataObjects.BLObject.ChartY y,
        System.Collections.Generic.Dictionary<Zenlanix.Standard.Units.MeasureCategory, int> sysUnits, string languageCode, int colorColumnIndex = -1)
        {
            System.Collections.Generic.List<FI.FIC.Contracts.DataObjects.Chart.DisplayData> result = new System.Collections.Generic.List<FI.FIC.Contracts.DataObjects.Chart.DisplayData>();
            foreach (System.Data.DataRow dr in table.Rows)
            {
                FI.FIC.Contracts.DataObjects.Chart.DisplayData item = new FI.FIC.Contracts.DataObjects.Chart.DisplayData();
                item.Value = dr.ItemArray[ColumnIndex];
                item.Value = ConvertUnit(item.Value, dataType, sysUnits, y.MeasureCategory, y.OriginalUnit, y.DestinationUnit);
                item.DisplayValue = DataFormat.FormatSingleValue(Format, item.Value, false, languageCode, "", dataType);
                if (colorColumnIndex >= 0)
                {
                    item.Color = dr.ItemArray[colorColumnIndex]?.ToString();
                }
                result.Add(item);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns value unchanged in these cases: it is null, the type is neither Integer nor
        /// Double, the category or destination is negative, the text does not parse as a double,
        /// the units already match, or conversion throws.
        /// </summary>
        public static object ConvertUnit(object value, FI.FIC.Contracts.DataObjects.Enumeration.DBDataType dataType, System.Collections.Generic.Dictionary<Zenlanix.Standard.Units.MeasureCategory, int> sysUnits, int measureCategory, int originalUnit, int destinationUnit)
        {
            if (value == null)
                return null;
            if (dataType != FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Integer && dataType != FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Double)
                return value;
            if (measureCategory < 0 || measureCategory < 0 || destinationUnit < 0)
                return value;
            double d = 0;
            // Parsing uses value.ToString() under the current culture, so numeric text from other
            // cultures may fail to parse and pass through unchanged.
            if (!double.TryParse(value.ToString(), out d))
                return value;
            // A null sysUnits is fetched here, so callers such as InitValues may pass null safely.
            if (sysUnits == null)
                sysUnits = GetSystemUnits();
            Zenlanix.Standard.Units.MeasureCategory category = (Zenlanix.Standard.Units.MeasureCategory)measureCategory;
            // A destination of 100 is replaced with the system unit registered for the category.
            // If none is registered it stays 100 and goes on to the comparison and conversion.
            if (destinationUnit == 100 && sysUnits.ContainsKey(category))
                destinationUnit = sysUnits[category];
            if (originalUnit == destinationUnit)
                return value;
            try
            {
                // Only the five categories handled below convert. For any other category d stays
                // as parsed, but value is still replaced by that number below.
                if (category == Zenlanix.Standard.Units.MeasureCategory.Distance)
                {
                    Zenlanix.Standard.Units.DistanceUnits oUnit = (Zenlanix.Standard.Units.DistanceUnits)originalUnit;
                    Zenlanix.Standard.Units.DistanceUnits dUnit = (Zenlanix.Standard.Units.DistanceUnits)destinationUnit;
                    Zenlanix.Standard.Units.DistanceNumber dn = new Zenlanix.Standard.Units.DistanceNumber(oUnit, d);
                    dn = dn.ConvertTo(dUnit);
                    d = dn.Value;
                }
                else if (category == Zenlanix.Standard.Units.MeasureCategory.Volume)
                {
                    Zenlanix.Standard.Units.VolumnUnits oUnit = (Zenlanix.Standard.Units.VolumnUnits)originalUnit;
                    Zenlanix.Standard.Units.VolumnUnits dUnit = (Zenlanix.Standard.Units.VolumnUnits)destinationUnit;
                    Zenlanix.Standard.Units.VolumnNumber dn = new Zenlanix.Standard.Units.VolumnNumber(oUnit, d);
                    dn = dn.ConvertTo(dUnit);
                    d = dn.Value;
                }
                else if (category == Zenlanix.Standard.Units.MeasureCategory.Speed)
                {
                    Zenlanix.Standard.Units.SpeedUnits oUnit = (Zenlanix.Standard.Units.SpeedUnits)originalUnit;
                    Zenlanix.Standard.Units.SpeedUnits dUnit = (Zenlanix.Standard.Units.SpeedUnits)destinationUnit;
                    Zenlanix.Standard.Units.SpeedNumber dn = new Zenlanix.Standard.Units.SpeedNumber(oUnit, d);
                    dn = dn.ConvertTo(dUnit);
                    d = dn.Value;
                }
                else if (category == Zenlanix.Standard.Units.MeasureCategory.Area)
                {
                    Zenlanix.Standard.Units.AreaUnits oUnit = (Zenlanix.Standard.Units.AreaUnits)originalUnit;
                    Zenlanix.Standard.Units.AreaUnits dUnit = (Zenlanix.Standard.Units.AreaUnits)destinationUnit;
                    Zenlanix.Standard.Units.AreaNumber dn = new Zenlanix.Standard.Units.AreaNumber(oUnit, d);
                    dn = dn.ConvertTo(dUnit);
                    d = dn.Value;
                }
                else if (category == Zenlanix.Standard.Units.MeasureCategory.Weight)
                {
                    Zenlanix.Standard.Units.WeightUnits oUnit = (Zenlanix.Standard.Units.WeightUnits)originalUnit;
                    Zenlanix.Standard.Units.WeightUnits dUnit = (Zenlanix.Standard.Units.WeightUnits)destinationUnit;
                    Zenlanix.Standard.Units.WeightNumber dn = new Zenlanix.Standard.Units.WeightNumber(oUnit, d);
                    dn = dn.ConvertTo(dUnit);
                    d = dn.Value;
                }
                // Integer data is cast back, truncating toward zero, so 1.9 becomes 1. Double data
                // returns the converted double.
                if (dataType == FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Integer)
                    value = (int)d;
                else
                    value = d;
            }
            catch
            {
            }
            return value;
        }
    }

}

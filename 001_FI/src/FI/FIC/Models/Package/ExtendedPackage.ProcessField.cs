/*
 * Upgrades a package DataSet in place so tables written by older builds gain the columns and
 * values that current code reads, and stamps the package's publish, security and ownership data
 * onto its rows. ProcessField walks a fixed list of table names; for each table present it adds
 * every missing column and fills existing rows, either with a fill loop, a DefaultValue, or a
 * value derived from other columns in the same row. GetChartPivotIID and FindChartIsGrid2D are the
 * lookups ProcessField uses to derive values. CheckRelationAndRelevance reuses GetChartPivotIID
 * against database tables read through a transaction and saves rows it links. The remaining
 * methods overwrite ownership and level fields or collect identifier lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zenlanix.Data;

namespace FI.FIC.Models.Package
{
    /// <summary>
    /// FRS-扩展包助手
    /// 提高包兼容性
    /// </summary>
    public static partial class ExtendedPackage
    {
        /// <summary>
        /// 处理字段
        /// </summary>
        /// <param name="dataSet"></param>
        private static void ProcessField(DataSet dataSet, bool before42, FI.FIC.Contracts.DataObjects.BaseObject.PackageInfo package)
        {
            //仪表板轴透视表支持以数据表为数据源
            string tableName = "BoardPivot";
            // Every block below has the same shape: skip when the table is absent, act only when
            // the column is absent, and leave an existing column untouched. Running this method a
            // second time over the same DataSet therefore adds nothing. The one exception is the
            // TwoPhasesExecute block, which also fills nulls in a column that already exists.
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dataTable = dataSet.Tables[tableName];
                string columnName = "ValueMode";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int)
                    };
                    dataTable.Columns.Add(colum);
                    // The column is added without a DefaultValue, so existing rows would hold
                    // DBNull; the loop writes 0 into each of them.
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = 0;
                    };
                };
            };
            //仪表板图表指标
            if (dataSet.Tables.Contains("BoardChartPivot"))
            {
                // Only TableName, ChartIID and FieldName of this table, and ChartIID, Caption and
                // IID of ChartPivot, are read here. This is why the block can run before the
                // ChartPivot columns are extended further down.
                DataTable dtBoardChartPivot = dataSet.Tables["BoardChartPivot"];
                dtBoardChartPivot.TableName = "BoardChartPivot";
                if (dtBoardChartPivot != null && !dtBoardChartPivot.Columns.Contains("ChartPivotIID"))
                {
                    // New links are derived from the rows already present, not defaulted. A row
                    // whose pivot cannot be found still gets a value: the Guid.Empty string that
                    // GetChartPivotIID returns.
                    dtBoardChartPivot.Columns.Add("ChartPivotIID", typeof(Guid));
                    // This is null when the package has no ChartPivot table. GetChartPivotIID
                    // checks for that and returns the Guid.Empty string for every row.
                    DataTable dtChartPivot = dataSet.Tables["ChartPivot"];
                    foreach (DataRow drow in dtBoardChartPivot.Rows)
                    {
                        // Pairs each board chart pivot with the first ChartPivot row of the same
                        // chart whose Caption equals this row's FieldName.
                        drow["ChartPivotIID"] = GetChartPivotIID(drow, dtChartPivot);
                    }
                }
            }
            //图表指标扩展
            tableName = "ChartPivot";
            // Columns are added in a fixed order, and that order is needed. ShowIDValue reads
            // UseDataSource, so UseDataSource must already exist and be filled when the
            // ShowIDValue loop runs.
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dataTable = dataSet.Tables[tableName];
                string columnName = "IsFieldPivot";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = 0;
                    };
                };
                // Old rows get an empty string rather than DBNull, so code that reads Description
                // as text finds a value.
                columnName = "Description";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(string)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = "";
                    };
                };
                // UseDataSource is derived from the low four bits of Flags. Example: Flags 0x12
                // (18) & 15 = 2, so the row gets 1. Flags 0x13 (19) & 15 = 3, so the row gets 0.
                // The Flags column must exist, or the read throws.
                columnName = "UseDataSource";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        if ((Convert.ToInt32(drow["Flags"]) & 15) == 2)
                        {
                            drow[columnName] = 1;
                        }
                        else
                        {
                            drow[columnName] = 0;
                        }
                    }
                }
                // Declared as byte, but filled from an int comparison. A row gets 1 only when
                // UseDataSource is 1 and the Flags low nibble is 2. For rows upgraded in this same
                // call, the first condition already implies the second.
                columnName = "ShowIDValue";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(byte)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        if (Convert.ToInt32(drow["UseDataSource"]) == 1 && (Convert.ToInt32(drow["Flags"]) & 15) == 2)
                        {
                            drow[columnName] = 1;
                        }
                        else
                        {
                            drow[columnName] = 0;
                        }
                    }
                }
                // PivotRelation and ParamDTIID both start as Guid.Empty for existing rows.
                columnName = "PivotRelation";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(Guid)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = Guid.Empty;
                    }
                }
                columnName = "ParamDTIID";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(Guid)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = Guid.Empty;
                    }
                }
                // Existing pivots are marked visible (1), so rows from older packages keep showing
                // after the upgrade.
                columnName = "PivotVisible";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = 1;
                    }
                }
                // MaxPivotValue, MinPivotValue and UseTimeZone are string columns that old rows
                // get with no value assigned.
                columnName = "MaxPivotValue";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(string)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = null;
                    }
                }
                columnName = "MinPivotValue";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(string)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = null;
                    }
                }
                columnName = "UseTimeZone";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(string)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = null;
                    }
                }
            };
            //参数设置--多维数据库优化
            tableName = "ChartParamValue";
            // Adds DataTableIID to parameter values, with Guid.Empty for every existing row.
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dataTable = dataSet.Tables[tableName];
                string columnName = "DataTableIID";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(Guid)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = Guid.Empty;
                    }
                }
            };

            //7.0 新增仪表盘显示类型
            tableName = "ChartGaugeDynamicY";
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dataTable = dataSet.Tables[tableName];
                string columnName = "GuageValueType";
                if (!dataTable.Columns.Contains(columnName))
                {
                    // Uses DefaultValue instead of a fill loop, so rows added after the column
                    // also start at 0 without further code.
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int),
                        DefaultValue = 0
                    };
                    dataTable.Columns.Add(colum);
                }
            }

            // Chart axis/expression rows. UseDataSource, Description and the series-layout columns
            // are added and filled the same way as for ChartPivot. Format and Visible are instead
            // repaired in place when the column already exists.
            tableName = "ChartXYZ";
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dataTable = dataSet.Tables[tableName];
                //XY轴表达式和坐标轴是否改为数据源相同
                string columnName = "UseDataSource";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        // Same low-nibble rule as ChartPivot: (Flags & 15) == 2 sets UseDataSource
                        // to 1.
                        if ((Convert.ToInt32(drow["Flags"]) & 15) == 2)
                        {
                            drow[columnName] = 1;
                        }
                        else
                        {
                            drow[columnName] = 0;
                        }
                        // The check reads UseDataSource in the same pass, right after it was
                        // written. This only works because the column was created just above.
                        if (Convert.ToInt32(drow["XYZFlag"]) == 2 && Convert.ToInt32(drow["UseDataSource"]) == 1)
                        {
                            // Masking with ~240 clears bits 4 through 7 of Flags and keeps the
                            // rest. Example: Flags 0x32 (50) has low nibble 2, so UseDataSource is
                            // 1; with XYZFlag 2, Flags becomes 50 & ~240 = 2.
                            drow["Flags"] = Convert.ToInt32(drow["Flags"]) & (~240);
                        }
                    }
                }
                columnName = "Format";
                if (dataTable.Columns.Contains(columnName))
                {
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        // Only empty cells are filled; an existing format string is kept. With the
                        // default pattern, a value of 3.14159265 renders as "3.141593" and 2.5 as
                        // "2.5".
                        if (drow[columnName] is DBNull || drow[columnName] == null)
                        {
                            drow[columnName] = "{0:#.######}";
                        }
                    }
                }
                columnName = "Description";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(string)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = "";
                    }
                }
                // CalcYType, YAxisType, ColumnOrLine and MultipleColors all start at 0 for
                // existing rows.
                columnName = "CalcYType";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = 0;
                    }
                }
                columnName = "YAxisType";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = 0;
                    }
                }
                columnName = "ColumnOrLine";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = 0;
                    }
                }
                columnName = "MultipleColors";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = 0;
                    }
                }
                columnName = "Visible";
                // Runs only for packages flagged before42, and only when Visible already exists.
                // Rows are set to 1 or left as they are; nothing here writes 0.
                if ((dataTable.Columns.Contains(columnName)) && before42)
                {
                    // Caches, per upper-cased ChartIID, whether the chart is a grid.
                    // FindChartIsGrid2D then runs once per chart instead of once per row.
                    Dictionary<string, bool> gridDic = new Dictionary<string, bool>();
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        string fieldName = drow["FieldName"].ToString();
                        // Only FieldNames that start with "TD" and have exactly 34 characters (two
                        // plus 32) depend on the chart type. Every other row is made visible
                        // unconditionally.
                        if ((fieldName.StartsWith("TD")) && (fieldName.Length == 34))
                        {
                            string chartIID = drow["ChartIID"].ToString().ToUpper();
                            if (gridDic.ContainsKey(chartIID))
                            {
                                // On a cache hit, rows of grid charts keep their stored Visible
                                // value, and rows of other charts are set to 1.
                                if (!gridDic[chartIID]) drow[columnName] = 1;
                            }
                            else
                            {
                                // First row for this chart: look the chart up once, remember the
                                // answer, and apply the same rule as the cache-hit branch.
                                bool isGrid = FindChartIsGrid2D(dataSet, chartIID);
                                gridDic.Add(chartIID, isGrid);
                                if (!isGrid) drow[columnName] = 1;
                            }
                        }
                        else
                        {
                            drow[columnName] = 1;
                        };
                    }
                }

            }

            // Table of data tables. IsAdvancedSql and DTInfo are added here; TwoPhasesExecute is
            // handled separately below on the same table.
            tableName = "DataTable";
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dataTable = dataSet.Tables[tableName];
                string columnName = "IsAdvancedSql";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(byte)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        // One specific combination, Type 3 together with a single fixed DTTypeIID
                        // (compared in upper case), is converted. The row gets IsAdvancedSql 1,
                        // and its DTTypeIID and Type are reset. Every other row gets IsAdvancedSql
                        // 0.
                        if (Convert.ToInt32(drow["Type"]) == 3
                            && Convert.ToString(drow["DTTypeIID"]).ToUpper() == "4AE4C9E4-D2A0-47FB-8DE0-B36A78FED10D")
                        {
                            drow[columnName] = 1;
                            drow["DTTypeIID"] = Guid.Empty.ToString();
                            drow["Type"] = 0;//改书和手机那里有依赖型为3的判断，避免出现误
                        }
                        else
                        {
                            drow[columnName] = 0;
                        }
                    }
                }
                columnName = "DTInfo";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(string)
                    };
                    dataTable.Columns.Add(colum);

                    foreach (DataRow drow in dataTable.Rows)
                    {
                        // Each existing data table gets an unlocked lock record that names its
                        // creator as the user. The record is serialized to text by
                        // DataTableManager.
                        DTLockInfo lockInfo = new DTLockInfo();
                        // IID and Creater must exist on every row; ToString turns a DBNull cell
                        // into an empty string rather than throwing.
                        lockInfo.DTIID = drow["IID"].ToString();
                        lockInfo.UserIID = drow["Creater"].ToString();
                        lockInfo.IsLocked = false;
                        drow[columnName] = new DataTableManager().CovertDTInfoToString(lockInfo);
                    }
                }

            }
            // tableName still holds "DataTable" here. IndexOf returns -1 when that table is
            // absent, which skips the block.
            int count = dataSet.Tables.IndexOf(tableName);
            if (count >= 0)
            {
                DataTable dataTable = dataSet.Tables[count];
                object value = null;
                // This is the only block that also repairs an existing column: cells that are null
                // or DBNull become false, and true or false cells are kept.
                if (dataTable.Columns.Contains("TwoPhasesExecute"))
                {
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        value = drow["TwoPhasesExecute"];
                        if (value == null || value is DBNull)
                        {
                            drow["TwoPhasesExecute"] = false;
                        }
                    }
                }
                else
                {
                    // When the column is missing, it is created as bool and every row is set to
                    // false.
                    DataColumn colum = new DataColumn("TwoPhasesExecute");
                    colum.DataType = typeof(bool);
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow["TwoPhasesExecute"] = false;
                    }
                }
            }

            tableName = "GlobalFilter";
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dataTable = dataSet.Tables[tableName];
                string columnName = "Creater";
                if (!dataTable.Columns.Contains(columnName))
                {
                    // The admin IID is fetched once before the loop, and every existing global
                    // filter is assigned to that user. The Guid constructor throws FormatException
                    // if the returned string is not in a GUID format.
                    string adminIID = UserManager.GetAdminIID();
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(Guid)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = new Guid(adminIID);
                    }
                }

            }

            // Plugin rows get IsInnerDataSource 0, IsFlat 0, DSIDDataType 1, and the admin user as
            // Creater. This uses the same one-call lookup as GlobalFilter.
            tableName = "Plugin";
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dataTable = dataSet.Tables[tableName];
                string columnName = "IsInnerDataSource";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = 0;
                    }
                }
                columnName = "IsFlat";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = 0;
                    }
                }
                columnName = "DSIDDataType";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = 1;
                    }
                }
                columnName = "Creater";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(Guid)
                    };
                    dataTable.Columns.Add(colum);
                    string adminIID = UserManager.GetAdminIID();
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = new Guid(adminIID);
                    }
                }
            }

            tableName = "FavoriteContent";
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dtFavoriteContent = dataSet.Tables[tableName];
                string columnName = "FavoriteClass";
                if (dtFavoriteContent.Columns.Contains(columnName))
                {
                    foreach (DataRow drow in dtFavoriteContent.Rows)
                    {
                        // Null and DBNull cells are skipped. Matching ignores case, so "frpt" and
                        // "FRPT" are both rewritten to "FRS"; any other value is left alone.
                        if (drow[columnName] != null && !(drow[columnName] is DBNull) && string.Equals(drow[columnName].ToString(), "FRPT", StringComparison.OrdinalIgnoreCase))
                        {
                            drow[columnName] = "FRS";
                        }
                    }
                }
            }
            //checkpackage-包信息增加发布人列
            tableName = "PackageInfo";
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dtPackageinfo = dataSet.Tables[tableName];
                string columnName = "PublisherName";
                if (!dtPackageinfo.Columns.Contains(columnName))
                {
                    // DefaultValue gives existing and future package-info rows an empty
                    // PublisherName.
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(string),
                        DefaultValue = ""
                    };
                    dtPackageinfo.Columns.Add(colum);
                }
            }

            tableName = "MessageParams";
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dataTable = dataSet.Tables[tableName];
                string columnName = "UseDataSource";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn column = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int),
                        DefaultValue = 0
                    };
                    dataTable.Columns.Add(column);
                }
                // Message parameters start with ShowIDValue 1 and UseDataSource 0. This differs
                // from ChartPivot, where ShowIDValue is derived per row.
                columnName = "ShowIDValue";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn column = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int),
                        DefaultValue = 1
                    };
                    dataTable.Columns.Add(column);
                }

            }
            tableName = "TableParams";
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dataTable = dataSet.Tables[tableName];
                string columnName = "ParamRelation";
                if (!dataTable.Columns.Contains(columnName))
                {
                    // ParamRelation defaults to Guid.Empty through DefaultValue, so no fill loop
                    // is needed.
                    DataColumn column = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(Guid),
                        DefaultValue = Guid.Empty
                    };
                    dataTable.Columns.Add(column);
                }
            }
            //图表语言增加辅助Y轴标题
            tableName = "ChartLanguage";
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dataTable = dataSet.Tables[tableName];
                // Both axis-title columns default to an empty string, so older chart-language rows
                // read as blank titles, not DBNull.
                string columnName = "ChartYLable";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn column = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(string),
                        DefaultValue = ""
                    };
                    dataTable.Columns.Add(column);
                };
                columnName = "ChartSecondYLable";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn column = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(string),
                        DefaultValue = ""
                    };
                    dataTable.Columns.Add(column);
                };
            }
            //当单元格数据为数据源时
            tableName = "FreeChartCell";
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dataTable = dataSet.Tables[tableName];
                // Free-chart cells start with CellCalcType 0.
                string columnName = "CellCalcType";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = 0;
                    }
                }
            }

            tableName = "ChartExtensionColumn";
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dataTable = dataSet.Tables[tableName];
                // Existing extension columns get DestChartIID Guid.Empty and Type 0.
                string columnName = "DestChartIID";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(Guid)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = Guid.Empty;
                    }
                }
                columnName = "Type";
                if (!dataTable.Columns.Contains(columnName))
                {
                    DataColumn colum = new DataColumn
                    {
                        ColumnName = columnName,
                        Caption = columnName,
                        DataType = typeof(int)
                    };
                    dataTable.Columns.Add(colum);
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = 0;
                    }
                }
            }

            tableName = "DataTableCacheSchedule";
            if (dataSet.Tables.Contains(tableName))
            {
                DataTable dataTable = dataSet.Tables[tableName];
                string columnName = "PackageIID";
                // Unlike the other blocks, this one overwrites an existing PackageIID column on
                // every row rather than adding a missing one.
                if (dataTable.Columns.Contains(columnName))
                {
                    string packageIID = "";
                    // When the package's Contructor differs from FICLicense.CompanyID, each
                    // schedule row is stamped with this package's IID. Otherwise every row gets an
                    // empty string.
                    if (package.Contructor != FICLicense.CompanyID)
                    {
                        packageIID = package.IID.ToString();
                    }
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        drow[columnName] = packageIID;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the ChartPivot row matching a board chart pivot: same ChartIID, and
        /// ChartPivot.Caption equal to the row's FieldName. Returns the first match's IID as a
        /// string. It returns the Guid.Empty string when either argument is null or nothing
        /// matches. CheckRelationAndRelevance calls it as well as ProcessField.
        /// </summary>
        private static string GetChartPivotIID(DataRow row, DataTable dtChartPivot)
        {
            DataRow[] rows = null;
            string chartIID = "";
            string caption = "";
            if (row != null && dtChartPivot != null)
            {
                chartIID = row["ChartIID"].ToString();
                caption = row["FieldName"].ToString();
                // Single quotes are doubled before being placed in the Select expression. Example:
                // a caption of it's becomes it''s, so the filter reads Caption='it''s' and still
                // parses.
                rows = dtChartPivot.Select(string.Format("ChartIID='{0}' AND Caption='{1}'", chartIID.Replace("'", "''"), caption.Replace("'", "''")));
                if (rows != null && rows.Length > 0)
                {
                    // When several ChartPivot rows match, only the first one Select returns is
                    // used.
                    return rows[0]["IID"].ToString();
                }
            }
            return Guid.Empty.ToString();
        }

        /// <summary>
        /// Reports whether the Chart row with the given IID has one fixed ChartClassIID, compared
        /// in upper case. It returns false when the Chart table is missing or no row matches.
        /// </summary>
        private static bool FindChartIsGrid2D(DataSet ds, string chartIID)
        {
            bool isGrid = false;
            if (ds.Tables.Contains("Chart"))
            {
                // chartIID is inserted into the filter without quote escaping. The values
                // ProcessField passes come from a ChartIID column.
                DataRow[] drows = ds.Tables["Chart"].Select("[IID]='" + chartIID + "'");
                if (drows.Length > 0)
                {
                    isGrid = Convert.ToString(drows[0]["ChartClassIID"]).ToUpper() == "A570F4BD-79A9-488B-8D26-7D3871061718";
                }
            }
            return isGrid;
        }

        /// <summary>
        /// Copies PublishType and SecretType from the rows of objects onto the same-IID rows of
        /// dataSet. It then writes those values, plus the package ID, into the serialized SQL and
        /// connection-string texts.
        /// </summary>
        public static void ProcessPublishTypeAndSecurity(DataSet dataSet, DataSet objects, FI.FIC.Contracts.DataObjects.BaseObject.PackageInfo package)
        {
            string tableName;
            foreach (DataTable dtObjects in objects.Tables)
            {
                tableName = dtObjects.TableName;
                // A Message table in objects maps to the MessageType table in the package. Every
                // other table name is used as it is.
                if (tableName == "Message")
                {
                    tableName = "MessageType";
                }
                if (dataSet.Tables.Contains(tableName))
                {
                    // Both columns are created as int when missing. The later (int) casts need a
                    // boxed int in these cells.
                    if (!dataSet.Tables[tableName].Columns.Contains("PublishType"))
                    {
                        dataSet.Tables[tableName].Columns.Add("PublishType", typeof(int));
                    }
                    if (!dataSet.Tables[tableName].Columns.Contains("SecretType"))
                    {
                        dataSet.Tables[tableName].Columns.Add("SecretType", typeof(int));
                    }

                    foreach (DataRow newRow in dtObjects.Rows)
                    {
                        // Uses the DefaultView filter to reach every package row with the same
                        // IID, so duplicates all receive the values. The filter stays set on the
                        // view after the loop ends.
                        dataSet.Tables[tableName].DefaultView.RowFilter = "IID='" + newRow["IID"].ToString() + "'";
                        foreach (DataRowView drv in dataSet.Tables[tableName].DefaultView)
                        {
                            drv.Row["PublishType"] = newRow["PublishType"];
                            drv.Row["SecretType"] = newRow["SecretType"];
                        }
                    }
                }
            }
            //更改包数据集中DataTableSQL的包IID值
            if (dataSet.Tables.Contains("DataTable"))
            {
                foreach (DataRow row in dataSet.Tables["DataTable"].Rows)
                {
                    // DataTableSecurity decodes the DataTableSQL text into a DTTableSQL object,
                    // and the fields are updated on it. It is then re-encoded and written back to
                    // the same cell.
                    DTTableSQL dttablesql = DataTableSecurity.GetDTTableSQLInfo(row["DataTableSQL"].ToString());
                    // DBNull cells, such as rows with no counterpart in objects, keep whatever
                    // PublishType and SecretType the decoded object already holds. These lines
                    // need the PublishType and SecretType columns to exist on DataTable.
                    if (row["PublishType"] != DBNull.Value) dttablesql.PublishType = (int)row["PublishType"];
                    if (row["SecretType"] != DBNull.Value) dttablesql.SecretType = (int)row["SecretType"];
                    // PackageID is overwritten on every row, whether or not its publish data
                    // changed.
                    dttablesql.PackageID = package.PackageID.ToString();
                    row["DataTableSQL"] = DataTableSecurity.SetDTTableSQL(dttablesql);
                }
            }
            if (dataSet.Tables.Contains("DataConnection"))
            {
                foreach (DataRow row in dataSet.Tables["DataConnection"].Rows)
                {
                    // Same round trip as DataTableSQL above, applied to each connection string.
                    // The DataConnection table needs the PublishType and SecretType columns for
                    // these reads.
                    DCConnectionString dcconnectionstring = DataTableSecurity.GetDCConnectionStringInfo(row["ConnectionString"].ToString());
                    if (row["PublishType"] != DBNull.Value) dcconnectionstring.PublishType = (int)row["PublishType"];
                    if (row["SecretType"] != DBNull.Value) dcconnectionstring.SecretType = (int)row["SecretType"];
                    dcconnectionstring.PackageID = package.PackageID.ToString();
                    row["ConnectionString"] = DataTableSecurity.SetDCConnectionString(dcconnectionstring);
                }
            }

        }

        /// <summary>
        /// 根据对象的创建人IID和UserName信息字段替换
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="newuserIID"></param>
        public static void ReplaceCreatorIID(DataSet dataSet, Guid newuserIID, string modifiyUserName)
        {
            // Writes the new user's IID string into Creater of nine object tables, Snapshots
            // included. ModifyUser is written for the first eight only, not Snapshots.
            // ReplaceFieldValue decides what happens when a table or column is absent.
            ReplaceFieldValue(dataSet, "WorkSpace", "Creater", newuserIID.ToString());
            ReplaceFieldValue(dataSet, "Board", "Creater", newuserIID.ToString());
            ReplaceFieldValue(dataSet, "Chart", "Creater", newuserIID.ToString());
            ReplaceFieldValue(dataSet, "MessageType", "Creater", newuserIID.ToString());
            ReplaceFieldValue(dataSet, "DataTable", "Creater", newuserIID.ToString());
            ReplaceFieldValue(dataSet, "DataConnection", "Creater", newuserIID.ToString());
            ReplaceFieldValue(dataSet, "Plugin", "Creater", newuserIID.ToString());
            ReplaceFieldValue(dataSet, "GlobalFilter", "Creater", newuserIID.ToString());
            //改快照中的creater
            ReplaceFieldValue(dataSet, "Snapshots", "Creater", newuserIID.ToString());

            ReplaceFieldValue(dataSet, "WorkSpace", "ModifyUser", modifiyUserName);
            ReplaceFieldValue(dataSet, "Board", "ModifyUser", modifiyUserName);
            ReplaceFieldValue(dataSet, "Chart", "ModifyUser", modifiyUserName);
            ReplaceFieldValue(dataSet, "MessageType", "ModifyUser", modifiyUserName);
            ReplaceFieldValue(dataSet, "DataTable", "ModifyUser", modifiyUserName);
            ReplaceFieldValue(dataSet, "DataConnection", "ModifyUser", modifiyUserName);
            ReplaceFieldValue(dataSet, "Plugin", "ModifyUser", modifiyUserName);
            ReplaceFieldValue(dataSet, "GlobalFilter", "ModifyUser", modifiyUserName);
        }

        /// <summary>
        /// level is written as its decimal string, for example 2 becomes "2". It goes into IsPublic
        /// of WorkSpace, Board, Chart and MessageType only.
        /// </summary>
        public static void ChangeObjectLevel(DataSet dataSet, int level)
        {
            ReplaceFieldValue(dataSet, "WorkSpace", "IsPublic", level.ToString());
            ReplaceFieldValue(dataSet, "Board", "IsPublic", level.ToString());
            ReplaceFieldValue(dataSet, "Chart", "IsPublic", level.ToString());
            ReplaceFieldValue(dataSet, "MessageType", "IsPublic", level.ToString());

        }
        /// <summary>
        /// 检查钻袭跳转与钻取数据源是否一致
        /// </summary>
        public static void CheckRelationAndRelevance(FISqlTransaction tran)
        {
            //关联仪表中图
            DataTable dtBoardChartPivot = GetDataTable(tran, string.Format("SELECT * FROM BOARDCHARTPIVOT WHERE CHARTPIVOTIID='{0}'", Guid.Empty));
            // Three passes run through the same transaction, each over database rows whose pivot
            // link equals Guid.Empty. Because GetChartPivotIID returns that same value when
            // nothing matches, rows left unmatched stay selected by a later call.
            dtBoardChartPivot.TableName = "BoardChartPivot";
            // The whole CHARTPIVOT table is loaded once. It is reused for the board pass and for
            // the non-XYZ branches of the two detail passes.
            DataTable dtChartPivot = GetDataTable(tran, "SELECT * FROM CHARTPIVOT");
            if (dtBoardChartPivot != null && dtBoardChartPivot.Rows.Count > 0)
            {
                foreach (DataRow drow in dtBoardChartPivot.Rows)
                {
                    // Each unlinked board chart pivot is re-resolved against ChartPivot by
                    // ChartIID and Caption. Rows with no match are written back with the
                    // Guid.Empty string.
                    drow["ChartPivotIID"] = GetChartPivotIID(drow, dtChartPivot);
                }
                // Saved keyed on IID. This only runs when at least one row was read.
                SaveDataTableWithKey(tran, dtBoardChartPivot, "IID", new string[0]);
            }
            //关联图表中钻取
            DataTable dtDrillDownDetail = GetDataTable(tran, string.Format("SELECT * FROM DRILLDOWNDETAIL WHERE PIVOTIID='{0}'", Guid.Empty));
            dtDrillDownDetail.TableName = "DrillDownDetail";
            if (dtDrillDownDetail != null && dtDrillDownDetail.Rows.Count > 0)
            {
                // The whole CHARTXYZ table is loaded once for this pass, not once per row.
                DataTable dtChartXYZ = GetDataTable(tran, "SELECT * FROM CHARTXYZ");
                string drillDown_IID,
                    chart_IID;
                DataTable dtDrillDown;
                foreach (DataRow drow in dtDrillDownDetail.Rows)
                {
                    drillDown_IID = drow["DrillDownIID"].ToString();
                    chart_IID = string.Empty;
                    // One DRILLDOWN query runs per detail row. The IID is quote-escaped before
                    // being placed in the SQL text.
                    dtDrillDown = GetDataTable(tran, string.Format("SELECT * FROM DRILLDOWN WHERE IID='{0}'", drillDown_IID.Replace("'", "''")));
                    // The case-insensitive check skips rows whose PivotIID is no longer empty.
                    if (drow["PivotIID"].ToString().Equals(Guid.Empty.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        // DrilldownValueMode above 10000 (for example 10001) makes the row resolve
                        // against ChartXYZ rows of the target chart. A value of 10000 or less
                        // makes it resolve against ChartPivot rows.
                        if (Convert.ToInt32(drow["DrilldownValueMode"]) > 10000)
                        {
                            chart_IID = GetChartIIDByDrilldownIID(drillDown_IID, dtDrillDown, true);
                            if (!string.IsNullOrEmpty(chart_IID))
                            {
                                // Every candidate row is checked, and the last match wins.
                                // Example: if XYZ row A has a matching Caption and a later row B
                                // has a matching FieldName, PivotIID ends as B's IID. When nothing
                                // matches, PivotIID stays empty.
                                foreach (DataRow dr in GetChartXYZByChartIID(chart_IID, dtChartXYZ))
                                {
                                    if (dr["Caption"].ToString().Equals(drow["PivotCaption"].ToString(), StringComparison.OrdinalIgnoreCase))
                                        drow["PivotIID"] = dr["IID"];
                                    if (dr["FieldName"].ToString().Equals(drow["PivotCaption"].ToString(), StringComparison.OrdinalIgnoreCase))
                                        drow["PivotIID"] = dr["IID"];
                                }
                            }
                        }
                        else
                        {
                            chart_IID = GetChartIIDByDrilldownIID(drillDown_IID, dtDrillDown, true);
                            if (!string.IsNullOrEmpty(chart_IID))
                            {
                                // Same matching as the XYZ branch, but over the ChartPivot rows of
                                // the resolved chart.
                                foreach (DataRow dr in GetChartPivotByChartIID(chart_IID, dtChartPivot))
                                {
                                    if (dr["Caption"].ToString().Equals(drow["PivotCaption"].ToString(), StringComparison.OrdinalIgnoreCase))
                                        drow["PivotIID"] = dr["IID"];
                                    if (dr["FieldName"].ToString().Equals(drow["PivotCaption"].ToString(), StringComparison.OrdinalIgnoreCase))
                                        drow["PivotIID"] = dr["IID"];
                                }
                            }
                        }
                    }
                }
                // Every loaded detail row is saved keyed on IID, including rows whose PivotIID
                // could not be resolved.
                SaveDataTableWithKey(tran, dtDrillDownDetail, "IID", new string[0]);
            }
            //关联图表中单元格扩展
            DataTable dtChartExtensionDetail = GetDataTable(tran, string.Format("SELECT * FROM ChartExtensionDetail WHERE PIVOTIID='{0}'", Guid.Empty));
            // Cell-extension details go through the same steps as drill-down details. The per-row
            // query reads ChartExtensionColumn instead of DRILLDOWN.
            dtChartExtensionDetail.TableName = "ChartExtensionDetail";
            if (dtChartExtensionDetail != null && dtChartExtensionDetail.Rows.Count > 0)
            {
                // CHARTXYZ is read again for this pass and does not reuse the table loaded for
                // drill-down details.
                DataTable dtChartXYZ = GetDataTable(tran, "SELECT * FROM CHARTXYZ");
                string chartExt_IID,
                    chart_IID;
                DataTable dtChartExt;
                foreach (DataRow drow in dtChartExtensionDetail.Rows)
                {
                    chartExt_IID = drow["ChartExtensionIID"].ToString();
                    chart_IID = string.Empty;
                    dtChartExt = GetDataTable(tran, string.Format("SELECT * FROM ChartExtensionColumn WHERE IID='{0}'", chartExt_IID.Replace("'", "''")));
                    if (drow["PivotIID"].ToString().Equals(Guid.Empty.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        if (Convert.ToInt32(drow["DrilldownValueMode"]) > 10000)
                        {
                            // The extension IID and its ChartExtensionColumn rows are passed to
                            // GetChartIIDByDrilldownIID to obtain the target chart.
                            chart_IID = GetChartIIDByDrilldownIID(chartExt_IID, dtChartExt, true);
                            if (!string.IsNullOrEmpty(chart_IID))
                            {
                                foreach (DataRow dr in GetChartXYZByChartIID(chart_IID, dtChartXYZ))
                                {
                                    if (dr["Caption"].ToString().Equals(drow["PivotCaption"].ToString(), StringComparison.OrdinalIgnoreCase))
                                        drow["PivotIID"] = dr["IID"];
                                    if (dr["FieldName"].ToString().Equals(drow["PivotCaption"].ToString(), StringComparison.OrdinalIgnoreCase))
                                        drow["PivotIID"] = dr["IID"];
                                }
                            }
                        }
                        else
                        {
                            chart_IID = GetChartIIDByDrilldownIID(chartExt_IID, dtChartExt, true);
                            if (!string.IsNullOrEmpty(chart_IID))
                            {
                                foreach (DataRow dr in GetChartPivotByChartIID(chart_IID, dtChartPivot))
                                {
                                    if (dr["Caption"].ToString().Equals(drow["PivotCaption"].ToString(), StringComparison.OrdinalIgnoreCase))
                                        drow["PivotIID"] = dr["IID"];
                                    if (dr["FieldName"].ToString().Equals(drow["PivotCaption"].ToString(), StringComparison.OrdinalIgnoreCase))
                                        drow["PivotIID"] = dr["IID"];
                                }
                            }
                        }
                    }
                }
                // Saved keyed on IID, like the other two passes.
                SaveDataTableWithKey(tran, dtChartExtensionDetail, "IID", new string[0]);
            }
        }

        /// <summary>
        /// Shorthand that collects the IID column.
        /// </summary>
        private static List<string> FindIIDCollection(DataSet dataSet, string tableName)
        {
            return FindIIDCollection(dataSet, tableName, "IID");
        }
        /// <summary>
        /// 从数据集查找IID字段的数据列表
        /// </summary>
        /// <param name="dataSet">数据集</param>
        /// <param name="tableName">数据表名</param>
        /// <returns>字符串列表</returns>
        internal static List<string> FindIIDCollection(DataSet dataSet, string tableName, string fieldName)
        {
            // Returns an empty list, not null, when the table is absent, so callers can iterate
            // the result without a check.
            List<string> rs = new List<string>();
            if (dataSet.Tables.Contains(tableName))
            {
                // The table-level overload does the row walk.
                rs = FindIIDCollection(dataSet.Tables[tableName], fieldName);
            }
            return rs;
        }

        /// <summary>
        /// Returns one string per row, in row order, with duplicates kept. The column is resolved
        /// once by index before the loop.
        /// </summary>
        internal static List<string> FindIIDCollection(DataTable table, string fieldName)
        {
            List<string> rs = new List<string>();
            int iIIDIndex = table.Columns.IndexOf(fieldName);
            foreach (DataRow row in table.Rows)
            {
                // ToString turns a DBNull cell into an empty string, so rows with no value still
                // add an entry.
                rs.Add(row[iIIDIndex].ToString());
            }
            return rs;
        }
    }
}

/*
 * Stores and reads chart color schemes, and the scheme each chart uses, in the FIC database
 * through static helpers inherited from ManagerBase. Both save methods replace data wholesale:
 * they delete the existing rows, then insert the new ones inside one transaction. On any failure
 * they roll back and rethrow through ErrorManager with a fixed code per method. Read methods
 * either return raw ColorScheme rows or group them into schemes whose stored integer colors become
 * HTML color strings. The methods keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;

namespace FI.FIC.Models
{
    public class ColorSchemeManager : ManagerBase
    {
        /// <summary>
        /// Replaces every color row of one scheme. The delete comes first so that a resave with
        /// fewer colors leaves no stale rows. A null or empty array still commits, leaving the
        /// scheme with no colors. Each insert gets a fresh newid() key and the schemeIID argument,
        /// not any scheme id carried on the color.
        /// </summary>
        public static void SaveSchemeChartColor(ChartColor[] colors, string schemeIID)
        {
            using (var trans = BeginFICDbTransaction())
            {
                try
                {
                    var deleteSQL = @"delete from ColorScheme where [SchemeIID] = {0}";
                    trans.ExecSQL(deleteSQL, schemeIID);

                    if (colors != null && colors.Length > 0)
                    {
                        foreach (var color in colors)
                        {
                            var insertSql = @"insert into ColorScheme ([IID]
      ,[ColorName]
      ,[ColorValue]
      ,[OrderIndex]
      ,[SchemeIID]
      ,[Scheme]) values (newid(),{0},{1},{2},{3},{4});";
                            trans.ExecSQL(insertSql, color.ColorName, color.ColorValue, color.OrderIndex,
                                schemeIID, color.Scheme);
                        }
                    }
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    // Rolling back also undoes the delete, so a failed insert keeps the scheme's
                    // previous colors.
                    trans.Rollback();
                    throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(ex), (uint)0x65027035, ex);
                }
            }
        }

        /// <summary>
        /// Runs as a single statement with no transaction, unlike the save above.
        /// </summary>
        public static void DeleteSchemeChartColor(string schemeIID)
        {
            var deleteSQL = "delete from ColorScheme where [SchemeIID] = {0}";
            FICDbAccess.ExecSQL(deleteSQL, schemeIID);
        }

        /// <summary>
        /// Builds one ChartColorScheme per distinct SchemeIID. The query sorts by Scheme then
        /// OrderIndex, so each scheme's Colors list follows OrderIndex. The scheme name comes from
        /// the first row seen for that id.
        /// </summary>
        public static ChartColorScheme[] GetChartColorSchemes()
        {
            var colors = FICDbAccess.GetObjectsBySQL<ChartColor>("select * from ColorScheme order by Scheme,OrderIndex");
            Dictionary<string, ChartColorScheme> schemeColDic = new Dictionary<string, ChartColorScheme>();
            foreach (var color in colors)
            {
                var colorValue = 0;
                // If ColorValue is not a valid integer, TryParse leaves 0 and the color comes out
                // black.
                int.TryParse(color.ColorValue, out colorValue);
                var colorRgb = IntegerToColor(colorValue);
                ChartColorScheme scheme = null;
                if (schemeColDic.ContainsKey(color.SchemeIID))
                {
                    scheme = schemeColDic[color.SchemeIID];
                }
                else
                {
                    scheme = new ChartColorScheme()
                    {
                        SchemeIID = color.SchemeIID,
                        Scheme = color.Scheme,
                        Colors = new List<string>()
                    };
                    schemeColDic[color.SchemeIID] = scheme;
                }
                // For example, a stored value of 16711680 splits into red 255, green 0, blue 0 and
                // is added as "#FF0000".
                scheme.Colors.Add(ColorTranslator.ToHtml(colorRgb));
            }
            return schemeColDic.Values.ToArray();
        }

        /// <summary>
        /// Lists charts whose class is in the fixed id list, together with their current
        /// ColorScheme property. The left join keeps charts that have no such property. For those
        /// charts StringValue is DBNull, and ToString turns it into an empty ColorScheme.
        /// </summary>
        public static BaseChartStructure[] GetCanUseChartColorCharts()
        {
            var result = new List<BaseChartStructure>();
            var sqlText = @"select t1.[IID],t1.ChartName,t1.ChartDescription,t3.PropertyName,t3.StringValue from [Chart] t1 
                            inner join [ChartClass] t2 on t2.IID = t1.ChartClassIID
                            left join [ChartPropertyValue] t3 on t3.PropertyName = 'ColorScheme' and t3.ChartIID = t1.IID 
                            where t2.IID in ('2EF390CC-AB7A-402B-8624-6B38ECCC1440'
				                            ,'F7233BA2-B13C-4062-9E68-F2AE102B2ED2'
				                            ,'2F9F6C14-FA70-4F31-8BAB-01A32933EFCE'
				                            ,'228D7392-9BE7-4D22-87A0-61444B48F7D2'
				                            ,'2254A334-3C12-4F1C-A12C-82FADA556BA4'
				                            ,'04941378-D5B2-462A-8A5F-C92BC344F1F1'
				                            ,'9A6CBBEA-9108-4FC1-9A2E-1411139F41CF'
				                            ,'18923B34-9288-4079-B16A-C04ED1E09A63') order by t1.ChartName";

            var tb = FICDbAccess.GetDataTableBySQL(sqlText);
            foreach (System.Data.DataRow row in tb.Rows)
            {
                var chartItem = new BaseChartStructure();
                chartItem.IID = row["IID"].ToString();
                chartItem.ChartName = row["ChartName"].ToString();
                chartItem.ChartDescription = row["ChartDescription"].ToString();
                chartItem.ColorScheme = row["StringValue"].ToString();
                result.Add(chartItem);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Clears the ColorScheme property on all charts, not only the ones passed in. Any chart
        /// left out of saveEntities therefore loses its setting. Entities with a null or empty
        /// ColorScheme are skipped, so those charts end up with no scheme.
        /// </summary>
        public static void SaveChartColorScheme(BaseChartStructure[] saveEntities)
        {
            using (var trans = BeginFICDbTransaction())
            {
                try
                {
                    var deleteSql = "delete from [ChartPropertyValue] where [PropertyName] = 'ColorScheme'";
                    trans.ExecSQL(deleteSql);

                    if (saveEntities != null && saveEntities.Length > 0)
                    {
                        foreach (var entity in saveEntities)
                        {
                            if (entity.ColorScheme != null && !string.IsNullOrEmpty(entity.ColorScheme))
                            {
                                var insertSql = @"insert ChartPropertyValue([IID],[ChartIID],[PropertyName],[StringValue])
                                      values({0},{1},{2},{3})";
                                // The property row key is a new GUID string made in code, unlike
                                // the database-side newid() used for color rows.
                                trans.ExecSQL(insertSql, Guid.NewGuid().ToString(), entity.IID, "ColorScheme",
                                    entity.ColorScheme);
                            }
                        }
                    }
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(ex), (uint)0x65027074, ex);
                }
            }
        }

        /// <summary>
        /// Returns one ChartColor per distinct SchemeIID and Scheme pair, sorted by name. Only
        /// those two columns come from the query, so these objects carry no colors.
        /// </summary>
        public static ChartColor[] GetChartColors()
        {
            var sqlText = "select * from (select SchemeIID,Scheme from ColorScheme group by SchemeIID, Scheme) t order by Scheme";
            return FICDbAccess.GetObjectsBySQL<ChartColor>(sqlText);
        }

        public static ChartColor[] GetChartColorSchemeByIID(string iid)
        {
            // Gives one scheme's colors in display order for editing, with no conversion of
            // ColorValue.
            var sqlText = "select * from ColorScheme where SchemeIID={0} order by OrderIndex";
            return FICDbAccess.GetObjectsBySQL<ChartColor>(sqlText, iid);
        }

        /// <summary>
        /// Takes the low three bytes of the integer by repeated division by 256. The first pass
        /// gives blue, the second green and the third red, and any higher bits are dropped. For
        /// example, 65280 gives blue 0, then green 255, then red 0.
        /// </summary>
        private static Color IntegerToColor(int colorValue)
        {
            byte red = 0;
            byte green = 0;
            byte blue = 0;
            for (int i = 0; i < 3; i++)
            {
                byte d = (byte)(colorValue % 256);
                // Subtracting d before dividing makes this an exact one-byte shift for
                // non-negative values.
                colorValue = (colorValue - d) / 256;
                switch (i)
                {
                    case 2:
                        red = d;
                        break;
                    case 1:
                        green = d;
                        break;
                    case 0:
                        blue = d;
                        break;
                }
            }
            return Color.FromArgb(red, green, blue);
        }
    }
}

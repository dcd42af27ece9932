/*
 * Builds chart objects from ChartClass records. A process-wide dictionary of all ChartClass rows,
 * keyed by IID text, is loaded on first access and then reused. Create looks the class up there,
 * or queries the database for that IID when it is absent. It then creates the named type by
 * reflection and copies the client-side assembly and class names onto it. GetChartItem separately
 * wraps a BaseChartStructure in an IChartItem implementation chosen from a fixed table of chart
 * class IIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.ChartItems;
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;


namespace FI.FIC.Models.Chart
{
    public class ChartItemFactory: ManagerBase
    {
        /// <summary>
        /// Guards only the first load of _chartClassList; later reads of the filled dictionary take
        /// no lock.
        /// </summary>
        private static readonly object _myLockObj = new object();
        private static Dictionary<string, ChartClass> _chartClassList;
        const string get_ChartClass = "select * from ChartClass";
        const string get_ChartClassByIID = "select * from ChartClass where IID={0}";
        public static Dictionary<string, ChartClass> ChartClassList
        {
            get
            {
                // Double-checked locking: the dictionary is filled in a local variable and
                // assigned only when complete, so a thread that passes the outer check without the
                // lock never sees a half-built dictionary. The field is never reassigned once set,
                // so ChartClass rows added later are reached only through Create's query by IID.
                if (_chartClassList == null)
                {
                    lock (_myLockObj)
                    {
                        if (_chartClassList == null)
                        {
                            List<ChartClass> list = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartClass>(get_ChartClass).ToList<ChartClass>();
                            Dictionary<string, ChartClass> loaded = new Dictionary<string, ChartClass>();
                            foreach (ChartClass item in list)
                            {
                                // Add throws on a duplicate IID; the field then stays null, and
                                // the next access tries the load again.
                                loaded.Add(item.IID.ToString(), item);
                            }
                            _chartClassList = loaded;
                        }
                    }
                }
                return _chartClassList;
            }
        }

        /// <summary>
        /// 创建 ChartStructure 的派生类对象实例
        /// </summary>
        /// <returns>返回创建的类型实例</returns>
        public static ChartItem Create(ChartItem chartMainInfo)
        {
            return Create(chartMainInfo.ChartClassIID);
        }

        public static ChartItem Create(string chartClassIID)
        {
            ChartClass chartClass;
            // A class missing from the cache is fetched by IID. FirstOrDefault yields null when no
            // row matches, and the method then returns null.
            if (ChartClassList == null || !ChartClassList.ContainsKey(chartClassIID.ToString()))
            {
                chartClass = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartClass>(get_ChartClassByIID, chartClassIID).FirstOrDefault();
            }
            else
            {
                chartClass = ChartClassList[chartClassIID.ToString()];
            }

            if (chartClass != null)
            {
                // Records that name this assembly are redirected to FICIntfAdv, and the same
                // prefix in FullClassName is rewritten to match. The change is made on the
                // ChartClass object itself, so once rewritten the condition no longer holds for
                // that object.
                if (chartClass.AssemblyName == "VALRITRA.FIC.DataObject")
                {
                    chartClass.AssemblyName = "FICIntfAdv";
                    chartClass.FullClassName = chartClass.FullClassName.Replace("VALRITRA.FIC.DataObject", "FI.FIC.Contracts.DataObjects");
                }
            }
            
            if (chartClass != null)
            {
                // CreateInstance returns null when the assembly has no type of that name, which
                // makes the method return null; a type that is not a ChartItem makes the cast
                // throw InvalidCastException.
                ChartItem obj = (ChartItem)Assembly.Load(chartClass.AssemblyName).CreateInstance(chartClass.FullClassName);

                if (obj != null)
                {
                    // The client UI and DM names are not set by the created type itself but are
                    // copied from the ChartClass record.
                    obj.ClientUIAssemblyName = chartClass.ClientUIAssemblyName;
                    obj.ClientUIClassName = chartClass.ClientUIClassName;
                    obj.ClientDMAssemblyName = chartClass.ClientDMAssemblyName;
                    obj.ClientDMClassName = chartClass.ClientDMClassName;
                    obj.ChartClassName = chartClass.ChartClassName;
                    return obj;
                }
            }
            return null;
        }

        public static IChartItem GetChartItem(BaseChartStructure chartStructure)
        {
            IChartItem item = null;
            // The IID is compared in upper case, so lower-case IIDs still match. Several IIDs
            // share one wrapper class, and an IID not listed leaves the result null.
            switch (chartStructure.ChartClassIID.ToString().ToUpper())
            {
                case "04941378-D5B2-462A-8A5F-C92BC344F1F1":  // 立柱
                    item = new D2ChartItem(chartStructure);
                    break;
                case "0C0D543E-C659-4E9F-B408-CE9392A495AD":  //列表
                    item = new D1ChartItem(chartStructure);
                    break;
                case "10FDC141-4F5E-4EA8-AD69-1D1040CD3A5F":  //三维散点图
                    item = new D3ChartItem(chartStructure);
                    break;
                case "18923B34-9288-4079-B16A-C04ED1E09A63":  //饼图
                    item = new PieChartItem(chartStructure);
                    break;
                case "228D7392-9BE7-4D22-87A0-61444B48F7D2":  //三维折线图
                    item = new D3ChartItem(chartStructure);
                    break;
                case "2CA6E0D1-D675-4A2C-8BEF-325CFCD674BB":  //证券表现
                    item = new StockChartItem(chartStructure);
                    break;
                case "2EF390CC-AB7A-402B-8624-6B38ECCC1440":  //网格二维
                    item = new D2ChartItem(chartStructure);
                    break;
                case "2F9F6C14-FA70-4F31-8BAB-01A32933EFCE":  //条图
                    item = new D2ChartItem(chartStructure);
                    break;
                case "9A6CBBEA-9108-4FC1-9A2E-1411139F41CF":  //三维网格
                    item = new D3ChartItem(chartStructure);
                    break;
                case "A570F4BD-79A9-488B-8D26-7D3871061718":  //折线图
                    item = new D2ChartItem(chartStructure);
                    break;
                case "DD84F196-0028-4E38-A36D-27C214F65C53":  //预警
                    item = new AlertChartItem(chartStructure);
                    break;
                case "DFEB1C9A-10A3-4BA3-BAD1-DA5108C703EA":  //财务表现
                    item = new FIFRSChartItem(chartStructure);
                    break;
                case "F7233BA2-B13C-4062-9E68-F2AE102B2ED2":  //三维条图
                    item = new D3ChartItem(chartStructure);
                    break;
                case "FD555BDE-8BAC-4F89-99CC-09C5D9C11F58":  //仪表盘
                    item = new GaugeChartItem(chartStructure);
                    break;
                case "3E47D021-F7E6-42EC-96E3-C4626C7E176B":  //散点图
                    item = new ScatterPlotChartItem(chartStructure);
                    break;
                case "2254A334-3C12-4F1C-A12C-82FADA556BA4":  //柱线图
                    item = new ColumnLineChartItem(chartStructure);
                    break;
                case "7F8C5164-5960-4A65-9501-3DF88F90F4E5":  //自由化图（快搭图）
                    item = new FreeChartItem(chartStructure);
                    break;
                case "6F35DB66-32A8-43AE-8B4E-FB74FC8BA971":  //web化图表
                    item = new WebChartItem(chartStructure);
                    break;
                case "0C71443C-49B5-474D-B1CD-1A53030DEC53":  //地图
                    item = new MapViewItem(chartStructure);
                    break;
            }
            return item;
        }
    }
}

/*
 * Contract for a chart item: PrepareForLoadData takes arguments, user and language before data is
 * loaded fresh or from cache.
 */
using System;
using FI.FIC.DataProviders.DataTableProvider;
using System.Data;

namespace FI.FIC.DataProviders.ChartItems
{
    public interface IChartItem
    {
        void PrepareForLoadData(LoadChartDataArgument Args, Guid usrIID, string languageCode);
        ChartResultData LoadData();
        ChartResultData LoadCachedData();
        DataTable GetDataTable();
        string GetWaitToken();
        LoadChartDataArgument GetArgs();
    }
}

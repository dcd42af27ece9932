using FI.FIC.Contracts.DataObjects;
using ChartQueryParam = FI.FIC.Contracts.DataObjects.Chart.ChartQueryParam;
using ChartQueryResult = FI.FIC.Contracts.DataObjects.Chart.ChartQueryResult;
using FI.FIC.Contracts.DataObjects.Mobile;

namespace FI.FIC.Contracts.Interface.FICMobile
{
    /// <summary>
    /// The FIC query service of the mobile clients: their workspaces, boards and charts, chart data
    /// and drill-downs, and their favourite charts. A request names this interface as its service
    /// type; only its methods can be called remotely.
    /// </summary>
    public interface IFICMobileQuery
    {
        bool TestConnection();
        WorkspaceInfo[] GetWorkspaces();
        BoardInfo[] GetBoards(string wspIID);
        ChartInfo[] GetCharts(string boardIID);
        ChartQueryResult GetChartData(ChartQueryParam queryparam, int maxrecords);
        ChartQueryResult GetDrilldownChartData(string originalChartIID, ChartQueryParam queryparam, int maxrecords);
        bool GetWorkspacePersonalCheck(string wspIID);
        GeneratorUrl[] GetGeneratorUrls(string ChartIID, ChartQueryParam param);
        void SaveFavoriteCharts(string[] chartiids, bool isadd);
        ChartInfo[] GetFavoriteCharts();
    }
}

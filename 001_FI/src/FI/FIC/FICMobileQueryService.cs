/*
 * Serves mobile clients from an endpoint that requires ASP.NET compatibility, turning workspace,
 * board, chart and favorite lookups from the model managers into mobile info objects scoped to the
 * current user and client language from the base class. Chart data comes from a fresh
 * ChartDataProvider per call, and grid results are cut down to a row limit before being returned.
 * Creator IIDs are mapped to display names through the host's simple user list, matched
 * case-insensitively, leaving the name null when no user matches.
 */
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.Mobile;
using FI.FIC.Contracts.Interface.FICMobile;
using FI.FIC.DataProviders;
using FI.FIC.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ServiceModel.Activation;

namespace FI.FIC
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class FICMobileQueryService:FICServiceBase,IFICMobileQuery
    {
        /// <summary>
        /// Row cap that TruncateGridResult applies whenever the caller passes zero or a negative
        /// limit.
        /// </summary>
        private const int DEFAULT_MOBILE_MAX_CHART_RECORD = 2000;
        /// <summary>
        /// Always returns true, so any answer at all tells the client the service was reached.
        /// </summary>
        public bool TestConnection()
        {
            return true;
        }

        public FI.FIC.Contracts.DataObjects.Mobile.WorkspaceInfo[] GetWorkspaces()
        {
            // An unknown current user gets an empty array rather than an error.
            FICUserInfo user=FICHostEnvironment.GetUserByIID(this.CurrentUserIID);
            if (null == user)
            {
                return new WorkspaceInfo[0];
            }
            string defaultWsp = UserParametersInfo.GetUserSystemParameter(EMUserDefaultInfoType.MobileDefaultWorkSpace, user.IID);
            Guid tmpG = new Guid();
            // Falls back to the general default workspace when the mobile setting does not parse
            // as a Guid or parses to Guid.Empty; the fallback value itself is not checked.
            if(!Guid.TryParse(defaultWsp,out tmpG)||Guid.Empty==tmpG)
                defaultWsp = UserParametersInfo.GetUserSystemParameter(EMUserDefaultInfoType.DefaultWorkspace, user.IID);
            var wsplist = WorkspaceManager.GetWorkspaceByFilter(this.CurrentUserIID, null, -1, null, null,this.ClientLanguage);
            // Normal users see only workspaces whose IID exactly equals the default workspace,
            // with themselves shown as creator; if none matches, the result is empty.
            if (user.UserType == FICUserTypes.Normal)
            {
                return (from w in wsplist where string.Equals(w.IID, defaultWsp) select new WorkspaceInfo() { Description = w.WSPDescription, IID = w.IID, WSPName = w.WSPName, Creater = user.DisplayName, CreateTime = w.CreateTimeValue }).ToArray();
            }
            var users = FICHostEnvironment.GetSimpleUsers(true);
            IEnumerable<WorkSpaceInfo> wlist = wsplist;
            if (user.UserType == FICUserTypes.Admin)
            {
                // Admins keep workspaces whose Level parses to a positive integer, or ones they
                // created; && binds tighter than ||, so IsMyCreate alone is enough. User types
                // other than Normal and Admin keep the whole list.
                wlist = (from w in wsplist where int.TryParse(w.Level, out int level) && level > 0 || w.IsMyCreate select w);
            }
            return (from wsp in wlist select new WorkspaceInfo() { Description = wsp.WSPDescription, IID = wsp.IID, WSPName = wsp.WSPName, Creater = users.FirstOrDefault(u => string.Equals(u.IID, wsp.Creater, StringComparison.OrdinalIgnoreCase))?.DisplayName, CreateTime = wsp.CreateTimeValue, }).ToArray();
        }

        public FI.FIC.Contracts.DataObjects.Mobile.BoardInfo[] GetBoards(string wspIID)
        {
            var boards = BoardManager.GetBoardByWSPIID(wspIID, this.CurrentUserIID, this.ClientLanguage);
            var users = FICHostEnvironment.GetSimpleUsers(true);
            var retBoards = (from b in boards select new FI.FIC.Contracts.DataObjects.Mobile.BoardInfo() { Description = b.BoardDescription, IID = b.IID, Level = b.Level, BoardName = b.BoardName, Creater = users.FirstOrDefault(u => string.Equals(u.IID, b.Creater, StringComparison.OrdinalIgnoreCase))?.DisplayName, CreateTime = b.CreateTime ,IsPersonal = b.IsPrivate}).ToArray();
            return retBoards;
        }

        public FI.FIC.Contracts.DataObjects.Mobile.ChartInfo[] GetCharts(string boardIID)
        {
            var charts = ChartManager.GetCharts(boardIID, this.CurrentUserIID, this.ClientLanguage, false);
            var users = FICHostEnvironment.GetSimpleUsers(true);
            var retCharts = (from c in charts select new ChartInfo() { Description = c.Description, IID = c.ID, Level = c.Level, Name = c.Name, ChartType = c.ChartType, IsPrivate = c.IsPrivate, Creater = users.FirstOrDefault(u => string.Equals(u.IID, c.Creater, StringComparison.OrdinalIgnoreCase))?.DisplayName, CreateTime = c.CreateTime ,}).ToArray();
            return retCharts;
        }

        /// <summary>
        /// Shortens a GridResult's Rows in place; any other result type is left untouched. For
        /// example, 2500 rows with maxRecords 0 become the first 2000 rows, while with maxRecords
        /// 3000 all 2500 stay.
        /// </summary>
        private void TruncateGridResult(object data, int maxRecords)
        {
            if (data is GridResult)
            {
                GridResult gr = data as GridResult;
                if (maxRecords <= 0)
                {
                    maxRecords = DEFAULT_MOBILE_MAX_CHART_RECORD;
                }
                if (null != gr.Rows && gr.Rows.Length > maxRecords)
                {
                    gr.Rows = gr.Rows.Take(maxRecords).ToArray();
                }
            }
        }

        public ChartQueryResult GetChartData(ChartQueryParam queryparam, int maxrecords)
        {
            ChartDataProvider provider = new ChartDataProvider(this.ClientLanguage);
            var result = provider.GetChartQueryResult(queryparam, this.ClientLanguage, this.CurrentUserIID);
            // The provider is given no row limit; the cap applies only to the rows sent back.
            TruncateGridResult(result.Data, maxrecords);
            return result;
        }

        public FI.FIC.Contracts.DataObjects.Chart.ChartQueryResult GetDrilldownChartData(string originalChartIID, FI.FIC.Contracts.DataObjects.Chart.ChartQueryParam queryparam, int maxrecords)
        {
            ChartDataProvider provider = new ChartDataProvider(this.ClientLanguage);
            // Same as GetChartData, except the original chart's IID is passed to the provider
            // alongside the drill-down query parameters.
            var result = provider.GetChartQueryResult(queryparam, this.ClientLanguage, this.CurrentUserIID, originalChartIID);
            TruncateGridResult(result.Data, maxrecords);
            return result;
        }

        public bool GetWorkspacePersonalCheck(string wspIID)
        {
            return Models.WorkspaceManager.GetWorkspacePersonalCheck(wspIID, this.CurrentUserIID);
        }

        public FI.FIC.Contracts.DataObjects.GeneratorUrl[] GetGeneratorUrls(string ChartIID, ChartQueryParam param)
        {
            ChartDataProvider provider = new ChartDataProvider(this.ClientLanguage);
            // Also passes the login session ID, which no other method here forwards.
            return provider.GetGeneratorUrls(this.CurrentUserIID, this.LoginSessionID, ChartIID, param);
        }

        public void SaveFavoriteCharts(string[] chartiids, bool isadd)
        {
            // The whole IID array and the isadd flag go to the manager unchanged, for the current
            // user.
            FI.FIC.Models.ChartManager.SaveFavoriteCharts(CurrentUserIID, chartiids, isadd);
        }

        public Contracts.DataObjects.Mobile.ChartInfo[] GetFavoriteCharts()
        {
            var charts = FI.FIC.Models.ChartManager.GetFavoriteCharts(CurrentUserIID,ClientLanguage);
            var users = FICHostEnvironment.GetSimpleUsers(true);
            var retCharts = (from c in charts select new ChartInfo() { Description = c.Description, IID = c.ID, Level = c.Level, Name = c.Name, ChartType = c.ChartType, IsPrivate = c.IsPrivate, Creater = users.FirstOrDefault(u => string.Equals(u.IID, c.Creater, StringComparison.OrdinalIgnoreCase))?.DisplayName, CreateTime = c.CreateTime, }).ToArray();
            return retCharts;
        }

    }
}

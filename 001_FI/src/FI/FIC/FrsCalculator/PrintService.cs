/*
 * Builds the HTML table for a report preview. It creates a ReportRender for the calculation id and
 * language code, sets its permission-display flag and the caller's UTC offset, and returns the
 * result of CreateTableStructure(false).
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models;
using FI.FIC.Contracts;

namespace FI.FIC.FrsCalculator
{
    public class PrintService
    {
        #region CreatePreviewReport

        public static System.Web.UI.HtmlControls.HtmlTable CreatePreviewReport(CellParamData param, int utcoffset, string lgid)
        {

            HtmlTable table = new System.Web.UI.HtmlControls.HtmlTable();
            // 支持多语言
            ReportRender render = ReportRender.CreateInstance(param.CalcID, lgid);
            render.IsDisplayPermissions = param.IsDisplayPermissions;
            render.TimeZoneOffset = utcoffset;
            table = render.CreateTableStructure(false);
            return table;
        }

        #endregion
    }
}

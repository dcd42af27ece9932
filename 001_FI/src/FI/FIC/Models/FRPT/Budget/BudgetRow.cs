/*
 * Holds one queued table row from the renderer: row index and sub-index for ordering, row span,
 * source cell, and its HTML rows.
 */
using System.Web;
using FI.FIC.Contracts.DataObjects.FRS;
using System.Web.UI.HtmlControls;

namespace FI.FIC.Models.FRPT.Budget
{
    public class BudgetRow
    {
        public int RowIndex { get; set; }
        public int SubIndex { get; set; }
        public int RowSpan { get; set; }
        public BudgetCell Cell { get; set; }
        public HtmlTableRow Row { get; set; }
        public HtmlTableRow RenderRow { get; set; }
        public HtmlImage LastCollapse;
    }
}

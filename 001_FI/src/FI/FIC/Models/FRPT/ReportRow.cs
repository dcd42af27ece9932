using System;
using System.Collections.Generic;
using System.Data;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// A row of a report layout (table TableRows): its kind, formula over other rows (by order
    /// index), display settings and the view filters that hide it for other departments or
    /// locations.
    /// </summary>
    [Serializable]
    public class ReportRow : ReportElement
    {
        private Dictionary<string, ReportRowRes> _Resources = new Dictionary<string, ReportRowRes>();
        private List<Guid> _RowExtensionIIDList = new List<Guid>();

        public ReportRow(Report owner)
            : base(owner)
        {
        }

        public RPTRowType RowType { get; set; }

        /// <summary>
        /// The row's values are shown with the opposite sign.
        /// </summary>
        public bool Negative { get; set; }

        public int Indent { get; set; }

        public RPTUnderlineType Underling { get; set; }

        public bool Bold { get; set; }

        public bool ShowMoneySymbol { get; set; }

        /// <summary>
        /// Ratio expression over row numbers (e.g. "3/5"), used by ratio columns.
        /// </summary>
        public string Ratio { get; set; } = "";

        public string ConstID { get; set; } = "";

        public string ViewFilter_Department { get; set; } = "";
        public string ViewFilter_DepartmentName { get; set; } = "";
        public string ViewFilter_DepartmentType { get; set; } = "";
        public string ViewFilter_Location { get; set; } = "";
        public string ViewFilter_LocationName { get; set; } = "";

        /// <summary>
        /// Tree level of the row (for the tree view of the report).
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// The row that, when it is hidden, hides this row as well.
        /// </summary>
        public string HidenParentRow { get; set; } = "";

        /// <summary>
        /// A total row added by an extension.
        /// </summary>
        public bool IsTotal { get; set; }

        /// <summary>
        /// A row made by an extension from a row of the definition.
        /// </summary>
        public bool IsExtended { get; set; }

        /// <summary>
        /// Descriptions by language code.
        /// </summary>
        public Dictionary<string, ReportRowRes> Resources
        {
            get { return _Resources; }
            set { _Resources = value; }
        }

        /// <summary>
        /// Extensions (TableRowColExt) that apply to this row.
        /// </summary>
        public List<Guid> RowExtensionIIDList
        {
            get { return _RowExtensionIIDList; }
        }

        /// <summary>
        /// Shows the description of the given language when the row has one.
        /// </summary>
        public void SetLGID(string lgid)
        {
            ReportRowRes res;
            if (_Resources != null && lgid != null && _Resources.TryGetValue(lgid, out res))
            {
                Description = res.Description;
            }
        }

        protected override Guid GetRowInnerID()
        {
            return InnerID;
        }

        protected override DataTable GetMainDataTable()
        {
            return FRPTService.GetDatatable("select * from TableRows where RptInnerID={0} and InnerID={1}",
                Owner.InnerID.ToString(), InnerID.ToString());
        }

        protected override void InitObjData(DataRow dr)
        {
            base.InitObjData(dr);
            RowType = (RPTRowType)RPTPubFun.GetFieldIntValue(dr["RowType"]);
            Negative = RPTPubFun.GetFieldBoolValue(dr["IsNegative"]);
            Indent = RPTPubFun.GetFieldIntValue(dr["Indent"]);
            Underling = (RPTUnderlineType)RPTPubFun.GetFieldIntValue(dr["UnderLine"]);
            Bold = RPTPubFun.GetFieldBoolValue(dr["Bold"]);
            ShowMoneySymbol = RPTPubFun.GetFieldBoolValue(dr["ShowMoneySymbol"]);
            Ratio = RPTPubFun.GetFieldStringValue(dr["Ratio"]);
            ConstID = RPTPubFun.GetFieldStringValue(dr["ConstID"]);
            ViewFilter_Department = RPTPubFun.GetFieldStringValue(dr["ViewFilter_Dept"]);
            ViewFilter_DepartmentName = RPTPubFun.GetFieldStringValue(dr["ViewFilter_DeptName"]);
            ViewFilter_DepartmentType = RPTPubFun.GetFieldStringValue(dr["ViewFilter_DeptType"]);
            ViewFilter_Location = RPTPubFun.GetFieldStringValue(dr["ViewFilter_Loc"]);
            ViewFilter_LocationName = RPTPubFun.GetFieldStringValue(dr["ViewFilter_LocName"]);
            Level = RPTPubFun.GetFieldIntValue(dr["Level"]);
            HidenParentRow = RPTPubFun.GetFieldStringValue(dr["HidenParentRow"]);
        }
    }
}

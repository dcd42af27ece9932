using System;
using System.Collections.Generic;
using System.Data;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// A column of a report layout (table TableCols): its kind, up to three header titles, the
    /// ledger and period it reads, its formula over other columns (by letter) and its display
    /// settings.
    /// </summary>
    [Serializable]
    public class ReportColumn : ReportElement
    {
        private Dictionary<string, ReportColumnRes> _Resources = new Dictionary<string, ReportColumnRes>();
        private List<Guid> _ColExtensionIIDList = new List<Guid>();

        public ReportColumn(Report owner)
            : base(owner)
        {
        }

        public RPTColumnType ColumnType { get; set; }

        public string Title { get; set; } = "";
        public string Title1 { get; set; } = "";
        public string Title2 { get; set; } = "";
        public string Title3 { get; set; } = "";

        /// <summary>
        /// The header titles of level 0 to 2 (Title1 to Title3).
        /// </summary>
        public string[] Titles
        {
            get { return new string[] { Title1 ?? "", Title2 ?? "", Title3 ?? "" }; }
        }

        /// <summary>
        /// Level of the lowest header title that is not blank (0 when all are blank).
        /// </summary>
        public int LowestLevelTitleIndex
        {
            get
            {
                string[] titles = Titles;
                for (int i = titles.Length - 1; i > 0; i--)
                {
                    if (titles[i].Trim() != "") return i;
                }
                return 0;
            }
        }

        /// <summary>
        /// A total column added by an extension.
        /// </summary>
        public bool IsTotal { get; set; }

        /// <summary>
        /// A column made by an extension from a column of the definition.
        /// </summary>
        public bool IsExtended { get; set; }

        public int Width { get; set; }

        /// <summary>
        /// The GL data source (GLDataSource.ID) the column reads.
        /// </summary>
        public int LedgerID { get; set; }

        /// <summary>
        /// Month offsets of the period the column reads, from and to, relative to the report
        /// period.
        /// </summary>
        public int BaseMonths { get; set; }
        public int BaseMonthsTo { get; set; }

        /// <summary>
        /// The month offsets as text: "-1" when both are the same, else "from~to" (e.g. "-2~0").
        /// </summary>
        public string BasePeriodString
        {
            get { return BaseMonths == BaseMonthsTo ? BaseMonths.ToString() : BaseMonths + "~" + BaseMonthsTo; }
        }

        /// <summary>
        /// -1 means "use the report's digits".
        /// </summary>
        public int DecimalPoints { get; set; } = -1;

        public string ViewFilter_Department { get; set; } = "";
        public string ViewFilter_DepartmentName { get; set; } = "";
        public string ViewFilter_DepartmentType { get; set; } = "";
        public string ViewFilter_Location { get; set; } = "";
        public string ViewFilter_LocationName { get; set; } = "";

        /// <summary>
        /// RPTAlignment value of the column's cells; 0 inherits.
        /// </summary>
        public int Alignment { get; set; }

        /// <summary>
        /// -1 not set, 0 not bold, 1 bold.
        /// </summary>
        public int Bold { get; set; } = -1;

        /// <summary>
        /// -1 not set, 1 single line, 2 double line.
        /// </summary>
        public int UnderLine { get; set; } = -1;

        public string FontColor { get; set; } = "";

        /// <summary>
        /// Settings of header level 1 to 3, stored as "alignment,bold,underline,fontcolor", e.g.
        /// "1,1,-1,#ff0000". Missing parts take the defaults 0 (inherit), -1, -1 and "".
        /// </summary>
        public string HeaderProperties1 { get; set; } = "";
        public string HeaderProperties2 { get; set; } = "";
        public string HeaderProperties3 { get; set; } = "";

        public int Header1Alignment { get { return GetHeaderInt(HeaderProperties1, 0, 0); } }
        public int Header2Alignment { get { return GetHeaderInt(HeaderProperties2, 0, 0); } }
        public int Header3Alignment { get { return GetHeaderInt(HeaderProperties3, 0, 0); } }

        public int Header1Bold { get { return GetHeaderInt(HeaderProperties1, 1, -1); } }
        public int Header2Bold { get { return GetHeaderInt(HeaderProperties2, 1, -1); } }
        public int Header3Bold { get { return GetHeaderInt(HeaderProperties3, 1, -1); } }

        public int Header1UnderLine { get { return GetHeaderInt(HeaderProperties1, 2, -1); } }
        public int Header2UnderLine { get { return GetHeaderInt(HeaderProperties2, 2, -1); } }
        public int Header3UnderLine { get { return GetHeaderInt(HeaderProperties3, 2, -1); } }

        public string Header1FontColor { get { return GetHeaderPart(HeaderProperties1, 3); } }
        public string Header2FontColor { get { return GetHeaderPart(HeaderProperties2, 3); } }
        public string Header3FontColor { get { return GetHeaderPart(HeaderProperties3, 3); } }

        /// <summary>
        /// Titles and descriptions by language code.
        /// </summary>
        public Dictionary<string, ReportColumnRes> Resources
        {
            get { return _Resources; }
            set { _Resources = value; }
        }

        /// <summary>
        /// Extensions (TableRowColExt) that apply to this column.
        /// </summary>
        public List<Guid> ColExtensionIIDList
        {
            get { return _ColExtensionIIDList; }
        }

        /// <summary>
        /// Shows the titles and description of the given language when the column has them.
        /// </summary>
        public void SetLGID(string lgid)
        {
            ReportColumnRes res;
            if (_Resources != null && lgid != null && _Resources.TryGetValue(lgid, out res))
            {
                Title = res.Title ?? "";
                Title1 = res.Title1 ?? "";
                Title2 = res.Title2 ?? "";
                Title3 = res.Title3 ?? "";
                Description = res.Description ?? "";
            }
        }

        private static string GetHeaderPart(string props, int idx)
        {
            if (string.IsNullOrEmpty(props))
                return "";
            string[] parts = props.Split(',');
            return idx < parts.Length ? parts[idx].Trim() : "";
        }

        private static int GetHeaderInt(string props, int idx, int def)
        {
            int v;
            return int.TryParse(GetHeaderPart(props, idx), out v) ? v : def;
        }

        protected override Guid GetColInnerID()
        {
            return InnerID;
        }

        protected override DataTable GetMainDataTable()
        {
            return FRPTService.GetDatatable("select * from TableCols where RptInnerID={0} and InnerID={1}",
                Owner.InnerID.ToString(), InnerID.ToString());
        }

        protected override void InitObjData(DataRow dr)
        {
            base.InitObjData(dr);
            ColumnType = (RPTColumnType)RPTPubFun.GetFieldIntValue(dr["ColType"]);
            Title = RPTPubFun.GetFieldStringValue(dr["Title"]);
            Title1 = RPTPubFun.GetFieldStringValue(dr["Title1"]);
            Title2 = RPTPubFun.GetFieldStringValue(dr["Title2"]);
            Title3 = RPTPubFun.GetFieldStringValue(dr["Title3"]);
            Width = RPTPubFun.GetFieldIntValue(dr["Width"]);
            LedgerID = RPTPubFun.GetFieldIntValue(dr["LedgerID"]);
            BaseMonths = RPTPubFun.GetFieldIntValue(dr["BaseMonth"]);
            BaseMonthsTo = RPTPubFun.GetFieldIntValue(dr["BaseMonthTo"]);
            DecimalPoints = RPTPubFun.GetFieldIntValue(dr["Digits"]);
            ViewFilter_Department = RPTPubFun.GetFieldStringValue(dr["ViewFilter_Dept"]);
            ViewFilter_DepartmentName = RPTPubFun.GetFieldStringValue(dr["ViewFilter_DeptName"]);
            ViewFilter_DepartmentType = RPTPubFun.GetFieldStringValue(dr["ViewFilter_DeptType"]);
            ViewFilter_Location = RPTPubFun.GetFieldStringValue(dr["ViewFilter_Loc"]);
            ViewFilter_LocationName = RPTPubFun.GetFieldStringValue(dr["ViewFilter_LocName"]);
            Alignment = RPTPubFun.GetFieldIntValue(dr["Alignment"]);
            Bold = RPTPubFun.GetFieldIntValue(dr["Bold"]);
            UnderLine = RPTPubFun.GetFieldIntValue(dr["UnderLine"]);
            FontColor = RPTPubFun.GetFieldStringValue(dr["FontColor"]);
            HeaderProperties1 = RPTPubFun.GetFieldStringValue(dr["HeaderProperties1"]);
            HeaderProperties2 = RPTPubFun.GetFieldStringValue(dr["HeaderProperties2"]);
            HeaderProperties3 = RPTPubFun.GetFieldStringValue(dr["HeaderProperties3"]);
        }
    }
}

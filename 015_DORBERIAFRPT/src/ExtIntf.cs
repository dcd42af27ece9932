/*
 * Serializable data contracts describe a formatted report for display, plus the request that
 * selects one. A report holds rows and each row holds cells. Each cell carries a value and how to
 * render it: as text, number or percent, with alignment, underline, bold and indent.
 * EReportDisplayParam picks a report by GUID and narrows it by department, location and a from/to
 * year and month. All types are plain field bags with no behavior; most carry both [Serializable]
 * and [DataContract], but EReportDisplayParam carries only [DataContract].
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace FI.FRPT
{
    [Serializable]
    [DataContract]
    public enum ECellAlignment
    {
        [EnumMember]
        Left,
        [EnumMember]
        Center,
        [EnumMember]
        Right
    };

    [Serializable]
    [DataContract]
    public enum ECellDisplayType
    {
        [EnumMember]
        Description,
        [EnumMember]
        Number,
        [EnumMember]
        Percent
    };

    [Serializable]
    [DataContract]
    public enum ECellUnderLine
    {
        [EnumMember]
        None,
        [EnumMember]
        Single,
        [EnumMember]
        Double
    };

    [Serializable]
    [DataContract]
    public sealed class ECellDisplayData
    {
        [DataMember]
        public ECellDisplayType DisplayType;
        /// <summary>
        /// Value is typed as object, so whatever is stored here must be a type the serializer in
        /// use can handle; DisplayType sits beside it to say how it is meant to be shown.
        /// </summary>
        [DataMember]
        public Object Value;
        [DataMember]
        public ECellAlignment Alignment;
        [DataMember]
        public ECellUnderLine UnderLine;
        [DataMember]
        public bool Bold;
        [DataMember]
        public int Indent;

        /////////////////////////////////////////////////////////////////////
        //以下金額表示のデータ
        [DataMember]
        public string Currency = "";
        /// <summary>
        /// When built with new, a cell defaults to two decimal digits with thousands grouping on,
        /// so senders only set these to override them.
        /// </summary>
        [DataMember]
        public int Digits = 2;
        [DataMember]
        public bool Thousands = true;

        /////////////////////////////////////////////////////////////////////
        // ADL PlugInから参照する場合のみ必要なパラメータ
        [DataMember]
        public string COL_ADL_DepartmentType = ""; // ラグ列分析タイプ（部門）
        [DataMember]
        public string COL_ADL_Department = "";      // ラグ列分析部門ID
        [DataMember]
        public string COL_ADL_DepartmentName = "";  // ラグ列分析部門FN
        [DataMember]
        public string COL_ADL_Location = "";         // ラグ列分析場所ID
        [DataMember]
        public string COL_ADL_LocationName = "";     // ラグ列分析場所FN

        /// <summary>
        /// The ROW_ fields match the COL_ fields one for one; like every string field here they
        /// start as an empty string rather than null when an instance is built with new.
        /// </summary>
        [DataMember]
        public string ROW_ADL_DepartmentType = ""; // ラグ行分析タイプ（部門）
        [DataMember]
        public string ROW_ADL_Department = "";      // ラグ行分析部門ID
        [DataMember]
        public string ROW_ADL_DepartmentName = "";  // ラグ行分析部門FN
        [DataMember]
        public string ROW_ADL_Location = "";         // ラグ行分析場所ID
        [DataMember]
        public string ROW_ADL_LocationName = "";     // ラグ行分析場所FN

    }
    [Serializable]
    [DataContract]
    public sealed class ERowDisplayData
    {
        /// <summary>
        /// DisplayCells has no initializer, so it is null until assigned; code filling a row must
        /// create the list first.
        /// </summary>
        [DataMember]
        public List<ECellDisplayData> DisplayCells;
        [DataMember]
        public bool Combination;
    }

    [Serializable]
    [DataContract]
    public sealed class EReportDisplayData
    {
        [DataMember]
        public string Name = "";
        [DataMember]
        public string Title = "";
        [DataMember]
        public string DateText = "";
        [DataMember]
        public string UnitText = "";
        /// <summary>
        /// ColWidths and DisplayRows have no initializer and stay null unless set, unlike the
        /// string fields, which start empty.
        /// </summary>
        [DataMember]
        public int[] ColWidths;
        [DataMember]
        public List<ERowDisplayData> DisplayRows;
        [DataMember]
        public int ErrorCode;
        [DataMember]
        public string ErrorMessage = "";
        [DataMember]
        public string BottomText = "";
        /// <summary>
        /// The timestamp is taken from local time when the object is constructed, so a new report
        /// carries its creation time unless overwritten.
        /// </summary>
        [DataMember]
        public DateTime LastRefreshDataDatetime = DateTime.Now;
    }

    [DataContract]
    public sealed class EReportDisplayParam
    {
        [DataMember]
        public Guid rptInnerID = System.Guid.Empty;

        [DataMember]
        public string departmentID = "";
        [DataMember]
        public string locationID = "";

        /// <summary>
        /// Unset, the range runs from January 1900 to January 1900; months are plain ints with no
        /// range check here.
        /// </summary>
        [DataMember]
        public int fromYear = 1900;
        [DataMember]
        public int toYear = 1900;
        [DataMember]
        public int fromMonth = 1;
        [DataMember]
        public int toMonth = 1;
    };
}

/*
 * Data contracts carry results exchanged with an external application. The shapes are a success
 * flag with error code and message, general-ledger figures by period, named constants broken down
 * by department and location, and flat lists of ID, name and PID nodes. Each type is a field bag
 * with only [DataContract]. ExtAppConstData nests an array of ExtAppConstDataDetail and
 * ExtNodeDataResult wraps an ExtNodeData array, so each goes over the wire as one object graph.
 */
using System.Runtime.Serialization;

namespace FI.FRPT
{
    [DataContract]
    public sealed class ExtAppResult
    {
        [DataMember]
        public bool Result;
        /// <summary>
        /// ErrorCode here is uint, so it cannot be negative, unlike the int ErrorCode in
        /// EReportDisplayData.
        /// </summary>
        [DataMember]
        public uint ErrorCode;
        [DataMember]
        public string ErrorMessage = "";
    }

    [DataContract]
    public sealed class ExtAppGLData
    {
        // パラメータ
        [DataMember]
        public bool IsBudget;
        [DataMember]
        public int Src;
        [DataMember]
        public int Year;
        [DataMember]
        public int Month;
        /// <summary>
        /// YTD, MTD and QTD are decimal, so amounts keep exact base-10 values with no
        /// floating-point rounding.
        /// </summary>
        [DataMember]
        public decimal YTD;
        [DataMember]
        public decimal MTD;
        [DataMember]
        public decimal QTD;
        [DataMember]
        public string Department = "";
        [DataMember]
        public string Location = "";
        [DataMember]
        public string Account = "";
        [DataMember]
        public string SubAccount = "";
    }

    [DataContract]
    public sealed class ExtAppGLDataForYear
    {
        // パラメータ
        [DataMember]
        public int LedgerID;
        [DataMember]
        public bool IsYTD;
        [DataMember]
        public int Year;

        // データ
        [DataMember]
        public decimal OpenBalance;
        /// <summary>
        /// Amount1 to Amount12 are twelve separately named fields rather than an array, so code
        /// that reads them by a numeric index must map the index to the field name itself.
        /// </summary>
        [DataMember]
        public decimal Amount1;
        [DataMember]
        public decimal Amount2;
        [DataMember]
        public decimal Amount3;
        [DataMember]
        public decimal Amount4;
        [DataMember]
        public decimal Amount5;
        [DataMember]
        public decimal Amount6;
        [DataMember]
        public decimal Amount7;
        [DataMember]
        public decimal Amount8;
        [DataMember]
        public decimal Amount9;
        [DataMember]
        public decimal Amount10;
        [DataMember]
        public decimal Amount11;
        [DataMember]
        public decimal Amount12;

        // 付随データ
        [DataMember]
        public string Department = "";
        [DataMember]
        public string Location = "";
        [DataMember]
        public string Account = "";
        [DataMember]
        public string SubAccount = "";
    }

    [DataContract]
    public sealed class ExtAppConstDataDetail
    {
        // パラメータ
        [DataMember]
        public string Department = "";
        [DataMember]
        public string Location = "";

        // データ
        [DataMember]
        public decimal ConstValue;
    }

    [DataContract]
    public sealed class ExtAppConstData
    {
        // パラメータ
        [DataMember]
        public string Name = "";
        [DataMember]
        public string Description = "";

        // データ
        [DataMember]
        public decimal ConstValue;
        /// <summary>
        /// Detail is null until assigned, so readers must check it before walking the
        /// per-department and per-location values.
        /// </summary>
        [DataMember]
        public ExtAppConstDataDetail[] Detail;
    }

    [DataContract]
    public sealed class ExtNodeData
    {
        [DataMember]
        public string ID = "";
        [DataMember]
        public string Name = "";
        [DataMember]
        public string PID = "";
    }

    [DataContract]
    public sealed class ExtNodeDataResult
    {
        [DataMember]
        public bool Result;
        [DataMember]
        public uint ErrorCode;
        /// <summary>
        /// Nodes is null until assigned, so a result may carry only the flag, code and message with
        /// no array.
        /// </summary>
        [DataMember]
        public ExtNodeData[] Nodes;
        [DataMember]
        public string ErrorMessage = "";
    }
}

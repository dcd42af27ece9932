using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A displayed financial report cell: value, how it is shown, and the analysis (ADL) department/location it stands for.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ECellDisplayData : FICDataTransferObject
    {
        [DataMember]
        public ECellDisplayType DisplayType;
        /// <summary>Declared as object: texts and amounts are both placed here.</summary>
        [DataMember]
        public object Value;
        [DataMember]
        public ECellAlignment Alignment;
        [DataMember]
        public ECellUnderLine UnderLine;
        [DataMember]
        public bool Bold;
        [DataMember]
        public int Indent;
        [DataMember]
        public string FontColor = "";
        [DataMember]
        public bool DisplayAsRed;
        [DataMember]
        public string Currency = "";
        /// <summary>Number of decimal places, 2 for money amounts by default.</summary>
        [DataMember]
        public int Digits = 2;
        /// <summary>Amounts show thousands separators unless this is turned off.</summary>
        [DataMember]
        public bool Thousands = true;
        [DataMember]
        public string COL_ADL_DepartmentType = "";
        [DataMember]
        public string COL_ADL_Department = "";
        [DataMember]
        public string COL_ADL_DepartmentName = "";
        [DataMember]
        public string COL_ADL_Location = "";
        [DataMember]
        public string COL_ADL_LocationName = "";
        [DataMember]
        public string ROW_ADL_DepartmentType = "";
        [DataMember]
        public string ROW_ADL_Department = "";
        [DataMember]
        public string ROW_ADL_DepartmentName = "";
        [DataMember]
        public string ROW_ADL_Location = "";
        [DataMember]
        public string ROW_ADL_LocationName = "";
    }
}

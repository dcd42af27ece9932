using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A displayed financial report cell: value, how it is shown, and the analysis (ADL) department/location it stands for.
    /// </summary>
    [Serializable]
    public class ECellDisplayData
    {
        public ECellDisplayType DisplayType;
        /// <summary>Declared as object: texts and amounts are both placed here.</summary>
        public object Value;
        public ECellAlignment Alignment;
        public ECellUnderLine UnderLine;
        public bool Bold;
        public int Indent;
        public string FontColor = "";
        public bool DisplayAsRed;
        public string Currency = "";
        /// <summary>Number of decimal places, 2 for money amounts by default.</summary>
        public int Digits = 2;
        /// <summary>Amounts show thousands separators unless this is turned off.</summary>
        public bool Thousands = true;
        public string COL_ADL_DepartmentType = "";
        public string COL_ADL_Department = "";
        public string COL_ADL_DepartmentName = "";
        public string COL_ADL_Location = "";
        public string COL_ADL_LocationName = "";
        public string ROW_ADL_DepartmentType = "";
        public string ROW_ADL_Department = "";
        public string ROW_ADL_DepartmentName = "";
        public string ROW_ADL_Location = "";
        public string ROW_ADL_LocationName = "";
    }
}

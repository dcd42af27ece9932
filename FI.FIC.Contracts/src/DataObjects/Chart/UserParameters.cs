using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// The settings and rights of the signed-in user that the client needs: who the user is, which charts and actions the licence and the user's type allow, and the user's display defaults.
    /// </summary>
    [Serializable]
    public class UserParameters : FICDataTransferObject
    {
        public string LoginUserIID { get; set; }
        public string SessionID { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public FICUserTypes UserType { get; set; }
        public bool CanAccessPublic { get; set; }
        public bool CanAccessSave { get; set; }
        public bool CanSaveOtherUserObject { get; set; }
        public bool CanNewEditCharts { get; set; }
        public bool CanNewWorkspace { get; set; }
        public bool CanNewBoard { get; set; }
        public bool CanExportFile { get; set; }
        public bool CanSQlGenerator { get; set; }
        public bool ExportChartToXPS { get; set; }
        public bool PrintingCharts { get; set; }
        public bool EmailSubscribe { get; set; }
        public bool EnableFRPTChart { get; set; }
        public bool ScatteChartEnable { get; set; }
        public bool ColumnAndLineChartEnable { get; set; }
        public bool FreeReportChartEnable { get; set; }
        public bool AllowPeriodSet { get; set; }
        public bool EnableDepartmentType { get; set; }
        public bool DefaultPinBorder { get; set; }
        public bool DefaultPinPivot { get; set; }
        /// <summary>Refresh interval of the client.</summary>
        public int ClientTimer { get; set; }
        public bool DefaultShowRefreshTime { get; set; }
        public bool AutoRotateBoards { get; set; }
        public string AutoRotateBoardsInterval { get; set; }
        public bool DefaultDisplayLevels { get; set; }
        public string DefaultSkin { get; set; }
        public string HelpSiteAddress { get; set; }
    }
}

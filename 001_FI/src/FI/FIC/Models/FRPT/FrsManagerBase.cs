namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// Common base of the FRS (report) managers: FTreeNodeManager, FrsSettingManager and
    /// ReportGroupManager. They reach the FRS store through ManagerBase (FRSDbAccess,
    /// BeginFRSDbTransaction).
    /// </summary>
    public class FrsManagerBase : ManagerBase
    {
    }
}

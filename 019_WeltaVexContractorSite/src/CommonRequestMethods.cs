/*
 * Names sixteen request methods; without explicit values each member takes its position from zero,
 * so IamAlive is 0 and GetGridLayouts is 15.
 */
namespace WeltaVex.Contractor.Site
{
    enum CommonRequestMethods
    {
        IamAlive,
        GetAppModules,
        GetCurrentLoginName,
        AddLog,
        GetMachineMapPinItem,
        GetJobSiteMapItem,
        GetLanguageResVersion,
        GetGridLayout,
        SetGridLayout,
        DeleteGridLayout,
        GetUserMessages,
        ReadUserMessages,
        DeleteUserMessages,
        GetUnreadCount,
        GetCurrentDate,
        GetGridLayouts
    }
}

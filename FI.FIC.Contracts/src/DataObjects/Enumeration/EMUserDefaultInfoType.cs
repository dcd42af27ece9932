/*
 * Names the keys of the per-user default settings. The values are implicit and follow the order of
 * the members, so inserting or reordering a member renumbers every key after it.
 */
using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Keys of the per-user default settings.
    /// </summary>
    [Serializable]
    public enum EMUserDefaultInfoType
    {
        /// <summary>
        /// DefaultWorkspace is 0 and ChartHyperlinkDescriptionFont is 20. A key added at the end
        /// keeps all existing numbers unchanged.
        /// </summary>
        DefaultWorkspace,
        MobileDefaultWorkSpace,
        Skin,
        HelpSiteAddress,
        SupperUser,
        AutoRotateBoardsEnable,
        AutoRotateBoardsInterval,
        ShowRefreshTimeEnable,
        DEShowLevelName,
        BoardBorderPin,
        BoardParamPin,
        ChartBorderPin,
        ChartPivotPin,
        DefaultPinBorder,
        DefaultPinPivot,
        DefaultDescriptionFont,
        DefaultHyperlinkDescriptionFont,
        BoardDescriptionFont,
        BoardHyperlinkDescriptionFont,
        ChartDescriptionFont,
        ChartHyperlinkDescriptionFont
    }
}

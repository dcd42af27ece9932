using System;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Which right a permission check asks for.
    /// </summary>
    [Serializable]
    public enum JudgePermissionType
    {
        OnlyLogin,
        Access,
        Object,
        Save,
        SaveAsPersonal,
        SaveAsPublic,
        ChartAccess,
        ChartSave,
        ChartSaveAsPersonal,
        NewBoard,
        NewChart
    }
}

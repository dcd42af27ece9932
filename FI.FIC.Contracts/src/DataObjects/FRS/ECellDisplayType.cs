using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// How a displayed report cell value is shown.
    /// </summary>
    [Serializable]
    public enum ECellDisplayType
    {
        Text = 0,
        Description = Text,
        String = Text,
        Normal = Text,
        Number = 1,
        Value = Number,
        Percent = 2,
        Percentage = Percent,
        Map = 3
    }
}

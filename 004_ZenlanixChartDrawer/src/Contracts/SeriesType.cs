namespace Zenlanix.Chart.Drawer.Contracts
{
    /// <summary>
    /// Chart style used to draw the series; Pie and Doughnut draw categories, not axis-based plots.
    /// </summary>
    public enum SeriesType
    {
        Line,
        Column,
        Bar,
        Pie,
        Doughnut,
        Stack,
        SmoothLine
    }
}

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
        SmoothLine,
        // The e-mail chart provider (002) names these; the drawers stack columns as Stack and
        // have no stacked line, so a stacked line is drawn as a plain line.
        StackedColumn = Stack,
        StackedLine = Line
    }
}

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A board of a workspace as the client shows it: its place among the workspace's boards and
    /// whether it is the selected one.
    /// </summary>
    public class BoardClient : Board
    {
        public int BoardIndex { get; set; }
        public bool Selected { get; set; }
    }
}

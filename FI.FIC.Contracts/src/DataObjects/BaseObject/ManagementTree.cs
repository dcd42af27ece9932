namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A node of the management menu (the root has no text): a page with its address, and the
    /// nodes under it.
    /// </summary>
    public class ManagementTree : FICDataTransferObject
    {
        public string IID { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
        public System.Collections.Generic.List<ManagementTree> Children { get; set; } = new System.Collections.Generic.List<ManagementTree>();
    }
}

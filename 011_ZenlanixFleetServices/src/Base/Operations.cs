namespace Zenlanix.Fleet.Services.Base
{
    /// <summary>
    /// One row of the FIC Operations table: a management function that rights (OperationRight) are
    /// granted on.
    /// </summary>
    public class Operations
    {
        public string IID { get; set; }
        public string FunctionName { get; set; }
        public string Description { get; set; }
        public int OrderIndex { get; set; }
    }
}

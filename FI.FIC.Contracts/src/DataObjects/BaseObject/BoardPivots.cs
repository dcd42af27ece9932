namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A pivot of a board, with its caption in the user's language.
    /// </summary>
    public class BoardPivots : FICDataTransferObject
    {
        public string IID { get; set; }
        public string BoardIID { get; set; }
        public string Caption { get; set; }
        public string DefaultValue { get; set; }
        public int OrderIndex { get; set; }
    }
}

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    /// <summary>
    /// A message type that a user may subscribe to, and whether the user does.
    /// </summary>
    public class SubscribeMessageStructure : FICDataTransferObject
    {
        public string IID { get; set; }
        public string MessageTypeName { get; set; }
        public string Description { get; set; }
        public bool IsSubscribed { get; set; }
    }
}

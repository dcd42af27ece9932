namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A message type as the alert management lists it.
    /// </summary>
    public class AlertMessageField : FICDataTransferObject
    {
        public string IID { get; set; }
        public string MessageTypeName { get; set; }
        public string Description { get; set; }
        public string CategoryID { get; set; }
        public bool IsActive { get; set; }
        public string Creater { get; set; }
    }
}

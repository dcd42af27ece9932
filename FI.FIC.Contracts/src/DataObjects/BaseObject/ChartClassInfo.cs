namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A chart class that users may create charts of: its class IID and its display name.
    /// </summary>
    public class ChartClassInfo : FICDataTransferObject
    {
        public ChartClassInfo()
        {
        }

        public ChartClassInfo(string iid, string name)
        {
            IID = iid;
            Name = name;
        }

        public string IID { get; set; }
        public string Name { get; set; }
    }
}

/*
 * Holds one board's listing data: its id, name, description, creator, creation time kept as text,
 * level and whether it is private.
 */
namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A board as listed in a workspace.
    /// </summary>
    public class Board : FICDataTransferObject
    {
        public string IID { get; set; }
        public string BoardName { get; set; }
        public string BoardDescription { get; set; }
        public string Creater { get; set; }
        public string CreateTime { get; set; }
        public string Level { get; set; }
        public bool IsPrivate { get; set; }
    }
}

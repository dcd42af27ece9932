using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A user's personal layout data of one object (a row of the UserObjectXML table): the XML of
    /// the personal data, keyed by user, object type and object IID. The constants are the object
    /// types stored in ObjectType.
    /// </summary>
    public class UserObject
    {
        public const int WorkSpace = 1;
        public const int WSPBoard = 2;
        public const int ChartContainer = 3;
        public const int WorkSpacePinBoards = 4;

        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("UserIID")]
        public string UserIID { get; set; }
        [FIDatatableColumnMapping("ObjectType")]
        public int ObjectType { get; set; }
        [FIDatatableColumnMapping("ObjectIID")]
        public string ObjectIID { get; set; }
        [FIDatatableColumnMapping("ObjectXMLData")]
        public string ObjectXMLData { get; set; }
    }
}

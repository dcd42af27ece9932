using System.Xml.Linq;
using Zenlanix.ServiceModel;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A user's pinned board of a workspace, stored as XML per user and workspace.
    /// </summary>
    public class WorkSpacePinBoards : FICDataTransferObject
    {
        private const string PIN_WORKSPACE_BOARD = "PinWorkSpaceBoard";

        public int PinWorkSpaceBoard { get; set; }

        protected override void OnXmlSerialize(XElement node)
        {
            // Its own XML form (stored as written here), not the base's; the binary form is the base's.
            WriteInteger(node, PIN_WORKSPACE_BOARD, PinWorkSpaceBoard);
        }

        protected override void OnXmlDeserialize(XElement node)
        {
            PinWorkSpaceBoard = ReadSubnode(node, PIN_WORKSPACE_BOARD, 0);
        }
    }
}

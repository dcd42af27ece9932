/*
 * Declares FavoriteItem, an empty subclass of FICDataTransferObject that adds no members.
 */
namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class FavoriteItem : FICDataTransferObject
    {
    }
}

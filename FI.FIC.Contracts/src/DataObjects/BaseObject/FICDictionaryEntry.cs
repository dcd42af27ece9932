/*
 * Declares FICDictionaryEntry, a data transfer object that adds no members of its own.
 */
namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class FICDictionaryEntry : FICDataTransferObject
    {
    }
}

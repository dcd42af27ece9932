/*
 * Holds a named variable with its SqlStatement, DCIID and DefaultValue strings, none mapped to a
 * column.
 */
namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class GlobalVariable : FICDataTransferObject
    {
        public string Name { get; set; }
        public string SqlStatement { get; set; }
        public string DCIID { get; set; }
        public string DefaultValue { get; set; }
    }
}

using Zenlanix.ServiceModel;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A user's own settings of a chart container of a board, stored as XML per user and object. It carries no
    /// settings of its own yet, so its XML is an empty root.
    /// </summary>
    public class ChartContainerPonseralData : DataTransferObject2
    {
    }
}

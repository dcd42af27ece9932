/*
 * Enumerates work order update kinds; values follow declaration order, with Created as 0.
 */
namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    public enum WorkOrderUpdateStatus
    {
        Created,
        Modified,
        Modified2,
        Reopen,
        Reopen_Modified,
        Closed
    }
}

/*
 * The estimate states a work order list row reports through EstimateStatus.
 */
namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    public enum WorkOrderEstimateStatus
    {
        NoEstimate,
        Draft,
        AwaitingCustomerApproval,
        CustomerApproved,
        CustomerRejected,
        CancelledByDealer
    }
}

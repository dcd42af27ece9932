/*
 * Declares two string constants, each equal to its own name, for attachment kinds.
 */
namespace WeltaVex.Contractor {
    public class AttachmentType {
        public const string MaintenanceLog = "MaintenanceLog";
        public const string WorkOrder = "WorkOrder";
    }
}

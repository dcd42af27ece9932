/*
 * Declares operations to submit and list comments on a document, identified by type and id, and to
 * record an exported file in its audit trail.
 */
namespace Zenlanix.Fleet.Services
{
    public interface IDocCommentProvider
    {
        long SubmitComment(string custid, string useriid, string doctype, string docid, string message, bool isprivate);
        CommentInfo[] GetComments(string custid, string doctype, string docid);

        void DocumentExportAuditTrail(string custid, string useriid, string doctype, string docid, string notes, string filename, string fileext, byte[] filedata);
    }
}

/*
 * Declares storage operations for a customer's file attachments linked to a source record: add,
 * delete, list, fetch bytes, and upload a file in numbered blocks.
 */
namespace Zenlanix.Fleet.Services
{
    public interface IAttachmentProvider
    {
        long AddAttachment(string custid, string source, string sourceid, string filename, string notes, byte[] filedata);
        void DeleteAttachment(string custid, long attachmentid);
        AttachmentItem[] GetAttachmentItems(string custid, string source, string sourceid);
        byte[] _GetAttachmentData(string custid, long attachmentid);

        //Upload one part of a file
        void UploadBlobByBlocks(string custid, string fileid , string source, string sourceid, int filetotallength, int totalblocks, int blockid, byte[] filedata);
    }
}

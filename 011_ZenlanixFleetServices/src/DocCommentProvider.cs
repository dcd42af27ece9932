/*
 * Client proxy for a remote document-comment service. Each method forwards its arguments to the
 * same-named operation through the inherited Invoke_. The static constructor first registers the
 * CommentInfo types with the base class. CommentInfo carries one comment as five fields joined by
 * char 170.
 */
using System;
using System.Text;

namespace Zenlanix.Fleet.Services
{
    public class DocCommentProvider : Zenlanix.Standard.RemoteClientBase, IDocCommentProvider
    {
        public static Type[] DataTypes = new Type[]
        {
            typeof(CommentInfo), typeof(CommentInfo[])
        };

        /// <summary>
        /// ServiceTypeClassName reports the interface's full name, not this class's name.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IDocCommentProvider).FullName;
        static DocCommentProvider()
        {
            RegisterKnownTypes(DataTypes);
        }

        public DocCommentProvider(string[] servers)
        : base(servers) { }

        public DocCommentProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        public CommentInfo[] GetComments(string custid, string doctype, string docid)
        {
            return Invoke_<CommentInfo[]>("GetComments", custid, doctype, docid);
        }

        public long SubmitComment(string custid, string useriid, string doctype, string docid, string message, bool isprivate)
        {
            return Invoke_<long>("SubmitComment", custid, useriid, doctype, docid, message, isprivate);
        }

        /// <summary>
        /// Returns nothing; sends the exported file's name, extension and bytes together with the
        /// notes for the given document.
        /// </summary>
        public void DocumentExportAuditTrail(string custid, string useriid, string doctype, string docid, string notes, string filename, string fileext, byte[] filedata)
        {
            Invoke_("DocumentExportAuditTrail", custid, useriid, doctype, docid, notes, filename, fileext, filedata);
        }
    }

    public class CommentInfo : Zenlanix.Standard.TextableDTO
    {
        private const char SPLITCHAR = (char)170;
        public long Id { get; set; }

        public DateTime SubmitLocalDate { get; set; }

        public string UserName { get; set; }

        public string Comment { get; set; }
        public string FollowUp { get; set; }

        /// <summary>
        /// Reads fields in the order ToString writes them. Fewer than five parts throws
        /// IndexOutOfRangeException, and a field containing char 170 shifts every field after it.
        /// </summary>
        public override void LoadText(string txt)
        {
            var ss = txt.Split(SPLITCHAR);
            Id = ParseInt64(ss[0]);
            SubmitLocalDate = ParseDateTime(ss[1]).Value;
            UserName = ss[2];
            Comment = ss[3];
            FollowUp = ss[4];
        }

        public override void ToString(StringBuilder sb)
        {
            Append(sb, Id);
            Append(sb, SPLITCHAR, SubmitLocalDate);
            Append(sb, SPLITCHAR, UserName);
            Append(sb, SPLITCHAR, Comment);
            Append(sb, SPLITCHAR, FollowUp);
        }
    }
}

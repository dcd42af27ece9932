/*
 * Turns file metadata and contents into a compact binary form, and lists, compares and writes
 * files under a root folder. DTOBase sets up the streams, and subclasses override OnSerialize and
 * OnDeserialize, which must read fields in the same order they were written. ZenlanixFileList
 * stores each ZenlanixFileInfo as its own length-prefixed buffer. ZenlanixFileHelper builds a list
 * from a directory tree with paths relative to the root. It selects entries whose local copy is
 * missing or has a different last-write time, and writes received files back under the root with
 * their timestamps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zenlanix.Net.FileDownload
{
    public class DTOBase
    {
        protected virtual void OnSerialize(BinaryWriter bw)
        { }
        protected virtual void OnDeserialize(BinaryReader br)
        { }

        /// <summary>
        /// Flush runs before the buffer is copied, so nothing still held by the writer is lost; the
        /// bytes are copied out while both streams are still open.
        /// </summary>
        public byte[] ToArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms, Encoding.UTF8))
                {
                    this.OnSerialize(bw);
                    bw.Flush();
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// The stream over the buffer is read-only, and any bytes past what OnDeserialize reads are
        /// ignored.
        /// </summary>
        public void FillFromBuffer(byte[] buffer)
        {
            using (MemoryStream ms = new MemoryStream(buffer, false))
            using (BinaryReader br = new BinaryReader(ms, Encoding.UTF8))
            {
                this.OnDeserialize(br);
            }
        }

        /// <summary>
        /// BinaryWriter.Write(string) prefixes the UTF-8 bytes with their length, which
        /// BinaryReader.ReadString expects; null is stored as empty, so it reads back as an empty
        /// string, not null.
        /// </summary>
        protected static void WriteString(BinaryWriter bw, string val)
        {
            bw.Write(val == null ? string.Empty : val);
        }

        /// <summary>
        /// A length prefix of -1 marks null and 0 marks an empty array, so ReadBytes can restore
        /// either; a 3-byte array is written as the Int32 3 followed by the three bytes.
        /// </summary>
        protected static void WriteBytes(BinaryWriter bw, byte[] buffer)
        {
            int numInfo = buffer == null ? -1 : buffer.Length;
            bw.Write(numInfo);
            if (numInfo > 0)
                bw.Write(buffer, 0, numInfo);
        }

        protected static byte[] ReadBytes(BinaryReader br)
        {
            int numInfo = br.ReadInt32();
            if (numInfo < 0)
                return null;
            if (numInfo == 0)
                return new byte[0];
            return br.ReadBytes(numInfo);
        }

        /// <summary>
        /// Only the tick count is stored, so DateTime.Kind is lost and ReadDateTime returns a value
        /// of Kind Unspecified.
        /// </summary>
        protected static void WriteDateTime(BinaryWriter bw, DateTime date)
        {
            long numTicks = date.Ticks;
            bw.Write(numTicks);
        }
        protected static DateTime ReadDateTime(BinaryReader br)
        {
            return new DateTime(br.ReadInt64());
        }
    }

    public class ZenlanixFileInfo : DTOBase
    {
        public string Name = string.Empty;
        public string FullName = string.Empty;
        public DateTime CreationTimeUtc = DateTime.Now;
        public DateTime LastWriteTimeUtc = DateTime.Now;
        /// <summary>
        /// Stays null for entries built by GetFilesInfo, so those serialize with the -1 prefix and
        /// read back as null.
        /// </summary>
        public byte[] Data;
        /// <summary>
        /// Reads in the exact order OnSerialize writes: name, full name, creation time, last-write
        /// time, data.
        /// </summary>
        protected override void OnDeserialize(BinaryReader br)
        {
            base.OnDeserialize(br);
            this.Name = br.ReadString();
            this.FullName = br.ReadString();
            this.CreationTimeUtc = ReadDateTime(br);
            this.LastWriteTimeUtc = ReadDateTime(br);
            this.Data = ReadBytes(br);
        }

        protected override void OnSerialize(BinaryWriter bw)
        {
            base.OnSerialize(bw);
            WriteString(bw, this.Name);
            WriteString(bw, this.FullName);
            WriteDateTime(bw, this.CreationTimeUtc);
            WriteDateTime(bw, this.LastWriteTimeUtc);
            WriteBytes(bw, this.Data);
        }
    }

    public class ZenlanixFileList : DTOBase
    {
        List<ZenlanixFileInfo> _Files = new List<ZenlanixFileInfo>();

        public List<ZenlanixFileInfo> Files
        {
            get { return this._Files; }
        }

        /// <summary>
        /// Each entry is read as its own length-prefixed buffer and parsed separately, mirroring
        /// OnSerialize; entries are appended, so filling an already populated list adds to it.
        /// </summary>
        protected override void OnDeserialize(BinaryReader br)
        {
            base.OnDeserialize(br);
            int numInfo = br.ReadInt32();
            for (int i = 0; i < numInfo; i++)
            {
                int datalen = br.ReadInt32();
                byte[] buffer = br.ReadBytes(datalen);
                ZenlanixFileInfo f = new ZenlanixFileInfo();
                f.FillFromBuffer(buffer);
                this._Files.Add(f);
            }
        }

        protected override void OnSerialize(BinaryWriter bw)
        {
            base.OnSerialize(bw);
            int numInfo = this._Files.Count;
            bw.Write(numInfo);
            foreach (var f in this._Files)
            {
                var buffer = f.ToArray();
                bw.Write(buffer.Length);
                bw.Write(buffer, 0, buffer.Length);
            }
        }
    }

    public class ZenlanixFileHelper
    {
        public static void GetFilesInfo(string rootfolder, DirectoryInfo di, ZenlanixFileList agentfiles)
        {
            var curdi = di;
            if (curdi == null)
                curdi = new DirectoryInfo(rootfolder);
            // The +1 skips the separator after the root: for "C:\data\" the trimmed root "C:\data"
            // has length 7, so rootlen is 8 and "C:\data\sub\a.txt" becomes "sub\a.txt".
            int rootlen = rootfolder.TrimEnd('\\', '/').Length + 1;
            foreach (var fi in curdi.GetFiles())
            {
                var af = new ZenlanixFileInfo();
                af.Name = fi.Name;
                af.FullName = fi.FullName.Substring(rootlen);
                af.LastWriteTimeUtc = fi.LastWriteTimeUtc;
                af.CreationTimeUtc = fi.CreationTimeUtc;
                agentfiles.Files.Add(af);
            }
            // Subdirectories are walked depth first with the same root, so every entry is relative
            // to the top folder; empty folders add nothing.
            foreach (var d in curdi.GetDirectories())
            {
                GetFilesInfo(rootfolder, d, agentfiles);
            }
        }

        private static string GetPathUnderRoot(string rootfolder, string relname)
        {
            // The separator is appended so a sibling such as "C:\data2" does not pass as being
            // under "C:\data"; names containing ".." that resolve outside the root throw.
            string root = Path.GetFullPath(string.IsNullOrEmpty(rootfolder) ? "." : rootfolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(rootfolder, relname));
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("Path is outside the root folder: " + relname);
            return full;
        }

        public static byte[] GetFileData(string rootfolder, string filerelfullname)
        {
            return System.IO.File.ReadAllBytes(GetPathUnderRoot(rootfolder, filerelfullname));
        }

        public static void WriteFile(string rootfolder, ZenlanixFileInfo af)
        {
            string fullPath = GetPathUnderRoot(rootfolder, af.FullName);
            //check file path notexist create
            int index = af.FullName.LastIndexOfAny(new[] { '\\', '/' });
            // index > 0 skips names with no directory part; "sub/a.txt" gives index 3, so "sub" is
            // created under the root, including any missing parents.
            if (index > 0)
            {
                string reldirpath = af.FullName.Substring(0, index);
                DirectoryInfo di = new DirectoryInfo(rootfolder);
                di.CreateSubdirectory(reldirpath);
            }
            // FileMode.Create replaces an existing file completely.
            using (FileStream fs = new FileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                fs.Write(af.Data, 0, af.Data.Length);
                fs.Flush();
            }
            // Timestamps are set after the stream is closed, because writing the data updates the
            // last-write time. Matching times let GetDownloadList treat the file as current on the
            // next pass.
            FileInfo fi = new FileInfo(fullPath);
            fi.CreationTimeUtc = af.CreationTimeUtc;
            fi.LastWriteTimeUtc = af.LastWriteTimeUtc;
        }

        public static ZenlanixFileInfo[] GetDownloadList(string rootfolder, ZenlanixFileList files)
        {
            var refres = new List<ZenlanixFileInfo>();
            foreach (var fi in files.Files)
            {
                var fp = Path.Combine(rootfolder, fi.FullName);
                if (!File.Exists(fp))
                {
                    refres.Add(fi);
                    continue;
                }
                var tfi = new FileInfo(fp);
                // Exact equality is used, so an older or a newer local copy both trigger a
                // download; local files absent from the list are left alone.
                if (!tfi.LastWriteTimeUtc.Equals(fi.LastWriteTimeUtc))
                    refres.Add(fi);
            }
            return refres.ToArray();
        }

        /// <summary>
        /// These overloads use the application's base directory as the root.
        /// </summary>
        public static ZenlanixFileInfo[] GetDownloadList(ZenlanixFileList files)
        {
            return GetDownloadList(AppDomain.CurrentDomain.BaseDirectory, files);
        }

        public static void WriteFile(ZenlanixFileInfo af)
        {
            WriteFile(AppDomain.CurrentDomain.BaseDirectory, af);
        }

        public static void WriteLog(string filename, string text)
        {
            var BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var logdir = Path.Combine(BaseDirectory, "Log");
            // Appends a dated block to a file in the Log folder under the base directory; any
            // exception is swallowed, so logging never fails the caller.
            try
            {
                if (!Directory.Exists(logdir))
                    Directory.CreateDirectory(logdir);
                using (var fs = new FileStream(Path.Combine(logdir, filename), FileMode.Append, FileAccess.Write))
                using (var sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    sw.WriteLine();
                    sw.WriteLine("*****************" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("HH:mm:ss") + "*****************");
                    sw.Write(text);
                    sw.WriteLine();
                    sw.Flush();
                }
            }
            catch { }
        }
    }
}

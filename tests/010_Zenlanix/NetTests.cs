/*
 * Exercises the Zenlanix.Net helpers: the MailMessage XML round trip, WebConfig editing, the
 * folder configuration section, ZenlanixFileList serialization, and ZenlanixFileHelper's file
 * writing and download lists. It also checks that FileDownloadWebClient fails when nothing listens
 * on the port. Tests that use the disk work in a uniquely named temporary folder, which is created
 * in the constructor and deleted recursively in Dispose; xUnit builds a new instance for each
 * test. The reflection helpers Get and Set reach configuration types that the test project does
 * not reference by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Xml;
using Xunit;
using Zenlanix.Net;
using Zenlanix.Net.FileDownload;
using Zenlanix.Net.Web;

namespace Tests.Zenlanix010
{
    public class NetTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix keeps separate runs, or tests running in parallel, from sharing a
        /// folder.
        /// </summary>
        readonly string _Dir = Path.Combine(Path.GetTempPath(), "zlx-net-" + Guid.NewGuid().ToString("N"));

        public NetTests() { Directory.CreateDirectory(_Dir); }

        /// <summary>
        /// The delete is recursive, so any files and subfolders a test leaves behind are removed as
        /// well.
        /// </summary>
        public void Dispose() { Directory.Delete(_Dir, true); }

        [Fact]
        public void MailMessageXmlRoundTrip()
        {
            byte[] att = Encoding.UTF8.GetBytes("report body"), img = { 0xFF, 0xD8, 1, 2, 3 };
            // The blank recipient between the two addresses has to be dropped, which leaves two To
            // entries. The linked resource id "logo" matches the cid in the HTML body.
            var mail = MailMessageHelper.CreateMailMessage("Subj", "<img src='cid:logo'/>", true, "from@x.org",
                new[] { "a@x.org", " ", "b@x.org" },
                new[] { new KeyValuePair<string, byte[]>("r.txt", att) },
                new[] { new KeyValuePair<string, byte[]>("logo", img) });
            mail.Priority = MailPriority.High;
            mail.CC.Add(new MailAddress("c@x.org", "Cee"));

            var back = MailMessageHelper.FromXml(MailMessageHelper.ToXml(mail));
            Assert.Equal("Subj", back.Subject);
            Assert.Equal(mail.Body, back.Body);
            Assert.True(back.IsBodyHtml);
            Assert.Equal(MailPriority.High, back.Priority);
            Assert.Equal("from@x.org", back.From.Address);
            Assert.Equal(new[] { "a@x.org", "b@x.org" }, back.To.Select(a => a.Address));
            Assert.Equal("Cee", back.CC.Single().DisplayName);
            Assert.Empty(back.Bcc);
            Assert.Equal("r.txt", back.Attachments.Single().Name);
            Assert.Equal(att, Zenlanix.FIUtility.ReadBytesFromStream(back.Attachments[0].ContentStream));
            // The image comes back as a linked resource of a single alternate view, not as a plain
            // attachment.
            var res = back.AlternateViews.Single().LinkedResources.Single();
            Assert.Equal("logo", res.ContentId);
            Assert.Equal(img, Zenlanix.FIUtility.ReadBytesFromStream(res.ContentStream));

            var doc = new XmlDocument();
            doc.LoadXml("<root><Subject>s</Subject><To Email='a@x.org'/></root>");
            // This minimal XML has no From or Body element, and FromXml throws
            // NullReferenceException on it.
            Assert.Throws<NullReferenceException>(() => MailMessageHelper.FromXml(doc));
        }

        [Fact]
        public void WebConfigEditsAppSettingsAndSections()
        {
            string file = Path.Combine(_Dir, "web.config");
            // NoValue has no value attribute: reading it yields "", and so does reading a key that
            // is absent.
            File.WriteAllText(file, "<configuration><appSettings><add key='Mode' value='test'/><add key='NoValue'/></appSettings></configuration>");
            var cfg = new WebConfig(file);
            // Keys match regardless of case, so "mode" finds Mode.
            Assert.Equal("test", cfg["mode"]);
            Assert.Equal("", cfg["NoValue"]);
            Assert.Equal("", cfg["Absent"]);

            // Setting "MODE" updates the existing Mode entry instead of adding another, so after
            // New is added there are three add elements.
            cfg["MODE"] = "live";
            cfg["New"] = "1";
            // A second handler with the same name in a different case replaces the first one, and
            // the stored handler gets the verb "*".
            cfg.UpdateHandler("svc", "a.ashx", "A");
            cfg.UpdateHandler("SVC", "b.ashx", "B");
            // Namespaces are also compared regardless of case, so only one add element results.
            cfg.AddNameSpace("Zenlanix");
            cfg.AddNameSpace("zenlanix");
            cfg.SetTargetFramework("4.8");
            // Writes hex keys of 48 and 128 characters, which is 24 and 64 bytes, each followed by
            // ",IsolateApps".
            cfg.GenerateMachineKey();
            // Edits stay in memory until Save; the file is then opened again to check what was
            // written.
            cfg.Save();

            var re = new WebConfig(file);
            Assert.Equal("live", re["Mode"]);
            Assert.Equal("1", re["New"]);
            Assert.Equal(3, re.Document.SelectNodes("configuration/appSettings/add").Count);
            var handler = (XmlElement)re.Document.SelectSingleNode("configuration/system.webServer/handlers/add");
            Assert.Equal(new[] { "svc", "b.ashx", "B", "*" }, new[] { "name", "path", "type", "verb" }.Select(handler.GetAttribute));
            Assert.Single(re.Document.SelectNodes("configuration/system.web/pages/namespaces/add"));
            Assert.Equal("4.8", re.Document.SelectSingleNode("configuration/system.web/compilation/@targetFramework").Value);
            Assert.Matches("^[0-9A-F]{48},IsolateApps$", re.Document.SelectSingleNode("//machineKey/@decryptionKey").Value);
            Assert.Matches("^[0-9A-F]{128},IsolateApps$", re.Document.SelectSingleNode("//machineKey/@validationKey").Value);

            Assert.Throws<FileNotFoundException>(() => new WebConfig(Path.Combine(_Dir, "none.config")));
        }

        [Fact]
        public void FolderSectionReadsNamedFolders()
        {
            string file = Path.Combine(_Dir, "app.config");
            // The section type is registered by its assembly-qualified name so the configuration
            // system can load it from the test assembly.
            File.WriteAllText(file, "<configuration><configSections><section name='ZenlanixFolders' type='" +
                typeof(FolderConfigurationSection).AssemblyQualifiedName + "'/></configSections>" +
                "<ZenlanixFolders><folders><add name='agent' location='/srv/agent'/><add name='docs'/></folders></ZenlanixFolders></configuration>");
            // Tests.csproj has no System.Configuration reference, so the section is reached by reflection.
            var asm = typeof(FolderConfigurationSection).BaseType.Assembly;
            var map = Activator.CreateInstance(asm.GetType("System.Configuration.ExeConfigurationFileMap"));
            Set(map, "ExeConfigFilename", file);
            var level = Enum.Parse(asm.GetType("System.Configuration.ConfigurationUserLevel"), "None");
            // With level None, OpenMappedExeConfiguration reads the mapped file as the
            // executable's configuration.
            var config = asm.GetType("System.Configuration.ConfigurationManager").GetMethod("OpenMappedExeConfiguration", new[] { map.GetType(), level.GetType() }).Invoke(null, new[] { map, level });
            var section = config.GetType().GetMethod("GetSection").Invoke(config, new object[] { "ZenlanixFolders" });
            var folders = Get(section, "Folders");

            // The collection can be indexed by name or by position. A folder without a location
            // reads as "", and an unknown name reads as null.
            Assert.Equal(2, Get(folders, "Count"));
            Assert.Equal("/srv/agent", Get(Get(folders, "Item", "agent"), "Location"));
            Assert.Equal("", Get(Get(folders, "Item", 1), "Location"));
            Assert.Null(Get(folders, "Item", "other"));
            // The static GetConfigurationSection does not see the mapped file, so it returns null
            // for this name.
            Assert.Null(typeof(FolderConfigurationSection).GetMethod("GetConfigurationSection").Invoke(null, new object[] { "ZenlanixFolders" }));
        }

        /// <summary>
        /// Finds a public property whose index parameters match the runtime types of the index
        /// arguments. It tries properties declared on the type itself first, which avoids an
        /// ambiguous match when a base class also declares one, then falls back to any public
        /// property. If neither lookup finds one, p is null and the call throws
        /// NullReferenceException.
        /// </summary>
        static object Get(object o, string name, params object[] index)
        {
            var p = o.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, null, index.Select(i => i.GetType()).ToArray(), null)
                ?? o.GetType().GetProperty(name, index.Select(i => i.GetType()).ToArray());
            return p.GetValue(o, index);
        }

        static void Set(object o, string name, object value) { o.GetType().GetProperty(name).SetValue(o, value, null); }

        [Fact]
        public void FileListSerializesAndDownloadsStayUnderRoot()
        {
            var t = new DateTime(2021, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var list = new ZenlanixFileList();
            list.Files.Add(new ZenlanixFileInfo { Name = "a.txt", FullName = "a.txt", LastWriteTimeUtc = t, CreationTimeUtc = t, Data = new byte[] { 1, 2 } });
            // These are the edge cases: after the round trip, the null Name reads as "", the empty
            // Data stays empty, and the null Data stays null.
            list.Files.Add(new ZenlanixFileInfo { Name = null, FullName = "b.txt", Data = new byte[0] });
            list.Files.Add(new ZenlanixFileInfo { Name = "c.txt", FullName = "c.txt" });
            var back = new ZenlanixFileList();
            back.FillFromBuffer(list.ToArray());
            Assert.Equal(new[] { "a.txt", "", "c.txt" }, back.Files.Select(f => f.Name));
            Assert.Equal(t.Ticks, back.Files[0].LastWriteTimeUtc.Ticks);
            Assert.Equal(new byte[] { 1, 2 }, back.Files[0].Data);
            Assert.Empty(back.Files[1].Data);
            Assert.Null(back.Files[2].Data);

            // WriteFile also sets the file's last write time from the info, as the next assert
            // checks.
            ZenlanixFileHelper.WriteFile(_Dir, back.Files[0]);
            Assert.Equal(t, File.GetLastWriteTimeUtc(Path.Combine(_Dir, "a.txt")));
            Assert.Equal(new byte[] { 1, 2 }, ZenlanixFileHelper.GetFileData(_Dir, "a.txt"));
            // Unchanged files are not downloaded again; changed or absent ones are.
            back.Files[1].LastWriteTimeUtc = t;
            // a.txt matches the copy on disk and is skipped; b.txt and c.txt do not exist in the
            // folder, so both are listed.
            Assert.Equal(new[] { "b.txt", "c.txt" }, ZenlanixFileHelper.GetDownloadList(_Dir, back).Select(f => f.FullName));
            back.Files[0].LastWriteTimeUtc = t.AddSeconds(1);
            // Changing the time by one second is enough to list a.txt again.
            Assert.Equal(3, ZenlanixFileHelper.GetDownloadList(_Dir, back).Length);

            Directory.CreateDirectory(Path.Combine(_Dir, "sub"));
            File.WriteAllText(Path.Combine(_Dir, "sub", "d.txt"), "d");
            // A listed file in a subfolder is written into that subfolder.
            ZenlanixFileHelper.WriteFile(_Dir, new ZenlanixFileInfo { FullName = Path.Combine("new", "e.txt"), Data = new byte[] { 5 } });
            Assert.Equal(new byte[] { 5 }, File.ReadAllBytes(Path.Combine(_Dir, "new", "e.txt")));
            Directory.Delete(Path.Combine(_Dir, "new"), true);

            var found = new ZenlanixFileList();
            // Lists the files below the folder, including subfolders, with FullName relative to
            // it. The new folder was deleted just before, so only a.txt and sub/d.txt appear.
            ZenlanixFileHelper.GetFilesInfo(_Dir + Path.DirectorySeparatorChar, null, found);
            Assert.Equal(new[] { "a.txt", Path.Combine("sub", "d.txt") }, found.Files.Select(f => f.FullName));

            // The path resolves to a sibling folder whose name begins with the root folder's name,
            // so the containment check has to compare whole path segments, not a text prefix.
            var outside = new ZenlanixFileInfo { FullName = Path.Combine("..", Path.GetFileName(_Dir) + "x", "e.txt"), Data = new byte[1] };
            Assert.Throws<UnauthorizedAccessException>(() => ZenlanixFileHelper.WriteFile(_Dir, outside));
            // Reading above the root is refused in the same way.
            Assert.Throws<UnauthorizedAccessException>(() => ZenlanixFileHelper.GetFileData(_Dir, Path.Combine("..", "a.txt")));
        }

        [Fact]
        public void WebClientFailsWhenNoServerAnswers()
        {
            // Binding to port 0 gets a free port from the OS, and stopping the listener at once
            // leaves that port closed.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Assert.Throws<WebException>(() => FileDownloadWebClient.GetFiles("http://127.0.0.1:" + port, "agent"));
        }
    }
}

/*
 * Serves an HTTP endpoint that maps a folder name from the request to a configured root. It
 * returns either a serialized listing of that folder or the raw bytes of one file. The "tp"
 * parameter selects the action, and an unknown folder, an unknown action or a bad file name ends
 * the response with status 503. File names arrive as Base64 of UTF-8 text and must resolve inside
 * the root.
 */
using System;
using System.IO;
using System.Web;

namespace Zenlanix.Net.FileDownload
{
    public class FileDownloadServer
    {
        const string CONTENT_TYPE = "application/octet-stream";

        //get folder from web.config
        static string GetFolderLocation(string name)
        {
            // A missing section, or no folder whose name matches case-insensitively, yields an
            // empty string.
            FolderConfigurationSection obj = FolderConfigurationSection.GetConfigurationSection("ZenlanixFolders");
            if (obj != null)
            {
                foreach (FolderConfigElement folder in obj.Folders)
                {
                    if (string.Compare(folder.Name, name, true) == 0)
                        return folder.Location;
                }
            }
            return string.Empty;
        }

        public static void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            string rootpath = GetFolderLocation(request.Params["foldername"]);
            if (string.IsNullOrWhiteSpace(rootpath))
            {
                context.Response.StatusCode = 503;
                context.Response.End();
                return;
            }
            // Only "0" or "1" match; a missing tp is null, compares unequal and falls through to
            // the 503.
            var bf = request.Params["tp"];//get file list
            if (string.Compare(bf, "0", true) == 0)
            {
                GetFileList(context, rootpath);
                return;
            }
            //get file data
            if (string.Compare(bf, "1", true) == 0)
            {
                GetFileData(context, rootpath);
                return;
            }
            context.Response.StatusCode = 503;
            context.Response.End();
        }

        static void GetFileList(HttpContext context, string rootpath)
        {
            var reslist = new ZenlanixFileList();
            // Passing null makes GetFilesInfo start from the root itself; the listing carries
            // names and timestamps but no file data.
            ZenlanixFileHelper.GetFilesInfo(rootpath, null, reslist);
            var listbuffer = reslist.ToArray();
            context.Response.ContentType = CONTENT_TYPE;
            context.Response.OutputStream.Write(listbuffer, 0, listbuffer.Length);
            context.Response.Flush();
        }

        static bool IsUnderRoot(string rootpath, string fpath)
        {
            try
            {
                // Any exception while resolving either path counts as outside the root.
                string root = Path.GetFullPath(rootpath).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                return Path.GetFullPath(fpath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        static void GetFileData(HttpContext context, string rootpath)
        {
            string fullName = context.Request.Params["fn"];
            try
            {
                // Invalid Base64 throws here and ends the request before any path is built.
                fullName = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(fullName));
            }
            catch
            {
                context.Response.StatusCode = 503;
                context.Response.End();
                return;
            }
            if (string.IsNullOrWhiteSpace(fullName))
            {
                context.Response.StatusCode = 503;
                context.Response.End();
                return;
            }
            string fpath = System.IO.Path.Combine(rootpath, fullName);
            // The root check runs before the existence test, so names that escape the root get the
            // same 503 as missing files.
            if (!IsUnderRoot(rootpath, fpath) || !File.Exists(fpath))
            {
                context.Response.StatusCode = 503;
                context.Response.End();
                return;
            }
            var filebuffer = File.ReadAllBytes(fpath);
            context.Response.ContentType = CONTENT_TYPE;
            context.Response.OutputStream.Write(filebuffer, 0, filebuffer.Length);
            context.Response.Flush();
        }
    }
}

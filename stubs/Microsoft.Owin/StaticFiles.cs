// Stand-in for Microsoft.Owin.StaticFiles and Microsoft.Owin.FileSystems (not served): UseFileServer
// answers GET and HEAD with the files of a folder, its default file and, when enabled, a listing.
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using Microsoft.Owin.StaticFiles.ContentTypes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Microsoft.Owin.FileSystems
{
    public class PhysicalFileSystem
    {
        public PhysicalFileSystem(string root)
        {
            Root = Path.GetFullPath(root);
        }

        public string Root { get; }
    }
}

namespace Microsoft.Owin.StaticFiles.ContentTypes
{
    public class FileExtensionContentTypeProvider
    {
        /// <summary>
        /// The table is much shorter than Katana's provider, which maps hundreds of extensions; a
        /// file with an extension not listed is not served here.
        /// </summary>
        public IDictionary<string, string> Mappings { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".htm", "text/html" }, { ".html", "text/html" }, { ".css", "text/css" }, { ".js", "application/javascript" },
            { ".json", "application/json" }, { ".txt", "text/plain" }, { ".xml", "text/xml" }, { ".png", "image/png" },
            { ".jpg", "image/jpeg" }, { ".gif", "image/gif" }, { ".svg", "image/svg+xml" }, { ".ico", "image/x-icon" },
            { ".woff", "font/woff" }, { ".woff2", "font/woff2" }, { ".map", "application/json" }
        };

        public bool TryGetContentType(string subpath, out string contentType)
        {
            return Mappings.TryGetValue(Path.GetExtension(subpath), out contentType);
        }
    }
}

namespace Microsoft.Owin.StaticFiles
{
    public class StaticFileOptions
    {
        public FileExtensionContentTypeProvider ContentTypeProvider { get; set; } = new FileExtensionContentTypeProvider();
    }

    public class FileServerOptions
    {
        public PhysicalFileSystem FileSystem { get; set; }
        /// <summary>
        /// This defaults to false here, while Katana's FileServerOptions starts with default files
        /// enabled.
        /// </summary>
        public bool EnableDefaultFiles { get; set; }
        public bool EnableDirectoryBrowsing { get; set; }
        public StaticFileOptions StaticFileOptions { get; } = new StaticFileOptions();
    }
}

namespace Owin
{
    public static class FileServerExtensions
    {
        private static readonly string[] DefaultFiles = { "default.htm", "default.html", "index.htm", "index.html" };

        public static IAppBuilder UseFileServer(this IAppBuilder app, FileServerOptions options)
        {
            return app.Use(async (context, next) =>
            {
                string root = (options.FileSystem ?? new PhysicalFileSystem(".")).Root;
                string path = Path.GetFullPath(Path.Combine(root, context.Path.TrimStart('/')));
                bool isRead = context.Request.HttpMethod == "GET" || context.Request.HttpMethod == "HEAD";
                if (!isRead || !(path + Path.DirectorySeparatorChar).StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                {
                    await next();
                    return;
                }
                byte[] body = null;
                string contentType = null;
                if (Directory.Exists(path))
                {
                    // A folder asked for without a trailing slash is answered directly here;
                    // Katana first redirects to the path with the slash.
                    string defaultFile = options.EnableDefaultFiles ? DefaultFiles.Select(f => Path.Combine(path, f)).FirstOrDefault(File.Exists) : null;
                    if (defaultFile != null)
                    {
                        path = defaultFile;
                    }
                    else if (options.EnableDirectoryBrowsing)
                    {
                        // Katana's listing page also shows each entry's size and modification
                        // time; here only the names are listed.
                        string items = string.Concat(Directory.GetFileSystemEntries(path).OrderBy(e => e).Select(e =>
                            string.Format("<li><a href=\"{0}\">{0}</a></li>", WebUtility.HtmlEncode(Path.GetFileName(e) + (Directory.Exists(e) ? "/" : "")))));
                        body = Encoding.UTF8.GetBytes("<html><body><ul>" + items + "</ul></body></html>");
                        contentType = "text/html; charset=utf-8";
                    }
                }
                if (body == null && File.Exists(path) && options.StaticFileOptions.ContentTypeProvider.TryGetContentType(path, out contentType))
                {
                    body = File.ReadAllBytes(path);
                }
                if (body == null)
                {
                    await next();
                    return;
                }
                // No ETag or Last-Modified header is sent and Range or conditional requests are
                // not honoured here, unlike Katana's static file middleware.
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = body.Length;
                if (context.Request.HttpMethod == "GET")
                {
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                }
            });
        }
    }
}

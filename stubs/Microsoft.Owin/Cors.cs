// Stand-in for Microsoft.Owin.Cors (not served): UseCors with CorsOptions.AllowAll lets every
// origin, method and header through, answering preflight requests itself.
using Microsoft.Owin.Cors;

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        /// <summary>
        /// The constructor is private here, so only AllowAll can be used; Katana's CorsOptions can
        /// be constructed and given a PolicyProvider.
        /// </summary>
        private CorsOptions() { }

        /// <summary>Any origin, header and method, with credentials.</summary>
        public static CorsOptions AllowAll { get; } = new CorsOptions();
    }
}

namespace Owin
{
    public static class CorsExtensions
    {
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            return app.Use(async (context, next) =>
            {
                string origin = context.Request.Headers["Origin"];
                if (origin != null)
                {
                    context.Response.AppendHeader("Access-Control-Allow-Origin", origin);
                    context.Response.AppendHeader("Access-Control-Allow-Credentials", "true");
                    string method = context.Request.Headers["Access-Control-Request-Method"];
                    if (context.Request.HttpMethod == "OPTIONS" && method != null)
                    {
                        context.Response.AppendHeader("Access-Control-Allow-Methods", method);
                        string headers = context.Request.Headers["Access-Control-Request-Headers"];
                        if (headers != null)
                        {
                            context.Response.AppendHeader("Access-Control-Allow-Headers", headers);
                        }
                        context.Response.StatusCode = 200;
                        return;
                    }
                }
                await next();
            });
        }
    }
}

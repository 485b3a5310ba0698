// Stand-in for Web API's OWIN adapter (Microsoft.AspNet.WebApi.Owin, not served): UseWebApi hands
// each request to Web API's HttpServer and writes its answer back. Under Mono, a loaded type whose
// fields name a missing assembly (WPF's) throws when Web API looks for controllers: such a type
// counts as no controller.
using Microsoft.Owin;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Routing;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            // This replaces whatever controller type resolver the configuration had; Katana's
            // adapter leaves the configuration's services unchanged.
            configuration.Services.Replace(typeof(IHttpControllerTypeResolver), new DefaultHttpControllerTypeResolver(IsControllerType));
            HttpMessageInvoker invoker = new HttpMessageInvoker(new HttpServer(configuration));
            return app.Use(async (context, next) =>
            {
                var request = context.Request;
                HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(request.HttpMethod), request.Url);
                if (request.HasEntityBody)
                {
                    message.Content = new StreamContent(request.InputStream);
                }
                foreach (string name in request.Headers)
                {
                    string[] values = request.Headers.GetValues(name);
                    if (!message.Headers.TryAddWithoutValidation(name, values))
                    {
                        message.Content?.Headers.TryAddWithoutValidation(name, values);
                    }
                }
                message.SetRequestContext(new HttpRequestContext
                {
                    Configuration = configuration,
                    Principal = context.User,
                    VirtualPathRoot = context.PathBase.Length == 0 ? "/" : context.PathBase,
                    Url = new UrlHelper(message),
                    IsLocal = request.IsLocal,
                    IncludeErrorDetail = request.IsLocal
                });

                // No cancellation token is passed, so a dropped client does not cancel the call,
                // unlike Katana's adapter, which passes the request's cancellation.
                using (HttpResponseMessage answer = await invoker.SendAsync(message, CancellationToken.None))
                {
                    var response = context.Response;
                    response.StatusCode = (int)answer.StatusCode;
                    var headers = answer.Headers.AsEnumerable();
                    if (answer.Content != null)
                    {
                        headers = headers.Concat(answer.Content.Headers);
                    }
                    foreach (var header in headers)
                    {
                        if (header.Key == "Content-Length" || header.Key == "Transfer-Encoding")
                        {
                            continue;
                        }
                        foreach (string value in header.Value)
                        {
                            response.AppendHeader(header.Key, value);
                        }
                    }
                    if (answer.Content != null)
                    {
                        // The whole body is read into memory before writing; Katana's adapter can
                        // stream content according to its buffer policy.
                        byte[] body = await answer.Content.ReadAsByteArrayAsync();
                        response.ContentLength64 = body.Length;
                        await response.OutputStream.WriteAsync(body, 0, body.Length);
                    }
                }
            });
        }

        private static bool IsControllerType(Type type)
        {
            try
            {
                return type != null && type.IsClass && type.IsVisible && !type.IsAbstract && typeof(IHttpController).IsAssignableFrom(type)
                    && type.Name.Length > "Controller".Length && type.Name.EndsWith("Controller", StringComparison.OrdinalIgnoreCase);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }
    }
}

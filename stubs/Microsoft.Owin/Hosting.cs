// Stand-in for OWIN/Katana's self-host (Owin.IAppBuilder, Microsoft.Owin.Hosting.WebApp and the
// HttpListener server), which is not served: WebApp.Start runs the Startup class and serves the
// pipeline it builds through System.Net.HttpListener.
using Microsoft.Owin;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Owin
{
    /// <summary>
    /// Katana's IAppBuilder also has Build and New, and its Use takes an untyped middleware object
    /// with arguments; here only a typed delegate can be added.
    /// </summary>
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        /// <summary>Adds a middleware; it calls the given next step to pass the request on.</summary>
        IAppBuilder Use(Func<OwinContext, Func<Task>, Task> middleware);
    }
}

namespace Microsoft.Owin
{
    /// <summary>One request as the middlewares see it.</summary>
    public class OwinContext
    {
        public OwinContext(HttpListenerContext listenerContext, string pathBase)
        {
            ListenerContext = listenerContext;
            PathBase = pathBase;
        }

        public HttpListenerContext ListenerContext { get; }
        /// <summary>
        /// Request and Response are HttpListener's own types here, where Katana's OwinContext
        /// exposes IOwinRequest and IOwinResponse.
        /// </summary>
        public HttpListenerRequest Request => ListenerContext.Request;
        public HttpListenerResponse Response => ListenerContext.Response;
        /// <summary>The path of the host address ("" for the root).</summary>
        public string PathBase { get; }
        /// <summary>The request path below PathBase, starting with "/".</summary>
        public string Path => Uri.UnescapeDataString(Request.Url.AbsolutePath).Substring(PathBase.Length);
        public IPrincipal User { get; set; }
    }

    internal class AppBuilder : global::Owin.IAppBuilder
    {
        private readonly List<Func<OwinContext, Func<Task>, Task>> middlewares = new List<Func<OwinContext, Func<Task>, Task>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public global::Owin.IAppBuilder Use(Func<OwinContext, Func<Task>, Task> middleware)
        {
            middlewares.Add(middleware);
            return this;
        }

        internal Task Invoke(OwinContext context, int index = 0)
        {
            if (index == middlewares.Count)
            {
                // No middleware answered.
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            }
            return middlewares[index](context, () => Invoke(context, index + 1));
        }
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>Builds the pipeline with TStartup.Configuration(IAppBuilder) and serves it on url.</summary>
        public static IDisposable Start<TStartup>(string url)
        {
            string prefix = url.EndsWith("/") ? url : url + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            AppBuilder app = new AppBuilder();
            app.Properties[typeof(HttpListener).FullName] = listener;
            try
            {
                object startup = Activator.CreateInstance(typeof(TStartup), true);
                typeof(TStartup).GetMethod("Configuration", new[] { typeof(global::Owin.IAppBuilder) }).Invoke(startup, new object[] { app });
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
            listener.Start();
            string pathBase = new Uri(prefix.Replace("://+", "://localhost").Replace("://*", "://localhost")).AbsolutePath.TrimEnd('/');
            new Thread(() => Listen(listener, app, pathBase)) { IsBackground = true, Name = "WebApp " + prefix }.Start();
            return listener;
        }

        private static void Listen(HttpListener listener, AppBuilder app, string pathBase)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                Task.Run(() => Handle(context, app, pathBase));
            }
        }

        private static async Task Handle(HttpListenerContext listenerContext, AppBuilder app, string pathBase)
        {
            try
            {
                await app.Invoke(new OwinContext(listenerContext, pathBase));
            }
            catch (Exception)
            {
                try { listenerContext.Response.StatusCode = 500; } catch (Exception) { }
            }
            finally
            {
                try { listenerContext.Response.Close(); } catch (Exception) { }
            }
        }
    }
}

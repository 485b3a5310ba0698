/*
 * OWIN startup classes for the service's web hosts. Startup, which the service passes to
 * WebApp.Start, sets up Web API routes, JWT bearer authentication, open CORS and enum-as-string
 * JSON. WAuthStartup serves attribute-routed Web API under Windows authentication, and WebStartup
 * serves static front-end files from a configured folder.
 */
using System.Net;
using System.Web.Http;
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.DataHandler.Encoder;
using Microsoft.Owin.Security.Jwt;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Owin;
using System.Configuration;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using Microsoft.Owin.StaticFiles.ContentTypes;

namespace GingerExService.Startup
{
    class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            HttpConfiguration config = new HttpConfiguration();
            config.MapHttpAttributeRoutes();
            // Conventional routes are tried in order after the attribute routes: "api/..." maps to
            // a controller with an optional id, and anything else maps to a controller and action.
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional });
            config.Routes.MapHttpRoute("Default", "{controller}/{action}/{id}", new { id = RouteParameter.Optional });

            // Configure token based authentication
            ConfigureOAuth(app);

            // Middleware runs in registration order, so the token is read before CORS and Web API
            // handle the request; AllowAll accepts any origin, header and method.
            app.UseCors(CorsOptions.AllowAll);

            var settings = new JsonSerializerSettings();
            // Enums are written and read by name, e.g. TimeFormat.minute as "minute" rather than
            // its number.
            settings.Converters.Add(new StringEnumConverter());
            config.Formatters.JsonFormatter.SerializerSettings= settings;

            app.UseWebApi(config);
        }

        public void ConfigureOAuth(IAppBuilder app)
        {

            string issuer = ConfigurationManager.AppSettings["jwtIssuer"];
            string audienceId = ConfigurationManager.AppSettings["jwtAudienceId"];
            // The secret is stored base64url-encoded in the config and is decoded here to the raw
            // bytes of the symmetric signing key.
            byte[] audienceSecret = TextEncodings.Base64Url.Decode(ConfigurationManager.AppSettings["jwtAudienceSecret"]);

            // Active mode checks the bearer token on each request that carries one; a token passes
            // only if its issuer and audience match the configured values and its signature
            // verifies against that key.
            app.UseJwtBearerAuthentication(
                new JwtBearerAuthenticationOptions
                {
                    // Authentication Options
                    AuthenticationMode = AuthenticationMode.Active,

                    // Authorization Options
                    AllowedAudiences = new[] { audienceId },
                    IssuerSecurityKeyProviders = new[] { new SymmetricKeyIssuerSecurityKeyProvider(issuer, audienceSecret) }

                });
        }
    }

    class WAuthStartup
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            object listener;

            // Windows integrated authentication is switched on only when the host is an
            // HttpListener; other hosts leave authentication unchanged.
            if (appBuilder.Properties.TryGetValue(typeof(HttpListener).FullName, out listener))
            {
                HttpListener httpListener = listener as HttpListener;
                if (httpListener != null)
                {
                    httpListener.AuthenticationSchemes = AuthenticationSchemes.IntegratedWindowsAuthentication;
                }
            }

            var config = new HttpConfiguration();
            config.MapHttpAttributeRoutes();
            appBuilder.UseWebApi(config);
        }
    }

    class WebStartup
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            // First parameter is the path to the HTML files
            var physicalFileSystem = new PhysicalFileSystem(ConfigurationManager.AppSettings["frontEndPath"]);

            var options = new FileServerOptions
            {
                EnableDefaultFiles = true,
                FileSystem = physicalFileSystem,
                EnableDirectoryBrowsing = true
            };

            // Adding mappings for other extensions
            options.StaticFileOptions.ContentTypeProvider = new CustomContentTypeProvider();

            appBuilder.UseFileServer(options);
        }
    }

    public class CustomContentTypeProvider : FileExtensionContentTypeProvider
    {
        public CustomContentTypeProvider()
        {
            // Without this mapping, the static file middleware refuses files whose extension it
            // does not know; with it, .nupkg packages are served as raw bytes.
            Mappings.Add(".nupkg", System.Net.Mime.MediaTypeNames.Application.Octet);
        }
    }
}

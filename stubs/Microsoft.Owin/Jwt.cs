// Stand-in for Microsoft.Owin.Security.Jwt and its encoder (not served): in Active mode a
// "Bearer" token signed with HS256 by an allowed issuer's key, for an allowed audience and not
// expired, becomes the request's user. Other requests pass on without a user, as in Katana.
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.DataHandler.Encoder;
using Microsoft.Owin.Security.Jwt;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Owin.Security
{
    public enum AuthenticationMode
    {
        Active,
        Passive
    }
}

namespace Microsoft.Owin.Security.DataHandler.Encoder
{
    public class Base64UrlTextEncoder
    {
        public byte[] Decode(string text)
        {
            string s = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }
    }

    public static class TextEncodings
    {
        public static Base64UrlTextEncoder Base64Url { get; } = new Base64UrlTextEncoder();
    }
}

namespace Microsoft.Owin.Security.Jwt
{
    public class SymmetricKeyIssuerSecurityKeyProvider
    {
        public SymmetricKeyIssuerSecurityKeyProvider(string issuer, byte[] key)
        {
            Issuer = issuer;
            Key = key;
        }

        public string Issuer { get; }
        public byte[] Key { get; }
    }

    public class JwtBearerAuthenticationOptions
    {
        public AuthenticationMode AuthenticationMode { get; set; } = AuthenticationMode.Active;
        public IEnumerable<string> AllowedAudiences { get; set; } = new string[0];
        public IEnumerable<SymmetricKeyIssuerSecurityKeyProvider> IssuerSecurityKeyProviders { get; set; } = new SymmetricKeyIssuerSecurityKeyProvider[0];

        /// <summary>The token's user, or null when the token is not valid.</summary>
        internal ClaimsPrincipal Validate(string token)
        {
            try
            {
                string[] parts = token.Split('.');
                JObject header = JObject.Parse(Encoding.UTF8.GetString(TextEncodings.Base64Url.Decode(parts[0])));
                JObject payload = JObject.Parse(Encoding.UTF8.GetString(TextEncodings.Base64Url.Decode(parts[1])));
                byte[] signature = TextEncodings.Base64Url.Decode(parts[2]);
                var provider = IssuerSecurityKeyProviders.FirstOrDefault(p => p.Issuer == (string)payload["iss"]);
                // Only HS256 with a symmetric key is accepted here; Katana also validates other
                // algorithms and keys, such as X.509 certificates.
                if (parts.Length != 3 || (string)header["alg"] != "HS256" || provider == null)
                {
                    return null;
                }
                using (HMACSHA256 hmac = new HMACSHA256(provider.Key))
                {
                    if (!hmac.ComputeHash(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1])).SequenceEqual(signature))
                    {
                        return null;
                    }
                }
                JToken aud = payload["aud"];
                var audiences = aud == null ? new string[0] : aud.Type == JTokenType.Array ? aud.Values<string>() : new[] { (string)aud };
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // Katana allows five minutes of clock skew.
                if (!audiences.Intersect(AllowedAudiences).Any() || (payload["exp"] != null && (long)payload["exp"] + 300 < now)
                    || (payload["nbf"] != null && (long)payload["nbf"] - 300 > now))
                {
                    return null;
                }
                // Claim types keep the payload's own names here, while Katana's token handler by
                // default maps short names such as unique_name to ClaimTypes URIs.
                var claims = payload.Properties().SelectMany(p => p.Value.Type == JTokenType.Array
                    ? p.Value.Select(v => new Claim(p.Name, v.ToString()))
                    : new[] { new Claim(p.Name, p.Value.ToString()) });
                return new ClaimsPrincipal(new ClaimsIdentity(claims, "JWT", "unique_name", "role"));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace Owin
{
    public static class JwtBearerAuthenticationExtensions
    {
        public static IAppBuilder UseJwtBearerAuthentication(this IAppBuilder app, JwtBearerAuthenticationOptions options)
        {
            return app.Use((context, next) =>
            {
                string authorization = context.Request.Headers["Authorization"];
                if (options.AuthenticationMode == AuthenticationMode.Active && authorization != null
                    && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                {
                    context.User = options.Validate(authorization.Substring(7).Trim()) ?? context.User;
                }
                return next();
            });
        }
    }
}

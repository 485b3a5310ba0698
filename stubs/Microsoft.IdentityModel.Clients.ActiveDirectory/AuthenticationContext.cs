// Sign-in stand-in for ADAL 2.x (Microsoft.IdentityModel.Clients.ActiveDirectory): the
// synchronous AcquireToken calls AuthenticationHelper makes. No sign-in service is reached and
// no password is checked: the account given (typed into a small prompt for the interactive call)
// gets an unsigned JWT carrying the upn, tid and name claims, valid for one hour, and a refresh
// token that yields a new one for the same account. The Graph stand-in server (stubs/GraphStandIn)
// reads the account from that token.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
    public enum PromptBehavior { Auto, Always, Never, RefreshSession }

    public class TokenCache { }

    public class UserCredential
    {
        public UserCredential(string userName, string password)
        {
            UserName = userName;
        }

        public string UserName { get; }
    }

    public class AuthenticationResult
    {
        public string AccessToken { get; internal set; }
        public string RefreshToken { get; internal set; }
        public DateTimeOffset ExpiresOn { get; internal set; }
    }

    public class AdalException : Exception
    {
        public AdalException(string message) : base(message) { }
    }

    public class AuthenticationContext
    {
        public AuthenticationContext(string authority, bool validateAuthority) : this(authority, validateAuthority, null) { }

        public AuthenticationContext(string authority, bool validateAuthority, TokenCache tokenCache)
        {
        }

        public AuthenticationResult AcquireToken(string resource, string clientId, Uri redirectUri, PromptBehavior promptBehavior)
        {
            return Issue(resource, AskAccount());
        }

        public AuthenticationResult AcquireToken(string resource, string clientId, UserCredential userCredential)
        {
            return Issue(resource, userCredential.UserName);
        }

        public AuthenticationResult AcquireTokenByRefreshToken(string refreshToken, string clientId, string resource)
        {
            string account;
            try
            {
                account = Encoding.UTF8.GetString(Convert.FromBase64String(refreshToken.Substring(3)));
            }
            catch (Exception)
            {
                throw new AdalException("invalid_grant: the refresh token is not valid");
            }
            return Issue(resource, account);
        }

        private static AuthenticationResult Issue(string resource, string account)
        {
            if (string.IsNullOrWhiteSpace(account) || !account.Contains("@"))
                throw new AdalException("authentication_canceled: no account was given");
            account = account.Trim();
            string domain = account.Substring(account.IndexOf('@') + 1);
            string tenantId;
            using (var md5 = MD5.Create())
                tenantId = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(domain.ToLowerInvariant()))).ToString();
            DateTimeOffset expiresOn = DateTimeOffset.UtcNow.AddHours(1);
            string payload = "{\"aud\":\"" + resource + "\",\"upn\":\"" + account + "\",\"unique_name\":\"" + account + "\",\"name\":\"" + account.Substring(0, account.IndexOf('@'))
                + "\",\"tid\":\"" + tenantId + "\",\"exp\":" + expiresOn.ToUnixTimeSeconds() + "}";
            return new AuthenticationResult
            {
                AccessToken = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(payload) + ".",
                RefreshToken = "rt." + Convert.ToBase64String(Encoding.UTF8.GetBytes(account)),
                ExpiresOn = expiresOn
            };
        }

        private static string Base64Url(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>The interactive sign-in: a prompt for the account, in place of the web sign-in page.</summary>
        private static string AskAccount()
        {
            using (var form = new Form { Text = "Sign in", Width = 360, Height = 130, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen })
            {
                var account = new TextBox { Left = 10, Top = 10, Width = 320 };
                var ok = new Button { Text = "Sign in", Left = 250, Top = 45, DialogResult = DialogResult.OK };
                form.Controls.Add(account);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                return form.ShowDialog() == DialogResult.OK ? account.Text : null;
            }
        }
    }
}

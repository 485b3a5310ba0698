/*
 * Acquires Azure AD access tokens for Microsoft Graph through ADAL in one of three ways: an
 * interactive sign-in, a username and password, or a refresh token. The first two turn the result
 * into an O365AuthInfo by reading claims from the access token. AcquireTokenAsyncForUser keeps the
 * interactive token in the static TokenForUser field, so the prompt is shown only while that field
 * is null. GetLoginInfo needs a upn claim and throws when it is missing.
 */
using log4net;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.IdentityModel.Tokens;
using PlannerAddIn.BE;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;


namespace PlannerLib.Consent
{
    public class AuthenticationHelper
    {
        /// <summary>
        /// The logger is named after the declaring type, which is found through reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This cache is shared by the whole process; setting it back to null makes the next
        /// AcquireTokenAsyncForUser call prompt again.
        /// </summary>
        public static String TokenForUser = null;
        public static String RefreshTokenForUser = null;
        public static String TenantID = null;

        /// <summary>
        /// No await is used, so the interactive sign-in blocks the caller before the task is
        /// returned.
        /// </summary>
        public static async Task<string> AcquireTokenAsyncForUser()
        {

            if (AuthenticationHelper.TokenForUser == null)
            {

                //Acquire the access token from Azure AD.
                AuthenticationHelper.TokenForUser = AuthenticationHelper.GetTokenForUser().AccessToken;
            }
            return AuthenticationHelper.TokenForUser;
        }

        //Get an access token for the current user
        public static O365AuthInfo GetTokenForUser()
        {

            // A new empty cache means no earlier token is reused; together with
            // PromptBehavior.Always, the sign-in dialog shows on every call.
            TokenCache TC = new TokenCache();

            string clientID = PM_AdvancedSettings.UserAuthClientId.ToString();
            Uri redirectUri = new Uri(PM_AdvancedSettings.UserAuthRedirectUrl.ToString());
            // The "common" authority accepts accounts from any tenant, and false turns off
            // authority validation.
            AuthenticationContext authContext = new AuthenticationContext("https://login.microsoftonline.com/common", false, TC);
            AuthenticationResult authResult = authContext.AcquireToken("https://graph.microsoft.com", clientID, redirectUri, PromptBehavior.Always);

            return GetLoginInfo(authResult);
        }

        public static O365AuthInfo GetTokenForUser(string user, string pwd)
        {

            // This uses the non-interactive username and password flow against the same common
            // authority.
            UserCredential uc = new UserCredential(user, pwd);

            AuthenticationContext authContext = new AuthenticationContext("https://login.microsoftonline.com/common", false);
            AuthenticationResult authResult = authContext.AcquireToken("https://graph.microsoft.com", PM_AdvancedSettings.UserAuthClientId, uc);

            return GetLoginInfo(authResult);
        }

        /// <summary>
        /// Returns the raw AuthenticationResult rather than an O365AuthInfo, so GetLoginInfo is not
        /// applied to it; failures are logged and rethrown.
        /// </summary>
        public static AuthenticationResult GetNewTokenForUser(string refreshToken)
        {
            AuthenticationResult ret = null;
            try
            {

                TokenCache TC = new TokenCache();

                AuthenticationContext authContext = new AuthenticationContext("https://login.microsoftonline.com/common", false, TC);
                
                ret = authContext.AcquireTokenByRefreshToken(refreshToken, PM_AdvancedSettings.UserAuthClientId, "https://graph.microsoft.com");

                // Turning a null result into an exception means callers get either a result or an
                // exception.
                if (ret == null)
                {
                    throw new Exception("GetNewTokenForUser: AuthenticationResult == null");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex); throw ex;
            }

            return ret;
        }

        private static O365AuthInfo GetLoginInfo(AuthenticationResult userAuthnResult)
        {

            O365AuthInfo loginInfo = new O365AuthInfo();

            // ReadToken only parses the token and does not check its signature; the claims are
            // read as they stand.
            var jwt = new JwtSecurityTokenHandler().ReadToken(userAuthnResult.AccessToken) as JwtSecurityToken;

            loginInfo.Office365Account = jwt.Claims.FirstOrDefault(c => c.Type == "upn")?.Value;
            if (string.IsNullOrEmpty(loginInfo.Office365Account))
            {
                throw new Exception("User Identification claim missing");
            }
            // OrganizationName is derived from the upn by GetDomainNameFromUserName.
            loginInfo.OrganizationName = PlannerAddIn.BE.Common.GetDomainNameFromUserName(loginInfo.Office365Account);

            // The tid claim holds the tenant id, and it is stored as TenantName; this is null when
            // the claim is absent.
            loginInfo.TenantName = jwt.Claims.FirstOrDefault(c => c.Type == "tid")?.Value;
            loginInfo.AccessToken = userAuthnResult.AccessToken;
            loginInfo.RefreshToken = userAuthnResult.RefreshToken;
            // ValidTo comes from the token's exp claim, in UTC.
            loginInfo.ValidTo = jwt.ValidTo;
            
            // might not always be present, i.e. for B2B users
            try
            {
                loginInfo.DisplayName = jwt.Claims.FirstOrDefault(c => c.Type == "name")?.Value;
            }
            catch
            {
                loginInfo.DisplayName = loginInfo.Office365Account;
            }

            return loginInfo;
        }
    }
}

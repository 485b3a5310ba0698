/*
 * Adds a bearer Authorization header to each Microsoft Graph request, reading
 * GraphApi.LoginInfo.AccessToken at the moment the request is sent.
 */
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Graph;

namespace PlannerLib.Consent
{
    public class AzureAuthenticationProvider : IAuthenticationProvider

    {
        public async Task AuthenticateRequestAsync(HttpRequestMessage request)

        {
            request.Headers.Add("Authorization", "Bearer " + GraphApi.LoginInfo.AccessToken);
        }
    }
}

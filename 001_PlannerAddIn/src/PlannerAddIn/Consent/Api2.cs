using Newtonsoft.Json;
using log4net;
using System.Reflection;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text;

namespace PlannerAddIn.Consent
{
    public class Api2
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal static async Task<T> GetAsync<T>(string url, WebSetting webLoginInfo, bool isCollection = false)
        {
            string ss = await Task.Run(() => SendAsync(url, webLoginInfo, new HttpRequestMessage(HttpMethod.Get, url)));

            try
            {
                // Members with no matching property on T and null values in the reply are ignored
                // rather than failing the conversion.
                dynamic o = JsonConvert.DeserializeObject(ss, new JsonSerializerSettings() { MissingMemberHandling = MissingMemberHandling.Ignore, NullValueHandling = NullValueHandling.Ignore });
                // With isCollection the reply's "Value" member is converted to T; otherwise the
                // whole reply is. If "Value" is absent the conversion throws and lands in the
                // catch below.
                return isCollection ? o.Value.ToObject<T>() : o.ToObject<T>();
            }
            catch (Exception ex)
            {
                // The raw body is logged before rethrowing so the reply that failed to convert can
                // be seen.
                Log.Error("API Error: " + ss);
                throw ex;
            }
        }

        internal static T Get<T>(string url, WebSetting webLoginInfo, bool isCollection = false)
        {
            string ss = Task.Run(() => SendAsync(url, webLoginInfo, new HttpRequestMessage(HttpMethod.Get, url))).Result;

            try
            {
                dynamic o = JsonConvert.DeserializeObject(ss, new JsonSerializerSettings() { MissingMemberHandling = MissingMemberHandling.Ignore, NullValueHandling = NullValueHandling.Ignore });
                return isCollection ? o.Value.ToObject<T>() : o.ToObject<T>();
            }
            catch (Exception ex)
            {
                Log.Error("API Error: " + ss);
                throw ex;
            }
        }

    
        /// <summary>
        /// Returns the raw reply body without converting it.
        /// </summary>
        internal static async Task<string> GetAsync(string url, WebSetting webLoginInfo)
        {
            return await Task.Run(() => SendAsync(url, webLoginInfo, new HttpRequestMessage(HttpMethod.Get, url)));
        }

      
        internal static async Task<string> PutAsync(string url, WebSetting webLoginInfo, string data)
        {
            var message = new HttpRequestMessage(HttpMethod.Put, url)
            {
                Content = new StringContent(data, Encoding.UTF8, "application/json")
            };

            return await Task.Run(() => SendAsync(url, webLoginInfo, message));
        }

        private static async Task<string> SendAsync(string url, WebSetting webLoginInfo, HttpRequestMessage message)
        {
            var cookies = new CookieContainer();
            // Each call builds a fresh container from the session's cookies, so cookies set by one
            // reply are not carried into later calls.
            cookies.Add(webLoginInfo.CookieCollection);

            var handler = new HttpClientHandler { CookieContainer = cookies };
            var request = new HttpClient(handler);
            // Every request carries the anti-forgery token as a header; a message is sent once and
            // should not be passed in again.
            message.Headers.Add("RequestVerificationToken", webLoginInfo.RequestVerificationToken);
            var response = request.SendAsync(message).Result;

            if (response.IsSuccessStatusCode)
            {
                return await Task.Run(() => response.Content.ReadAsStringAsync());
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // A 401 reply is thrown as UnauthorizedAccessException without logging.
                throw new UnauthorizedAccessException();
            }
            Log.Error("response.ReasonPhrase " + response.ReasonPhrase);
            Log.Error("url " + url);
            Log.Error(response.Content.ReadAsStringAsync().Result);
            // Other failures carry status and reason, e.g. a 404 gives "NotFound Not Found".
            throw new Exception(response.StatusCode.ToString() + " " + response.ReasonPhrase);

        }
        /// <summary>
        /// Sends a POST with a JSON body, using the same cookie, token and error handling as
        /// SendAsync.
        /// </summary>
        internal static async Task<string> PosAsync(string url, WebSetting webLoginInfo, string data)
        {

            var message = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(data, Encoding.UTF8, "application/json")
            };
            var cookies = new CookieContainer();
            cookies.Add(webLoginInfo.CookieCollection);
            var handler = new HttpClientHandler { CookieContainer = cookies };
            var request = new HttpClient(handler);
            message.Headers.Add("RequestVerificationToken", webLoginInfo.RequestVerificationToken);
            var response = request.SendAsync(message).Result;

            if (response.IsSuccessStatusCode)
            {
                return await Task.Run(() => response.Content.ReadAsStringAsync());
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedAccessException();
            }
            Log.Error("response.ReasonPhrase " + response.ReasonPhrase);
            Log.Error("url " + url);
            Log.Error(response.Content.ReadAsStringAsync().Result);
            throw new Exception(response.StatusCode.ToString() + " " + response.ReasonPhrase);

        }

    }

}

using GingerEx.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlannerLib.Consent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace GingerExLib.GExManagement
{
    /// <summary>Files into the signed-in user's OneDrive, through GraphApi.</summary>
    public static class OneDriveManager
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Uploads the file, under its own name, into the folder storageLocation of the drive whose web
        /// address is oneDriveUrl (PlannerLib.Consent.GraphApi.GetCurrentUserOneDriveUrl): the folder's web address as the
        /// OneDrive browser gives it, or its path in the drive. A file of that name is replaced (a new
        /// version). The upload carries the signed-in account's token, which stands for the account
        /// and password the task keeps (userName, password).
        /// </summary>
        public static void UploadFileIntoOneDrive(string oneDriveUrl, string storageLocation, string userName, string password, string filePath)
        {
            string folder = GetFolderPath(oneDriveUrl, storageLocation);
            using (Stream content = File.OpenRead(filePath))
            {
                PlannerLib.Consent.GraphApi.UploadFile(PlannerLib.Consent.GraphApi.BaseAddress + "me/drive/root", content, (folder.Length > 0 ? folder + "/" : string.Empty) + Path.GetFileName(filePath)).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Uploads the file into the root of the user's OneDrive (oneDriveUrl) and shares it: with
        /// the people (mail addresses) when there are any, giving the file's address, else by a
        /// view link for anyone, giving the link. The signed-in account's token stands for the
        /// account and password.
        /// </summary>
        public static string UploadAndShareOneDriveFile(string oneDriveUrl, string userName, string password, string filePath, List<string> people)
        {
            UploadFileIntoOneDrive(oneDriveUrl, string.Empty, userName, password, filePath);
            string item = "me/drive/root:/" + Uri.EscapeDataString(Path.GetFileName(filePath)) + ":/";
            if (people != null && people.Count > 0)
            {
                Send(PlannerLib.Consent.GraphApi.LoginInfo.AccessToken, HttpMethod.Post, item + "invite", new JObject
                {
                    ["recipients"] = new JArray(people.Select(p => new JObject { ["email"] = p })),
                    ["roles"] = new JArray("read"),
                    ["requireSignIn"] = true,
                    ["sendInvitation"] = true
                });
                return (string)Send(PlannerLib.Consent.GraphApi.LoginInfo.AccessToken, HttpMethod.Get, item.TrimEnd(':', '/'), null)["webUrl"];
            }
            return (string)Send(PlannerLib.Consent.GraphApi.LoginInfo.AccessToken, HttpMethod.Post, item + "createLink", new JObject { ["type"] = "view", ["scope"] = "anonymous" })["link"]["webUrl"];
        }

        /// <summary>A folder's path in the drive: given as its web address in the drive or as the path itself.</summary>
        private static string GetFolderPath(string oneDriveUrl, string storageLocation)
        {
            string folder = storageLocation.StartsWith(oneDriveUrl, StringComparison.OrdinalIgnoreCase) ? storageLocation.Substring(oneDriveUrl.Length) : storageLocation;
            return Uri.UnescapeDataString(folder).Trim('/');
        }

        private static JObject Send(string token, HttpMethod method, string path, JObject body)
        {
            using (HttpRequestMessage request = new HttpRequestMessage(method, PlannerLib.Consent.GraphApi.BaseAddress + path))
            {
                request.Headers.Add("Authorization", "Bearer " + token);
                if (body != null)
                {
                    request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
                }
                using (HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult())
                {
                    string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception(path + ": " + (int)response.StatusCode + " " + text);
                    }
                    return string.IsNullOrEmpty(text) ? new JObject() : JObject.Parse(text);
                }
            }
        }
    }

    /// <summary>A file shared from the Share window, kept in ShareLinks.json in the storage folder.</summary>
    public class ShareLinkInfo
    {
        private const string StoreFileName = "ShareLinks.json";

        public DateTime SharedTime { get; set; }
        public string FileName { get; set; }
        public string ShareLink { get; set; }

        public static List<ShareLinkInfo> Load()
        {
            return JsonStore.Load<ShareLinkInfo>(StoreFileName);
        }

        public static void AddLinkInfo(ShareLinkInfo linkInfo)
        {
            JsonStore.AddOrReplace(StoreFileName, linkInfo, l => false);
        }
    }
}

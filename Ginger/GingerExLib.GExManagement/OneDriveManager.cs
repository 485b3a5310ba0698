using PlannerLib.Consent;
using System;
using System.IO;

namespace GingerExLib.GExManagement
{
    /// <summary>Files into the signed-in user's OneDrive, through GraphApi.</summary>
    public static class OneDriveManager
    {
        /// <summary>
        /// Uploads the file, under its own name, into the folder storageLocation of the drive whose web
        /// address is oneDriveUrl (GraphApi.GetCurrentUserOneDriveUrl): the folder's web address as the
        /// OneDrive browser gives it, or its path in the drive. A file of that name is replaced (a new
        /// version). The upload carries the signed-in account's token, which stands for the account
        /// and password the task keeps (userName, password).
        /// </summary>
        public static void UploadFileIntoOneDrive(string oneDriveUrl, string storageLocation, string userName, string password, string filePath)
        {
            string folder = storageLocation.StartsWith(oneDriveUrl, StringComparison.OrdinalIgnoreCase) ? storageLocation.Substring(oneDriveUrl.Length) : storageLocation;
            folder = Uri.UnescapeDataString(folder).Trim('/');
            using (Stream content = File.OpenRead(filePath))
            {
                PlannerLib.Consent.GraphApi.UploadFile(PlannerLib.Consent.GraphApi.BaseAddress + "me/drive/root", content, (folder.Length > 0 ? folder + "/" : string.Empty) + Path.GetFileName(filePath)).GetAwaiter().GetResult();
            }
        }
    }
}

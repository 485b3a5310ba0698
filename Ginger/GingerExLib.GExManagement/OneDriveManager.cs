using System;

namespace GingerExLib.GExManagement
{
    /// <summary>Uploads files to OneDrive. Written with the maintenance tasks.</summary>
    public static class OneDriveManager
    {
        public static void UploadFileIntoOneDrive(string oneDriveUrl, string storageLocation, string userName, string password, string filePath) => throw new NotImplementedException();
    }
}

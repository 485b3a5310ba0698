/*
 * Holds one file row's name, path and size as plain strings without change notification.
 */
namespace ValtaDex.UtilityUI.ActionUI.O365Video
{
    public class DataGridItems
    {
        public string FileName { get; set; }

        public string FilePath { get; set; }

        public string FileSize { get; set; }
    }
}

using System.DirectoryServices;

namespace GingerEx.Settings
{
    /// <summary>Binds to the directory objects the object picker gives, as the scope's account.</summary>
    public static class ScopeDetailADBinder
    {
        public static DirectoryEntry GetDirectoryEntryFromADsPath(string adsPath, string userName, string password)
        {
            return new DirectoryEntry(adsPath, userName, password, AuthenticationTypes.Secure);
        }
    }

    /// <summary>The attribute an input macro asks for to get an object's distinguished name.</summary>
    public static class AuthenticationConstant
    {
        public const string DisplayName = "DisplayName";
    }
}

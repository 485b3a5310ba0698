using System.Collections.Generic;

namespace GingerEx.Utilities
{
    /// <summary>The app's texts by kind and key (the configuration texts: the report pages' Home tab).</summary>
    public static class GingerException
    {
        public enum Code
        {
            Config
        }

        private static readonly Dictionary<Configs, string> ConfigTexts = new Dictionary<Configs, string>
        {
            { Configs.O365HomePage, "Home" }
        };

        public static string Get(Code code, Configs key)
        {
            return ConfigTexts[key];
        }
    }

    public enum Configs
    {
        O365HomePage
    }
}

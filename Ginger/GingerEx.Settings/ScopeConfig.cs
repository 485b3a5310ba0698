using GingerEx.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerEx.Settings
{
    /// <summary>
    /// A configured organisation that data is read from: an Office 365 tenant, an on-premises
    /// Exchange, a Hybrid of both, an on-premises SharePoint farm or an AD domain. The scopes are
    /// kept as ScopeConfig.json in the storage folder, one per organisation name (any case). The
    /// fields that the sign-in checks rewrite (passed by ref) are fields.
    /// </summary>
    public class ScopeConfig
    {
        private const string FileName = "ScopeConfig.json";

        public string OrganizationName;
        public string GlobalCatalogServer;
        public string DCName;
        public string UserName;

        public ScopeConfig()
        {
        }

        /// <summary>A copy whose changes leave the given scope as it is.</summary>
        public ScopeConfig(ScopeConfig scope)
        {
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(scope), this);
        }

        public string Password { get; set; }
        /// <summary>A new scope is an on-premises Exchange one (the Exchange window sets no kind).</summary>
        public ScopeType ScopeType { get; set; } = ScopeType.OnpremiseExchange;
        public string ExchangeServer { get; set; }
        public List<string> TransportServers { get; set; } = new List<string>();
        public List<string> ClientAccessServers { get; set; } = new List<string>();
        public bool IsBasicAuthentication { get; set; }
        public bool IsUseProxy { get; set; }
        public string Office365Account { get; set; }
        public string Office365Password { get; set; }
        public string SharePointServer { get; set; }
        public SharePointDBDetail SharePointDBConfig { get; set; }

        public static List<ScopeConfig> Load()
        {
            lock (typeof(ScopeConfig))
            {
                return JsonStore.Load<ScopeConfig>(FileName);
            }
        }

        /// <summary>The scope of this organisation, or null.</summary>
        public static ScopeConfig GetExchConfigDetail(string organizationName)
        {
            return Load().FirstOrDefault(s => IsScope(s, organizationName));
        }

        /// <summary>Adds the scope, or replaces the stored one of the same organisation.</summary>
        public static void Save(ScopeConfig scope)
        {
            JsonStore.AddOrReplace(FileName, scope, s => IsScope(s, scope.OrganizationName));
        }

        public static void Remove(string organizationName)
        {
            JsonStore.Remove<ScopeConfig>(FileName, s => IsScope(s, organizationName));
        }

        private static bool IsScope(ScopeConfig scope, string organizationName)
        {
            return string.Equals(scope.OrganizationName, organizationName, StringComparison.OrdinalIgnoreCase);
        }
    }
}

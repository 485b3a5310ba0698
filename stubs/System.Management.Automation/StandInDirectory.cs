// Stand-in for the organisation that the PowerShell modules reach (see PowerShell.cs): Office 365
// and Active Directory users with their licences and mailboxes, groups, the tenant's licence SKUs
// and the on-premises servers (domain controllers, Exchange and SharePoint servers), in memory for
// the process. A user is a property bag as its commands show it (UserPrincipalName, DisplayName,
// Department, Licenses, RecipientTypeDetails for a mailbox, Domain for its AD domain ...).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace System.Management.Automation
{
    public sealed class StandInDirectory
    {
        private static StandInDirectory current;

        internal List<Dictionary<string, object>> Users { get; } = new List<Dictionary<string, object>>();
        internal List<Dictionary<string, object>> Groups { get; } = new List<Dictionary<string, object>>();
        internal List<Dictionary<string, object>> Skus { get; } = new List<Dictionary<string, object>>();
        internal List<Server> Servers { get; } = new List<Server>();

        /// <summary>
        /// The organisation of the process, read on first use from the file named by appSettings
        /// "PowerShellStandInData" (relative to the program's folder), else PowerShellStandIn.json
        /// beside the program; empty when there is none.
        /// </summary>
        internal static StandInDirectory Current
        {
            get
            {
                if (current == null)
                {
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["PowerShellStandInData"] ?? "PowerShellStandIn.json");
                    Load(File.Exists(path) ? path : null);
                }
                return current;
            }
        }

        /// <summary>Replaces the organisation with the one in the file (null: an empty one).</summary>
        public static void Load(string path)
        {
            var directory = new StandInDirectory();
            if (path != null)
            {
                JObject data = JObject.Parse(File.ReadAllText(path));
                directory.Users.AddRange(Bags(data["Users"]));
                directory.Groups.AddRange(Bags(data["Groups"]));
                directory.Skus.AddRange(Bags(data["Skus"]));
                directory.Servers.AddRange(data["Servers"]?.ToObject<List<Server>>() ?? new List<Server>());
            }
            current = directory;
        }

        private static IEnumerable<Dictionary<string, object>> Bags(JToken items)
        {
            foreach (JObject item in (items as JArray ?? new JArray()).OfType<JObject>())
            {
                var bag = NewBag();
                foreach (JProperty property in item.Properties())
                    bag[property.Name] = property.Value is JArray array ? (object)array.Select(v => v.ToString()).ToList() : ((JValue)property.Value).Value;
                yield return bag;
            }
        }

        internal static Dictionary<string, object> NewBag() => new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A stable id for an object of the organisation, from its key.</summary>
        internal static Guid IdOf(string key)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes((key ?? string.Empty).ToLowerInvariant())));
        }

        internal static string Domain(string address) => address != null && address.Contains("@") ? address.Substring(address.LastIndexOf('@') + 1) : null;

        internal static string Get(Dictionary<string, object> bag, string name) => bag.TryGetValue(name, out object value) && value != null ? value.ToString() : null;

        internal static List<string> GetList(Dictionary<string, object> bag, string name)
        {
            if (!bag.TryGetValue(name, out object value) || value == null)
                return new List<string>();
            return value is IEnumerable<object> list ? list.Select(v => v.ToString()).ToList() : value.ToString().Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
        }

        internal Dictionary<string, object> FindUser(string identity)
        {
            return Users.FirstOrDefault(u => new[] { "UserPrincipalName", "Alias", "DisplayName", "PrimarySmtpAddress", "SamAccountName" }.Any(p => string.Equals(Get(u, p), identity, StringComparison.OrdinalIgnoreCase))
                || string.Equals(IdOf(Get(u, "UserPrincipalName")).ToString(), identity, StringComparison.OrdinalIgnoreCase));
        }

        internal Server FindServer(string name)
        {
            return Servers.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(s.Fqdn, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Checks an account's password. "DOMAIN\name" and a bare name are accounts of the given
        /// AD domain; no account at all is the program's own Windows account (on premises only).
        /// An account without a password, or not seen before, takes the one it signs in with.
        /// </summary>
        internal bool SignIn(string userName, string password, string domain)
        {
            if (string.IsNullOrEmpty(userName))
            {
                if (domain == null)
                    return false;
                userName = Environment.UserName;
                password = null;
            }
            else if (string.IsNullOrEmpty(password))
            {
                return false;
            }
            if (userName.Contains("\\"))
                userName = userName.Substring(userName.IndexOf('\\') + 1);
            if (!userName.Contains("@"))
            {
                if (domain == null)
                    return false;
                userName += "@" + domain;
            }
            lock (this)
            {
                Dictionary<string, object> user = FindUser(userName);
                if (user == null)
                {
                    user = NewBag();
                    user["UserPrincipalName"] = userName;
                    user["DisplayName"] = userName.Substring(0, userName.IndexOf('@'));
                    Users.Add(user);
                }
                if (password == null)
                    return true;
                if (Get(user, "Password") == null)
                    user["Password"] = password;
                return Get(user, "Password") == password;
            }
        }

        public sealed class Server
        {
            public string Name { get; set; }
            public string Fqdn { get; set; }
            /// <summary>The AD domain the server belongs to.</summary>
            public string Domain { get; set; }
            /// <summary>DomainController, GlobalCatalog, Exchange, SharePoint.</summary>
            public List<string> Roles { get; set; } = new List<string>();
            /// <summary>A SharePoint server's content database connection string.</summary>
            public string ContentDatabase { get; set; }
            /// <summary>The build of a SharePoint server's farm.</summary>
            public string BuildVersion { get; set; }

            internal bool HasRole(string role) => Roles.Contains(role, StringComparer.OrdinalIgnoreCase);
        }
    }
}

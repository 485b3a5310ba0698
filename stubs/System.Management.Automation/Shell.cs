// Stand-in for PowerShell's parser and the modules' cmdlets (see PowerShell.cs): a script is read
// one statement a line (or between ';'), commands joined by '|', arguments as -Name value, quoted
// strings, comma lists, $true/$false/$null and { $_.Property -eq 'value' } filters; a parameter not
// given takes its value from $PSDefaultParameterValues (Set-Variable). Each cmdlet reads or changes
// StandInDirectory.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Text.RegularExpressions;
using Bag = System.Collections.Generic.Dictionary<string, object>;

namespace System.Management.Automation
{
    internal static class Shell
    {
        private static readonly string[] AvailableModules = { "MSOnline", "AzureAD", "ExchangeOnlineManagement", "ActiveDirectory" };

        /// <summary>
        /// Every cmdlet here reads or changes only the in-memory StandInDirectory or the runspace's
        /// own fields, and none reaches a real tenant, directory or server. Get-Module gives every
        /// module the fixed version 1.0.0. Set-ExecutionPolicy keeps any text in this runspace
        /// alone, and Get-ExecutionPolicy -List shows it as the Process scope. The real cmdlet
        /// accepts only ExecutionPolicy values and sets the LocalMachine scope by default.
        /// </summary>
        private static readonly Dictionary<string, Func<Call, IEnumerable<object>>> Cmdlets = new Dictionary<string, Func<Call, IEnumerable<object>>>(StringComparer.OrdinalIgnoreCase)
        {
            ["Set-ExecutionPolicy"] = c => { c.Runspace.ExecutionPolicy = c.Text("ExecutionPolicy", 0) ?? throw new ParameterBindingException("Missing an argument for parameter 'ExecutionPolicy'."); return None; },
            ["Get-ExecutionPolicy"] = c => c.Has("List")
                ? new[] { "MachinePolicy", "UserPolicy", "Process", "CurrentUser", "LocalMachine" }.Select(s => Make("Scope", s, "ExecutionPolicy", s == "Process" ? c.Runspace.ExecutionPolicy : "Undefined"))
                : new object[] { c.Runspace.ExecutionPolicy },
            ["Set-Variable"] = c => { c.Runspace.Variables[c.Text("Name", 0)] = c.Value("Value", 1); return None; },
            ["Get-Module"] = c => (c.Has("ListAvailable") ? AvailableModules : c.Runspace.Modules.ToArray())
                .Where(m => c.Text("Name", 0) == null || m.Equals(c.Text("Name", 0), StringComparison.OrdinalIgnoreCase))
                .Select(m => Make("Name", m, "Version", "1.0.0", "ModuleType", "Script")),
            ["Import-Module"] = c =>
            {
                string name = c.Text("Name", 0);
                // Only the four names in AvailableModules load, whatever is installed on the
                // machine. The real Import-Module searches PSModulePath and also accepts a
                // module's path.
                if (!AvailableModules.Contains(name, StringComparer.OrdinalIgnoreCase))
                    throw new RuntimeException("The specified module '" + name + "' was not loaded because no valid module file was found in any module directory.");
                c.Runspace.Modules.Add(name);
                return None;
            },
            ["Add-PSSnapin"] = c =>
            {
                // The snap-in loads only in a remote runspace to a server with the SharePoint
                // role, and it then loads under any name. The real Add-PSSnapin loads a snap-in
                // registered on the computer it runs on.
                if (c.Runspace.Server == null || !c.Runspace.Server.HasRole("SharePoint"))
                    throw new RuntimeException("The Windows PowerShell snap-in '" + c.Text("Name", 0) + "' is not installed on this computer.");
                c.Runspace.Modules.Add(c.Text("Name", 0));
                return None;
            },
            ["Connect-MsolService"] = c => Connect(c, "MSOnline"),
            ["Connect-AzureAD"] = c => Connect(c, "AzureAD"),
            ["Connect-ExchangeOnline"] = c => Connect(c, "ExchangeOnline"),
            ["Get-MsolUser"] = c => c.Pick(c.TenantUsers(c.Tenant("MSOnline")), "UserPrincipalName", UserView),
            ["Get-AzureADUser"] = c => c.Pick(c.TenantUsers(c.Tenant("AzureAD")), "ObjectId", UserView),
            ["Get-MsolAccountSku"] = c => c.Directory.Skus.Select(s => SkuView(c, s)),
            ["Get-OrganizationConfig"] = c => new[] { Make("Name", c.ExchangeDomain(), "DisplayName", c.ExchangeDomain()) },
            ["Get-Mailbox"] = c => c.Pick(c.ExchangeUsers().Where(u => StandInDirectory.Get(u, "RecipientTypeDetails") != null), "Identity", MailboxView)
                .Where(u => c.Text("RecipientTypeDetails") == null || c.List("RecipientTypeDetails").Contains(StandInDirectory.Get(u, "RecipientTypeDetails"), StringComparer.OrdinalIgnoreCase)),
            ["Get-DistributionGroup"] = c => c.Pick(c.Directory.Groups.Where(g => c.InTenant(g, c.ExchangeDomain())), "Identity", GroupView),
            ["Get-DistributionGroupMember"] = c =>
            {
                Bag group = c.Pick(c.Directory.Groups.Where(g => c.InTenant(g, c.ExchangeDomain())), "Identity").FirstOrDefault();
                return group == null ? None : StandInDirectory.GetList(group, "Members").Select(c.Directory.FindUser).Where(u => u != null).Select(MailboxView);
            },
            ["Get-ADDomain"] = c =>
            {
                StandInDirectory.Server server = c.DomainController();
                StandInDirectory.Server pdc = c.Directory.Servers.First(s => s.HasRole("DomainController") && s.Domain.Equals(server.Domain, StringComparison.OrdinalIgnoreCase));
                // Name and NetBIOSName come from the first DNS label, so corp.example gives Name
                // corp, NetBIOSName CORP and DistinguishedName DC=corp,DC=example. PDCEmulator is
                // the first domain controller of that domain in the server list. The real cmdlet
                // reads all of these from the domain, where the NetBIOS name can differ.
                return new[] { Make("DNSRoot", server.Domain, "Name", server.Domain.Split('.')[0], "NetBIOSName", server.Domain.Split('.')[0].ToUpperInvariant(), "PDCEmulator", pdc.Fqdn ?? pdc.Name, "DistinguishedName", "DC=" + server.Domain.Replace(".", ",DC=")) };
            },
            ["Get-ADDomainController"] = c =>
            {
                StandInDirectory.Server server = c.DomainController();
                return new[] { Make("Name", server.Name, "HostName", server.Fqdn ?? server.Name, "Domain", server.Domain, "IsGlobalCatalog", server.HasRole("GlobalCatalog")) };
            },
            ["Get-ADObject"] = c =>
            {
                c.DomainController();
                // Only an LDAPFilter of the form (objectClass=name) is accepted, and only
                // msExchExchangeServer yields any objects. The real Get-ADObject takes any LDAP
                // filter, -Identity or -Filter, and searches the directory.
                Match filter = Regex.Match(c.Text("LDAPFilter") ?? string.Empty, @"^\(objectClass=(\w+)\)$", RegexOptions.IgnoreCase);
                if (!filter.Success)
                    throw new ParameterBindingException("Only (objectClass=...) filters are supported.");
                return filter.Groups[1].Value.Equals("msExchExchangeServer", StringComparison.OrdinalIgnoreCase)
                    ? c.Directory.Servers.Where(s => s.HasRole("Exchange")).Select(s => Make("Name", s.Name, "DNSHostName", s.Fqdn ?? s.Name, "ObjectClass", "msExchExchangeServer", "DistinguishedName", "CN=" + s.Name + ",CN=Servers,CN=Exchange Administrative Group"))
                    : None;
            },
            ["Get-SPFarm"] = c => new[] { Make("BuildVersion", c.SharePoint().BuildVersion) },
            ["Get-SPContentDatabase"] = c =>
            {
                StandInDirectory.Server server = c.SharePoint();
                return server.ContentDatabase == null ? None : new[] { Make("Name", Regex.Match(server.ContentDatabase, "(?i)Initial Catalog=([^;]*)").Groups[1].Value, "DatabaseConnectionString", server.ContentDatabase, "WebApplication", "SharePoint - 80") };
            },
            ["Select-Object"] = SelectObject,
            ["Where-Object"] = WhereObject,
            // The admin actions' commands: they change the organisation.
            ["Set-MsolUser"] = c => Change(c, c.MsolUser(), "UserPrincipalName"),
            ["Set-MsolUserPassword"] = c => Change(c, c.MsolUser(), "UserPrincipalName", "NewPassword", "Password"),
            ["Set-MsolUserPrincipalName"] = c => Change(c, c.MsolUser(), "UserPrincipalName", "NewUserPrincipalName", "UserPrincipalName"),
            ["Set-MsolUserLicense"] = c => SetLicenses(c, c.MsolUser()),
            ["New-MsolUser"] = c =>
            {
                string upn = c.Text("UserPrincipalName");
                if (!string.Equals(StandInDirectory.Domain(upn), c.Tenant("MSOnline"), StringComparison.OrdinalIgnoreCase))
                    throw new RuntimeException("The domain portion of the userPrincipalName property is invalid. You must use one of the verified domain names in your company.");
                if (c.Directory.FindUser(upn) != null)
                    throw new RuntimeException("A user with the UserPrincipalName " + upn + " already exists.");
                Bag user = Make("UserPrincipalName", upn);
                Change(c, user, "UserPrincipalName", "LicenseAssignment", "Licenses");
                c.Directory.Users.Add(user);
                return new[] { UserView(user) };
            },
            ["New-MsolLicenseOptions"] = c => new[] { Make("AccountSkuId", c.Text("AccountSkuId"), "DisabledPlans", c.List("DisabledPlans")) },
            ["Get-MsolUserRole"] = c => StandInDirectory.GetList(c.MsolUser() ?? StandInDirectory.NewBag(), "Roles").Select(r => Make("Name", r)),
            ["Add-MsolRoleMember"] = c => EditList(c.Target(c.TenantUsers(c.Tenant("MSOnline")), "RoleMemberEmailAddress"), "Roles", c.Text("RoleName"), true),
            ["Remove-MsolRoleMember"] = c => EditList(c.Target(c.TenantUsers(c.Tenant("MSOnline")), "RoleMemberEmailAddress"), "Roles", c.Text("RoleName"), false),
            ["Set-Mailbox"] = c => Change(c, c.Mailbox(), "Identity"),
            ["Set-MailboxAutoReplyConfiguration"] = c => Change(c, c.Mailbox(), "Identity"),
            ["Add-MailboxPermission"] = c => EditList(c.Mailbox(), c.Text("AccessRights"), c.Text("User"), true),
            ["Remove-MailboxPermission"] = c => EditList(c.Mailbox(), c.Text("AccessRights"), c.Text("User"), false),
            ["Add-RecipientPermission"] = c => EditList(c.Recipient(), c.Text("AccessRights"), c.Text("Trustee"), true),
            ["Remove-RecipientPermission"] = c => EditList(c.Recipient(), c.Text("AccessRights"), c.Text("Trustee"), false),
            ["Set-CASMailbox"] = c => Change(c, c.Mailbox(), "Identity"),
            ["Add-MailboxFolderPermission"] = c => EditList(c.Mailbox(), "CalendarPermissions", c.Text("User") + ":" + c.Text("AccessRights"), true),
            ["Remove-MailboxFolderPermission"] = c => EditList(c.Mailbox(), "CalendarPermissions", c.Text("User") + ":" + c.Text("AccessRights"), false),
            ["New-Mailbox"] = c =>
            {
                string address = c.Text("PrimarySmtpAddress") ?? c.Text("Name", 0) + "@" + c.ExchangeDomain();
                if (c.Directory.FindUser(address) != null)
                    throw new RuntimeException("The proxy address \"SMTP:" + address + "\" is already being used.");
                c.Directory.Users.Add(Make("UserPrincipalName", address, "DisplayName", c.Text("DisplayName") ?? c.Text("Name", 0), "RecipientTypeDetails", c.Has("Shared") ? "SharedMailbox" : "UserMailbox"));
                return None;
            },
            ["Set-DistributionGroup"] = c => Change(c, c.Group(), "Identity"),
            ["Add-DistributionGroupMember"] = c => EditList(c.Group(), "Members", Member(c), true),
            ["Remove-DistributionGroupMember"] = c => EditList(c.Group(), "Members", Member(c), false),
            ["Remove-DistributionGroup"] = c => { Bag group = c.Group(); if (group != null) c.Directory.Groups.Remove(group); return None; },
        };

        private static readonly object[] None = new object[0];

        internal static IEnumerable<object> Run(Runspace runspace, List<Command> pipeline, PSDataCollection<ErrorRecord> errors)
        {
            StandInDirectory directory = StandInDirectory.Current;
            lock (directory)
            {
                IEnumerable<object> output = None;
                foreach (Command command in pipeline)
                {
                    if (!Cmdlets.TryGetValue(command.CommandText, out Func<Call, IEnumerable<object>> cmdlet) || !IsLoaded(runspace, command.CommandText))
                        throw new CommandNotFoundException("The term '" + command.CommandText + "' is not recognized as the name of a cmdlet, function, script file, or operable program.");
                    // Each command runs to the end, and its whole output is listed before the next
                    // command starts. PowerShell instead streams each object down the pipeline as
                    // soon as it is written.
                    output = cmdlet(new Call(runspace, directory, command, output.ToList(), errors)).ToList();
                }
                return output;
            }
        }

        /// <summary>Exchange's cmdlets exist only in an Exchange session.</summary>
        private static bool IsLoaded(Runspace runspace, string command)
        {
            bool exchangeCmdlet = command.Contains("Mailbox") || command.Contains("DistributionGroup") || command.Contains("RecipientPermission") || new[] { "Get-ExchangeServer", "Get-OrganizationConfig" }.Contains(command, StringComparer.OrdinalIgnoreCase);
            return !exchangeCmdlet || runspace.Sessions.ContainsKey("Exchange") || runspace.Sessions.ContainsKey("ExchangeOnline");
        }

        private static IEnumerable<object> Connect(Call call, string service)
        {
            PSCredential credential = call.Value("Credential") as PSCredential;
            if (!call.Directory.SignIn(credential?.UserName, credential?.GetNetworkCredential().Password, null))
                throw new RuntimeException("Authentication Error: Bad username or password.");
            call.Runspace.Sessions[service] = credential.UserName;
            return service == "AzureAD" ? new[] { Make("Account", credential.UserName, "TenantDomain", StandInDirectory.Domain(credential.UserName)) } : None;
        }

        /// <summary>
        /// Sets the object's properties to the named arguments (but the identity's); a renamed one
        /// ("NewPassword", "Password") goes under its new name. A hashtable @{Add=...; Remove=...}
        /// changes a list property.
        /// </summary>
        private static IEnumerable<object> Change(Call call, Bag item, string identityParameter, params string[] renames)
        {
            if (item == null)
                return None;
            // Every named argument except the identity and -Confirm becomes a property, so an
            // unknown or misspelt parameter is stored where the real cmdlets would fail parameter
            // binding. A -WhatIf switch, for example, is saved as a property and the change is
            // still made.
            foreach (CommandParameter parameter in call.Parameters.Where(p => p.Name != null && !p.Name.Equals(identityParameter, StringComparison.OrdinalIgnoreCase) && !p.Name.Equals("Confirm", StringComparison.OrdinalIgnoreCase)))
            {
                int rename = Array.FindIndex(renames, r => r.Equals(parameter.Name, StringComparison.OrdinalIgnoreCase));
                string name = rename >= 0 && rename % 2 == 0 ? renames[rename + 1] : parameter.Name;
                if (parameter.Value is System.Collections.IDictionary change)
                {
                    foreach (System.Collections.DictionaryEntry entry in change)
                        EditList(item, name, Text(entry.Value), "Add".Equals(entry.Key as string, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    item[name] = parameter.Value is IEnumerable<object> list ? list.Select(Text).ToList() : parameter.Value;
                }
            }
            return None;
        }

        /// <summary>Adds the value to (or removes it from) the object's list property.</summary>
        private static IEnumerable<object> EditList(Bag item, string property, string value, bool add)
        {
            if (item == null)
                return None;
            List<string> list = StandInDirectory.GetList(item, property);
            list.RemoveAll(v => v.Equals(value, StringComparison.OrdinalIgnoreCase));
            if (add)
                list.Add(value);
            item[property] = list;
            return None;
        }

        /// <summary>Set-MsolUserLicense: -AddLicenses and -RemoveLicenses (SKUs of the tenant), -LicenseOptions (the plans turned off).</summary>
        private static IEnumerable<object> SetLicenses(Call call, Bag user)
        {
            if (user == null)
                return None;
            List<string> licenses = StandInDirectory.GetList(user, "Licenses");
            foreach (string sku in call.Has("AddLicenses") ? call.List("AddLicenses") : new List<string>())
            {
                if (!call.Directory.Skus.Any(s => sku.Equals(StandInDirectory.Get(s, "AccountSkuId"), StringComparison.OrdinalIgnoreCase)))
                    throw new RuntimeException("Unable to assign this license because it is invalid. Use the Get-MsolAccountSku cmdlet to retrieve a list of valid licenses.");
                if (!licenses.Contains(sku, StringComparer.OrdinalIgnoreCase))
                    licenses.Add(sku);
            }
            licenses.RemoveAll(l => call.Has("RemoveLicenses") && call.List("RemoveLicenses").Contains(l, StringComparer.OrdinalIgnoreCase));
            user["Licenses"] = licenses;
            if (call.Value("LicenseOptions") is Bag options)
                user["DisabledPlans"] = StandInDirectory.GetList(options, "DisabledPlans");
            return None;
        }

        /// <summary>The group member a command names (-Member): the user's UPN; a terminating error for one the directory lacks.</summary>
        private static string Member(Call call)
        {
            Bag user = call.Directory.FindUser(call.Text("Member"));
            if (user == null)
                throw new RuntimeException("Couldn't find object \"" + call.Text("Member") + "\". Please make sure that it was spelled correctly or specify a different object.");
            return StandInDirectory.Get(user, "UserPrincipalName");
        }

        private static Bag UserView(Bag user)
        {
            Bag view = Copy(user, "Password");
            view["ObjectId"] = StandInDirectory.IdOf(StandInDirectory.Get(user, "UserPrincipalName"));
            view["Licenses"] = StandInDirectory.GetList(user, "Licenses").ToArray();
            view["IsLicensed"] = StandInDirectory.GetList(user, "Licenses").Count > 0;
            view["BlockCredential"] = StandInDirectory.Get(user, "BlockCredential") == "True";
            view["PasswordNeverExpires"] = StandInDirectory.Get(user, "PasswordNeverExpires") == "True";
            // Each licence with the plans it leaves on: "sku|plan,plan;sku|plan".
            List<string> disabled = StandInDirectory.GetList(user, "DisabledPlans");
            view["LicensePlans"] = string.Join(";", StandInDirectory.GetList(user, "Licenses").Select(sku => sku + "|" + string.Join(",",
                StandInDirectory.Current.Skus.Where(s => sku.Equals(StandInDirectory.Get(s, "AccountSkuId"), StringComparison.OrdinalIgnoreCase))
                    .SelectMany(s => StandInDirectory.GetList(s, "ServicePlans")).Where(p => !disabled.Contains(p, StringComparer.OrdinalIgnoreCase)))));
            return view;
        }

        /// <summary>A new Exchange Online mailbox's settings, until they are set.</summary>
        private static readonly Bag MailboxDefaults = Make("IssueWarningQuota", "98 GB (105,226,698,752 bytes)", "ProhibitSendQuota", "99 GB (106,300,440,576 bytes)",
            "ProhibitSendReceiveQuota", "100 GB (107,374,182,400 bytes)", "RulesQuota", "256 KB (262,144 bytes)", "MaxSendSize", "35 MB (36,700,160 bytes)",
            "MaxReceiveSize", "36 MB (37,748,736 bytes)", "UseDatabaseQuotaDefaults", false, "DeliverToMailboxAndForward", false);

        private static Bag MailboxView(Bag user)
        {
            Bag view = Copy(user, "Password", "Licenses");
            string upn = StandInDirectory.Get(user, "UserPrincipalName");
            string alias = StandInDirectory.Get(user, "Alias") ?? upn.Substring(0, upn.IndexOf('@'));
            view["Alias"] = alias;
            view["Name"] = alias;
            view["Identity"] = alias;
            view["PrimarySmtpAddress"] = StandInDirectory.Get(user, "PrimarySmtpAddress") ?? upn;
            view["Guid"] = StandInDirectory.IdOf(upn);
            foreach (var setting in MailboxDefaults.Where(d => !view.ContainsKey(d.Key)))
                view[setting.Key] = setting.Value;
            if (!view.ContainsKey("EmailAddresses"))
                view["EmailAddresses"] = new[] { "SMTP:" + view["PrimarySmtpAddress"] };
            return view;
        }

        private static Bag GroupView(Bag group)
        {
            Bag view = Copy(group, "Members");
            view["Name"] = StandInDirectory.Get(group, "DisplayName");
            view["Identity"] = StandInDirectory.Get(group, "DisplayName");
            view["GroupType"] = StandInDirectory.Get(group, "GroupType") ?? "Distribution";
            view["Guid"] = StandInDirectory.IdOf(StandInDirectory.Get(group, "PrimarySmtpAddress") ?? StandInDirectory.Get(group, "DisplayName"));
            view["ObjectId"] = view["Guid"];
            view["MemberCount"] = StandInDirectory.GetList(group, "Members").Count;
            string domain = StandInDirectory.Domain(StandInDirectory.Get(group, "PrimarySmtpAddress")) ?? StandInDirectory.Get(group, "Domain") ?? string.Empty;
            view["DistinguishedName"] = "CN=" + view["Name"] + ",OU=Groups,DC=" + domain.Replace(".", ",DC=");
            if (!view.ContainsKey("RequireSenderAuthenticationEnabled"))
                view["RequireSenderAuthenticationEnabled"] = true;
            return view;
        }

        private static Bag SkuView(Call call, Bag sku)
        {
            Bag view = Copy(sku);
            string skuId = StandInDirectory.Get(sku, "AccountSkuId");
            view["SkuPartNumber"] = skuId.Substring(skuId.IndexOf(':') + 1);
            view["ConsumedUnits"] = call.Directory.Users.Count(u => StandInDirectory.GetList(u, "Licenses").Contains(skuId, StringComparer.OrdinalIgnoreCase));
            return view;
        }

        private static IEnumerable<object> SelectObject(Call call)
        {
            IEnumerable<object> input = call.Input;
            if (call.Text("First") != null)
                input = input.Take(int.Parse(call.Text("First"), CultureInfo.InvariantCulture));
            if (call.Text("ExpandProperty") != null)
                return input.Select(o => Property(o, call.Text("ExpandProperty")));
            List<string> properties = call.Value("Property") != null ? call.List("Property") : call.Positional.SelectMany(p => p is IEnumerable<object> l ? l.Select(Text) : new[] { Text(p) }).ToList();
            if (properties.Count == 0 || properties.Contains("*"))
                return input;
            return input.Select(o =>
            {
                Bag view = StandInDirectory.NewBag();
                properties.ForEach(p => view[p] = Property(o, p));
                return view;
            });
        }

        /// <summary>A PowerShell wildcard pattern (* and ?) as a case-blind regex of the whole text.</summary>
        private static Regex Wildcard(string pattern) => new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);

        /// <summary>Where-Object { $_.Name -op 'value' } or Where-Object Name -op 'value' (-eq, -ne, -like, -notlike).</summary>
        private static IEnumerable<object> WhereObject(Call call)
        {
            string property, op, value;
            // Only a block holding one comparison, $_.Name -op value, with -eq, -ne, -like or
            // -notlike, is understood, and the block is never run as code. The real Where-Object
            // runs any script block and offers many more operators.
            Match match = Regex.Match(call.Text("FilterScript", 0) ?? string.Empty, @"^\{\s*\$_\.(\w+)\s+-(\w+)\s+(.*?)\s*\}$");
            if (match.Success)
            {
                property = match.Groups[1].Value;
                op = match.Groups[2].Value.ToLowerInvariant();
                value = Tokenize(match.Groups[3].Value).Select(t => t.Text).FirstOrDefault();
            }
            else
            {
                property = call.Text("Property", 0);
                op = new[] { "eq", "ne", "like", "notlike" }.FirstOrDefault(call.Has);
                value = op == null ? null : call.Text(op);
            }
            if (property == null || op == null)
                throw new ParameterBindingException("Where-Object needs a property and a comparison (-eq, -ne, -like or -notlike).");
            Regex like = Wildcard(value ?? string.Empty);
            return call.Input.Where(o =>
            {
                string actual = Text(Property(o, property));
                switch (op)
                {
                    case "eq": return string.Equals(actual, value, StringComparison.OrdinalIgnoreCase);
                    case "ne": return !string.Equals(actual, value, StringComparison.OrdinalIgnoreCase);
                    case "like": return like.IsMatch(actual);
                    case "notlike": return !like.IsMatch(actual);
                    default: throw new ParameterBindingException("Unknown comparison -" + op + ".");
                }
            });
        }

        private static object Property(object item, string name) => item is Bag bag && bag.TryGetValue(name, out object value) ? value : null;

        internal static string Text(object value)
        {
            if (value == null)
                return string.Empty;
            if (value is string text)
                return text;
            if (value is System.Collections.IEnumerable list)
                return string.Join(", ", list.Cast<object>().Select(Text));
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static Bag Copy(Bag bag, params string[] leaveOut)
        {
            Bag copy = StandInDirectory.NewBag();
            foreach (var item in bag.Where(p => !leaveOut.Contains(p.Key, StringComparer.OrdinalIgnoreCase)))
                copy[item.Key] = item.Value is List<string> list ? list.ToArray() : item.Value;
            return copy;
        }

        private static Bag Make(params object[] namesAndValues)
        {
            Bag bag = StandInDirectory.NewBag();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                bag[(string)namesAndValues[i]] = namesAndValues[i + 1];
            return bag;
        }

        #region Parser

        private sealed class Token
        {
            public string Text;
            public bool Quoted;
        }

        /// <summary>The statements of a script, each the commands of its pipeline.</summary>
        internal static List<List<Command>> Parse(string script)
        {
            var statements = new List<List<Command>>();
            foreach (string statement in Split(script, ";\n\r"))
            {
                var pipeline = new List<Command>();
                foreach (string part in Split(statement, "|"))
                {
                    List<Token> tokens = Tokenize(part);
                    if (tokens.Count == 0)
                        continue;
                    var command = new Command(tokens[0].Text);
                    for (int i = 1; i < tokens.Count; i++)
                    {
                        Token token = tokens[i];
                        if (IsParameter(token))
                        {
                            string name = token.Text.Substring(1);
                            object value = true;
                            if (name.Contains(":"))
                            {
                                value = Literal(new Token { Text = name.Substring(name.IndexOf(':') + 1) });
                                name = name.Substring(0, name.IndexOf(':'));
                            }
                            else if (i + 1 < tokens.Count && !IsParameter(tokens[i + 1]))
                            {
                                value = ReadValue(tokens, ref i);
                            }
                            command.Parameters.Add(new CommandParameter(name, value));
                        }
                        else
                        {
                            i--;
                            command.Parameters.Add(new CommandParameter(null, ReadValue(tokens, ref i)));
                        }
                    }
                    pipeline.Add(command);
                }
                if (pipeline.Count > 0)
                    statements.Add(pipeline);
            }
            return statements;
        }

        private static bool IsParameter(Token token) => !token.Quoted && token.Text.StartsWith("-") && token.Text.Length > 1 && !char.IsDigit(token.Text[1]);

        /// <summary>The value after tokens[i]: one literal, or a comma list.</summary>
        private static object ReadValue(List<Token> tokens, ref int i)
        {
            var values = new List<object> { Literal(tokens[++i]) };
            while (i + 2 < tokens.Count && tokens[i + 1].Text == "," && !tokens[i + 1].Quoted)
            {
                i += 2;
                values.Add(Literal(tokens[i]));
            }
            return values.Count == 1 ? values[0] : values;
        }

        private static object Literal(Token token)
        {
            if (token.Quoted)
                return token.Text;
            switch (token.Text.ToLowerInvariant())
            {
                case "$true": return true;
                case "$false": return false;
                case "$null": return null;
                // A bare word other than $true, $false and $null stays text: a number stays a
                // string, and any other $variable is just its own name. PowerShell would give a
                // number or the variable's value. Values set by Set-Variable are read only through
                // $PSDefaultParameterValues.
                default: return token.Text;
            }
        }

        /// <summary>Splits at the separators outside quotes and braces; '#' starts a comment.</summary>
        private static IEnumerable<string> Split(string text, string separators)
        {
            // No backtick escape or line continuation is understood, unlike PowerShell. A backtick
            // stays in the text, and each line outside quotes and braces is its own statement.
            var part = new StringBuilder();
            char quote = '\0';
            int braces = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                    quote = c;
                else if (c == '{')
                    braces++;
                else if (c == '}')
                    braces--;
                else if (braces == 0 && c == '#' && separators.Contains("\n"))
                {
                    while (i + 1 < text.Length && text[i + 1] != '\n')
                        i++;
                    continue;
                }
                else if (braces == 0 && separators.IndexOf(c) >= 0)
                {
                    yield return part.ToString();
                    part.Clear();
                    continue;
                }
                part.Append(c);
            }
            yield return part.ToString();
        }

        /// <summary>
        /// The only tokens are quoted strings, brace blocks, commas and bare words. Unlike
        /// PowerShell there are no @{...} hashtables, @(...) arrays or (...) subexpressions, so
        /// these reach the cmdlets as bare text, and a hashtable argument can come only through
        /// AddParameter.
        /// </summary>
        private static List<Token> Tokenize(string text)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == ',')
                {
                    tokens.Add(new Token { Text = "," });
                    i++;
                }
                else if (c == '\'' || c == '"')
                {
                    // Double-quoted text is kept as written: unlike PowerShell, no $variable,
                    // subexpression or backtick escape inside it is expanded.
                    var value = new StringBuilder();
                    for (i++; i < text.Length; i++)
                    {
                        if (text[i] == c && i + 1 < text.Length && text[i + 1] == c)
                            value.Append(text[++i]);
                        else if (text[i] == c)
                            break;
                        else
                            value.Append(text[i]);
                    }
                    i++;
                    tokens.Add(new Token { Text = value.ToString(), Quoted = true });
                }
                else if (c == '{')
                {
                    int start = i, depth = 0;
                    do
                    {
                        depth += text[i] == '{' ? 1 : text[i] == '}' ? -1 : 0;
                        i++;
                    } while (i < text.Length && depth > 0);
                    tokens.Add(new Token { Text = text.Substring(start, i - start), Quoted = true });
                }
                else
                {
                    int start = i;
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != ',')
                        i++;
                    tokens.Add(new Token { Text = text.Substring(start, i - start) });
                }
            }
            return tokens;
        }

        #endregion

        /// <summary>One command's run: its arguments, its pipeline input and where it runs.</summary>
        private sealed class Call
        {
            private readonly Command command;
            private readonly PSDataCollection<ErrorRecord> errors;

            public Call(Runspace runspace, StandInDirectory directory, Command command, List<object> input, PSDataCollection<ErrorRecord> errors)
            {
                Runspace = runspace;
                Directory = directory;
                this.command = command;
                Input = input;
                this.errors = errors;
            }

            public Runspace Runspace { get; }
            public StandInDirectory Directory { get; }
            public List<object> Input { get; }
            public List<object> Positional => command.Parameters.Where(p => p.Name == null).Select(p => p.Value).ToList();

            public bool Has(string name) => command.Parameters.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase) && !false.Equals(p.Value));

            /// <summary>The named argument, else the one at this position.</summary>
            public object Value(string name, int position = -1)
            {
                CommandParameter named = command.Parameters.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                if (named != null)
                    return named.Value;
                List<object> positional = Positional;
                return position >= 0 && position < positional.Count ? positional[position] : Default(name);
            }

            /// <summary>The value $PSDefaultParameterValues gives this command's parameter ("Command-Pattern:Parameter" keys), or null.</summary>
            private object Default(string name)
            {
                if (!(Runspace.Variables.TryGetValue("PSDefaultParameterValues", out object values) && values is Collections.IDictionary defaults))
                    return null;
                foreach (object key in defaults.Keys)
                {
                    string[] part = key.ToString().Split(':');
                    if (part.Length == 2 && part[1].Equals(name, StringComparison.OrdinalIgnoreCase) && Wildcard(part[0]).IsMatch(command.CommandText))
                        return defaults[key];
                }
                return null;
            }

            public string Text(string name, int position = -1)
            {
                object value = Value(name, position);
                return value == null ? null : Shell.Text(value);
            }

            public List<string> List(string name)
            {
                object value = Value(name);
                return value is IEnumerable<object> list ? list.Select(Shell.Text).ToList() : Shell.Text(value).Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
            }

            /// <summary>The domain of the account connected to the service; a terminating error when none is.</summary>
            public string Tenant(string service)
            {
                if (!Runspace.Sessions.TryGetValue(service, out string account))
                    throw new RuntimeException("You must call the Connect-" + (service == "MSOnline" ? "MsolService" : service) + " cmdlet before calling any other cmdlets.");
                return StandInDirectory.Domain(account);
            }

            /// <summary>The domain whose mail the Exchange session serves: the server's AD domain, or the cloud account's.</summary>
            public string ExchangeDomain() => Runspace.Server?.Domain ?? StandInDirectory.Domain(Runspace.Sessions["ExchangeOnline"]);

            public IEnumerable<Bag> TenantUsers(string domain) => Directory.Users.Where(u => string.Equals(StandInDirectory.Domain(StandInDirectory.Get(u, "UserPrincipalName")), domain, StringComparison.OrdinalIgnoreCase));

            /// <summary>The users whose mail the Exchange session serves (on premises: their AD domain).</summary>
            public IEnumerable<Bag> ExchangeUsers()
            {
                string domain = ExchangeDomain();
                return Runspace.Server == null ? TenantUsers(domain) : Directory.Users.Where(u => string.Equals(StandInDirectory.Get(u, "Domain") ?? StandInDirectory.Domain(StandInDirectory.Get(u, "UserPrincipalName")), domain, StringComparison.OrdinalIgnoreCase));
            }

            public bool InTenant(Bag item, string domain) => string.Equals(StandInDirectory.Domain(StandInDirectory.Get(item, "PrimarySmtpAddress")) ?? StandInDirectory.Get(item, "Domain"), domain, StringComparison.OrdinalIgnoreCase);

            /// <summary>
            /// The items, or the one the identity parameter (or the first positional argument)
            /// names, as viewed; an unknown identity is a non-terminating error.
            /// </summary>
            public IEnumerable<Bag> Pick(IEnumerable<Bag> items, string identityParameter, Func<Bag, Bag> view = null)
            {
                view = view ?? (b => b);
                string identity = Text(identityParameter, 0);
                if (identity == null)
                    return items.Select(view);
                return Find(items, identity, view).Select(view).ToList();
            }

            public IEnumerable<CommandParameter> Parameters => command.Parameters;

            /// <summary>The object itself (to change) that the identity parameter names; null, with a non-terminating error, when there is none.</summary>
            public Bag Target(IEnumerable<Bag> items, string identityParameter, Func<Bag, Bag> view = null)
            {
                string identity = Text(identityParameter, 0) ?? string.Empty;
                // A mailbox folder is named "mailbox:\folder".
                return Find(items, identity.Contains(":\\") ? identity.Substring(0, identity.IndexOf(":\\")) : identity, view ?? (b => b)).FirstOrDefault();
            }

            public Bag MsolUser() => Target(TenantUsers(Tenant("MSOnline")), "UserPrincipalName", UserView);

            public Bag Mailbox() => Target(ExchangeUsers().Where(u => StandInDirectory.Get(u, "RecipientTypeDetails") != null), "Identity", MailboxView);

            public Bag Group() => Target(Directory.Groups.Where(g => InTenant(g, ExchangeDomain())), "Identity", GroupView);

            /// <summary>The group or else the mailbox the identity parameter names (a recipient's permissions).</summary>
            public Bag Recipient() => Directory.Groups.Where(g => InTenant(g, ExchangeDomain())).FirstOrDefault(g => IsNamed(GroupView(g), Text("Identity", 0))) ?? Mailbox();

            private static bool IsNamed(Bag view, string identity) => view.Any(p => p.Value != null && new[] { "UserPrincipalName", "Identity", "Alias", "DisplayName", "PrimarySmtpAddress", "ObjectId", "Guid" }.Contains(p.Key, StringComparer.OrdinalIgnoreCase)
                && string.Equals(Shell.Text(p.Value), identity, StringComparison.OrdinalIgnoreCase));

            private List<Bag> Find(IEnumerable<Bag> items, string identity, Func<Bag, Bag> view)
            {
                List<Bag> found = items.Where(i => IsNamed(view(i), identity)).ToList();
                if (found.Count == 0)
                    errors.Add(new ErrorRecord(new RuntimeException("The operation couldn't be performed because object '" + identity + "' couldn't be found."), identity));
                return found;
            }

            /// <summary>The domain controller -Server names; -Credential must be an account of its domain.</summary>
            public StandInDirectory.Server DomainController()
            {
                // -Server is required here. The real ActiveDirectory cmdlets fall back to a domain
                // controller of the computer's own domain when -Server is left out.
                string name = Text("Server");
                StandInDirectory.Server server = name == null ? null : Directory.FindServer(name);
                if (server == null || !server.HasRole("DomainController") && !server.HasRole("GlobalCatalog"))
                    throw new RuntimeException("Unable to contact the server. This may be because this server does not exist, it is currently down, or it does not have the Active Directory Web Services running.");
                PSCredential credential = Value("Credential") as PSCredential;
                if (!Directory.SignIn(credential?.UserName, credential?.GetNetworkCredential().Password, server.Domain))
                    throw new RuntimeException("The server has rejected the client credentials.");
                return server;
            }

            /// <summary>The SharePoint server of a remote session with the SharePoint snap-in added.</summary>
            public StandInDirectory.Server SharePoint()
            {
                if (Runspace.Server == null || !Runspace.Modules.Contains("Microsoft.SharePoint.PowerShell"))
                    throw new CommandNotFoundException("The term '" + command.CommandText + "' is not recognized as the name of a cmdlet, function, script file, or operable program.");
                return Runspace.Server;
            }
        }
    }
}

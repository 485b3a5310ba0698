using ElreVan.Utilities;
using GingerEx.GExManager;
using GingerEx.Settings;
using GingerEx.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using static GingerEx.UtilityUI.ActionUI.LicenseDetails;

namespace GingerEx.ExchAudit
{
    /// <summary>
    /// Runs an action through PowerShell (Exchange, Office 365, AD ...) on each object, in a session
    /// of the action's PSModule for the scope. The inputs are those its window returned (see
    /// ActionSettingsUtil): an action of its own window reads them as that window gives them; any
    /// other runs its ActionQuery, with "{0}" the object and "{Name}" the value of the input Name
    /// (the first input: the input window's values by input name). Each object gives one result
    /// row: "Object", its "Status" (Success or Failed) and "SessionID" (what the commands wrote, or
    /// why they failed).
    /// </summary>
    public static class ActionManager
    {
        public const string ObjectColumn = "Object";
        public const string StatusColumn = "Status";
        public const string DetailColumn = "SessionID";

        public static List<Dictionary<string, object>> ExecuteAction(ScopeConfig scope, ActionSettings actionSettings, List<Dictionary<string, string>> objects, List<object> targetObjects)
        {
            return ExecuteAction(scope, actionSettings, objects, targetObjects, actionSettings.PSModule, null, () => false);
        }

        /// <summary>Runs the action object by object, handing the rows so far to the callback after each, until isCancelled says to stop.</summary>
        internal static List<Dictionary<string, object>> ExecuteAction(ScopeConfig scope, ActionSettings actionSettings, List<Dictionary<string, string>> objects, List<object> targetObjects, PowershellModule module, ActionUpdateDelegate callback, Func<bool> isCancelled)
        {
            List<Dictionary<string, object>> results = new List<Dictionary<string, object>>();
            using (PowerShell ps = PSRunspaceUtil.OpenSession(scope, module))
            {
                foreach (Dictionary<string, string> actionObject in objects)
                {
                    if (isCancelled())
                    {
                        break;
                    }
                    string id = actionObject.ContainsKey(actionSettings.ObjectIDColumn) ? actionObject[actionSettings.ObjectIDColumn] : actionObject.Values.FirstOrDefault();
                    Dictionary<string, object> result = new Dictionary<string, object> { { ObjectColumn, id } };
                    try
                    {
                        List<string> output = RunForObject(ps, actionSettings, id, actionObject, targetObjects ?? new List<object>());
                        result[StatusColumn] = "Success";
                        result[DetailColumn] = output.Count > 0 ? string.Join(Environment.NewLine, output) : "Success";
                    }
                    catch (Exception ex)
                    {
                        Tracer.LogException(ex);
                        result[StatusColumn] = "Failed";
                        result[DetailColumn] = Utilities.Common.GetDetailedMsg(ex);
                    }
                    results.Add(result);
                    callback?.Invoke(results.ToList());
                }
            }
            return results;
        }

        /// <summary>The commands of the action for one object; what they wrote.</summary>
        private static List<string> RunForObject(PowerShell ps, ActionSettings actionSettings, string id, Dictionary<string, string> actionObject, List<object> inputs)
        {
            List<string> output = new List<string>();
            switch (actionSettings.ActionID)
            {
                case Action.CreateAutoReply:
                    AutoReplySettings autoReply = (AutoReplySettings)inputs[0];
                    List<object> parameters = new List<object> { "Identity", id, "AutoReplyState", autoReply.IsSchedule ? "Scheduled" : "Enabled", "InternalMessage", autoReply.InternalMessage, "ExternalAudience", autoReply.ExternalAudience, "ExternalMessage", autoReply.ExternalMessage };
                    if (autoReply.IsSchedule)
                    {
                        parameters.AddRange(new object[] { "StartTime", autoReply.StartDate, "EndTime", autoReply.EndDate });
                    }
                    Run(ps, "Set-MailboxAutoReplyConfiguration", parameters.ToArray());
                    break;
                case Action.ResetPassword:
                    Run(ps, "Set-MsolUserPassword", "UserPrincipalName", id, "NewPassword", inputs[0], "ForceChangePassword", true.Equals(inputs[1]));
                    break;
                case Action.UpdateUserUPN:
                    // The window shows Constants.KEEP for the names of several users: each keeps its own.
                    string userName = inputs[0].ToString().Equals(Constants.KEEP) ? StringResolver.GetDomainResolvedUserName(id) : inputs[0].ToString();
                    string domain = inputs[1].ToString().Equals(Constants.KEEP) ? StringResolver.GetDomainNameFromUserName(id) : inputs[1].ToString();
                    string newUpn = userName + Constants.UPN_DOMAIN_SEPERATOR + domain;
                    if (!newUpn.Equals(id, StringComparison.OrdinalIgnoreCase))
                    {
                        Run(ps, "Set-MsolUserPrincipalName", "UserPrincipalName", id, "NewUserPrincipalName", newUpn);
                        output.Add(newUpn);
                    }
                    break;
                case Action.AddPermissions:
                    // One permission window gives a list of changes, the other one change.
                    foreach (PermissionSettings permission in inputs[0] as List<PermissionSettings> ?? new List<PermissionSettings> { (PermissionSettings)inputs[0] })
                    {
                        foreach (UserDetails user in permission.Objects)
                        {
                            ChangePermission(ps, id, permission, string.IsNullOrEmpty(user.UserPrincipleName) ? user.Identity : user.UserPrincipleName);
                        }
                    }
                    break;
                case Action.AddLicense:
                case Action.UpdateLicense:
                    output.AddRange(ChangeLicenses(ps, id, inputs));
                    break;
                case Action.UpdateProfile:
                    ChangeProfile(ps, id, ((List<Dictionary<string, object>>)inputs[0])[0]);
                    break;
                case Action.EditMailbox:
                    parameters = new List<object> { "Identity", id };
                    foreach (KeyValuePair<string, string> setting in (Dictionary<string, string>)inputs[0])
                    {
                        bool flag;
                        parameters.Add(setting.Key);
                        parameters.Add(setting.Key == "EmailAddresses" ? setting.Value.Split(',') : bool.TryParse(setting.Value, out flag) ? (object)flag : setting.Value);
                    }
                    Run(ps, "Set-Mailbox", parameters.ToArray());
                    break;
                case Action.CreateSharedMailBox:
                    // The inputs: the new mailbox's row (the object), its address, its name and the members given full access.
                    string address = inputs[1].ToString();
                    Run(ps, "New-Mailbox", "Shared", true, "Name", inputs[2], "DisplayName", inputs[2], "PrimarySmtpAddress", address);
                    foreach (string member in (List<string>)inputs[3])
                    {
                        Run(ps, "Add-MailboxPermission", "Identity", address, "User", member, "AccessRights", "FullAccess");
                    }
                    break;
                case Action.ManageMessageRestriction:
                    // The inputs: the group's row, the senders accepted, those rejected, whether senders must be authenticated.
                    List<string> accepted = (List<string>)inputs[1];
                    List<string> rejected = (List<string>)inputs[2];
                    Run(ps, "Set-DistributionGroup", "Identity", id, "AcceptMessagesOnlyFromSendersOrMembers", accepted.Count > 0 ? accepted : null,
                        "RejectMessagesFromSendersOrMembers", rejected.Count > 0 ? rejected : null, "RequireSenderAuthenticationEnabled", inputs[3]);
                    break;
                case Action.CreateBulkUsers:
                    // The object is a row of the users' CSV file (CreateBulkUsers): its columns give the new user ("License" its licence).
                    parameters = new List<object>();
                    foreach (KeyValuePair<string, string> column in actionObject.Where(c => NewUserColumns.Contains(c.Key, StringComparer.OrdinalIgnoreCase) && !string.IsNullOrEmpty(c.Value)))
                    {
                        parameters.AddRange(new object[] { column.Key.Equals("License", StringComparison.OrdinalIgnoreCase) ? "LicenseAssignment" : column.Key, column.Value });
                    }
                    Run(ps, "New-MsolUser", parameters.ToArray());
                    break;
                case Action.AssingOWAPolicy:
                    Run(ps, "Set-CASMailbox", "Identity", id, "OwaMailboxPolicy", inputs[0]);
                    break;
                case Action.ManageMembership:
                    // The inputs: whether the members are added, then the members.
                    foreach (string member in (List<string>)inputs[1])
                    {
                        Run(ps, ((bool)inputs[0] ? "Add" : "Remove") + "-DistributionGroupMember", "Identity", id, "Member", member, "Confirm", false);
                    }
                    break;
                case Action.EditMailAddresses:
                    // The input: the addresses to add ("Add") and to remove ("Remove").
                    foreach (KeyValuePair<string, List<string>> change in (Dictionary<string, List<string>>)inputs[0])
                    {
                        foreach (string mailAddress in change.Value)
                        {
                            Run(ps, "Set-Mailbox", "Identity", id, "EmailAddresses", new Hashtable { { change.Key, mailAddress } });
                        }
                    }
                    break;
                case Action.EditGroupPermission:
                    // The inputs: who may send as (or on behalf of) the group, then whether they are given or taken that right.
                    PermissionSettings groupPermission = (PermissionSettings)inputs[0];
                    string groupVerb = (bool)inputs[1] ? "Add" : "Remove";
                    foreach (UserDetails user in groupPermission.Objects)
                    {
                        if (groupPermission.Permission == Permission.SendOnBehalf)
                        {
                            Run(ps, "Set-DistributionGroup", "Identity", id, "GrantSendOnBehalfTo", new Hashtable { { groupVerb, user.Identity } });
                        }
                        else
                        {
                            Run(ps, groupVerb + "-RecipientPermission", "Identity", id, "Trustee", user.Identity, "AccessRights", "SendAs", "Confirm", false);
                        }
                    }
                    break;
                default:
                    Dictionary<string, string> values = inputs.OfType<Dictionary<string, string>>().FirstOrDefault() ?? new Dictionary<string, string>();
                    string script = actionSettings.ActionQuery.Replace("{0}", Quote(id));
                    foreach (string input in actionSettings.GetReportInputs())
                    {
                        // An input that says where the objects were picked from is no value.
                        script = script.Replace("{" + input + "}", ActionProperties.IsObjectMacro(input) ? string.Empty : Quote(values.ContainsKey(input) ? values[input] : string.Empty));
                    }
                    ps.Commands.Clear();
                    ps.AddScript(script);
                    output.AddRange(Checked(ps, ps.Invoke()).Select(o => o.ToString()));
                    break;
            }
            return output;
        }

        /// <summary>The columns of the bulk users' file that New-MsolUser takes.</summary>
        private static readonly string[] NewUserColumns = { "UserPrincipalName", "DisplayName", "FirstName", "LastName", "Password", "UsageLocation", "Department", "Title", "License" };

        /// <summary>A mailbox permission: full access, send as, send on behalf, or a calendar role.</summary>
        private static void ChangePermission(PowerShell ps, string mailbox, PermissionSettings permission, string user)
        {
            string verb = permission.IsAddPermission ? "Add" : "Remove";
            switch (permission.Permission)
            {
                case Permission.FullAccess:
                    Run(ps, verb + "-MailboxPermission", "Identity", mailbox, "User", user, "AccessRights", "FullAccess", "Confirm", false);
                    break;
                case Permission.SendAs:
                    Run(ps, verb + "-RecipientPermission", "Identity", mailbox, "Trustee", user, "AccessRights", "SendAs", "Confirm", false);
                    break;
                case Permission.SendOnBehalf:
                    Run(ps, "Set-Mailbox", "Identity", mailbox, "GrantSendOnBehalfTo", new Hashtable { { verb, user } });
                    break;
                default:
                    string role = permission.Permission == Permission.Viewer ? "Reviewer" : permission.Permission == Permission.Editor ? "Editor" : "Owner";
                    Run(ps, verb + "-MailboxFolderPermission", "Identity", mailbox + ":\\Calendar", "User", user, "AccessRights", role, "Confirm", false);
                    break;
            }
        }

        /// <summary>
        /// The licence windows' choices: one user's licences as they were and as chosen, and the
        /// usage location; or, for several users, the licences chosen, the usage location and the
        /// kind of change: Add (isAdd), Remove (IsRemovePlan: a licence with all its plans chosen
        /// goes, of another the chosen plans are turned off) or else Replace (the chosen licences
        /// stay, the others go). A licence given keeps its chosen plans only.
        /// </summary>
        private static List<string> ChangeLicenses(PowerShell ps, string user, List<object> inputs)
        {
            List<string> changes = new List<string>();
            bool isSingleUser = inputs.Count == 3;
            bool isRemove = !isSingleUser && (bool)inputs[4];
            string location = (string)(isSingleUser ? inputs[2] : inputs[3]);
            if (CountryInfo.Load().Any(c => c.CountryShortName == location))
            {
                Run(ps, "Set-MsolUser", "UserPrincipalName", user, "UsageLocation", location);
            }
            foreach (LicenseData license in (List<LicenseData>)inputs[1])
            {
                LicenseData before = isSingleUser ? ((List<LicenseData>)inputs[0]).FirstOrDefault(l => l.Name == license.Name) : null;
                if (license.IsSelected && !isRemove)
                {
                    bool assigned = before != null && before.IsSelected;
                    if (!assigned || !before.SelectedFeatures.OrderBy(f => f).SequenceEqual(license.SelectedFeatures.OrderBy(f => f)))
                    {
                        SetLicense(ps, user, license.Name, license.Features.Except(license.SelectedFeatures).ToList(), !assigned);
                        changes.Add("Assigned " + license.Name + " (" + string.Join(", ", license.SelectedFeatures) + ")");
                    }
                }
                else if (isRemove && !license.IsSelected && license.SelectedFeatures.Count > 0)
                {
                    SetLicense(ps, user, license.Name, license.SelectedFeatures, false);
                    changes.Add("Turned off " + string.Join(", ", license.SelectedFeatures) + " of " + license.Name);
                }
                else if (isRemove ? license.IsSelected : isSingleUser ? before != null && before.IsSelected : !(bool)inputs[2])
                {
                    Run(ps, "Set-MsolUserLicense", "UserPrincipalName", user, "RemoveLicenses", license.Name);
                    changes.Add("Removed " + license.Name);
                }
            }
            return changes;
        }

        /// <summary>Gives the user the licence (or changes the one given) with these plans turned off.</summary>
        private static void SetLicense(PowerShell ps, string user, string license, List<string> disabledPlans, bool isNew)
        {
            object options = Run(ps, "New-MsolLicenseOptions", "AccountSkuId", license, "DisabledPlans", disabledPlans).First().BaseObject;
            Run(ps, "Set-MsolUserLicense", isNew ? new object[] { "UserPrincipalName", user, "AddLicenses", license, "LicenseOptions", options } : new object[] { "UserPrincipalName", user, "LicenseOptions", options });
        }

        /// <summary>
        /// The profile window's changes: profile fields (Common.ADProfileProperties), password
        /// expiry, alternate addresses, sign-in status, and the admin roles given or taken (each
        /// listed role changes: one the user has goes, another comes).
        /// </summary>
        private static void ChangeProfile(PowerShell ps, string user, Dictionary<string, object> changes)
        {
            List<object> parameters = new List<object> { "UserPrincipalName", user };
            foreach (KeyValuePair<string, object> change in changes)
            {
                if (Utilities.Common.ADProfileProperties.ContainsKey(change.Key))
                {
                    parameters.AddRange(new[] { Utilities.Common.ADProfileProperties[change.Key], change.Value });
                }
                else if (change.Key == DDLConstants.otherchar.cmbAlternateEmailAddresses)
                {
                    parameters.AddRange(new object[] { change.Key, change.Value.ToString().Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries) });
                }
                else if (change.Key == DDLConstants.otherchar.PasswordNeverExpires)
                {
                    parameters.AddRange(new[] { change.Key, change.Value });
                }
                else if (change.Key == "AccountDisabled")
                {
                    parameters.AddRange(new[] { "BlockCredential", change.Value });
                }
            }
            Run(ps, "Set-MsolUser", parameters.ToArray());
            if (changes.ContainsKey("AdminRoleAssignments"))
            {
                List<string> roles = Run(ps, "Get-MsolUserRole", "UserPrincipalName", user).Select(r => r.Properties["Name"].Value.ToString()).ToList();
                foreach (string role in changes["AdminRoleAssignments"].ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Run(ps, (roles.Contains(role) ? "Remove" : "Add") + "-MsolRoleMember", "RoleName", role, "RoleMemberEmailAddress", user);
                }
            }
        }

        /// <summary>Runs one command (parameter names and values); a command that reports an error fails.</summary>
        private static Collection<PSObject> Run(PowerShell ps, string command, params object[] parameters)
        {
            return Checked(ps, PSRunspaceUtil.Run(ps, command, null, parameters));
        }

        private static Collection<PSObject> Checked(PowerShell ps, Collection<PSObject> output)
        {
            if (ps.HadErrors)
            {
                throw new InvalidOperationException(ps.Streams.Error[0].ToString());
            }
            return output;
        }

        /// <summary>A value as a PowerShell string literal.</summary>
        private static string Quote(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
    }
}

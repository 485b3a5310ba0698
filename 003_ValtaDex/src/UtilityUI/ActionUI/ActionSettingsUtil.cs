/*
 * Gathers the inputs an administrative action needs before it runs, and returns them as a
 * positional List<object> whose shape depends on the action. GetRequiredObjectSettings first
 * checks the license for the action's feature. It then branches on the action name to show a WPF
 * or WinForms dialog, read CSV input through CSVInputUtil, query a database view, or fall back to
 * a generic CustomInput form. It returns an empty list when the license check fails or a dialog is
 * cancelled. GetEditObjectSettings serves single-object edits and otherwise sends the object back
 * into GetRequiredObjectSettings. UpdateNewUPNObjects and GetGroupMembers turn the selected
 * objects into new object dictionaries for later steps.
 */
using GingerEx;
using GingerEx.Database;
using GingerEx.ExchAudit;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.UtilityUI.ActionUI;
using GingerEx.UtilityUI.CustomAction;
using GingerEx.Utilities;
using ValtaDex.UtilityUI.ActionUI.O365Video;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ValtaDex.UtilityUI.ActionUI
{
    public class ActionSettingsUtil
    {
        /// <summary>
        /// Returns the collected inputs in the order the action expects to read them. Cases using
        /// Add put one settings object into the list, and cases using AddRange spread several
        /// values flat, so changing Add to AddRange or back shifts the positions the action reads.
        /// </summary>
        public static List<object> GetRequiredObjectSettings(ScopeConfig scope, ActionSettings actionSettings, List<Dictionary<string, string>> selectedObjects, List<object> args = null)
        {
            List<object> newInputs = new List<object>();
            string msg = string.Empty;
            // On a failed check, msg holds the reason; it is shown at the end and the empty list
            // is returned.
            if (LicenseUtil.CheckLicenseForThisFeature(scope.OrganizationName, actionSettings.Feature, ref msg))
            {
                // The case labels are compared with ActionName, while GetEditObjectSettings
                // compares with ActionID.
                switch (actionSettings.ActionName)
                {
                    case GingerEx.ExchAudit.Action.CreateAutoReply:
                        AutoReplyWin winAutoReply = new AutoReplyWin();
                        // WPF windows report acceptance as a nullable bool, hence "== true"; the
                        // WinForms forms further down compare with DialogResult.OK instead.
                        if (winAutoReply.ShowDialog() == true)
                        {
                            newInputs.Add(winAutoReply.Settings);
                        }
                        break;
                    case GingerEx.ExchAudit.Action.ResetPassword:
                        GetPassword getPassword = new GetPassword();
                        if (getPassword.ShowDialog() == true)
                        {
                            // The password dialog's parameters are spread as separate elements
                            // rather than wrapped as one.
                            newInputs.AddRange(getPassword.Parameters);
                        }
                        break;
                    case GingerEx.ExchAudit.Action.UpdateUserUPN:
                        UpdateUPN updateUPN = new UpdateUPN(selectedObjects);
                        if (updateUPN.ShowDialog() == true)
                        {
                            newInputs.AddRange(updateUPN.Settings);
                        }
                        break;
                    case GingerEx.ExchAudit.Action.AddPermissions:
                        // With exactly one selected object the single-object editor opens; with
                        // zero or several, the bulk permissions form takes the whole list.
                        if (selectedObjects.Count == 1)
                        {
                            EditPremissions editPermissions = new EditPremissions(scope, selectedObjects[0]);
                            if (editPermissions.ShowDialog() == true)
                            {
                                newInputs.Add(editPermissions.Settings);
                            }
                        }
                        else
                        {
                            ManagePermissionsFrm mangePermissions = new ManagePermissionsFrm(scope, selectedObjects);

                            if (mangePermissions.ShowDialog() == true)
                            {
                                newInputs.Add(mangePermissions.Settings);
                            }
                        }
                        break;
                    case GingerEx.ExchAudit.Action.AssignVideoPermission:
                        // Same single versus bulk split as AddPermissions, but these are WinForms
                        // forms checked against DialogResult.OK.
                        if (selectedObjects.Count == 1)
                        {
                            GingerEx.UtilityUI.ActionUI.ChannelPermissions channelPermission = new GingerEx.UtilityUI.ActionUI.ChannelPermissions(scope, selectedObjects[0]);
                            if (channelPermission.ShowDialog() == DialogResult.OK)
                            {
                                newInputs.Add(channelPermission.Settings);
                            }
                        }
                        else
                        {
                            GingerEx.UtilityUI.ActionUI.BulkChannelPerm bulkChannelPermission = new GingerEx.UtilityUI.ActionUI.BulkChannelPerm(scope, selectedObjects);
                            if (bulkChannelPermission.ShowDialog() == DialogResult.OK)
                            {
                                newInputs.Add(bulkChannelPermission.Settings);
                            }
                        }
                        break;
                    case GingerEx.ExchAudit.Action.AssignVideoPermissionCSV:
                        // CSV-driven cases ignore selectedObjects; every input comes from
                        // CSVInputUtil using the scope and action settings.
                        newInputs.AddRange(CSVInputUtil.GetChannelPermissionInputs(scope, actionSettings));
                        break;
                    case GingerEx.ExchAudit.Action.CSVVideoChannelCreation:
                        newInputs.AddRange(CSVInputUtil.GetChannelProvisioningInputs(scope, actionSettings));
                        break;
                    case GingerEx.ExchAudit.Action.CreateHolidayList:
                        // Replaces the list instead of appending, so the result is exactly what
                        // GetHolidayListInputs returns.
                        newInputs = CSVInputUtil.GetHolidayListInputs(scope, actionSettings);
                        break;
                    case GingerEx.ExchAudit.Action.SetPortalProperty:
                        GingerEx.UtilityUI.ActionUI.PortalPermissions portalPermissions = new GingerEx.UtilityUI.ActionUI.PortalPermissions(scope);
                        if (portalPermissions.ShowDialog() == DialogResult.OK)
                        {
                            newInputs.Add(portalPermissions.Settings);
                        }

                        break;
                    case GingerEx.ExchAudit.Action.UpdateLicense:
                        
                        // A single selection goes through GetEditObjectSettings, which opens the
                        // single-user licence window; several selections use the multi-user window
                        // here.
                        if (selectedObjects.Count == 1)
                        {
                            newInputs = GetEditObjectSettings(scope, actionSettings, selectedObjects[0]);
                        }
                        else
                        {
                            MultiLicenceWin addRemoveLicense = new MultiLicenceWin(scope, selectedObjects);
                            if (addRemoveLicense.ShowDialog() == true)
                            {
                                newInputs.AddRange(addRemoveLicense.Settings);
                            }
                        }
                        break;
                    case GingerEx.ExchAudit.Action.AddLicense:
                        MultiLicenceWin addLicense = new MultiLicenceWin(scope, selectedObjects);
                        if (addLicense.ShowDialog() == true)
                        {
                            newInputs.AddRange(addLicense.Settings);
                        }
                        break;
                    case GingerEx.ExchAudit.Action.CreateOneDriveForUsers:
                        // Reads the AD users target, stamps it with the scope's organisation, and
                        // selects UPNs whose OneDrive state is one of the listed values or NULL.
                        GingerEx.Database.TargetDetail targetDetail = DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals(Target.ADUsers.ToString())).FirstOrDefault();
                        targetDetail.OrganisationName = scope.OrganizationName;
                        string query = string.Format(@"SELECT [UPN] FROM {0} WHERE [oneDriveState] IN ('License Not Assigned','New','Not Created') OR ([oneDriveState] IS NULL)", targetDetail.ViewName);
                        string filter = string.Empty;
                        // The view is queried only when its table exists. Otherwise filter stays
                        // empty and the refresh branch below runs.
                        if (DBManager.IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName))
                        {
                            List<Dictionary<string, object>> drDatas = DBManager.GetDataAsDic(targetDetail.DatabaseName, query);
                            if (drDatas.Count > 0 && drDatas[0].ContainsKey("UPN"))
                            {
                                // Only the first row's UPN value is used, cut down to the text
                                // before the first Constants.CONSTRING. For a value "A" +
                                // CONSTRING + "B", filter becomes "A".
                                filter = drDatas[0]["UPN"].ToString();
                                filter = filter.Remove(filter.IndexOf(Constants.CONSTRING));
                            }
                        }
                        // in case data is empty call refreh button of Ad users view
                        if (string.IsNullOrEmpty(filter))
                        {
                            // Builds a new ScopeConfig from scope and switches it to Office365 for
                            // the refresh.
                            ScopeConfig officeScope = new ScopeConfig(scope);
                            officeScope.ScopeType = ScopeType.Office365;
                            // ShowDialog is modal, so the re-query below runs only after the
                            // Loader dialog has closed.
                            Loader exchangeCheckLoader = new Loader(() => ExchangeData.UpdateExchangeData(officeScope, targetDetail));
                            exchangeCheckLoader.ShowDialog();
                            List<Dictionary<string, object>> drDatasAfterRefresh = DBManager.GetDataAsDic(targetDetail.DatabaseName, query);
                            if (drDatasAfterRefresh.Count > 0 && drDatasAfterRefresh[0].ContainsKey("UPN"))
                            {
                                filter = drDatasAfterRefresh[0]["UPN"].ToString();
                                filter = filter.Remove(filter.IndexOf(Constants.CONSTRING));
                            }
                        }
                        // The filter is added even when still empty, so this action always gets
                        // exactly one element.
                        newInputs.Add(filter);
                        break;

                    case GingerEx.ExchAudit.Action.UpdateSPOUserProfile:
                        // targetDetail and query are reused from the CreateOneDriveForUsers
                        // section, since a switch shares one variable scope across its sections.
                        targetDetail = DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals(Target.SPOSites.ToString())).FirstOrDefault();
                        targetDetail.OrganisationName = scope.OrganizationName;
                        // Turns the selected objects' UPN values into the list text placed inside
                        // the SQL IN clause.
                        string selectedEmails = StringResolver.GetSqlQueryForListValues(selectedObjects.Select(a => a[Headers.UPN].ToString()).ToList());
                        // Each matching row yields one column, selectedemailobject, built by
                        // string concatenation into a JSON-shaped object. Doubled braces escape
                        // string.Format, and doubled quotes are literal quotes in the verbatim
                        // string. The licence view is joined on UserPrincipalName = email.
                        query = string.Format(@"SELECT '{{""title"":""'+la.title+'"",""email"":""'+la.email+'"",""lastSignInTime"":""'+u.lastSignInTime+'"",""isAdmin"":""'+[CommaSeperatedNotNone]+'"",""userLicenseType"":""'+[NoOfLicenseAssigned]+'""}}' as selectedemailobject from {0} la JOIN " + Ginger.Database.Common.Table.ODUSERSLICENSE.ViewName + @" u ON u.UserPrincipalName=la.email WHERE la.email IN (" + selectedEmails + ")", targetDetail.ViewName);
                        List<Dictionary<string, object>> drDataUserCsv = DBManager.GetDataAsDic(targetDetail.DatabaseName, query);
                        // Converting data to list of dictionary
                        newInputs.Add(drDataUserCsv.Select(k => k.Select(b => new KeyValuePair<string, string>(b.Key, b.Value != null ? b.Value.ToString() : null)).ToDictionary(kv => kv.Key, v => v.Value)).ToList());

                        break;

                    case GingerEx.ExchAudit.Action.UpdateProfile:
                        UpdateProfile UpdateProfile = new UpdateProfile(scope, selectedObjects);

                        if (UpdateProfile.ShowDialog() == true)
                        {
                            // Two elements: the profile detail, then the selected objects it
                            // applies to.
                            newInputs.Add(UpdateProfile.ProfileDetail);
                            newInputs.Add(selectedObjects);
                        }
                        break;
                    case GingerEx.ExchAudit.Action.EditMailbox:
                        EditMailbox editMailbox = new EditMailbox(scope, selectedObjects);

                        if (editMailbox.ShowDialog() == true)
                        {
                            newInputs.Add(editMailbox.Settings);
                        }
                        break;
                    case (GingerEx.ExchAudit.Action.CreateBulkUsers):
                        GingerEx.UtilityUI.ActionUI.CreateBulkUsers createBulkUsers = new GingerEx.UtilityUI.ActionUI.CreateBulkUsers(scope);
                        if (createBulkUsers.ShowDialog() == DialogResult.OK)
                        {
                            // Settings is cast to List<object> and spread flat into the result.
                            newInputs.AddRange((List<object>)createBulkUsers.Settings);
                        }
                        break;
                    case (GingerEx.ExchAudit.Action.CreateSharedMailBox):
                        CreateSharedMailbox createSharedMailbox = new CreateSharedMailbox(scope);
                        if (createSharedMailbox.ShowDialog() == true)
                        {
                            newInputs.AddRange(createSharedMailbox.Setting);
                        }
                        break;
                    case GingerEx.ExchAudit.Action.AssingOWAPolicy:
                        GingerEx.UtilityUI.ActionUI.ManageOWAPolicy assignOWApolicy = new GingerEx.UtilityUI.ActionUI.ManageOWAPolicy(scope, selectedObjects);
                        if (assignOWApolicy.ShowDialog() == DialogResult.OK)
                        {
                            newInputs.AddRange((List<object>)assignOWApolicy.Settings);
                        }
                        break;
                    case GingerEx.ExchAudit.Action.DownloadFile:
                        GingerEx.UtilityUI.SharePointUI.DownloadFile downloadFile = new GingerEx.UtilityUI.SharePointUI.DownloadFile(selectedObjects);
                        if (downloadFile.ShowDialog() == true)
                        {
                            newInputs.AddRange((List<object>)downloadFile.Settings);
                        }
                        break;
                    case (GingerEx.ExchAudit.Action.ManageMessageRestriction):
                        MessageRestriction messageRestriction = new MessageRestriction(scope, selectedObjects);
                        if (messageRestriction.ShowDialog() == true)
                        {
                            newInputs.AddRange(messageRestriction.Settings);
                        }
                        break;
                    case (GingerEx.ExchAudit.Action.ManageMembership):
                        GingerEx.UtilityUI.ActionUI.MembersManagement membership = new GingerEx.UtilityUI.ActionUI.MembersManagement(scope, selectedObjects);
                        if (membership.ShowDialog() == DialogResult.OK)
                        {
                            newInputs.AddRange((List<object>)membership.Settings);
                        }
                        break;
                    case GingerEx.ExchAudit.Action.DeleteObject:
                        // Answering No leaves the list empty; Yes collects the generic inputs.
                        if (MessageBox.Show("Are you sure you want to delete selected group?", GingerEx.ExchAudit.Action.DeleteObject, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                        {
                            newInputs = GetDefaultInputs(scope, actionSettings, selectedObjects);
                        }
                        break;

                    case (GingerEx.ExchAudit.Action.EditMailAddresses):
                        GingerEx.UtilityUI.ActionUI.EditMailAddresses editMailAddresses = new GingerEx.UtilityUI.ActionUI.EditMailAddresses(scope, selectedObjects);
                        if (editMailAddresses.ShowDialog() == DialogResult.OK)
                        {
                            newInputs.Add(editMailAddresses.Settings);
                        }
                        break;
                    case GingerEx.ExchAudit.Action.EditGroupPermission:
                        GingerEx.UtilityUI.ActionUI.GroupPermission groupPermission = new GingerEx.UtilityUI.ActionUI.GroupPermission(scope, selectedObjects);
                        if (groupPermission.ShowDialog() == DialogResult.OK)
                        {
                            newInputs.Add(groupPermission.Settings);
                            // Two elements: the chosen settings, then the isAdd flag.
                            newInputs.Add(groupPermission.isAdd);
                        }
                        break;
                    case GingerEx.ExchAudit.Action.UploadVideo:
                        ValtaDex.UtilityUI.ActionUI.O365Video.VideoUpload videoUploadInput = new ValtaDex.UtilityUI.ActionUI.O365Video.VideoUpload(scope, selectedObjects);
                        if (videoUploadInput.ShowDialog() == true)
                        {
                            newInputs.AddRange(videoUploadInput.Settings);
                        }
                        break;
                    case GingerEx.ExchAudit.Action.VideoUploadCSV:
                        newInputs.AddRange(CSVInputUtil.GetVideoUploadInputs(scope, actionSettings));
                        break;
                    case GingerEx.ExchAudit.Action.EditPermission:
                        // Reads the generic form's output and reshapes it. The first input is
                        // taken as a dictionary, and its first value becomes the new permission,
                        // copied under "DCAccess". For a first input {"Access":"Read"}, the result
                        // is [[{"Access":"Read","DCAccess":"Read"}], "Read"].
                        List<object> permissionInputs = GetDefaultInputs(scope, actionSettings, selectedObjects);
                        if (permissionInputs.Count > 0)
                        {
                            Dictionary<string, string> tempObject = (Dictionary<string, string>)permissionInputs[0];

                            string changedPermission = tempObject.Values.First();
                            tempObject["DCAccess"] = changedPermission;
                            List<Dictionary<string, string>> selectedObjects1 = new List<Dictionary<string, string>>() { tempObject }; ;
                            newInputs.Add(selectedObjects1); //edit only need one object so selecting first
                            newInputs.Add(changedPermission);
                        }
                        break;
                    default:
                        // Any action without its own case gets the generic CustomInput form.
                        newInputs = GetDefaultInputs(scope, actionSettings, selectedObjects);
                        break;
                }


            }
            else
            {
                MessageBox.Show(msg, "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return newInputs;
        }

        /// <summary>
        /// Builds a CustomInput form titled with the action name and fills it through ViewUpdate.
        /// The form is shown only when the action has visible report inputs; otherwise its Settings
        /// are taken without showing it.
        /// </summary>
        private static List<object> GetDefaultInputs(ScopeConfig scope, ActionSettings actionSettings, List<Dictionary<string, string>> selectedObjects)
        {
            List<object> newInputs = new List<object>();

            CustomInput customInput = new CustomInput();
            customInput.Text = actionSettings.ActionName;
            customInput.ViewUpdate(selectedObjects, actionSettings, scope);

            // Inputs starting with the RDPNameUpdate or eMailNameUpdate prefixes are left out of
            // the visible count, case-insensitively. Inputs containing "provider" get extra height
            // below.
            int reportInputs = actionSettings.GetReportInputs().Where(a => !(a.StartsWith(Constants.RDPNameUpdate, StringComparison.OrdinalIgnoreCase) || a.StartsWith(Constants.eMailNameUpdate, StringComparison.OrdinalIgnoreCase))).Count();
            int reportControl = actionSettings.GetReportInputs().Where(a => a.ToLower().Contains("provider")).Count();
            if (reportInputs > 0)
            {
                // 26 pixels per visible input plus 100, plus 20 per provider input. For 3 inputs,
                // one of them a provider, that is 3*26+100+20 = 198, or 213 after the adjustment
                // below.
                int height = reportInputs * 26 + 100 + reportControl * 20;

                Version version = new Version(6, 2, 9200, 0);  //window 8.0 version
                if (System.Environment.OSVersion.Version >= version)
                {
                    // Adds 15 pixels of height on Windows 8 and later.
                    height += 15;
                }
                customInput.Size = new System.Drawing.Size(510, height);

                if (customInput.ShowDialog() == DialogResult.OK)
                {
                    newInputs.AddRange((List<object>)customInput.Settings);
                }
            }
            else
            {
                string msg = string.Empty;
                // The validation message is discarded; Settings is read right after this call.
                customInput.IsValid(ref msg);
                newInputs.AddRange((List<object>)customInput.Settings);
            }

            return newInputs;
        }

        /// <summary>
        /// Handles edits that start from one object, branching on ActionID. These three cases open
        /// their dialogs directly, without the license check done in GetRequiredObjectSettings.
        /// </summary>
        public static List<object> GetEditObjectSettings(ScopeConfig scope, ActionSettings actionSettings, Dictionary<string, string> selectedObject)
        {
            List<object> newInputs = new List<object>();
            switch (actionSettings.ActionID)
            {
                case GingerEx.ExchAudit.Action.UpdateLicense:
                    SingleLicenceWin AddRemoveLicense = new SingleLicenceWin(scope, selectedObject);
                    if (AddRemoveLicense.ShowDialog() == true)
                    {
                        newInputs.AddRange(AddRemoveLicense.Settings);
                    }
                    break;
                case GingerEx.ExchAudit.Action.UpdateProfile:
                    UpdateProfile UpdateProfile = new UpdateProfile(scope, new List<Dictionary<string, string>>() { selectedObject });

                    if (UpdateProfile.ShowDialog() == true)
                    {
                        newInputs.Add(UpdateProfile.ProfileDetail);
                        // The single object is wrapped in a list so the output matches the
                        // multi-object UpdateProfile shape: profile detail, then a list of
                        // objects.
                        newInputs.Add(new List<Dictionary<string, string>>() { selectedObject });
                    }
                    break;
                case GingerEx.ExchAudit.Action.AddPermissions:
                    EditPremissions editPremissions = new EditPremissions(scope, selectedObject);

                    if (editPremissions.ShowDialog() == true)
                    {
                        newInputs.Add(editPremissions.Settings);
                    }
                    break;
                default:
                    // Any other action wraps the object in a one-element list and goes through the
                    // full GetRequiredObjectSettings path, including its license check.
                    newInputs = GetRequiredObjectSettings(scope, actionSettings, new List<Dictionary<string, string>>() { selectedObject });
                    break;
            }

            return newInputs;
        }

        /// <summary>
        /// args[0] is the new user name and args[1] the new domain, and Constants.KEEP in either
        /// means "keep the current part". Returns changed copies only for objects whose UPN differs
        /// from the original, ignoring case. If both are KEEP, or only the domain is KEEP, no UPN
        /// is rewritten and nothing is returned.
        /// </summary>
        public static List<Dictionary<string, string>> UpdateNewUPNObjects(List<Dictionary<string, string>> selectedObjects, List<object> args)
        {
            List<Dictionary<string, string>> updatedObjects = new List<Dictionary<string, string>>();
            // Iterates a snapshot copy of selectedObjects.
            foreach (Dictionary<string, string> obj in selectedObjects.ToList())
            {
                string userName = args[0].ToString();
                string domain = args[1].ToString();
                // The dictionary copy constructor duplicates the entries, so edits here do not
                // touch the caller's dictionaries.
                Dictionary<string, string> updatedProcObj = new Dictionary<string, string>(obj);
                if (!userName.Equals(Constants.KEEP) && !domain.Equals(Constants.KEEP))
                {
                    // Both parts given: the UPN becomes userName + separator + domain, and
                    // USERACCESS gets the same value.
                    updatedProcObj[Headers.UPN] = userName + Constants.UPN_DOMAIN_SEPERATOR + domain;
                    updatedProcObj[Headers.USERACCESS] = userName + Constants.UPN_DOMAIN_SEPERATOR + domain;
                }
                else if (userName.Equals(Constants.KEEP) && !domain.Equals(Constants.KEEP))
                {
                    // Only the domain changes: the user part comes from
                    // StringResolver.GetDomainResolvedUserName on the current UPN, and USERACCESS
                    // then mirrors the new UPN.
                    updatedProcObj[Headers.UPN] = StringResolver.GetDomainResolvedUserName(updatedProcObj[Headers.UPN]) + Constants.UPN_DOMAIN_SEPERATOR + domain;
                    updatedProcObj[Headers.USERACCESS] = updatedProcObj[Headers.UPN];
                }
                if (updatedProcObj.ContainsKey(Headers.Primary_Address))
                {
                    // Keeps the primary address equal to the UPN wherever the object has that key,
                    // even when the UPN is unchanged.
                    updatedProcObj[Headers.Primary_Address] = updatedProcObj[Headers.UPN];
                }
                // Compares with the untouched original obj, so an object that only differs in
                // letter case is not returned.
                if (!obj[Headers.UPN].Equals(updatedProcObj[Headers.UPN], StringComparison.OrdinalIgnoreCase))
                {
                    updatedObjects.Add(updatedProcObj);
                }
            }

            return updatedObjects;
        }

        /// <summary>
        /// Contacts map to the AD contacts target, and every other target value maps to
        /// distribution groups. The target's data is refreshed through the Loader before it is
        /// read, so members come from a fresh view.
        /// </summary>
        public static List<Dictionary<string, string>> GetGroupMembers(ScopeConfig scope, string target, List<Dictionary<string, string>> selectedObjects)
        {
            List<Dictionary<string, string>> memberObjects = new List<Dictionary<string, string>>();
            GingerEx.Database.TargetDetail targetDetail = null;
            if (target.Equals(Target.Contacts.ToString()))
            {
                targetDetail = DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals(Target.ADContacts.ToString())).FirstOrDefault();
            }
            else
            {
                targetDetail = DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals(Target.DistributionGroups.ToString())).FirstOrDefault();
            }
            targetDetail.OrganisationName = scope.OrganizationName;
            ScopeConfig officeScope = new ScopeConfig(scope);
            officeScope.ScopeType = ScopeType.Office365;
            Loader exchangeCheckLoader = new Loader(() => ExchangeData.UpdateExchangeData(officeScope, targetDetail));
            exchangeCheckLoader.ShowDialog();
            // The selected objects' UPNs form the IN list used to pick their rows from the view.
            string selectedObjForQuery = StringResolver.GetSqlQueryForListValues(selectedObjects.Select(a => a[Headers.UPN].ToString()).ToList());

            string query = string.Format(@"select * from {0} where UPN in (" + selectedObjForQuery + ")", targetDetail.ViewName);

            List<Dictionary<string, object>> drData = DBManager.GetDataAsDic(targetDetail.DatabaseName, query);
            if (drData.Count > 0)
            {
                // Each row's Members value is taken as text. Distinct removes repeats across rows
                // using case-sensitive string comparison, and empty values are skipped.
                foreach (string upn in (drData.Select(a => a["Members"].ToString()).ToList()).Distinct())
                {
                    if (!string.IsNullOrEmpty(upn))
                    {
                        Dictionary<string, string> temp = new Dictionary<string, string>();
                        temp[Headers.UPN] = upn.ToString();
                        temp[Headers.Primary_Address] = upn.ToString();
                        // Each member becomes a new object with UPN and Primary_Address set to the
                        // same value and its user type set to Office365.
                        temp[Headers.USERTYPE] = ScopeType.Office365.ToString();
                        memberObjects.Add(temp);
                    }
                }
            }

            return memberObjects;
        }
    }
}

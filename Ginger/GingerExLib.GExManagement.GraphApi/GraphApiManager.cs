/*
 * Applies an upload or channel-membership action to Microsoft 365 groups, one channel at a time,
 * through the Graph helper. The last entry of targetObjects is read as a map of channel names,
 * either to files to upload or to PermissionSettings, whose users are flattened into one item
 * each; scope and objects are not read here. Each channel's group is found by exact name and
 * created only for CSVVideoChannelCreation. Every item gets its own result row and status, so one
 * failure does not stop the rest. The cancel flag is checked before each item, and the callback
 * gets the rows so far after each one.
 */
using ElreVan.Utilities;
using GingerEx.ExchAudit;
using GingerEx.Settings;
using GingerEx.Utilities;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Linq;
using Graph = PlannerLib.Consent.GraphApi;

namespace GingerExLib.GExManagement.GraphApi
{
    /// <summary>
    /// Runs the video actions through Microsoft Graph (as the account signed in to GraphApi). A
    /// video channel is the Microsoft 365 group of its name: its videos are the group's files, its
    /// roles its members, and a new channel is a new group. The last input gives, per channel,
    /// the files to upload (UploadVideo: "Original", CSV: "File") or the role changes
    /// (PermissionSettings; the channel role windows give only that input). Each file or user gives one row ("Channel", "Object", "Status",
    /// "SessionID"), handed to the callback; a cancel (ActionThreadCancelled) stops the run before
    /// the next one.
    /// </summary>
    public static class GraphApiManager
    {
        /// <summary>
        /// ExecuteAction only reads this flag; when it is true, the method returns the rows
        /// gathered so far before the next item.
        /// </summary>
        public static bool ActionThreadCancelled = false;

        public static List<Dictionary<string, object>> ExecuteAction(ScopeConfig scope, ActionSettings actionSettings, List<Dictionary<string, string>> objects, List<object> targetObjects, ActionUpdateDelegate callback)
        {
            List<Dictionary<string, object>> results = new List<Dictionary<string, object>>();
            // Both upload actions read the file map; every other action ID, channel creation
            // included, reads the permission map.
            bool isUpload = actionSettings.ActionID == GingerEx.ExchAudit.Action.UploadVideo || actionSettings.ActionID == GingerEx.ExchAudit.Action.VideoUploadCSV;
            IEnumerable<KeyValuePair<string, List<object>>> channels = isUpload
                ? ((Dictionary<string, List<Dictionary<string, string>>>)targetObjects.Last()).Select(c => new KeyValuePair<string, List<object>>(c.Key, c.Value.Cast<object>().ToList()))
                : ((Dictionary<string, List<PermissionSettings>>)targetObjects.Last()).Select(c => new KeyValuePair<string, List<object>>(c.Key, c.Value.SelectMany(p => p.Objects.Select(u => (object)Tuple.Create(p, u))).ToList()));
            foreach (KeyValuePair<string, List<object>> channel in channels)
            {
                // Among the search results, only a group whose display name equals the channel
                // name, ignoring case, is used.
                Group group = Graph.SearchGroups(channel.Key).FirstOrDefault(g => string.Equals(g.DisplayName, channel.Key, StringComparison.OrdinalIgnoreCase));
                if (group == null && actionSettings.ActionID == GingerEx.ExchAudit.Action.CSVVideoChannelCreation)
                {
                    // The mail nickname is the channel name with special characters removed; the
                    // group is a private unified group.
                    group = Graph.AddGroup(new Group { DisplayName = channel.Key, MailNickname = PlannerAddIn.BE.Common.RemoveSpecialCharacters(channel.Key), GroupTypes = new[] { "Unified" }, MailEnabled = true, SecurityEnabled = false, Visibility = "Private" });
                }
                foreach (object item in channel.Value)
                {
                    if (ActionThreadCancelled)
                    {
                        return results;
                    }
                    Dictionary<string, object> result = new Dictionary<string, object> { { "Channel", channel.Key } };
                    try
                    {
                        // Without a group, every item of the channel still produces a Failed row
                        // carrying this message.
                        if (group == null)
                        {
                            throw new InvalidOperationException("There is no channel " + channel.Key + ".");
                        }
                        if (isUpload)
                        {
                            Dictionary<string, string> file = (Dictionary<string, string>)item;
                            // "File" is preferred when present, otherwise "Original"; the row's
                            // detail becomes the uploaded item's WebUrl.
                            result[ActionManager.ObjectColumn] = file.ContainsKey("File") ? file["File"] : file["Original"];
                            result[ActionManager.DetailColumn] = Graph.UploadAttachment(group.Id, (string)result[ActionManager.ObjectColumn]).WebUrl;
                        }
                        else
                        {
                            Tuple<PermissionSettings, UserDetails> change = (Tuple<PermissionSettings, UserDetails>)item;
                            result[ActionManager.ObjectColumn] = change.Item2.Identity;
                            // Strips the "VideoChannelRole_" prefix, so "VideoChannelRole_X" is
                            // shown as "X".
                            result["Role"] = change.Item1.Permission.ToString().Replace("VideoChannelRole_", string.Empty);
                            User user = Graph.SearchUsers(change.Item2.Identity).FirstOrDefault() ?? throw new InvalidOperationException("There is no user " + change.Item2.Identity + ".");
                            // Members are read again for each item, so earlier changes to the same
                            // channel are taken into account.
                            bool isMember = Graph.GetGroupMembers(group.Id).Any(m => m.Id == user.Id);
                            // A member is added or removed only when needed; an already-matching
                            // state makes no call and is still reported as Success.
                            if (change.Item1.IsAddPermission && !isMember)
                            {
                                Graph.AddGroupMember(group.Id, user);
                            }
                            else if (!change.Item1.IsAddPermission && isMember)
                            {
                                Graph.RemoveGroupMember(group.Id, user.Id);
                            }
                            result[ActionManager.DetailColumn] = (change.Item1.IsAddPermission ? "Added to " : "Removed from ") + channel.Key;
                        }
                        result[ActionManager.StatusColumn] = "Success";
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and recorded on the row, and the loop goes on with
                        // the next item.
                        Tracer.LogException(ex);
                        result[ActionManager.StatusColumn] = "Failed";
                        result[ActionManager.DetailColumn] = GingerEx.Utilities.Common.GetDetailedMsg(ex);
                    }
                    results.Add(result);
                    // Each call gets a copy of all rows so far.
                    callback?.Invoke(results.ToList());
                }
            }
            return results;
        }
    }
}

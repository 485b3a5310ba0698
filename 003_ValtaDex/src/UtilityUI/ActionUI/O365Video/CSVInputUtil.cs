/*
 * Builds input lists for video-channel and room-holiday actions: each method opens a CsvImporter
 * dialog with a fixed set of column names and reshapes the rows the user selects. If the dialog is
 * not confirmed, the method returns an empty list. For the three video methods, the result holds
 * the raw selected rows first, then a dictionary keyed by ChannelName with case ignored. Upload
 * rows that point at a folder are expanded into one entry per .mp4 file beneath it, and the two
 * permission methods turn role columns into PermissionSettings entries.
 */
using GingerEx.ExchAudit;
using GingerEx.Settings;
using GingerEx.Utilities;
using ValtaDex.UtilityUI.CustomAction;
using System;
using System.Collections.Generic;

namespace ValtaDex.UtilityUI.ActionUI.O365Video
{
    public class CSVInputUtil
    {
        /// <summary>
        /// Returns [selectedRows, channel-to-files map]. Rows whose ChannelName differs only in
        /// case, such as "Sales" and "sales", append to the same list because the map uses
        /// OrdinalIgnoreCase.
        /// </summary>
        public static List<object> GetVideoUploadInputs(ScopeConfig scope, ActionSettings actionSettings)
        {
            List<object> inputs = new List<object>();

            List<string> colNames = new List<string>() { "ChannelName", "File", "Label", "ACL" };
            try
            {
                CsvImporter importer = new CsvImporter(actionSettings, scope, "OutlookVideoUpload", true);
                importer.SetComboColumn(colNames, null);
                if (importer.ShowDialog().Value)
                {
                    List<Dictionary<string, string>> selectedObj = importer.GetSelectedObj();
                    inputs.Add(selectedObj);

                    Dictionary<string, List<Dictionary<string, string>>> videoFiles
                        = new Dictionary<string, List<Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);

                    foreach (Dictionary<string, string> item in selectedObj)
                    {
                        // Each row must carry ChannelName and File keys, otherwise the dictionary
                        // indexer throws. An existing list for the channel is reused so later rows
                        // append to it.
                        List<Dictionary<string, string>> files = videoFiles.ContainsKey(item["ChannelName"]) ? videoFiles[item["ChannelName"]] :
                            new List<Dictionary<string, string>>();

                        string target = item["File"];
                        // A path that does not exist on disk is not dropped; the original row is
                        // added unchanged in the else branch below.
                        if (Common.FileOrDirectoryExists(target))
                        {
                            // A directory is searched recursively for *.mp4. For example, a folder
                            // holding a.mp4 and sub/b.mp4 yields two entries.
                            if ((System.IO.File.GetAttributes(target) & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
                            {
                                string[] paths = System.IO.Directory.GetFiles(target, "*.mp4", System.IO.SearchOption.AllDirectories);
                                List<Dictionary<string, string>> pathFiles = new List<Dictionary<string, string>>();
                                foreach (string path in paths)
                                {
                                    // Each expanded entry holds only File and, when the source row
                                    // has it, ACL; Label is not copied, so folder-derived files
                                    // carry no label.
                                    Dictionary<string, string> newItem = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                                    newItem["File"] = path;
                                    if (item.ContainsKey("ACL"))
                                        newItem["ACL"] = item["ACL"];
                                    pathFiles.Add(newItem);
                                }

                                files.AddRange(pathFiles);
                            }
                            else
                            {
                                // A single existing file keeps the whole original row, Label
                                // included.
                                files.Add(item);
                            }
                        }
                        else
                        {
                            files.Add(item);
                        }

                        // Writing back is what stores a newly created list; for a channel already
                        // present it reassigns the same list.
                        videoFiles[item["ChannelName"]] = files;
                    }

                    inputs.Add(videoFiles);
                } 
            }
            catch (Exception)
            {
                throw;
            }
            return inputs;
        }

        /// <summary>
        /// Returns [selectedRows, channel-to-permissions map]. Each row describes one user, and
        /// each non-empty role column yields one PermissionSettings for that user. A value equal to
        /// "y" in any case sets IsAddPermission true; any other non-empty value sets it false. For
        /// example, OwnerAdd "Y", EditorAdd "n", ViewerAdd "" gives an owner entry with true, an
        /// editor entry with false and no viewer entry.
        /// </summary>
        public static List<object> GetChannelPermissionInputs(ScopeConfig scope, ActionSettings actionSettings)
        {
            List<object> inputs = new List<object>();

            List<string> colNames = new List<string>() { "ChannelName", "User", "OwnerAdd", "EditorAdd", "ViewerAdd" };
            CsvImporter importer = new CsvImporter(actionSettings, scope, "OutlookVideoChannelPermission", true);
            importer.SetComboColumn(colNames, null);
            if (importer.ShowDialog().Value)
            {
                List<Dictionary<string, string>> selectedObj = importer.GetSelectedObj();
                inputs.Add(selectedObj);
                Dictionary<string, List<PermissionSettings>> permissions = new Dictionary<string, List<PermissionSettings>>(StringComparer.OrdinalIgnoreCase);
                foreach (Dictionary<string, string> item in selectedObj)
                {
                    // Rows for the same channel, compared without case, accumulate in one list, so
                    // several users of one channel end up together.
                    List<PermissionSettings> perms = permissions.ContainsKey(item["ChannelName"]) ? permissions[item["ChannelName"]] :
                        new List<PermissionSettings>();

                    // An empty role column produces no entry at all, which is different from a
                    // non-"y" value producing a false entry.
                    if (! string.IsNullOrEmpty(item["OwnerAdd"]))
                    {
                        PermissionSettings perm = new PermissionSettings
                        {
                            Permission = Permission.VideoChannelRole_Owner,
                            Objects = new List<UserDetails>() { new UserDetails { DisplayName = item["User"], Identity = item["User"] } },
                            IsAddPermission = item["OwnerAdd"].ToLower().Equals("y") ? true : false
                        };
                        perms.Add(perm);
                    }
                    if (!string.IsNullOrEmpty(item["EditorAdd"]))
                    {
                        PermissionSettings perm = new PermissionSettings
                        {
                            Permission = Permission.VideoChannelRole_Editor,
                            Objects = new List<UserDetails>() { new UserDetails { DisplayName = item["User"], Identity = item["User"] } },
                            IsAddPermission = item["EditorAdd"].ToLower().Equals("y") ? true : false
                        };
                        perms.Add(perm);
                    }
                    if (!string.IsNullOrEmpty(item["ViewerAdd"]))
                    {
                        PermissionSettings perm = new PermissionSettings
                        {
                            Permission = Permission.VideoChannelRole_Viewer,
                            Objects = new List<UserDetails>() { new UserDetails { DisplayName = item["User"], Identity = item["User"] } },
                            IsAddPermission = item["ViewerAdd"].ToLower().Equals("y") ? true : false
                        };
                        perms.Add(perm);
                    }

                    permissions[item["ChannelName"]] = perms;
                }

                inputs.Add(permissions);
            }
            return inputs;
        }

        /// <summary>
        /// Returns [selectedRows, channel-to-permissions map]. Here each role column lists several
        /// users joined by "%%%", and every entry built has IsAddPermission true. For example,
        /// OwnerUsers "u1%%%u2%%%" yields one owner entry with two UserDetails, because
        /// RemoveEmptyEntries drops the empty trailing piece.
        /// </summary>
        public static List<object> GetChannelProvisioningInputs(ScopeConfig scope, ActionSettings actionSettings)
        {
            List<object> inputs = new List<object>();

            List<string> colNames = new List<string>() { "ChannelName", "OwnerUsers", "EditorUsers", "ViewerUsers" };
            CsvImporter importer = new CsvImporter(actionSettings, scope, "OutlookVideoChannelProvisioning", true);
            importer.SetComboColumn(colNames, null);
            if (importer.ShowDialog().Value)
            {
                List<Dictionary<string, string>> selectedObj = importer.GetSelectedObj();
                inputs.Add(selectedObj);
                Dictionary<string, List<PermissionSettings>> permissions = new Dictionary<string, List<PermissionSettings>>(StringComparer.OrdinalIgnoreCase);
                foreach (Dictionary<string, string> item in selectedObj)
                {
                    List<PermissionSettings> perms = permissions.ContainsKey(item["ChannelName"]) ? permissions[item["ChannelName"]] :
                        new List<PermissionSettings>();

                    // A column made only of separators, such as "%%%", passes this check but
                    // yields an entry whose Objects list is empty.
                    if (!string.IsNullOrEmpty(item["OwnerUsers"]))
                    {
                        PermissionSettings perm = new PermissionSettings
                        {
                            Permission = Permission.VideoChannelRole_Owner,
                            IsAddPermission = true,
                            Objects = new List<UserDetails>()
                        };

                        // Each user name is used both as DisplayName and as Identity.
                        foreach (string user in item["OwnerUsers"].ToString().Split(new string[] { "%%%" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            perm.Objects.Add(new UserDetails { DisplayName = user, Identity = user });
                        }
                        perms.Add(perm);
                    }
                    if (!string.IsNullOrEmpty(item["EditorUsers"]))
                    {
                        PermissionSettings perm = new PermissionSettings
                        {
                            Permission = Permission.VideoChannelRole_Editor,
                            IsAddPermission = true,
                            Objects = new List<UserDetails>()
                        };

                        foreach (string user in item["EditorUsers"].ToString().Split(new string[] { "%%%" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            perm.Objects.Add(new UserDetails { DisplayName = user, Identity = user });
                        }
                        perms.Add(perm);
                    }
                    if (!string.IsNullOrEmpty(item["ViewerUsers"]))
                    {
                        PermissionSettings perm = new PermissionSettings
                        {
                            Permission = Permission.VideoChannelRole_Viewer,
                            IsAddPermission = true,
                            Objects = new List<UserDetails>()
                        };

                        foreach (string user in item["ViewerUsers"].ToString().Split(new string[] { "%%%" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            perm.Objects.Add(new UserDetails { DisplayName = user, Identity = user });
                        }
                        perms.Add(perm);
                    }

                    permissions[item["ChannelName"]] = perms;
                }

                inputs.Add(permissions);
            }
            return inputs;
        }

        /// <summary>
        /// Returns the importer's SelectedObjects without grouping or reshaping; the list stays
        /// empty if the dialog is cancelled.
        /// </summary>
        public static List<object> GetHolidayListInputs(ScopeConfig scope, ActionSettings actionSettings)
        {
            List<object> result = new List<object>();

            List<string> colNames = new List<string>() { "Date", "CountryOrRegion", "Name" };
            CsvImporter importer = new CsvImporter(actionSettings, scope, "OutlookRoomHolidayList", true);
            importer.SetComboColumn(colNames, null);
            if (importer.ShowDialog().Value)
            {
                importer.GetSelectedObj();
                // result is replaced by the importer's SelectedObjects, which is read only after
                // GetSelectedObj has run.
                result = importer.SelectedObjects;
            }

            return result;
        }
    }
}

// Stand-in for the Active Directory object picker (the Windows dialog IDsObjectPicker behind
// ObjectPicker.DsObjectPicker), which exists only on Windows: a plain Windows Forms dialog in which
// the objects are named, one per line; each becomes a DSObject under the given LDAP path, with a
// GUID that its name gives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace ObjectPicker
{
    /// <summary>The kinds of directory object the picker offers.</summary>
    [Flags]
    public enum ScopeFilter
    {
        Users = 1,
        Groups = 2,
        Computers = 4,
        Contacts = 8,
        All = Users | Groups | Computers | Contacts
    }

    /// <summary>An object picked: its LDAP path, name and GUID.</summary>
    public class DSObject
    {
        public string ADsPath { get; set; }
        public string Name { get; set; }
        public string ObjectGuid { get; set; }
    }

    /// <summary>The attribute names the pickers' macros ask for.</summary>
    public static class LdapInfo
    {
        public const string dn = "dn";
        public const string name = "name";
        public const string objectGuid = "objectGuid";
        public const string ObjectName = "ObjectName";
    }

    public class DsObjectPicker
    {
        private readonly string path;
        private readonly bool isMultiSelect;

        /// <summary>A picker of any object under the path (an "LDAP://" path; other text is the dialog's title).</summary>
        public DsObjectPicker(string path, bool showAdvancedView, bool isMultiSelect, string userName, string password)
            : this(path, ScopeFilter.All, isMultiSelect, userName, password)
        {
        }

        public DsObjectPicker(string path, ScopeFilter filter, bool isMultiSelect, string userName, string password)
        {
            this.path = path ?? string.Empty;
            this.isMultiSelect = isMultiSelect;
            Filter = filter;
        }

        public ScopeFilter Filter { get; }

        /// <summary>The objects picked; null until the dialog closes with OK.</summary>
        public List<DSObject> SelectedObjects { get; private set; }

        public DialogResult ShowDialog()
        {
            using (Form form = new Form { Text = path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? "Select " + Filter + " from " + path : path, Width = 420, Height = 300 })
            {
                TextBox names = new TextBox { Multiline = true, Dock = DockStyle.Fill };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Controls.Add(names);
                form.Controls.Add(ok);
                form.Controls.Add(new Label { Text = isMultiSelect ? "Names of the objects, one per line:" : "Name of the object:", Dock = DockStyle.Top });
                form.AcceptButton = ok;
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    string root = path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? path.TrimEnd('/') : "LDAP:/";
                    SelectedObjects = names.Lines.Select(n => n.Trim()).Where(n => n.Length > 0).Take(isMultiSelect ? int.MaxValue : 1)
                        .Select(n => new DSObject { Name = n, ADsPath = root + "/CN=" + n, ObjectGuid = GuidOf(n) }).ToList();
                }
                return result;
            }
        }

        /// <summary>The same GUID for the same name (in any case), as the PowerShell stand-in's
        /// organisation gives its objects from their sign-in or mail address.</summary>
        private static string GuidOf(string name)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name.ToLowerInvariant()))).ToString();
        }
    }
}

using GingerEx.Settings;
using System.Collections.Generic;

namespace GingerEx.UtilityUI.ActionUI
{
    /// <summary>E-mail addresses added to and removed from the mailboxes (EditMailAddresses). Settings: "Add" and "Remove" to their addresses.</summary>
    public class EditMailAddresses : ActionInputForm
    {
        private readonly System.Windows.Forms.TextBox tbAdd;
        private readonly System.Windows.Forms.TextBox tbRemove;

        public EditMailAddresses(ScopeConfig scope, List<Dictionary<string, string>> mailboxes) : base("Edit Mail Addresses")
        {
            tbAdd = AddText("Add (one a line)", string.Empty, true);
            tbRemove = AddText("Remove (one a line)", string.Empty, true);
        }

        protected override bool Accept(ref string message)
        {
            // The consumer reads the addresses under the keys "Add" and "Remove".
            Dictionary<string, List<string>> changes = new Dictionary<string, List<string>> { { "Add", Names(tbAdd.Text) }, { "Remove", Names(tbRemove.Text) } };
            message = "Please enter an address to add or remove.";
            Settings = changes;
            // Accepts when either list has an address. Settings is assigned even when this returns
            // false.
            return changes["Add"].Count + changes["Remove"].Count > 0;
        }
    }
}

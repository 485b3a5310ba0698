using GingerEx.Settings;
using System.Collections.Generic;

namespace GingerEx.UtilityUI.ActionUI
{
    /// <summary>Members added to (or removed from) the groups (ManageMembership). Settings: whether they are added, then the members.</summary>
    public class MembersManagement : ActionInputForm
    {
        private readonly System.Windows.Forms.ComboBox cmbChange;
        private readonly System.Windows.Forms.TextBox tbMembers;

        public MembersManagement(ScopeConfig scope, List<Dictionary<string, string>> groups) : base("Manage Membership")
        {
            cmbChange = AddChoice("Change", "Add", "Remove");
            tbMembers = AddText("Members (one a line)", string.Empty, true);
        }

        protected override bool Accept(ref string message)
        {
            List<string> members = Names(tbMembers.Text);
            message = "Please enter at least one member.";
            // The order is the contract: item 0 is the bool (true means add), and item 1 is the
            // member list.
            Settings = new List<object> { cmbChange.SelectedIndex == 0, members };
            return members.Count > 0;
        }
    }
}

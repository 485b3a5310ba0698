using GingerEx.Settings;
using System.Collections.Generic;

namespace GingerEx.UtilityUI.ActionUI
{
    /// <summary>The Outlook on the web mailbox policy the mailboxes get (AssingOWAPolicy). Settings: the policy's name.</summary>
    public class ManageOWAPolicy : ActionInputForm
    {
        private readonly System.Windows.Forms.TextBox tbPolicy;

        public ManageOWAPolicy(ScopeConfig scope, List<Dictionary<string, string>> mailboxes) : base("Assign OWA Policy")
        {
            tbPolicy = AddText("OWA mailbox policy", "OwaMailboxPolicy-Default");
        }

        protected override bool Accept(ref string message)
        {
            message = "Please enter the policy.";
            Settings = new List<object> { tbPolicy.Text.Trim() };
            return tbPolicy.Text.Trim().Length > 0;
        }
    }
}

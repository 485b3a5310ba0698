using GingerEx.Settings;
using System.Collections.Generic;

namespace GingerEx.UtilityUI.ActionUI
{
    /// <summary>A property of the video portal and its new value (SetPortalProperty). Settings: property name to value.</summary>
    public class PortalPermissions : ActionInputForm
    {
        private readonly System.Windows.Forms.TextBox tbProperty;
        private readonly System.Windows.Forms.TextBox tbValue;

        public PortalPermissions(ScopeConfig scope) : base("Set Portal Property")
        {
            tbProperty = AddText("Property");
            tbValue = AddText("Value");
        }

        protected override bool Accept(ref string message)
        {
            // Only the property name is required; the value may be empty, and both are trimmed.
            if (tbProperty.Text.Trim().Length == 0)
            {
                message = "Please enter the property.";
                return false;
            }
            Settings = new Dictionary<string, string> { { tbProperty.Text.Trim(), tbValue.Text.Trim() } };
            return true;
        }
    }
}

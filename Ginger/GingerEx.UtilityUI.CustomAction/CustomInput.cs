using GingerEx.ExchAudit;
using GingerEx.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GingerEx.UtilityUI.CustomAction
{
    /// <summary>
    /// The inputs of an action that has no window of its own: a box for each input its query names
    /// (ActionSettings.GetReportInputs) but the picked objects' macros. An input named
    /// RDPName.../eMailName... is not asked: it takes the first object's value of the column named
    /// after its prefix (e.g. "eMailName:PrimarySmtpAddress"). Settings is one dictionary, the
    /// value of each input by name (an action without inputs gets an empty one).
    /// </summary>
    public class CustomInput : ActionInputForm
    {
        private readonly Dictionary<string, TextBox> boxes = new Dictionary<string, TextBox>();
        private readonly Dictionary<string, string> objectValues = new Dictionary<string, string>();

        public CustomInput() : base(string.Empty)
        {
        }

        public void ViewUpdate(List<Dictionary<string, string>> selectedObjects, ActionSettings actionSettings, ScopeConfig scope)
        {
            Dictionary<string, string> firstObject = selectedObjects?.FirstOrDefault() ?? new Dictionary<string, string>();
            foreach (string input in actionSettings.GetReportInputs().Where(i => !ActionProperties.IsObjectMacro(i)))
            {
                string prefix = new[] { Constants.RDPNameUpdate, Constants.eMailNameUpdate }.FirstOrDefault(p => input.StartsWith(p, StringComparison.OrdinalIgnoreCase));
                if (prefix == null)
                {
                    boxes[input] = AddText(input);
                }
                else
                {
                    string column = input.Substring(prefix.Length).TrimStart(':');
                    string value;
                    objectValues[input] = firstObject.TryGetValue(column, out value) ? value : string.Empty;
                }
            }
        }

        /// <summary>Sets Settings to the values; false (naming the input) while one is empty.</summary>
        public bool IsValid(ref string message)
        {
            string empty = boxes.Where(b => string.IsNullOrWhiteSpace(b.Value.Text)).Select(b => b.Key).FirstOrDefault();
            if (empty != null)
            {
                message = "Please enter " + empty + ".";
                return false;
            }
            Dictionary<string, string> values = new Dictionary<string, string>(objectValues);
            foreach (KeyValuePair<string, TextBox> box in boxes)
            {
                values[box.Key] = box.Value.Text.Trim();
            }
            Settings = new List<object> { values };
            return true;
        }

        protected override bool Accept(ref string message)
        {
            return IsValid(ref message);
        }
    }
}

using System;

namespace GingerEx.ExchAudit
{
    /// <summary>
    /// An action's input that tells where its objects are picked from (ActionSource):
    /// "{PickObjectsFromMacro(columns;source;kind;LoadedPages(search columns))}", the parts split
    /// on DelimOptions: the columns each object carries, the source (csv, o365, office365, ad,
    /// activedirectory, or another target's name), the kind of object, and the columns searched.
    /// </summary>
    public static class ActionProperties
    {
        public const string PickObjectsFrom = "PickObjectsFrom";
        public const string DelimOptions = ";";
        /// <summary>An object's ticket (its text when the column is left out of the picked columns).</summary>
        public const string TicketId = "TicketId";
        /// <summary>An object's organisation (the scope's kind when the column is left out of the picked columns).</summary>
        public const string OrganizationName = "OrganizationName";

        /// <summary>Whether an action's input says where its objects are picked from (ActionSource, UserPicker), and so is no value.</summary>
        public static bool IsObjectMacro(string input)
        {
            return input.StartsWith(PickObjectsFrom, StringComparison.OrdinalIgnoreCase) || input.StartsWith(ReportConstants.OpenProperty, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace GingerEx.Utilities
{
    /// <summary>An item of a list or combo box: the text shown and the value it stands for.</summary>
    public class ListBoxItemObject
    {
        /// <summary>The column of an object's row that gives its item's text.</summary>
        public const string TextColumnDefault = "DisplayName";

        public ListBoxItemObject()
        {
        }

        public ListBoxItemObject(string text, object tag)
        {
            Text = text;
            Tag = tag;
        }

        public string Text { get; set; }
        public object Tag { get; set; }

        public override string ToString() => Text;
    }
}

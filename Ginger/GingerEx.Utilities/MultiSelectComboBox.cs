using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace GingerEx.Utilities
{
    /// <summary>
    /// A drop-down of check boxes: one per item (its text, with its value), after an "all" box that
    /// checks or clears them all. The closed box shows the checked items' texts.
    /// </summary>
    public class MultiSelectComboBox : UserControl
    {
        private readonly ComboBox comboBox = new ComboBox { IsEditable = true, IsReadOnly = true };
        private readonly List<CheckBox> itemBoxes = new List<CheckBox>();
        private CheckBox allBox;
        private Dictionary<string, object> source = new Dictionary<string, object>();

        public MultiSelectComboBox()
        {
            Content = comboBox;
        }

        /// <summary>The items (text to value); allText names the "all" box; isAllSelected checks every item.</summary>
        public void SetSource(Dictionary<string, object> items, string allText, bool isAllSelected)
        {
            source = items;
            comboBox.Items.Clear();
            itemBoxes.Clear();
            allBox = new CheckBox { Content = allText, IsChecked = isAllSelected };
            allBox.Click += (s, e) =>
            {
                itemBoxes.ForEach(b => b.IsChecked = allBox.IsChecked);
                ShowText();
            };
            comboBox.Items.Add(allBox);
            foreach (string text in items.Keys)
            {
                CheckBox box = new CheckBox { Content = text, IsChecked = isAllSelected };
                box.Click += (s, e) =>
                {
                    allBox.IsChecked = IsAllSelected;
                    ShowText();
                };
                itemBoxes.Add(box);
                comboBox.Items.Add(box);
            }
            ShowText();
        }

        /// <summary>The checked items (text to value); setting it checks those items only.</summary>
        public Dictionary<string, object> SelectedItems
        {
            get { return itemBoxes.Where(b => b.IsChecked == true).ToDictionary(b => (string)b.Content, b => source[(string)b.Content]); }
            set
            {
                itemBoxes.ForEach(b => b.IsChecked = value != null && value.ContainsKey((string)b.Content));
                if (allBox != null)
                {
                    allBox.IsChecked = IsAllSelected;
                }
                ShowText();
            }
        }

        public bool IsAllSelected => itemBoxes.Count > 0 && itemBoxes.All(b => b.IsChecked == true);

        private void ShowText()
        {
            comboBox.Text = IsAllSelected && allBox != null ? (string)allBox.Content : string.Join(", ", SelectedItems.Keys);
        }
    }
}

/*
 * Backs a multi-select list made of ordinary DataItems plus one select-all entry.
 * SelectItemCommand is executed with the clicked item. UpdateCheckBox keeps the select-all entry
 * and the ordinary items consistent, then recomputes SelectedItemsText. That summary is the
 * comma-joined texts of the selected items, All_Str when everything is selected, or DefaultText
 * when nothing is.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Telerik.Windows.Controls;

namespace ValtaDex
{
    class MyViewModel : ViewModelBase
    {
        ObservableCollection<DataItem> items;
        string selectedItemsText;
        //Text displayed when none of the items are selected
        public string DefaultText;

        //Text displayed when all items are selected
        public string All_Str;

        public ObservableCollection<DataItem> Items
        {
            get { return this.items; }
            set
            {
                this.items = value;
                if (items != null)
                {
                    foreach (var myitem in this.Items)
                    {
                        // Only the items present when the collection is assigned are subscribed;
                        // items added to the collection later are not.
                        myitem.PropertyChanged += OnItemPropertyChanged;
                    }
                }
                // Also runs when Items is set to null, which leaves SelectedItemsText at
                // DefaultText.
                UpdateSelectedText();
            }
        }

        public string SelectedItemsText
        {
            get
            {
                return this.selectedItemsText;
            }
            set
            {
                if (this.selectedItemsText != value)
                {
                    this.selectedItemsText = value;
                    this.OnPropertyChanged("SelectedItemsText");
                }
            }
        }
       
        DelegateCommand acn;
        public DelegateCommand SelectItemCommand
        {
            get
            {
                return this.acn;
            }
            set
            {
                this.acn = value;
            }
        }

        public MyViewModel()
        {
            this.DefaultText = "";
            this.All_Str = "All";
            this.SelectItemCommand = new DelegateCommand(this.SelectItemCommandExecuted, this.SelectItemCommandCanExecute);

        }

        /// <summary>
        /// When given an ordinary item, this expects Items to contain a select-all entry, since
        /// that entry's IsSelected is read.
        /// </summary>
        public void UpdateCheckBox(DataItem checkedItem)
        {
            
            // Toggling select-all copies its new state onto every ordinary item.
            if (checkedItem.IsSelectAllItem)
            {
                //popluate CheckBoxes depending on selectAllCheckBox selection
                foreach (DataItem item in this.Items.Where(a => a.IsSelectAllItem == false))
                {
                    item.IsSelected = checkedItem.IsSelected;
                }
            }
            else
            {
                DataItem SelectAllItem = Items.FirstOrDefault(a => a.IsSelectAllItem);
                int itemsCount = Items.Where(a => a.IsSelectAllItem == false).Count();
                int selectedItemsCount = Items.Where(a => a.IsSelectAllItem == false).Where(a => a.IsSelected).Count();

                // Example: with three ordinary items all checked and select-all unchecked,
                // select-all becomes checked. With two of three checked and select-all checked, it
                // is unchecked. In any other case it is left as it is.
                if (itemsCount == selectedItemsCount && !SelectAllItem.IsSelected)
                {
                    SelectAllItem.IsSelected = true;
                }
                else if (itemsCount != selectedItemsCount && SelectAllItem.IsSelected)
                {
                    SelectAllItem.IsSelected = false;
                }
            }
            UpdateSelectedText();
        }
        
        public void UpdateSelectedText()
        {
            // The select-all entry counts here, so a checked select-all alone also takes this
            // branch.
            if (Items != null && Items.Any(a => a.IsSelected))
            {
                if (Items.Any(a => !a.IsSelected))
                {
                    // Example: with items A, B and C and only A and C checked, the select-all
                    // entry is excluded and the text becomes "A, C".
                    this.SelectedItemsText = string.Join(", ", Items.Where(a => !a.IsSelectAllItem).Where(a => a.IsSelected).Select(a => a.Text));
                }
                else
                {
                    //if all items are selected set the text to All
                    this.SelectedItemsText = this.All_Str;
                }
            }
            else
            {
                this.SelectedItemsText = this.DefaultText;
            }
        }
        

        public void SelectItemCommandExecuted(object parameter)
        {
            if (parameter != null)
            {
                UpdateCheckBox(parameter as DataItem);
            }
        }

        /// <summary>
        /// The command is always enabled.
        /// </summary>
        public bool SelectItemCommandCanExecute(object parameter)
        {
            return true;
        }
        
        private void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

    }
}

/*
 * Backs one checkbox entry in a custom filter list, holding its brush, checked state, an arbitrary
 * associated value and label text. Checked, InternalSomeType and Text raise change notifications
 * through NotifiableObject, and only when the new value differs.
 */
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using System.Windows.Media;

namespace ValtaDex.Filters
{
    public class CheckBoxCustomFilterType : NotifiableObject
    {
        private SolidColorBrush _bgColor;
        /// <summary>
        /// The setter raises no change notification, unlike the other properties.
        /// </summary>
        public SolidColorBrush BgColor
        {
            get { return this._bgColor; }
            set { this._bgColor = value; }
        }

        private bool _internalChecked;
        public bool Checked
        {
            get { return _internalChecked; }
            set
            {
                if (_internalChecked == value)
                {
                    return;
                }

                _internalChecked = value;

                RaisePropertyChanged(() => Checked);
            }
        }

        private object internalSomeType;
        public object InternalSomeType
        {
            get
            {
                return internalSomeType;
            }
            set
            {
                // For object this compares references, so two separately boxed equal numbers, such
                // as 5 and 5, still count as a change.
                if (internalSomeType != value)
                {
                    internalSomeType = value;
                    RaisePropertyChanged(() => InternalSomeType);
                }
            }
        }

        private string internalText;
        public string Text
        {
            get { return internalText; }
            set
            {
                // String equality here compares content, so assigning an identical string raises
                // nothing.
                if (internalText == value)
                {
                    return;
                }

                internalText = value;

                RaisePropertyChanged(() => Text);
            }
        }
    }
}

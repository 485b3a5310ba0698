/*
 * Holds the bindable state behind a report viewer: the current report plus the search box text,
 * tag and image, each announcing changes through the base class's OnPropertyChanged.
 * ReportStartOptions only carries three independent flags and has no behaviour of its own. The
 * constructor seeds the search fields before any binding reads them.
 */
using GingerEx;
using Telerik.Windows.Controls;
using System.Drawing;
using System.Windows.Controls;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for ReportViewer.xaml
    /// </summary>
    public partial class ReportViewer : UserControl
    {
    }

    public class ReportStartOptions
    {
        public bool Refresh;

        public bool KeepView;

        public bool ReloadInput;
    }

    #region Report Model
    public class ReportViewerModel : ViewModelBase
    {

        GingerExReport _currentReport;

        string _searchText;

        string _searchTag;

        System.Drawing.Bitmap _searchImage;

        public GingerExReport CurrentReport
        {
            set
            {
                // A null assignment is silently ignored, so once a report is set CurrentReport
                // never returns to null, and no notification fires.
                if (value != null)
                {
                    _currentReport = value;
                    OnPropertyChanged(nameof(this.CurrentReport));
                }
            }
            get
            {
                return _currentReport;
            }
        }

        public string SearchText
        {
            // Unlike CurrentReport, these setters accept null and notify on every assignment, even
            // when the value is unchanged.
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(this.SearchText));
            }
            get
            {
                return _searchText;
            }
        }

        public string SearchTag
        {
            set
            {
                _searchTag = value;
                OnPropertyChanged(nameof(this.SearchTag));
            }
            get
            {
                return _searchTag;

            }
        }

        public Bitmap SearchImage
        {
            set
            {
                _searchImage = value;
                OnPropertyChanged(nameof(this.SearchImage));
            }
            get
            {
                return _searchImage;
            }
        }

        /// <summary>
        /// Fields are written directly, so construction raises no change notifications; the image
        /// comes from the project resources.
        /// </summary>
        public ReportViewerModel() {
            this._searchText = string.Empty;

            this._searchTag = "Ctrl + F";

            this._searchImage = ValtaDex.Properties.Resources.view;
        }
    }
    #endregion

}

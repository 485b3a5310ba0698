/*
 * Lets the user search a configured target for rows whose chosen columns match typed text, and
 * shows the pick in a child ucReportDisplay. Initialize must run before any button: it finds the
 * TargetDetail for the target name in the loaded DB settings, keeps the scope and columns, and
 * sets up the display. Check Names makes sure the target table exists, builds a SELECT from the
 * search type and text, and runs it. More than one row opens ResultGridWin for choosing, one row
 * goes straight to the display, and none shows a message. GetSelectedRows forwards to the display.
 */
using GingerEx.Database;
using GingerEx.Reports;
using GingerEx.Settings;
using ElreVan.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValtaDex.UtilityUI
{
    /// <summary>
    /// Interaction logic for UcSearchbyName.xaml
    /// </summary>
    public partial class UcSearchbyName : UserControl
    {
        /// <summary>
        /// Found by exact TargetName match. FirstOrDefault gives null when no entry matches.
        /// </summary>
        private TargetDetail TargetDetail;
        private ScopeConfig Scope;
        /// <summary>
        /// Names the columns that are both selected and matched by GetFilter. The list is also
        /// handed to the result window and the display.
        /// </summary>
        private List<string>? SearchColumn;
        private string? Target; 
        /// <summary>
        /// Passed to Setdata on every result and used there as the grid's selection mode.
        /// </summary>
        private bool EnableMultiSelect = false;

        public UcSearchbyName()
        {
            InitializeComponent();
        }

        public void Initialize(ScopeConfig scope, string target, List<string>? searchColumn, bool isMultiSelect = false)
        {
#pragma warning disable CS8604 // Possible null reference argument.
            TargetDetail = DBSettings.Load().TargetDetails.Where((TargetDetail a) => a.TargetName.Equals(target)).FirstOrDefault();
#pragma warning restore CS8604 // Possible null reference argument.
            Scope = scope;
            Target = target;
            SearchColumn = searchColumn;
            EnableMultiSelect = isMultiSelect;
            // Copies the scope's organization name onto the TargetDetail loaded from settings, so
            // the later data refreshes carry it.
            TargetDetail.OrganisationName = scope.OrganizationName;
            cmbSearchType.SelectedIndex = 0;
            ucReportDisplay1.Initialize(searchColumn, isMultiSelect);
        }

        private void cmbSearchType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void tbSearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            Tracer.LogEntrace();
            Tracer.LogExit();
        }

        private void btCheckNames_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cursor reset after the catch runs both on success and after a caught
                // exception.
                this.Cursor = Cursors.Wait;  // Set busy cursor
                ResolveIfNeeded();
                DataTable result = GetSearchResult();
                if (result.Rows.Count > 1)
                {
                    ResultGridWin resultWin = new ResultGridWin(result, tbSearchText.Text, SearchColumn);
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                    resultWin.Title = "Please choose the items";
#pragma warning restore CS8602 // Dereference of a possibly null reference.
                    // ShowDialog yields true only when the window closes with DialogResult true.
                    // Cancelling leaves the display unchanged.
                    if (resultWin.ShowDialog()!.Value)
                    {
                        DataTable newDt = resultWin.GetSelectedRows();
                        ucReportDisplay1.Setdata(newDt, EnableMultiSelect);
                    }
                }
                else if (result.Rows.Count == 1)
                {
                    ucReportDisplay1.Setdata(result, EnableMultiSelect);
                }
                else
                {
                    MessageBox.Show("No records found for " + tbSearchText.Text + " please try again by clicking on Refresh button", "Oops", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Alert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            this.Cursor = Cursors.Arrow;  // Set back to default Cursor
        }

        public void ResolveIfNeeded()
        {
            // The table's existence is checked on every search. Data is fetched only when the
            // table is missing, while Refresh fetches it every time.
            if (!DBManager.IsThisTableExists(TargetDetail.TableName, TargetDetail.DatabaseName))
            {
                Loader loader = new Loader(delegate
                { GingerEx.Reports.ExchangeData.UpdateExchangeData(Scope, TargetDetail, null); }, null);
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                loader.ShowDialog();
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            }
        }

        public DataTable GetSearchResult()
        {
            string sFilter;
            sFilter = GetFilter();
            // GetFilter returns a complete SELECT statement, not just a WHERE clause. It is run
            // against the target's DatabaseName.
            return GingerEx.Database.DBManager.GetData(TargetDetail.DatabaseName!, sFilter);
        }

        private string GetFilter()
        {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
            string select = cmbSearchType.SelectionBoxItem.ToString();
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            string search = tbSearchText.Text;
            string sQuery = "SELECT " + string.Join(",", SearchColumn.ToArray());
            // i counts the columns still to be written, so " OR " goes between terms and a plain
            // space follows the last. Example: columns A and B give "( A  like 'x%' )  OR ( B
            // like 'x%' )" before the trailing space.
            var i = SearchColumn.Count;

            sQuery = sQuery + " FROM " + TargetDetail.ViewName + " WHERE ";
            // The combo's displayed text picks the pattern: a trailing % for "Begins with" and a
            // leading % for "Ends with".
            if (select.Equals("Begins with"))
            {

                foreach (string s in SearchColumn)
                {
                    // Single quotes in the search text are doubled so the text stays inside the
                    // SQL literal. For example, O'Neil becomes 'O''Neil%'.
                    sQuery = sQuery + string.Format(@"( {0}  like '{1}%' ) ", s, search.Replace("'", "''"));
                    i--;
                    sQuery = sQuery + ((i != 0) ? " OR " : " ");
                }
            }
            else if (select.Equals("Ends with"))
            {
                foreach (string s in SearchColumn)
                {
                    sQuery = sQuery + string.Format(@"( {0}  like '%{1}' ) ", s, search.Replace("'", "''"));
                    i--;
                    sQuery = sQuery + ((i != 0) ? " OR " : " ");
                }
            }
            else
            {
                // Any other search type wraps the text in % on both sides, matching it anywhere in
                // the column.
                foreach (string s in SearchColumn)
                {
                    sQuery = sQuery + string.Format(@"( {0}   like '%{1}%' ) ", s, search.Replace("'", "''"));
                    i--;
                    sQuery = sQuery + ((i != 0) ? " OR " : " ");
                }
            }

            return sQuery;
        }

        private void btRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Unlike ResolveIfNeeded, this refetches the target data even when the table already
            // exists.
            Loader loader = new Loader(delegate
            { GingerEx.Reports.ExchangeData.UpdateExchangeData(Scope, TargetDetail, null); }, null);
#pragma warning disable CS8602 // Dereference of a possibly null reference.
            loader.ShowDialog();
#pragma warning restore CS8602 // Dereference of a possibly null reference.
        }

        public DataTable GetSelectedRows()
        {
            return ucReportDisplay1.GetSelectedRows();
        }
    }
}

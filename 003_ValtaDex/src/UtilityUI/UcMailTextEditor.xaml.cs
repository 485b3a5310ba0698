/*
 * Provides a mail editor with a subject, a plain-text body and an HTML body, each exposed as a
 * property that reads and writes its text box directly, so the control holds no other copy of the
 * text. The constructor fills the HTML body with one of two fixed greetings, chosen by a license
 * module flag. Releasing Enter in any of the three boxes records that box in focusedControl.
 * Moving the tab control to its second tab renders the current HTML text in the browser control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElreVan.Utilities;

namespace ValtaDex.UtilityUI
{
    public partial class UcMailTextEditor : UserControl
    {
        /// <summary>
        /// Holds the text box in which Enter was last released. It stays null until that happens,
        /// and only the three KeyUp handlers below set it.
        /// </summary>
        TextBox? focusedControl;

        /// <summary>
        /// Passes the macro button's Visibility straight through rather than converting to a bool,
        /// so callers can choose Collapsed or Hidden.
        /// </summary>
        public Visibility IsMacros { get { return btnMacro.Visibility; } set { btnMacro.Visibility = value; } }
        /// <summary>
        /// Setting this writes both radio buttons so they stay opposite. The getter assumes
        /// rbHtml.IsChecked is never null.
        /// </summary>
        public bool IsHTMLContent { get { return rbHtml.IsChecked!.Value; } set { rbHtml.IsChecked = value; rbPlainTxt.IsChecked = !value; } }
        public string PlainText { get { return tbPlainText.Text; } set { tbPlainText.Text = value; } }
        public string HtmlText { get { return tbHtml.Text; } set { tbHtml.Text = value; } }
        public string Subject { get { return tbSubject.Text; } set { tbSubject.Text = value; } }

        public UcMailTextEditor()
        {
            Tracer.LogEntrace();
            InitializeComponent();

            if (GingerEx.Utilities.LicenseUtil.IsPlannerModule)
            {
                tbHtml.Text = "<h4>Ginger Planner</h4> <pre style='font-family:Calibri'>  Thank you for using Ginger Planner!  Ginger Planner is a tool for creating project plans and managing Schedule in a detailed and organized way </pre><br/>";
            }
            else
            {
                tbHtml.Text = "<h4>Ginger reports</h4> <pre style='font-family:Calibri'>  Thank you for using Ginger!  Ginger is a Continues-Automation-Solution for next-generation of teams! </pre><br/>  <pre style='font-family:Calibri'>  In this report, you can find the Execution status of this Solution's Run Sets.  In each Run Set, you'll find the main details of the Run and the Failed Actions hierarchy in case there were failures. </pre><br/>";
            }

            Tracer.LogExit();
        }

        void tbHtml_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Tracer.LogEntrace("Enter key pressed");
#pragma warning disable CS8601 // Possible null reference assignment.
                focusedControl = tbHtml;
#pragma warning restore CS8601 // Possible null reference assignment.
                Tracer.LogExit();
            }
        }

        void tbPlainText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Tracer.LogEntrace("Enter key pressed");
                focusedControl = tbPlainText;
                Tracer.LogExit();
            }
        }

        void tbSubject_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Tracer.LogEntrace("Enter key pressed");
                focusedControl = tbSubject;
                Tracer.LogExit();
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The IsLoaded check skips selection changes raised before the tab control has loaded.
            // The browser is filled from tbHtml.Text only at the moment of switching, so later
            // edits show after leaving the tab and coming back.
            if (tbControl.IsLoaded && tbControl.SelectedIndex == 1)
            {
                Tracer.LogEntrace();
                webBrowser1.NavigateToString(tbHtml.Text);
                Tracer.LogExit();
            }
        }
    }
}
